#pragma warning disable CS9113 // Parameter is unread.
#nullable enable annotations

namespace Dorveto.Core.Data
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorveto.Core.Data.ModelsDocument))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorveto.Core.Data.ReleasesDocument))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorveto.Core.Data.UpgradePathsDocument))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.15.3008")]
    public sealed partial class DatabaseJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> _Boolean;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?> _NullableBoolean;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.FortiGateModel> _FortiGateModel;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.FortiOsRelease> _FortiOsRelease;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.HardwareSwitchInfo> _HardwareSwitchInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.InterfaceInfo> _InterfaceInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.ModelsDocument> _ModelsDocument;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.ReleasesDocument> _ReleasesDocument;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.Sourced<bool?>> _SourcedNullableBoolean;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>>> _SourcedIReadOnlyListHardwareSwitchInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>>> _SourcedIReadOnlyListInterfaceInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<string>>> _SourcedIReadOnlyListString;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.Sourced<global::System.DateOnly?>> _SourcedNullableDateOnly;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.Sourced<string>> _SourcedString;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.SourceKind> _SourceKind;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.SourceKind?> _NullableSourceKind;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.SourceRef> _SourceRef;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.UpgradePath> _UpgradePath;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.UpgradePathInfo> _UpgradePathInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.UpgradePathsDocument> _UpgradePathsDocument;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.VerificationStatus> _VerificationStatus;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.FortiGateModel>> _IReadOnlyListFortiGateModel;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.FortiOsRelease>> _IReadOnlyListFortiOsRelease;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>> _IReadOnlyListHardwareSwitchInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>> _IReadOnlyListInterfaceInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>> _IReadOnlyListSourceRef;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>> _IReadOnlyListUpgradePath;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> _IReadOnlyListString;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly> _DateOnly;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly?> _NullableDateOnly;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> _Int32;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> _String;

        private const global::System.Reflection.BindingFlags InstanceMemberBindingFlags =
            global::System.Reflection.BindingFlags.Instance |
            global::System.Reflection.BindingFlags.Public |
            global::System.Reflection.BindingFlags.NonPublic;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for
        /// a given type, respecting the serialization configuration options
        /// intrinsic to this context instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Boolean
        {
            get => _Boolean ?? (_Boolean = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Create_Boolean(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for
        /// a given type, respecting the serialization configuration options
        /// intrinsic to this context instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?> NullableBoolean
        {
            get => _NullableBoolean ?? (_NullableBoolean = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?>)Options.GetTypeInfo(typeof(bool?)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?> Create_NullableBoolean(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter elementConverter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<bool>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool?>(options, elementConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for
        /// a given type, respecting the serialization configuration options
        /// intrinsic to this context instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.FortiGateModel> FortiGateModel
        {
            get => _FortiGateModel ?? (_FortiGateModel = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.FortiGateModel>)Options.GetTypeInfo(typeof(global::Dorveto.Core.Data.FortiGateModel)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.FortiGateModel> Create_FortiGateModel(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Dorveto.Core.Data.FortiGateModel>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Dorveto.Core.Data.FortiGateModel> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Dorveto.Core.Data.FortiGateModel>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Dorveto.Core.Data.FortiGateModel((string)args[0], (string)args[1], (string)args[2], (string)args[3], (global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>>)args[4], (global::Dorveto.Core.Data.Sourced<bool?>)args[5], (global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>>)args[6], (global::System.Collections.Generic.IReadOnlyList<string>)args[7], (string)args[8]),
                    PropertyMetadataInitializer = _ => FortiGateModelPropInit(options),
                    ConstructorParameterMetadataInitializer = FortiGateModelCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetConstructor(InstanceMemberBindingFlags, null, new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>>), typeof(global::Dorveto.Core.Data.Sourced<bool?>), typeof(global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>>), typeof(global::System.Collections.Generic.IReadOnlyList<string>), typeof(string) }, null),
                    SerializeHandler = FortiGateModelSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Dorveto.Core.Data.FortiGateModel>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] FortiGateModelPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).Id,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("Id", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).DisplayName,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DisplayName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("DisplayName", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).Family,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Family",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("Family", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).Platform,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Platform",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("Platform", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).Interfaces,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Interfaces",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("Interfaces", InstanceMemberBindingFlags, null, typeof(global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>>?>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Dorveto.Core.Data.Sourced<bool?>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).HasDisk,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HasDisk",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("HasDisk", InstanceMemberBindingFlags, null, typeof(global::Dorveto.Core.Data.Sourced<bool?>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Dorveto.Core.Data.Sourced<bool?>?>(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).DefaultSwitches,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DefaultSwitches",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("DefaultSwitches", InstanceMemberBindingFlags, null, typeof(global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>>?>(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).Aliases,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Aliases",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("Aliases", InstanceMemberBindingFlags, null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<string>?>(options, info7);

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Dorveto.Core.Data.FortiGateModel),
                Converter = null,
                Getter = static obj => ((global::Dorveto.Core.Data.FortiGateModel)obj).Note,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Note",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Dorveto.Core.Data.FortiGateModel).GetProperty("Note", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info8);

            return properties;
        }

        private void FortiGateModelSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Dorveto.Core.Data.FortiGateModel? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                var __value = value.Id;
                if (__value != null)
                {
                    writer.WriteString(PropName_id, __value);
                }
            }

            {
                var __value = value.DisplayName;
                if (__value != null)
                {
                    writer.WriteString(PropName_display_name, __value);
                }
            }

            {
                var __value = value.Family;
                if (__value != null)
                {
                    writer.WriteString(PropName_family, __value);
                }
            }

            {
                var __value = value.Platform;
                if (__value != null)
                {
                    writer.WriteString(PropName_platform, __value);
                }
            }

            {
                var __value = value.Interfaces;
                if (__value != null)
                {
                    writer.WritePropertyName(PropName_interfaces);
                    SourcedIReadOnlyListInterfaceInfoSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.HasDisk;
                if (__value != null)
                {
                    writer.WritePropertyName(PropName_has_disk);
                    SourcedNullableBooleanSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.DefaultSwitches;
                if (__value != null)
                {
                    writer.WritePropertyName(PropName_default_switches);
                    SourcedIReadOnlyListHardwareSwitchInfoSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Aliases;
                if (__value != null)
                {
                    writer.WritePropertyName(PropName_aliases);
                    IReadOnlyListStringSerializeHandler(writer, __value);
                }
            }

            {
                var __value = value.Note;
                if (__value != null)
                {
                    writer.WriteString(PropName_note, __value);
                }
            }

            writer.WriteEndObject();
        }
    }
}
#pragma warning restore CS9113 // Parameter is unread.
