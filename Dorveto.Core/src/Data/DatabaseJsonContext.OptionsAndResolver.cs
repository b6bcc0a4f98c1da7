/*
 * Supplies System.Text.Json contracts for the database document types. The explicit
 * IJsonTypeInfoResolver.GetTypeInfo maps each requested Type to its Create_ method, and returns
 * null for any other type. Each Create_ method first lets a matching converter in the options take
 * over, and only otherwise builds collection or value metadata. Public typed properties fetch
 * their contract once through Options.GetTypeInfo and keep it in a backing field. The list writers
 * emit arrays by calling the per-element writers, and s_defaultOptions fixes naming, null and
 * strictness rules for Default.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Dorveto.Core.Data
{
    public sealed partial class DatabaseJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the contract for a read-only list of SourceRef against the options passed in,
        /// which need not be this context's own Options. A converter registered in
        /// options.Converters that accepts this exact list type replaces the collection metadata
        /// entirely. Only when no such converter exists is the array contract with its dedicated
        /// write handler built.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>> Create_IReadOnlyListSourceRef(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>> jsonTypeInfo;
            // On true, jsonTypeInfo already holds a value contract wrapping the registered
            // converter, so the whole collection block is skipped. On false, jsonTypeInfo is null
            // and must be assigned inside the block before the OriginatingResolver line runs.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>>
                {
                    // No factory for building the list is supplied here. SerializeHandler gives
                    // the contract a direct write routine that walks the list itself.
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSourceRefSerializeHandler
                };
                // The second type argument names the element type, SourceRef, which the collection
                // contract uses for its items.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>, global::Dorveto.Core.Data.SourceRef>(options, objectInfo);
                // Sets NumberHandling back to its default value, so this list contract adds no
                // number handling of its own beyond what the options specify.
                jsonTypeInfo.NumberHandling = default;
            }
            // Runs on both branches, so the contract records this context as its source even when
            // it wraps a user-registered converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes a SourceRef list as a JSON array, or writes JSON null when the list reference
        /// itself is null. Items are written in the list's enumeration order. An empty list still
        /// produces [], because the start and end tokens do not depend on the count.
        /// </summary>
        private void IReadOnlyListSourceRefSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>? value)
        {
            // Without this guard, the foreach below would throw NullReferenceException on a null
            // list instead of emitting null.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // For example, a list of two SourceRef items produces [ {…}, {…} ], with each object's
            // content decided by SourceRefSerializeHandler.
            writer.WriteStartArray();
            foreach (global::Dorveto.Core.Data.SourceRef element in value)
            {
                // Each item goes straight to SourceRefSerializeHandler, so this array writer
                // performs no per-item metadata lookup.
                SourceRefSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>> IReadOnlyListUpgradePath
        {
            // Caches the contract in _IReadOnlyListUpgradePath on first read and returns the
            // cached value afterwards. The lookup goes through Options, so an earlier resolver or
            // a registered converter there decides what is returned. The cast to the generic form
            // relies on the lookup yielding a contract for exactly this list type. There is no
            // lock, so concurrent first reads may each do the lookup, and the last assignment is
            // kept.
            get => _IReadOnlyListUpgradePath ?? (_IReadOnlyListUpgradePath = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>)));
        }

        /// <summary>
        /// Same shape as the SourceRef list contract, but for UpgradePath items. A converter
        /// accepting IReadOnlyList&lt;UpgradePath&gt; in options.Converters bypasses the array
        /// metadata.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>> Create_IReadOnlyListUpgradePath(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>> jsonTypeInfo;
            // When this returns false, the contract is built below; when true, the
            // converter-backed value contract is used as is.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>>
                {
                    // As for the other lists, no creator is given here and only the write path is
                    // wired in.
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListUpgradePathSerializeHandler
                };
                // UpgradePath is passed as the element type for the collection contract.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>, global::Dorveto.Core.Data.UpgradePath>(options, objectInfo);
                // Leaves number handling at its default value for this list contract.
                jsonTypeInfo.NumberHandling = default;
            }
            // Marks the returned contract, whichever branch produced it, as coming from this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Emits null for a null list, otherwise a JSON array of UpgradePath objects in enumeration
        /// order. An empty list gives [].
        /// </summary>
        private void IReadOnlyListUpgradePathSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>? value)
        {
            // This guard keeps the foreach from dereferencing a null list.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Start and end array tokens bracket the loop, so the array is well formed even when
            // the list has zero items.
            writer.WriteStartArray();
            foreach (global::Dorveto.Core.Data.UpgradePath element in value)
            {
                // Delegates each item to UpgradePathSerializeHandler.
                UpgradePathSerializeHandler(writer, element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> IReadOnlyListString
        {
            // Lazily resolves and stores the string-list contract through Options. Every read
            // after the first returns the stored instance.
            get => _IReadOnlyListString ?? (_IReadOnlyListString = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<string>)));
        }

        /// <summary>
        /// Builds the contract for IReadOnlyList&lt;string&gt;. Unlike the object lists, its writer
        /// needs no per-element handler, because strings are written directly.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> Create_IReadOnlyListString(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<string>> jsonTypeInfo;
            // A registered converter for IReadOnlyList<string> takes precedence over the array
            // metadata below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<string>>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<string>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>
                {
                    // Only serialization gets a dedicated routine here; no creator is supplied.
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListStringSerializeHandler
                };
                // string is named as the element type of the collection contract.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<string>, string>(options, objectInfo);
                // Number handling stays at its default value, which has no effect on string items
                // anyway.
                jsonTypeInfo.NumberHandling = default;
            }
            // Set after either branch so the contract's origin is this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes each string with Utf8JsonWriter.WriteStringValue, which escapes characters
        /// according to the writer's encoder. A null element inside the list is written as the JSON
        /// null literal, so ["a", null] round-trips in that form.
        /// </summary>
        private void IReadOnlyListStringSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<string>? value)
        {
            // A null list becomes JSON null rather than an empty array. Null and [] therefore stay
            // distinguishable in the output.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // An empty list yields [].
            writer.WriteStartArray();
            foreach (string element in value)
            {
                writer.WriteStringValue(element);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly> DateOnly
        {
            // Caches the DateOnly contract obtained from Options on first access.
            get => _DateOnly ?? (_DateOnly = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly>)Options.GetTypeInfo(typeof(global::System.DateOnly)));
        }

        /// <summary>
        /// Uses the built-in DateOnly converter, which writes dates as ISO 8601 calendar-date
        /// strings, unless options.Converters holds a converter that accepts DateOnly.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly> Create_DateOnly(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly> jsonTypeInfo;
            // The registered-converter check comes first, so a custom date format registered in
            // options overrides DateOnlyConverter.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateOnly>(options, out jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateOnly>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateOnlyConverter);
            }
            // The origin is recorded for both the custom and the built-in converter paths.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly?> NullableDateOnly
        {
            // Caches the DateOnly? contract on first read. DateOnly? is a distinct Type from
            // DateOnly, so it needs its own property and backing field.
            get => _NullableDateOnly ?? (_NullableDateOnly = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly?>)Options.GetTypeInfo(typeof(global::System.DateOnly?)));
        }
        /// <summary>
        /// Builds the DateOnly? contract either from a converter registered for DateOnly? itself or
        /// by wrapping the DateOnly converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly?> Create_NullableDateOnly(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateOnly?> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateOnly?>(options, out jsonTypeInfo))
            {
                // GetNullableConverter takes the DateOnly converter from these options and wraps
                // it. A null value is written as JSON null, and any other value is passed to the
                // inner converter. A custom DateOnly converter in options therefore also shapes
                // DateOnly? output.
                global::System.Text.Json.Serialization.JsonConverter<global::System.DateOnly?> valueConverter = (global::System.Text.Json.Serialization.JsonConverter<global::System.DateOnly?>)global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::System.DateOnly>(options);
                // A value contract is enough, because the wrapped converter handles the whole read
                // and write of the value.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateOnly?>(options, valueConverter);
            }
            // The origin is set whichever branch produced the contract.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32
        {
            // Caches the int contract on first access.
            get => _Int32 ?? (_Int32 = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int)));
        }

        /// <summary>
        /// Uses the built-in Int32Converter unless a converter in options.Converters accepts int.
        /// For example, a registered converter whose CanConvert returns true for int would replace
        /// Int32Converter here.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }
            // The origin is recorded on both paths.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String
        {
            // Caches the string contract on first access.
            get => _String ?? (_String = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string)));
        }

        /// <summary>
        /// Uses the built-in StringConverter unless options.Converters holds a converter that
        /// accepts string.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            // Either contract is stamped with this context as its origin.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Property names are encoded once, when the type initializes, so writers can reuse the
        /// encoded form instead of escaping the name text on every write. They are snake_case,
        /// consistent with the SnakeCaseLower policy in s_defaultOptions.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_id = global::System.Text.Json.JsonEncodedText.Encode("id");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_display_name = global::System.Text.Json.JsonEncodedText.Encode("display_name");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_family = global::System.Text.Json.JsonEncodedText.Encode("family");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_platform = global::System.Text.Json.JsonEncodedText.Encode("platform");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_interfaces = global::System.Text.Json.JsonEncodedText.Encode("interfaces");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_has_disk = global::System.Text.Json.JsonEncodedText.Encode("has_disk");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_default_switches = global::System.Text.Json.JsonEncodedText.Encode("default_switches");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_aliases = global::System.Text.Json.JsonEncodedText.Encode("aliases");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_note = global::System.Text.Json.JsonEncodedText.Encode("note");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_version = global::System.Text.Json.JsonEncodedText.Encode("version");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_build = global::System.Text.Json.JsonEncodedText.Encode("build");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_release_date = global::System.Text.Json.JsonEncodedText.Encode("release_date");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_supported_models = global::System.Text.Json.JsonEncodedText.Encode("supported_models");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_name = global::System.Text.Json.JsonEncodedText.Encode("name");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_members = global::System.Text.Json.JsonEncodedText.Encode("members");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_media = global::System.Text.Json.JsonEncodedText.Encode("media");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_speed = global::System.Text.Json.JsonEncodedText.Encode("speed");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_schema_version = global::System.Text.Json.JsonEncodedText.Encode("schema_version");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_models = global::System.Text.Json.JsonEncodedText.Encode("models");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_releases = global::System.Text.Json.JsonEncodedText.Encode("releases");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_value = global::System.Text.Json.JsonEncodedText.Encode("value");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_status = global::System.Text.Json.JsonEncodedText.Encode("status");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_sources = global::System.Text.Json.JsonEncodedText.Encode("sources");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_url = global::System.Text.Json.JsonEncodedText.Encode("url");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_title = global::System.Text.Json.JsonEncodedText.Encode("title");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_verified_on = global::System.Text.Json.JsonEncodedText.Encode("verified_on");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_kind = global::System.Text.Json.JsonEncodedText.Encode("kind");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_model = global::System.Text.Json.JsonEncodedText.Encode("model");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_from = global::System.Text.Json.JsonEncodedText.Encode("from");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_to = global::System.Text.Json.JsonEncodedText.Encode("to");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_steps = global::System.Text.Json.JsonEncodedText.Encode("steps");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_official_tool_url = global::System.Text.Json.JsonEncodedText.Encode("official_tool_url");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_paths = global::System.Text.Json.JsonEncodedText.Encode("paths");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_published_in_consultable_form = global::System.Text.Json.JsonEncodedText.Encode("published_in_consultable_form");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_upgrade_paths = global::System.Text.Json.JsonEncodedText.Encode("upgrade_paths");

        /// <summary>
        /// Baseline settings for this context. Default is built from a copy of these options, so
        /// changes made through Default.Options do not reach this instance.
        /// </summary>
        private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new global::System.Text.Json.JsonSerializerOptions()
        {
            // Reading rejects trailing commas and rejects JSON properties with no matching member
            // (JsonException), skips comments, and enforces nullable annotations and required
            // constructor parameters. Writing omits null-valued members, indents its output and
            // names members by lower snake case, so DisplayName becomes display_name.
            AllowTrailingCommas = false,
            DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            RespectNullableAnnotations = true,
            RespectRequiredConstructorParameters = true,
            PropertyNamingPolicy = global::System.Text.Json.JsonNamingPolicy.SnakeCaseLower,
            ReadCommentHandling = global::System.Text.Json.JsonCommentHandling.Skip,
            UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
            WriteIndented = true,
        };
        /// <summary>
        /// The default JsonSerializerContext associated with this serializer.
        /// </summary>
        public static global::Dorveto.Core.Data.DatabaseJsonContext Default { get; } = new global::Dorveto.Core.Data.DatabaseJsonContext(new global::System.Text.Json.JsonSerializerOptions(s_defaultOptions));
        /// <summary>
        /// The source-generated options associated with this context.
        /// </summary>
        protected override global::System.Text.Json.JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseJsonContext"/> class.
        /// </summary>
        public DatabaseJsonContext() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseJsonContext"/> class
        /// with the specified options.
        /// </summary>
        public DatabaseJsonContext(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Returns true, together with a value contract, when some converter in options.Converters
        /// accepts the type. Otherwise it returns false and leaves jsonTypeInfo null. Callers must
        /// replace that null before using the result, as every Create_ method here does.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            // A null result means no registered converter claims the type.
            global::System.Text.Json.Serialization.JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                // A value contract treats the type as opaque, so the converter alone reads and
                // writes it and no property or collection metadata is built.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            // The null-forgiving operator only silences the nullable warning; the value is null on
            // this path.
            jsonTypeInfo = null!;
            return false;
        }

        /// <summary>
        /// Scans options.Converters in registration order and returns the first converter whose
        /// CanConvert accepts the type. For example, with converters [A, B] where both accept
        /// string, A is used and B is ignored. Null entries are skipped.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter? results = options.Converters[i];
                if (results != null && results.CanConvert(type))
                {
                    // CanConvert was just checked in the condition, so the expansion is told not
                    // to check it again.
                    return ExpandConverter(type, results, options, validateCanConvert: false);
                }
            }

            // A null result makes the caller fall back to its built-in converter or metadata.
            return null;
        }

        /// <summary>
        /// Turns a converter into one usable for the given type. A factory is asked to produce the
        /// real converter, and any other converter is returned unchanged. Only one level of factory
        /// expansion is performed.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // The check runs only when the caller requests it, which is the default. A converter
            // that rejects the type causes an InvalidOperationException naming both the converter
            // and the type.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException(global::System.String.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            // Factories cannot read or write values themselves, so they must be replaced by the
            // converter they create for this exact type.
            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                // A factory that returns null, or returns another factory, makes this throw
                // InvalidOperationException naming the factory's type, rather than handing back
                // something unusable.
                if (converter is null or global::System.Text.Json.Serialization.JsonConverterFactory)
                    throw new global::System.InvalidOperationException(global::System.String.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
            }

            // Either the original non-factory converter or the factory's product is returned.
            return converter;
        }

        /// <summary>
        /// Gets the JsonTypeInfo for a given type.
        /// </summary>
        /// <param name="type">The type to get metadata about.</param>
        /// <returns>The metadata for the specified type, or <see langword="null" /> if the type isn't included in the context.</returns>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
        {
            // Looks the type up through Options.TryGetTypeInfo, so the options' resolver chain and
            // cache apply instead of calling the dispatch below directly. The boolean result is
            // ignored, because info is null whenever the lookup fails. An unsupported type
            // therefore yields null rather than an exception.
            Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? info);
            // The result is null when the type is not resolvable through these options.
            return info;
        }

        /// <summary>
        /// Gets the JsonTypeInfo for a given type.
        /// </summary>
        /// <param name="type">The type to get metadata about.</param>
        /// <param name="options">The JsonSerializerOptions instance to resolve metadata for.</param>
        /// <returns>The metadata for the specified type, or <see langword="null" /> if the type isn't included in the context.</returns>
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            // Matches the requested Type by exact equality and builds its contract from the
            // options passed in. Derived types and other collection types do not match;
            // List<string>, for example, falls through to null. Each branch tests a distinct Type,
            // so at most one can match and the order of the checks does not change the result.
            // Every call builds a new contract, and any caching is left to the options.
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            // typeof(bool?) differs from typeof(bool), so each nullable value type has its own
            // branch and contract.
            if (type == typeof(bool?))
            {
                return Create_NullableBoolean(options);
            }

            // Each document and entity type gets its own branch. A type missing from this chain
            // has no metadata from this context.
            if (type == typeof(global::Dorveto.Core.Data.FortiGateModel))
            {
                return Create_FortiGateModel(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.FortiOsRelease))
            {
                return Create_FortiOsRelease(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.HardwareSwitchInfo))
            {
                return Create_HardwareSwitchInfo(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.InterfaceInfo))
            {
                return Create_InterfaceInfo(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.ModelsDocument))
            {
                return Create_ModelsDocument(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.ReleasesDocument))
            {
                return Create_ReleasesDocument(options);
            }

            // Each closed form of Sourced<T> is a separate Type, so every T used by the documents
            // needs its own branch. Sourced<int>, for example, has none and returns null.
            if (type == typeof(global::Dorveto.Core.Data.Sourced<bool?>))
            {
                return Create_SourcedNullableBoolean(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>>))
            {
                return Create_SourcedIReadOnlyListHardwareSwitchInfo(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>>))
            {
                return Create_SourcedIReadOnlyListInterfaceInfo(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.Sourced<global::System.Collections.Generic.IReadOnlyList<string>>))
            {
                return Create_SourcedIReadOnlyListString(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.Sourced<global::System.DateOnly?>))
            {
                return Create_SourcedNullableDateOnly(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.Sourced<string>))
            {
                return Create_SourcedString(options);
            }

            // The enum and its nullable form are matched separately, like bool and bool?.
            if (type == typeof(global::Dorveto.Core.Data.SourceKind))
            {
                return Create_SourceKind(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.SourceKind?))
            {
                return Create_NullableSourceKind(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.SourceRef))
            {
                return Create_SourceRef(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.UpgradePath))
            {
                return Create_UpgradePath(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.UpgradePathInfo))
            {
                return Create_UpgradePathInfo(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.UpgradePathsDocument))
            {
                return Create_UpgradePathsDocument(options);
            }

            if (type == typeof(global::Dorveto.Core.Data.VerificationStatus))
            {
                return Create_VerificationStatus(options);
            }

            // Only the IReadOnlyList<T> interface types are matched. Concrete list types are not
            // covered by these branches.
            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.FortiGateModel>))
            {
                return Create_IReadOnlyListFortiGateModel(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.FortiOsRelease>))
            {
                return Create_IReadOnlyListFortiOsRelease(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.HardwareSwitchInfo>))
            {
                return Create_IReadOnlyListHardwareSwitchInfo(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.InterfaceInfo>))
            {
                return Create_IReadOnlyListInterfaceInfo(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.SourceRef>))
            {
                return Create_IReadOnlyListSourceRef(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Dorveto.Core.Data.UpgradePath>))
            {
                return Create_IReadOnlyListUpgradePath(options);
            }

            // The string list is matched on its own, apart from Sourced<IReadOnlyList<string>>,
            // which has a separate branch above.
            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<string>))
            {
                return Create_IReadOnlyListString(options);
            }

            // DateOnly and DateOnly? resolve to different contracts. The nullable one wraps the
            // converter for the plain one.
            if (type == typeof(global::System.DateOnly))
            {
                return Create_DateOnly(options);
            }

            if (type == typeof(global::System.DateOnly?))
            {
                return Create_NullableDateOnly(options);
            }

            // int and string are included as standalone types, so they can be resolved directly by
            // type as well.
            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            // No match means this context has no metadata for the type. In a combined resolver
            // chain, a null return lets the next resolver try.
            return null;
        }
    }
}
