/*
 * Supplies System.Text.Json metadata and direct writers for part of the types this context
 * handles: the in-memory core information provider, the IonPair enum, isotope records and arrays
 * of them, and fragmentation methods. Each public JsonTypeInfo property asks Options for the
 * type's metadata once and caches it in a backing field. The Create_ methods build that metadata,
 * first letting a converter registered in the options win and otherwise describing the type as an
 * enum value, an array or a constructor-built object. Serialize handlers write JSON straight to a
 * Utf8JsonWriter using the cached PropName_ names, and hand nested members to sibling handlers so
 * a whole provider is written in one pass.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.MassSpectrometry;
using Welveza.Tools;

namespace Welveza
{
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes the provider as one JSON object whose sixteen properties always appear in this
        /// fixed order, whatever their values. Collection and dictionary members go to their own
        /// handlers, the four scalar masses are written inline, and the two MassPair members go
        /// through MassPairSerializeHandler. The property set matches the sixteen constructor
        /// parameters described below, so the JSON this writes carries every value the constructor
        /// needs to rebuild the provider.
        /// </summary>
        private void InMemoryCoreInformationProviderSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, InMemoryCoreInformationProvider? value)
        {
            // A null provider becomes the JSON literal null rather than an object. Without this
            // check the first member access below would throw, and the caller's property or array
            // slot would be left without a value.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            // Every member is written even when its value is empty or null, so readers see the
            // same property set each time; a null member's handler decides what lands in its slot.
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_AminoAcids);
            ResidueArraySerializeHandler(writer, value.AminoAcids);
            writer.WritePropertyName(PropName_Elements);
            ElementForJsonArraySerializeHandler(writer, value.Elements);
            writer.WritePropertyName(PropName_AllModifications);
            ModificationArraySerializeHandler(writer, value.AllModifications);
            writer.WritePropertyName(PropName_ModificationGroups);
            ModificationGroupArraySerializeHandler(writer, value.ModificationGroups);
            writer.WritePropertyName(PropName_ModificationsByGroup);
            ModificationArrayArraySerializeHandler(writer, value.ModificationsByGroup);
            writer.WritePropertyName(PropName_ModificationSets);
            ModificationSetArraySerializeHandler(writer, value.ModificationSets);
            writer.WritePropertyName(PropName_IonTypes);
            IonTypeArraySerializeHandler(writer, value.IonTypes);
            writer.WritePropertyName(PropName_FragmentationMethods);
            DictionaryStringFragmentationMethodSerializeHandler(writer, value.FragmentationMethods);
            writer.WritePropertyName(PropName_IonTypesMap);
            DictionaryStringListIonTypeSerializeHandler(writer, value.IonTypesMap);
            writer.WritePropertyName(PropName_CleavageRules);
            CleavageRuleArraySerializeHandler(writer, value.CleavageRules);
            // The four double masses are plain numbers with no custom handling, so they are
            // written directly. Utf8JsonWriter rejects NaN and infinity here, so a provider
            // holding a non-finite mass cannot be serialized through this path.
            writer.WriteNumber(PropName_ElectronMass, value.ElectronMass);
            writer.WriteNumber(PropName_IsotopeDifferenceMass, value.IsotopeDifferenceMass);
            writer.WriteNumber(PropName_NeutronMass, value.NeutronMass);
            writer.WriteNumber(PropName_ProtonMass, value.ProtonMass);
            // Hydrogen and water masses are MassPair values rather than single doubles, so each
            // becomes a nested JSON value through the shared MassPair handler instead of a number.
            writer.WritePropertyName(PropName_HydrogenMass);
            MassPairSerializeHandler(writer, value.HydrogenMass);
            writer.WritePropertyName(PropName_WaterMass);
            MassPairSerializeHandler(writer, value.WaterMass);
            // Closing the object here balances the WriteStartObject above; any member added later
            // has to be written before this call.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the provider's sixteen constructor parameters for deserialization. Position
        /// must equal the parameter's place in the constructor's signature, because the serializer
        /// fills an argument array by these positions and the constructor creator reads it by
        /// index. System.Text.Json matches each parameter to a JSON property by name without regard
        /// to case, so aminoAcids pairs with AminoAcids. No entry declares a default value.
        /// </summary>
        private static JsonParameterInfoValues[] InMemoryCoreInformationProviderCtorParamInit() => [
            new() { Name = "aminoAcids", ParameterType = typeof(Residue[]), Position = 0, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "elements", ParameterType = typeof(ElementForJson[]), Position = 1, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "allModifications", ParameterType = typeof(global::Welveza.Biochemistry.Modification[]), Position = 2, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "modificationGroups", ParameterType = typeof(global::Welveza.Biochemistry.ModificationGroup[]), Position = 3, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "modificationsByGroup", ParameterType = typeof(global::Welveza.Biochemistry.Modification[][]), Position = 4, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "modificationSets", ParameterType = typeof(global::Welveza.Biochemistry.ModificationSet[]), Position = 5, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "ionTypes", ParameterType = typeof(global::Welveza.MassSpectrometry.IonType[]), Position = 6, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "fragmentationMethods", ParameterType = typeof(Dictionary<string, global::Welveza.MassSpectrometry.FragmentationMethod>), Position = 7, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "ionTypesMap", ParameterType = typeof(Dictionary<string, List<global::Welveza.MassSpectrometry.IonType>>), Position = 8, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "cleavageRules", ParameterType = typeof(global::Welveza.Digestion.CleavageRule[]), Position = 9, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "electronMass", ParameterType = typeof(double), Position = 10, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "isotopeDifferenceMass", ParameterType = typeof(double), Position = 11, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "neutronMass", ParameterType = typeof(double), Position = 12, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "protonMass", ParameterType = typeof(double), Position = 13, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "hydrogenMass", ParameterType = typeof(global::Welveza.Tools.MassPair), Position = 14, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "waterMass", ParameterType = typeof(global::Welveza.Tools.MassPair), Position = 15, HasDefaultValue = false, DefaultValue = null },
        ];

        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for the type represented by this context instance.
        /// </summary>
        public JsonTypeInfo<IonPair> IonPair => _IonPair ??= (JsonTypeInfo<IonPair>)Options.GetTypeInfo(typeof(IonPair));
        /// <summary>
        /// IonPair is an enum, so no object metadata is built: unless the options already supply a
        /// converter for it, GetEnumConverter reads and writes it as the enum's underlying number.
        /// A string-enum converter in the options is picked up by the runtime-converter check and
        /// changes that form.
        /// </summary>
        private JsonTypeInfo<IonPair> Create_IonPair(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IonPair>(options, out JsonTypeInfo<IonPair> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<IonPair>(options, JsonMetadataServices.GetEnumConverter<IonPair>(options));
            }

            // Marks this context as the source of the metadata on both paths, including when a
            // runtime converter supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for the type represented by this context instance.
        /// </summary>
        public JsonTypeInfo<IsotopeForJson> IsotopeForJson => _IsotopeForJson ??= (JsonTypeInfo<IsotopeForJson>)Options.GetTypeInfo(typeof(IsotopeForJson));
        /// <summary>
        /// Builds object metadata for IsotopeForJson. ObjectCreator is null, so the serializer
        /// never calls a parameterless constructor; it collects the three JSON values into an
        /// argument array and calls the (double, int, double) constructor. For example
        /// {"AtomicMass":1.5,"NeutronCount":2,"RelativeAbundance":0.25} fills args as [1.5, 2,
        /// 0.25] and yields new IsotopeForJson(1.5, 2, 0.25).
        /// </summary>
        private JsonTypeInfo<IsotopeForJson> Create_IsotopeForJson(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IsotopeForJson>(options, out JsonTypeInfo<IsotopeForJson> jsonTypeInfo))
            {
                // The casts in the creator lambda depend on IsotopeForJsonCtorParamInit giving the
                // same order and types; a mismatch would throw InvalidCastException at read time.
                JsonObjectInfoValues<IsotopeForJson> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static (global::System.Object[] args) => new IsotopeForJson((double)args[0], (int)args[1], (double)args[2]),
                    PropertyMetadataInitializer = _ => IsotopeForJsonPropInit(options),
                    ConstructorParameterMetadataInitializer = IsotopeForJsonCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(IsotopeForJson).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(double), typeof(int), typeof(double) }, null),
                    SerializeHandler = IsotopeForJsonSerializeHandler
                };

                // With a converter absent, the object metadata is created here; leaving
                // NumberHandling at default means numbers must appear as JSON numbers, not quoted
                // strings, unless the options say otherwise.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<IsotopeForJson>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes IsotopeForJson's three public properties, in the order the serialize handler
        /// writes them. Each getter and setter casts the boxed object to IsotopeForJson, so they
        /// must only receive instances of that type. All three have setters, though during
        /// deserialization their values already arrive through the constructor. The attribute
        /// providers use reflection only when the serializer asks for attributes.
        /// </summary>
        private static JsonPropertyInfo[] IsotopeForJsonPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of property descriptors filled below; an
            // extra descriptor would overflow it and a missing one would leave a null slot.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            JsonPropertyInfoValues<double> propInit0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(IsotopeForJson),
                Converter = null,
                Getter = static (object obj) => ((IsotopeForJson)obj).AtomicMass,
                Setter = static (object obj, double value) => ((IsotopeForJson)obj).AtomicMass = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AtomicMass",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(IsotopeForJson).GetProperty("AtomicMass", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<double>(options, propInit0);

            // NeutronCount is the only int member, so its descriptor and getter are typed int
            // while the other two are double.
            JsonPropertyInfoValues<int> propInit1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(IsotopeForJson),
                Converter = null,
                Getter = static (object obj) => ((IsotopeForJson)obj).NeutronCount,
                Setter = static (object obj, int value) => ((IsotopeForJson)obj).NeutronCount = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NeutronCount",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(IsotopeForJson).GetProperty("NeutronCount", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<int>(options, propInit1);

            JsonPropertyInfoValues<double> propInit2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(IsotopeForJson),
                Converter = null,
                Getter = static (object obj) => ((IsotopeForJson)obj).RelativeAbundance,
                Setter = static (object obj, double value) => ((IsotopeForJson)obj).RelativeAbundance = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "RelativeAbundance",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(IsotopeForJson).GetProperty("RelativeAbundance", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo<double>(options, propInit2);

            return properties;
        }
        /// <summary>
        /// Writes an isotope as an object with its three numbers in a fixed order; a null isotope
        /// becomes JSON null. A non-finite AtomicMass or RelativeAbundance makes the writer throw.
        /// </summary>
        private void IsotopeForJsonSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, IsotopeForJson? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteNumber(PropName_AtomicMass, value.AtomicMass);
            writer.WriteNumber(PropName_NeutronCount, value.NeutronCount);
            writer.WriteNumber(PropName_RelativeAbundance, value.RelativeAbundance);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Positions 0 to 2 line up with args[0], args[1] and args[2] in the constructor creator
        /// above, and the types double, int, double must match its casts.
        /// </summary>
        private static JsonParameterInfoValues[] IsotopeForJsonCtorParamInit() => [
            new() { Name = "atomicMass", ParameterType = typeof(double), Position = 0, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "neutronCount", ParameterType = typeof(int), Position = 1, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "relativeAbundance", ParameterType = typeof(double), Position = 2, HasDefaultValue = false, DefaultValue = null },
        ];

        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for the type represented by this context instance.
        /// </summary>
        public JsonTypeInfo<IsotopeForJson[]?> IsotopeForJsonArray => _IsotopeForJsonArray ??= (JsonTypeInfo<IsotopeForJson[]?>)Options.GetTypeInfo(typeof(IsotopeForJson[]));
        /// <summary>
        /// Array metadata for IsotopeForJson[]. CreateArrayInfo builds the array itself from the
        /// read elements, so no creator is supplied; element metadata comes from the IsotopeForJson
        /// type info.
        /// </summary>
        private JsonTypeInfo<IsotopeForJson[]?> Create_IsotopeForJsonArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IsotopeForJson[]?>(options, out JsonTypeInfo<IsotopeForJson[]?> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IsotopeForJson[]?> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IsotopeForJsonArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<IsotopeForJson>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes an isotope array as a JSON array. A null array becomes null, an empty array
        /// becomes [], and a null element inside the array becomes null at that position because
        /// the element handler handles it.
        /// </summary>
        private void IsotopeForJsonArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, IsotopeForJson[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Elements are written in index order, so the JSON array keeps the same order as the
            // source array.
            for (int i = 0; i < value.Length; i++)
            {
                IsotopeForJsonSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for the type represented by this context instance.
        /// </summary>
        public JsonTypeInfo<global::Welveza.MassSpectrometry.FragmentationMethod> FragmentationMethod => _FragmentationMethod ??= (JsonTypeInfo<global::Welveza.MassSpectrometry.FragmentationMethod>)Options.GetTypeInfo(typeof(global::Welveza.MassSpectrometry.FragmentationMethod));
        /// <summary>
        /// FragmentationMethod is built only through its three-string constructor; the third
        /// argument is cast as nullable, matching the nullability marked on its parameter
        /// descriptor below.
        /// </summary>
        private JsonTypeInfo<global::Welveza.MassSpectrometry.FragmentationMethod> Create_FragmentationMethod(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.MassSpectrometry.FragmentationMethod>(options, out JsonTypeInfo<global::Welveza.MassSpectrometry.FragmentationMethod> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Welveza.MassSpectrometry.FragmentationMethod> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static (global::System.Object[] args) => new global::Welveza.MassSpectrometry.FragmentationMethod((string)args[0], (string)args[1], (string?)args[2]),
                    PropertyMetadataInitializer = _ => FragmentationMethodPropInit(options),
                    ConstructorParameterMetadataInitializer = FragmentationMethodCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Welveza.MassSpectrometry.FragmentationMethod).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(string), typeof(string) }, null),
                    SerializeHandler = FragmentationMethodSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Welveza.MassSpectrometry.FragmentationMethod>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// All three FragmentationMethod properties have a null setter, so they are read-only to
        /// the serializer and get their values only through the constructor during deserialization.
        /// </summary>
        private static JsonPropertyInfo[] FragmentationMethodPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            JsonPropertyInfoValues<string> propInit0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.MassSpectrometry.FragmentationMethod),
                Converter = null,
                Getter = static (object obj) => ((global::Welveza.MassSpectrometry.FragmentationMethod)obj).Id,
                Setter = null,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.MassSpectrometry.FragmentationMethod).GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInit0);
            // Marks Id's getter as non-nullable. When the options enforce nullable annotations,
            // serializing a method whose Id is null fails instead of writing null; Description is
            // marked the same way below.
            properties[0].IsGetNullable = false;

            JsonPropertyInfoValues<string> propInit1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.MassSpectrometry.FragmentationMethod),
                Converter = null,
                Getter = static (object obj) => ((global::Welveza.MassSpectrometry.FragmentationMethod)obj).Description,
                Setter = null,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Description",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.MassSpectrometry.FragmentationMethod).GetProperty("Description", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInit1);
            properties[1].IsGetNullable = false;

            JsonPropertyInfoValues<string> propInit2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.MassSpectrometry.FragmentationMethod),
                Converter = null,
                Getter = static (object obj) => ((global::Welveza.MassSpectrometry.FragmentationMethod)obj).PsiControlledVocabulary,
                Setter = null,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PsiControlledVocabulary",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.MassSpectrometry.FragmentationMethod).GetProperty("PsiControlledVocabulary", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // PsiControlledVocabulary is left nullable, so a missing or null vocabulary is
            // accepted on output even when nullability is enforced.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInit2);

            return properties;
        }
        /// <summary>
        /// Writes the three string members in a fixed order; a null string given to WriteString is
        /// written as JSON null, so a method without a vocabulary still produces the property.
        /// </summary>
        private void FragmentationMethodSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Welveza.MassSpectrometry.FragmentationMethod? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString(PropName_Id, value.Id);
            writer.WriteString(PropName_Description, value.Description);
            writer.WriteString(PropName_PsiControlledVocabulary, value.PsiControlledVocabulary);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Only the third parameter is marked IsNullable. With nullable annotations enforced on
        /// read, a JSON null for id or description is rejected while a null psiControlledVocabulary
        /// is passed to the constructor as null.
        /// </summary>
        private static JsonParameterInfoValues[] FragmentationMethodCtorParamInit() => [
            new() { Name = "id", ParameterType = typeof(string), Position = 0, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "description", ParameterType = typeof(string), Position = 1, HasDefaultValue = false, DefaultValue = null },
            new() { Name = "psiControlledVocabulary", ParameterType = typeof(string), Position = 2, HasDefaultValue = false, DefaultValue = null, IsNullable = true },
        ];

        /// <summary>
        /// Gets the <see cref="JsonTypeInfo{T}"/> for the type represented by this context instance.
        /// </summary>
        public JsonTypeInfo<global::Welveza.MassSpectrometry.IonType> IonType => _IonType ??= (JsonTypeInfo<global::Welveza.MassSpectrometry.IonType>)Options.GetTypeInfo(typeof(global::Welveza.MassSpectrometry.IonType));
    }
}
