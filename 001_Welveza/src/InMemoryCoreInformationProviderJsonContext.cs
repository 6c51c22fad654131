using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;

namespace Welveza
{
    /// <inheritdoc/>
    [JsonSerializable(typeof(InMemoryCoreInformationProvider))]
    [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<bool>? _Boolean;
        private JsonTypeInfo<char>? _Char;
        private JsonTypeInfo<double>? _Double;
        private JsonTypeInfo<Welveza.Biochemistry.IModificationType>? _IModificationType;
        private JsonTypeInfo<Welveza.Biochemistry.Modification>? _Modification;
        private JsonTypeInfo<Welveza.Biochemistry.Modification[]>? _ModificationArray;
        private JsonTypeInfo<Welveza.Biochemistry.Modification[][]>? _ModificationArrayArray;
        private JsonTypeInfo<Welveza.Biochemistry.ModificationGroup>? _ModificationGroup;
        private JsonTypeInfo<Welveza.Biochemistry.ModificationGroup[]>? _ModificationGroupArray;
        private JsonTypeInfo<Welveza.Biochemistry.ModificationSet>? _ModificationSet;
        private JsonTypeInfo<Welveza.Biochemistry.ModificationSet[]>? _ModificationSetArray;
        private JsonTypeInfo<Welveza.Biochemistry.ModificationType>? _ModificationType;
        private JsonTypeInfo<Welveza.Digestion.CleavageInhibitor>? _CleavageInhibitor;
        private JsonTypeInfo<Welveza.Digestion.CleavageRule>? _CleavageRule;
        private JsonTypeInfo<Welveza.Digestion.CleavageRule[]>? _CleavageRuleArray;
        private JsonTypeInfo<Welveza.Digestion.EnzymeCut>? _EnzymeCut;
        private JsonTypeInfo<Welveza.ElementForJson>? _ElementForJson;
        private JsonTypeInfo<Welveza.ElementForJson[]>? _ElementForJsonArray;
        private JsonTypeInfo<Welveza.InMemoryCoreInformationProvider>? _InMemoryCoreInformationProvider;
        private JsonTypeInfo<Welveza.IonPair>? _IonPair;
        private JsonTypeInfo<Welveza.IsotopeForJson>? _IsotopeForJson;
        private JsonTypeInfo<Welveza.IsotopeForJson[]>? _IsotopeForJsonArray;
        private JsonTypeInfo<Welveza.MassSpectrometry.FragmentationMethod>? _FragmentationMethod;
        private JsonTypeInfo<Welveza.MassSpectrometry.IonType>? _IonType;
        private JsonTypeInfo<Welveza.MassSpectrometry.IonType[]>? _IonTypeArray;
        private JsonTypeInfo<Welveza.Residue>? _Residue;
        private JsonTypeInfo<Welveza.Residue[]>? _ResidueArray;
        private JsonTypeInfo<Welveza.Tools.MassPair>? _MassPair;
        private JsonTypeInfo<System.Collections.Generic.Dictionary<string, Welveza.MassSpectrometry.FragmentationMethod>>? _DictionaryStringFragmentationMethod;
        private JsonTypeInfo<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Welveza.MassSpectrometry.IonType>>>? _DictionaryStringListIonType;
        private JsonTypeInfo<System.Collections.Generic.ICollection<char>>? _ICollectionChar;
        private JsonTypeInfo<System.Collections.Generic.ICollection<Welveza.Digestion.CleavageInhibitor>>? _ICollectionCleavageInhibitor;
        private JsonTypeInfo<System.Collections.Generic.ICollection<Welveza.Digestion.EnzymeCut>>? _ICollectionEnzymeCut;
        private JsonTypeInfo<System.Collections.Generic.List<Welveza.MassSpectrometry.IonType>>? _ListIonType;
        private JsonTypeInfo<TopDownProteomics.Biochemistry.ModificationTerminalSpecificity>? _ModificationTerminalSpecificity;
        private JsonTypeInfo<TopDownProteomics.Proteomics.Terminus>? _Terminus;
        private JsonTypeInfo<int>? _Int32;
        private JsonTypeInfo<string>? _String;
        /// <summary>
        /// Instance of <see cref="System.Reflection.BindingFlags"/> used for reflection-based serialization contracts.
        /// </summary>
        private const System.Reflection.BindingFlags InstanceMemberBindingFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;

        /// <summary>
        /// The associated <see cref="System.Text.Json.Serialization.Metadata.JsonTypeInfo"/> for <see cref="bool"/>.
        /// </summary>
        public JsonTypeInfo<bool> Boolean => _Boolean ??= (JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));
        private JsonTypeInfo<bool> Create_Boolean(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool>(options, JsonMetadataServices.BooleanConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// The associated <see cref="System.Text.Json.Serialization.Metadata.JsonTypeInfo"/> for <see cref="char"/>.
        /// </summary>
        public JsonTypeInfo<char> Char => _Char ??= (JsonTypeInfo<char>)Options.GetTypeInfo(typeof(char));
        private JsonTypeInfo<char> Create_Char(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<char>(options, out JsonTypeInfo<char> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<char>(options, JsonMetadataServices.CharConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// The associated <see cref="System.Text.Json.Serialization.Metadata.JsonTypeInfo"/> for <see cref="double"/>.
        /// </summary>
        public JsonTypeInfo<double> Double => _Double ??= (JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double));
        private JsonTypeInfo<double> Create_Double(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out JsonTypeInfo<double> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<double>(options, JsonMetadataServices.DoubleConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// The associated <see cref="System.Text.Json.Serialization.Metadata.JsonTypeInfo"/> for <see cref="Welveza.Biochemistry.IModificationType"/>.
        /// </summary>
        public JsonTypeInfo<Welveza.Biochemistry.IModificationType> IModificationType => _IModificationType ??= (JsonTypeInfo<Welveza.Biochemistry.IModificationType>)Options.GetTypeInfo(typeof(Welveza.Biochemistry.IModificationType));
        private JsonTypeInfo<global::Welveza.Biochemistry.IModificationType> Create_IModificationType(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.IModificationType>(options, out JsonTypeInfo<global::Welveza.Biochemistry.IModificationType> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Welveza.Biochemistry.IModificationType>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => IModificationTypePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = null,
                    SerializeHandler = IModificationTypeSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] IModificationTypePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[3];
            {
                var info = new JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = true,
                    DeclaringType = typeof(global::Welveza.Biochemistry.IModificationType),
                    Converter = null,
                    Getter = static obj => ((global::Welveza.Biochemistry.IModificationType)obj).Id,
                    Setter = null,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Id",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.IModificationType).GetProperty("Id", InstanceMemberBindingFlags, null, typeof(int), System.Array.Empty<Type>(), null),
                };
                properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info);
                var info2 = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = true,
                    DeclaringType = typeof(global::Welveza.Biochemistry.IModificationType),
                    Converter = null,
                    Getter = static obj => ((global::Welveza.Biochemistry.IModificationType)obj).Color,
                    Setter = null,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Color",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.IModificationType).GetProperty("Color", InstanceMemberBindingFlags, null, typeof(string), System.Array.Empty<Type>(), null),
                };
                properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
                properties[1].IsGetNullable = false;
                var info3 = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = true,
                    DeclaringType = typeof(global::Welveza.IHasName),
                    Converter = null,
                    Getter = static obj => ((global::Welveza.IHasName)obj).Name,
                    Setter = null,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Name",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Welveza.IHasName).GetProperty("Name", InstanceMemberBindingFlags, null, typeof(string), System.Array.Empty<Type>(), null),
                };
                properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
                properties[2].IsGetNullable = false;
            }
            return properties;
        }
        private void IModificationTypeSerializeHandler(Utf8JsonWriter writer, global::Welveza.Biochemistry.IModificationType? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_Id, value.Id);
            writer.WriteString(PropName_Color, value.Color);
            writer.WriteString(PropName_Name, ((global::Welveza.IHasName)value).Name);
            writer.WriteEndObject();
        }
        /// <summary>
        /// The associated <see cref="System.Text.Json.Serialization.Metadata.JsonTypeInfo"/> for <see cref="Welveza.Biochemistry.Modification"/>.
        /// </summary>
        public JsonTypeInfo<Welveza.Biochemistry.Modification> Modification => _Modification ??= (JsonTypeInfo<Welveza.Biochemistry.Modification>)Options.GetTypeInfo(typeof(Welveza.Biochemistry.Modification));
        private JsonTypeInfo<global::Welveza.Biochemistry.Modification> Create_Modification(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.Modification>(options, out JsonTypeInfo<global::Welveza.Biochemistry.Modification> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Welveza.Biochemistry.Modification>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = args => new global::Welveza.Biochemistry.Modification((string)args[0], (int)args[1], (string)args[2], (string)args[3], (double)args[4], (double)args[5], (global::System.Collections.Generic.ICollection<char>)args[6], (global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity)args[7], (global::Welveza.Biochemistry.ModificationType)args[8]),
                    PropertyMetadataInitializer = _ => ModificationPropInit(options),
                    ConstructorParameterMetadataInitializer = ModificationCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.Modification).GetConstructor(InstanceMemberBindingFlags, null, new Type[] { typeof(string), typeof(int), typeof(string), typeof(string), typeof(double), typeof(double), typeof(global::System.Collections.Generic.ICollection<char>), typeof(global::TopDownProteomics.Biochemistry.ModificationTerminalSpecificity), typeof(global::Welveza.Biochemistry.ModificationType) }, null),
                    SerializeHandler = ModificationSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
