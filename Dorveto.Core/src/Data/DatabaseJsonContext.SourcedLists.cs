/*
 * Supplies System.Text.Json metadata and fast-path writers for two closed forms of Sourced: one
 * holding a list of InterfaceInfo and one holding a list of strings. For each form, Create_ builds
 * the object metadata and hooks up a property initializer, a constructor-parameter initializer and
 * a serialize handler. Reading goes through the four-argument constructor, because every property
 * setter throws. Writing takes the handler path, which emits value and status, then sources and
 * note only when they are non-null. The IsVerified property is never read or written. Both forms
 * share the PropName_ fields, the VerificationStatus metadata and the SourceRef list handler.
 */
#nullable disable annotations
#pragma warning disable

namespace Dorveto.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    
    public sealed partial class DatabaseJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds the metadata for Sourced of an InterfaceInfo list from the given options. The
        /// result is stamped with this context as its originating resolver whether or not it was
        /// built here.
        /// </summary>
        private JsonTypeInfo<Sourced<IReadOnlyList<InterfaceInfo>>> Create_SourcedIReadOnlyListInterfaceInfo(JsonSerializerOptions options)
        {
            // When TryGetTypeInfoForRuntimeCustomConverter returns metadata for this type, that
            // metadata is kept and none of the object description below is built. Only the
            // resolver stamp is applied to it.
            if (!TryGetTypeInfoForRuntimeCustomConverter<Sourced<IReadOnlyList<InterfaceInfo>>>(options, out JsonTypeInfo<Sourced<IReadOnlyList<InterfaceInfo>>> jsonTypeInfo))
            {
                // ObjectCreator stays null, so no instance is made without arguments.
                // ObjectWithParameterizedConstructorCreator casts args[0] to args[3] in the order
                // set by Position in SourcedIReadOnlyListInterfaceInfoCtorParamInit. For example,
                // args of a list, a status, a SourceRef list and null become new Sourced(list,
                // status, sources, null). Reordering either side breaks these casts at run time.
                JsonObjectInfoValues<Sourced<IReadOnlyList<InterfaceInfo>>> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new Sourced<IReadOnlyList<InterfaceInfo>>((IReadOnlyList<InterfaceInfo>)args[0], (VerificationStatus)args[1], (IReadOnlyList<SourceRef>)args[2], (string)args[3]),
                    PropertyMetadataInitializer = _ => SourcedIReadOnlyListInterfaceInfoPropInit(options),
                    ConstructorParameterMetadataInitializer = SourcedIReadOnlyListInterfaceInfoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<InterfaceInfo>>).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, new Type[] { typeof(IReadOnlyList<InterfaceInfo>), typeof(VerificationStatus), typeof(IReadOnlyList<SourceRef>), typeof(string) }, modifiers: null),
                    SerializeHandler = SourcedIReadOnlyListInterfaceInfoSerializeHandler,
                };

                // CreateObjectInfo combines the options with the creator, the lazily run property
                // and parameter initializers, and the serialize handler.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<Sourced<IReadOnlyList<InterfaceInfo>>>(options, objectInfo);
                // Null means this type sets no number-handling override of its own.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks the metadata as coming from this context, on both the freshly built path and
            // the custom-converter path.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes the five properties of Sourced of an InterfaceInfo list, indexed 0 to 4:
        /// Value, Status, Sources, Note and IsVerified. Each property, once created, is bound to
        /// the options passed in.
        /// </summary>
        private static JsonPropertyInfo[] SourcedIReadOnlyListInterfaceInfoPropInit(JsonSerializerOptions options)
        {
            // The array size must match the number of entries filled below. A sixth entry would go
            // out of range, and a missing one would leave a null slot.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            // Every setter in this method throws, because the properties are init-only. Values
            // therefore reach the object only through the constructor arguments. IgnoreCondition
            // Never on Value keeps it in output even when it is null, whatever the options say.
            JsonPropertyInfoValues<IReadOnlyList<InterfaceInfo>> propertyInfo0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<InterfaceInfo>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<InterfaceInfo>>)obj).Value,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = JsonIgnoreCondition.Never,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Value",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<InterfaceInfo>>).GetProperty("Value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(IReadOnlyList<InterfaceInfo>), Type.EmptyTypes, modifiers: null),
            };

            // The CLR name Value is recorded here. The key actually written by the handler comes
            // from PropName_value.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<IReadOnlyList<InterfaceInfo>>(options, propertyInfo0);

            // Status has no ignore condition of its own, so the options' default ignore rule
            // applies to it.
            JsonPropertyInfoValues<VerificationStatus> propertyInfo1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<InterfaceInfo>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<InterfaceInfo>>)obj).Status,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Status",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<InterfaceInfo>>).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(VerificationStatus), Type.EmptyTypes, modifiers: null),
            };

            // Stored at index 1, which keeps the same order as the constructor parameters.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<VerificationStatus>(options, propertyInfo1);

            // Sources is read through a getter that casts the boxed object back to the concrete
            // Sourced type.
            JsonPropertyInfoValues<IReadOnlyList<SourceRef>> propertyInfo2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<InterfaceInfo>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<InterfaceInfo>>)obj).Sources,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sources",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<InterfaceInfo>>).GetProperty("Sources", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(IReadOnlyList<SourceRef>), Type.EmptyTypes, modifiers: null),
            };

            // Created with the options' default ignore rule, and then narrowed by the two flags
            // that follow.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<IReadOnlyList<SourceRef>>(options, propertyInfo2);
            // Marks Sources as non-nullable for both reading and writing, matching IsNullable
            // false on its constructor parameter. Options that enforce nullable annotations can
            // use these flags to reject a null list. Value and Note keep the default nullable
            // flags.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // Note is optional. Its constructor parameter has a null default, so JSON without a
            // note still builds an object.
            JsonPropertyInfoValues<string> propertyInfo3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<InterfaceInfo>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<InterfaceInfo>>)obj).Note,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Note",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<InterfaceInfo>>).GetProperty("Note", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(string), Type.EmptyTypes, modifiers: null),
            };

            // Stored at index 3, the last property that maps to a constructor argument.
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, propertyInfo3);

            // IsVerified has IgnoreCondition Always and no getter or setter. It is described only
            // so its attributes stay discoverable, and it never appears in JSON, either when
            // written or when read.
            JsonPropertyInfoValues<bool> propertyInfo4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<InterfaceInfo>>),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsVerified",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<InterfaceInfo>>).GetProperty("IsVerified", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(bool), Type.EmptyTypes, modifiers: null),
            };

            // Index 4 closes the array of five, and the filled array is returned to the metadata
            // builder.
            properties[4] = JsonMetadataServices.CreatePropertyInfo<bool>(options, propertyInfo4);

            return properties;
        }
        /// <summary>
        /// Writes the object directly to the Utf8JsonWriter without going through property
        /// metadata. The key order is value, status, sources, note. For example, Sources null and
        /// Note "x" give an object with value, status and note keys only.
        /// </summary>
        private void SourcedIReadOnlyListInterfaceInfoSerializeHandler(Utf8JsonWriter writer, Sourced<IReadOnlyList<InterfaceInfo>> value)
        {
            // A null Sourced becomes a JSON null literal, and no object is started.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Every path past the null check must reach WriteEndObject, or the writer is left
            // inside an unfinished object.
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_value);
            // Value is written without a null check, matching its IgnoreCondition Never. The list
            // handler is responsible for what a null list looks like in the output.
            IReadOnlyListInterfaceInfoSerializeHandler(writer, value.Value);
            writer.WritePropertyName(PropName_status);
            // Status is serialized through this context's VerificationStatus metadata, so its
            // converter settings apply here as well.
            JsonSerializer.Serialize(writer, value.Status, this.VerificationStatus);
            // Reading Sources into a local means the getter runs once for both the null test and
            // the write.
            IReadOnlyList<SourceRef> __value_Sources = value.Sources;
            // A null Sources is left out of the output entirely instead of being written as JSON
            // null.
            if (__value_Sources != null)
            {
                writer.WritePropertyName(PropName_sources);
                IReadOnlyListSourceRefSerializeHandler(writer, __value_Sources);
            }

            // Note follows the same pattern: it is read once, and the key is omitted when the
            // value is null.
            string __value_Note = value.Note;
            if (__value_Note != null)
            {
                // WriteString writes the key and the string value in one call, which is why no
                // separate WritePropertyName is needed.
                writer.WriteString(PropName_note, __value_Note);
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Lists the four constructor parameters in position order 0 to 3, which must match both
        /// the constructor signature and the args indices in the creator delegate. Property values
        /// found in JSON are matched to these parameters to fill args before the constructor runs.
        /// </summary>
        private static JsonParameterInfoValues[] SourcedIReadOnlyListInterfaceInfoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Value is the only list parameter marked nullable. Sources at position 2 is not,
                // which agrees with the IsGetNullable and IsSetNullable flags set on that
                // property.
                Name = "Value",
                ParameterType = typeof(IReadOnlyList<InterfaceInfo>),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Status",
                ParameterType = typeof(VerificationStatus),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Sources",
                ParameterType = typeof(IReadOnlyList<SourceRef>),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Note",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true,
            }
        };

        /// <summary>
        /// Gives public access to the metadata for Sourced of a string list. The first access
        /// fetches it from Options.GetTypeInfo and caches it in _SourcedIReadOnlyListString through
        /// ??=, and later accesses return the cached value.
        /// </summary>
        public JsonTypeInfo<Sourced<IReadOnlyList<string>>> SourcedIReadOnlyListString => _SourcedIReadOnlyListString ??= (JsonTypeInfo<Sourced<IReadOnlyList<string>>>)Options.GetTypeInfo(typeof(Sourced<IReadOnlyList<string>>));
        /// <summary>
        /// Works like Create_SourcedIReadOnlyListInterfaceInfo, except the held list is a list of
        /// strings. It builds the metadata unless a runtime converter supplies it, then stamps this
        /// context as the resolver.
        /// </summary>
        private JsonTypeInfo<Sourced<IReadOnlyList<string>>> Create_SourcedIReadOnlyListString(JsonSerializerOptions options)
        {
            // When a runtime converter supplies the metadata, the object description and the
            // string-list serialize handler are not attached.
            if (!TryGetTypeInfoForRuntimeCustomConverter<Sourced<IReadOnlyList<string>>>(options, out JsonTypeInfo<Sourced<IReadOnlyList<string>>> jsonTypeInfo))
            {
                JsonObjectInfoValues<Sourced<IReadOnlyList<string>>> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new Sourced<IReadOnlyList<string>>((IReadOnlyList<string>)args[0], (VerificationStatus)args[1], (IReadOnlyList<SourceRef>)args[2], (string)args[3]),
                    PropertyMetadataInitializer = _ => SourcedIReadOnlyListStringPropInit(options),
                    ConstructorParameterMetadataInitializer = SourcedIReadOnlyListStringCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<string>>).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, new Type[] { typeof(IReadOnlyList<string>), typeof(VerificationStatus), typeof(IReadOnlyList<SourceRef>), typeof(string) }, modifiers: null),
                    SerializeHandler = SourcedIReadOnlyListStringSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<Sourced<IReadOnlyList<string>>>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes the same five properties for the string-list form. Value stays at index 0 with
        /// IgnoreCondition Never, and IsVerified stays at index 4 and is always ignored.
        /// </summary>
        private static JsonPropertyInfo[] SourcedIReadOnlyListStringPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            JsonPropertyInfoValues<IReadOnlyList<string>> propertyInfo0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<string>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<string>>)obj).Value,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = JsonIgnoreCondition.Never,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Value",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<string>>).GetProperty("Value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(IReadOnlyList<string>), Type.EmptyTypes, modifiers: null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<IReadOnlyList<string>>(options, propertyInfo0);

            JsonPropertyInfoValues<VerificationStatus> propertyInfo1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<string>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<string>>)obj).Status,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Status",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<string>>).GetProperty("Status", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(VerificationStatus), Type.EmptyTypes, modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<VerificationStatus>(options, propertyInfo1);

            JsonPropertyInfoValues<IReadOnlyList<SourceRef>> propertyInfo2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<string>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<string>>)obj).Sources,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sources",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<string>>).GetProperty("Sources", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(IReadOnlyList<SourceRef>), Type.EmptyTypes, modifiers: null),
            };

            // Sources gets the same non-nullable flags here as in the InterfaceInfo form, so both
            // forms treat a null source list alike.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<IReadOnlyList<SourceRef>>(options, propertyInfo2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            JsonPropertyInfoValues<string> propertyInfo3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<string>>),
                Converter = null,
                Getter = static obj => ((Sourced<IReadOnlyList<string>>)obj).Note,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Note",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<string>>).GetProperty("Note", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(string), Type.EmptyTypes, modifiers: null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, propertyInfo3);

            // As before, IsVerified has no accessors and is always ignored, so it is absent from
            // both reading and writing.
            JsonPropertyInfoValues<bool> propertyInfo4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Sourced<IReadOnlyList<string>>),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsVerified",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(Sourced<IReadOnlyList<string>>).GetProperty("IsVerified", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(bool), Type.EmptyTypes, modifiers: null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo<bool>(options, propertyInfo4);

            return properties;
        }
        /// <summary>
        /// Writes the string-list form with the same key order and the same null omissions as
        /// SourcedIReadOnlyListInterfaceInfoSerializeHandler.
        /// </summary>
        private void SourcedIReadOnlyListStringSerializeHandler(Utf8JsonWriter writer, Sourced<IReadOnlyList<string>> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_value);
            // Only the list handler differs from the InterfaceInfo form; the status, sources and
            // note steps are the same.
            IReadOnlyListStringSerializeHandler(writer, value.Value);
            writer.WritePropertyName(PropName_status);
            JsonSerializer.Serialize(writer, value.Status, this.VerificationStatus);
            // Sources is again read once. A null list drops both the key and the value from the
            // output.
            IReadOnlyList<SourceRef> __value_Sources = value.Sources;
            if (__value_Sources != null)
            {
                writer.WritePropertyName(PropName_sources);
                IReadOnlyListSourceRefSerializeHandler(writer, __value_Sources);
            }

            string __value_Note = value.Note;
            // A null Note is skipped, and the object is then closed with WriteEndObject.
            if (__value_Note != null)
            {
                writer.WriteString(PropName_note, __value_Note);
            }

            writer.WriteEndObject();
        }
    }
}
