/*
 * Supplies System.Text.Json metadata for the Welveza data model: modifications, cleavage rules,
 * elements, isotopes, ion types, fragmentation methods and the in-memory provider. When the
 * options need metadata for a type, they call the explicit resolver method, which matches the
 * exact type and calls the matching Create_ method. Each Create_ method first looks for a
 * converter registered on the options and otherwise builds collection or value metadata, then
 * records this context as the originating resolver. Typed properties such as ListIonType get that
 * metadata once through Options and keep it. Collection handlers write JSON arrays directly,
 * passing each element to the element type's own handler.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8765 // Nullability of type of parameter doesn't match overridden member (possibly because of nullability attributes).
#nullable disable annotations // Nullability info is contained in the target type as well as the annotations JSON file.

namespace Welveza
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    internal partial class InMemoryCoreInformationProviderJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Shared blank options instance. GeneratedSerializerOptions exposes it, and Default is
        /// built from a copy of it, so Default's options can be bound to that context without
        /// changing this shared instance.
        /// </summary>
        private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new global::System.Text.Json.JsonSerializerOptions();

        /// <summary>
        /// Process-wide instance for callers that don't need custom options. Because it copies
        /// s_defaultOptions, any converters or settings it has are just the library defaults.
        /// </summary>
        public static global::Welveza.InMemoryCoreInformationProviderJsonContext Default { get; } = new global::Welveza.InMemoryCoreInformationProviderJsonContext(new global::System.Text.Json.JsonSerializerOptions(s_defaultOptions));

        /// <summary>
        /// Builds metadata for ICollection&lt;EnzymeCut&gt;. If the options hold a converter that
        /// can handle ICollection&lt;EnzymeCut&gt;, that converter wins and the collection-specific
        /// setup below is skipped.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut>> Create_ICollectionEnzymeCut(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut>> jsonTypeInfo))
            {
                // ObjectCreator is null because an interface type cannot be constructed directly.
                // SerializeHandler lets writes go through ICollectionEnzymeCutSerializeHandler
                // instead of the general collection converter.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut>>()
                {
                    ObjectCreator = null,
                    SerializeHandler = ICollectionEnzymeCutSerializeHandler
                };

                // CreateICollectionInfo takes the element type separately, so EnzymeCut metadata
                // is looked up from the same options when elements are read or written.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateICollectionInfo<global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut>, global::Welveza.Digestion.EnzymeCut>(options, objectInfo);
                // Null here means the collection sets no number handling of its own and relies on
                // what the options define.
                jsonTypeInfo.NumberHandling = null;
            }
            // Runs on both branches, so even a user-converter result is marked as coming from this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes the collection straight to the writer. A null collection becomes the JSON literal
        /// null, and an empty one becomes []. Two cuts give [cut1,cut2], each written by
        /// EnzymeCutSerializeHandler.
        /// </summary>
        private void ICollectionEnzymeCutSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            // ICollection<T> has no indexer, so the elements are walked with an enumerator, in the
            // order that enumerator yields.
            foreach (global::Welveza.Digestion.EnzymeCut valueElement in value)
            {
                // Each element goes through the EnzymeCut handler, so a change to how a single cut
                // is written also changes every collection of cuts.
                EnzymeCutSerializeHandler(writer, valueElement);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Fetches List&lt;IonType&gt; metadata through Options on first use and keeps it in the
        /// backing field. Later reads skip the options lookup. The cast holds because the resolver
        /// returns Create_ListIonType's typed result for this exact type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>> ListIonType
        {
            get => _ListIonType ?? (_ListIonType = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>)));
        }

        /// <summary>
        /// Same pattern as Create_ICollectionEnzymeCut, except that a concrete List can be created.
        /// This means JSON arrays can be read back into a new List&lt;IonType&gt;.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>> Create_ListIonType(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>>()
                {
                    // Static lambda with no captures. The reader calls it to get an empty list
                    // before adding each parsed element.
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>(),
                    SerializeHandler = ListIonTypeSerializeHandler
                };

                // CreateListInfo takes the element type separately, so IonType metadata comes from
                // the same options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>, global::Welveza.MassSpectrometry.IonType>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Same shape as the ICollection handler: null becomes null and an empty list becomes [].
        /// Elements are written in index order 0..Count-1, each through IonTypeSerializeHandler.
        /// </summary>
        private void ListIonTypeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            // Indexing by position avoids an enumerator. The list's Count is read on each pass, so
            // a list changed during the write would show up here.
            for (int i = 0; i < value.Count; i++)
            {
                IonTypeSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached metadata for the ModificationTerminalSpecificity enum, filled on first access in
        /// the same way as ListIonType.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity> ModificationTerminalSpecificity
        {
            get => _ModificationTerminalSpecificity ?? (_ModificationTerminalSpecificity = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity>)Options.GetTypeInfo(typeof(global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity)));
        }

        /// <summary>
        /// Enum metadata. A matching converter on the options, such as a string enum converter,
        /// replaces the library's default enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity> Create_ModificationTerminalSpecificity(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity> jsonTypeInfo))
            {
                // GetEnumConverter gives the library's standard enum handling for these options.
                // With no converter registered in Options.Converters, the value is handled through
                // this default converter.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for the Terminus enum, filled on first access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Proteomics.Terminus> Terminus
        {
            get => _Terminus ?? (_Terminus = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Proteomics.Terminus>)Options.GetTypeInfo(typeof(global::TopDownProteomics.Proteomics.Terminus)));
        }

        /// <summary>
        /// Same as Create_ModificationTerminalSpecificity, for Terminus.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Proteomics.Terminus> Create_Terminus(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDownProteomics.Proteomics.Terminus>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDownProteomics.Proteomics.Terminus> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::TopDownProteomics.Proteomics.Terminus>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::TopDownProteomics.Proteomics.Terminus>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached int metadata. Other types' int-valued properties can resolve through the same
        /// options entry.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32
        {
            get => _Int32 ?? (_Int32 = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int)));
        }

        /// <summary>
        /// int uses the library's built-in Int32Converter unless the options register a converter
        /// that claims int.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached string metadata, filled on first access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String
        {
            get => _String ?? (_String = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string)));
        }

        /// <summary>
        /// string uses the library's built-in StringConverter unless a registered converter claims
        /// string.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The options this context describes itself as built for, which here is the shared blank
        /// instance.
        /// </summary>
        protected override global::System.Text.Json.JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Parameterless constructor, which passes null options to the base instead of supplying
        /// its own.
        /// </summary>
        public InMemoryCoreInformationProviderJsonContext() : base(null)
        {
        }

        /// <summary>
        /// Lets callers supply their own options, for example with extra converters. Those
        /// converters are then picked up by every Create_ method through
        /// TryGetTypeInfoForRuntimeCustomConverter.
        /// </summary>
        public InMemoryCoreInformationProviderJsonContext(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Returns the first converter in Options.Converters that reports it can convert the type,
        /// turned into a concrete converter, or null when none matches. Registration order decides
        /// the winner: if two converters both accept Terminus, the one added first is used.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter? converter = options.Converters[i];
                // Null entries in the converter list are skipped, not treated as a failure.
                if (converter != null && converter.CanConvert(type))
                {
                    // CanConvert was just checked, so ExpandConverter is told not to check it
                    // again. It only needs to turn a factory into a concrete converter.
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        /// <summary>
        /// Used by every Create_ method. It returns true, with value metadata wrapping the user's
        /// converter, when one applies. Otherwise it returns false with null, and the caller builds
        /// the default metadata. A custom converter always produces value metadata, even for
        /// collection types, so the converter handles the whole value itself.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            global::System.Text.Json.Serialization.JsonConverter converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            jsonTypeInfo = null;
            return false;
        }

        /// <summary>
        /// Turns a converter into a concrete converter for the type. A plain converter comes back
        /// unchanged. A factory is asked to create one, and the call fails if the factory returns
        /// null or another factory, because neither can read or write values.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // With validateCanConvert true, a converter that rejects the type stops the call with
            // InvalidOperationException before any factory work.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            // Only a factory needs expanding. A plain JsonConverter skips this block.
            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                if (converter is null || converter is global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    throw new global::System.InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            // Here the converter is never a factory. It is the original plain converter or the
            // factory's concrete result.
            return converter;
        }

        /// <inheritdoc/>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
        {
            // Public lookup that goes through the options instead of the resolver directly. This
            // lets the options reuse metadata they already built. A type the resolver does not
            // know comes back as null instead of raising an exception.
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? typeInfo;
            Options.TryGetTypeInfo(type, out typeInfo);
            return typeInfo;
        }

        /// <inheritdoc/>
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            // Resolver entry point called with the options being configured. Each branch compares
            // the exact Type, so subclasses, other collection shapes and nullable forms fall
            // through. For example, a List<Modification> is not matched by the Modification[]
            // branch. Each match builds fresh metadata for the given options, which are not
            // necessarily this context's Options.
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(char))
            {
                return Create_Char(options);
            }

            if (type == typeof(double))
            {
                return Create_Double(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.IModificationType))
            {
                return Create_IModificationType(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.Modification))
            {
                return Create_Modification(options);
            }

            // Arrays and nested arrays each need their own metadata. Modification, Modification[]
            // and Modification[][] are three separate entries.
            if (type == typeof(global::Welveza.Biochemistry.Modification[]))
            {
                return Create_ModificationArray(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.Modification[][]))
            {
                return Create_ModificationArrayArray(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.ModificationGroup))
            {
                return Create_ModificationGroup(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.ModificationGroup[]))
            {
                return Create_ModificationGroupArray(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.ModificationSet))
            {
                return Create_ModificationSet(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.ModificationSet[]))
            {
                return Create_ModificationSetArray(options);
            }

            if (type == typeof(global::Welveza.Biochemistry.ModificationType))
            {
                return Create_ModificationType(options);
            }

            if (type == typeof(global::Welveza.Digestion.CleavageInhibitor))
            {
                return Create_CleavageInhibitor(options);
            }

            if (type == typeof(global::Welveza.Digestion.CleavageRule))
            {
                return Create_CleavageRule(options);
            }

            if (type == typeof(global::Welveza.Digestion.CleavageRule[]))
            {
                return Create_CleavageRuleArray(options);
            }

            if (type == typeof(global::Welveza.Digestion.EnzymeCut))
            {
                return Create_EnzymeCut(options);
            }

            if (type == typeof(global::Welveza.ElementForJson))
            {
                return Create_ElementForJson(options);
            }

            if (type == typeof(global::Welveza.ElementForJson[]))
            {
                return Create_ElementForJsonArray(options);
            }

            if (type == typeof(global::Welveza.InMemoryCoreInformationProvider))
            {
                return Create_InMemoryCoreInformationProvider(options);
            }

            if (type == typeof(global::Welveza.IonPair))
            {
                return Create_IonPair(options);
            }

            if (type == typeof(global::Welveza.IsotopeForJson))
            {
                return Create_IsotopeForJson(options);
            }

            if (type == typeof(global::Welveza.IsotopeForJson[]))
            {
                return Create_IsotopeForJsonArray(options);
            }

            if (type == typeof(global::Welveza.MassSpectrometry.FragmentationMethod))
            {
                return Create_FragmentationMethod(options);
            }

            if (type == typeof(global::Welveza.MassSpectrometry.IonType))
            {
                return Create_IonType(options);
            }

            if (type == typeof(global::Welveza.MassSpectrometry.IonType[]))
            {
                return Create_IonTypeArray(options);
            }

            if (type == typeof(global::Welveza.Residue))
            {
                return Create_Residue(options);
            }

            if (type == typeof(global::Welveza.Residue[]))
            {
                return Create_ResidueArray(options);
            }

            if (type == typeof(global::Welveza.Tools.MassPair))
            {
                return Create_MassPair(options);
            }

            // Dictionary types are matched by their full generic signature. A Dictionary with
            // different key or value types gets no metadata here.
            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::Welveza.MassSpectrometry.FragmentationMethod>))
            {
                return Create_DictionaryStringFragmentationMethod(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>>))
            {
                return Create_DictionaryStringListIonType(options);
            }

            // ICollection<char> is resolved as its own entry, separate from the char branch.
            if (type == typeof(global::System.Collections.Generic.ICollection<char>))
            {
                return Create_ICollectionChar(options);
            }

            if (type == typeof(global::System.Collections.Generic.ICollection<global::Welveza.Digestion.CleavageInhibitor>))
            {
                return Create_ICollectionCleavageInhibitor(options);
            }

            if (type == typeof(global::System.Collections.Generic.ICollection<global::Welveza.Digestion.EnzymeCut>))
            {
                return Create_ICollectionEnzymeCut(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Welveza.MassSpectrometry.IonType>))
            {
                return Create_ListIonType(options);
            }

            if (type == typeof(global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity))
            {
                return Create_ModificationTerminalSpecificity(options);
            }

            if (type == typeof(global::TopDownProteomics.Proteomics.Terminus))
            {
                return Create_Terminus(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            // Returns null for any type not listed above. Callers see that this context has no
            // metadata for it, and serialization of such a type depends on whatever other
            // resolvers the options chain in.
            return null;
        }
        /// <summary>
        /// The JSON property names below are escaped and UTF-8 encoded once, when the class is
        /// first initialized. A writer given one of these JsonEncodedText values can emit the name
        /// without escaping it on each call. Each name matches its field suffix exactly, with no
        /// naming policy applied.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Id = global::System.Text.Json.JsonEncodedText.Encode("Id");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Color = global::System.Text.Json.JsonEncodedText.Encode("Color");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Name = global::System.Text.Json.JsonEncodedText.Encode("Name");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModType = global::System.Text.Json.JsonEncodedText.Encode("ModType");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationType = global::System.Text.Json.JsonEncodedText.Encode("ModificationType");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationSetId = global::System.Text.Json.JsonEncodedText.Encode("ModificationSetId");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationId = global::System.Text.Json.JsonEncodedText.Encode("ModificationId");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Formula = global::System.Text.Json.JsonEncodedText.Encode("Formula");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MonoisotopicMass = global::System.Text.Json.JsonEncodedText.Encode("MonoisotopicMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AverageMass = global::System.Text.Json.JsonEncodedText.Encode("AverageMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AllowedResidueSymbols = global::System.Text.Json.JsonEncodedText.Encode("AllowedResidueSymbols");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AllowedTermini = global::System.Text.Json.JsonEncodedText.Encode("AllowedTermini");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsSystemRole = global::System.Text.Json.JsonEncodedText.Encode("IsSystemRole");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Description = global::System.Text.Json.JsonEncodedText.Encode("Description");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_HomeUrl = global::System.Text.Json.JsonEncodedText.Encode("HomeUrl");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationUrl = global::System.Text.Json.JsonEncodedText.Encode("ModificationUrl");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_InhibitingSequence = global::System.Text.Json.JsonEncodedText.Encode("InhibitingSequence");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Terminus = global::System.Text.Json.JsonEncodedText.Encode("Terminus");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Title = global::System.Text.Json.JsonEncodedText.Encode("Title");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_EnzymeCuts = global::System.Text.Json.JsonEncodedText.Encode("EnzymeCuts");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CleavageInhibitors = global::System.Text.Json.JsonEncodedText.Encode("CleavageInhibitors");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MatchSequence = global::System.Text.Json.JsonEncodedText.Encode("MatchSequence");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Location = global::System.Text.Json.JsonEncodedText.Encode("Location");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AtomicNumber = global::System.Text.Json.JsonEncodedText.Encode("AtomicNumber");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Symbol = global::System.Text.Json.JsonEncodedText.Encode("Symbol");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsotopesForJson = global::System.Text.Json.JsonEncodedText.Encode("IsotopesForJson");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AminoAcids = global::System.Text.Json.JsonEncodedText.Encode("AminoAcids");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Elements = global::System.Text.Json.JsonEncodedText.Encode("Elements");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AllModifications = global::System.Text.Json.JsonEncodedText.Encode("AllModifications");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationGroups = global::System.Text.Json.JsonEncodedText.Encode("ModificationGroups");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationsByGroup = global::System.Text.Json.JsonEncodedText.Encode("ModificationsByGroup");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ModificationSets = global::System.Text.Json.JsonEncodedText.Encode("ModificationSets");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IonTypes = global::System.Text.Json.JsonEncodedText.Encode("IonTypes");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FragmentationMethods = global::System.Text.Json.JsonEncodedText.Encode("FragmentationMethods");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IonTypesMap = global::System.Text.Json.JsonEncodedText.Encode("IonTypesMap");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CleavageRules = global::System.Text.Json.JsonEncodedText.Encode("CleavageRules");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ElectronMass = global::System.Text.Json.JsonEncodedText.Encode("ElectronMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsotopeDifferenceMass = global::System.Text.Json.JsonEncodedText.Encode("IsotopeDifferenceMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_NeutronMass = global::System.Text.Json.JsonEncodedText.Encode("NeutronMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ProtonMass = global::System.Text.Json.JsonEncodedText.Encode("ProtonMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_HydrogenMass = global::System.Text.Json.JsonEncodedText.Encode("HydrogenMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_WaterMass = global::System.Text.Json.JsonEncodedText.Encode("WaterMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AtomicMass = global::System.Text.Json.JsonEncodedText.Encode("AtomicMass");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_NeutronCount = global::System.Text.Json.JsonEncodedText.Encode("NeutronCount");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RelativeAbundance = global::System.Text.Json.JsonEncodedText.Encode("RelativeAbundance");
        /// <summary>
        /// Stored in the exact casing shown. A naming policy set on the options does not change
        /// these pre-encoded names.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PsiControlledVocabulary = global::System.Text.Json.JsonEncodedText.Encode("PsiControlledVocabulary");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShortName = global::System.Text.Json.JsonEncodedText.Encode("ShortName");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IonPair = global::System.Text.Json.JsonEncodedText.Encode("IonPair");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MonoisotopicShift = global::System.Text.Json.JsonEncodedText.Encode("MonoisotopicShift");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AverageShift = global::System.Text.Json.JsonEncodedText.Encode("AverageShift");
        /// <summary>
        /// The four formula names are kept as separate fields, so each formula property appears
        /// under its own JSON key.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BaseAdditionFormula = global::System.Text.Json.JsonEncodedText.Encode("BaseAdditionFormula");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BaseSubtractFormula = global::System.Text.Json.JsonEncodedText.Encode("BaseSubtractFormula");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CustomAdditionFormula = global::System.Text.Json.JsonEncodedText.Encode("CustomAdditionFormula");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CustomSubtractFormula = global::System.Text.Json.JsonEncodedText.Encode("CustomSubtractFormula");
    }
}
