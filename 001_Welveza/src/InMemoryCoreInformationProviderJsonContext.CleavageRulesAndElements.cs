#pragma warning disable
namespace Welveza
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Diagnostics.CodeAnalysis;
    
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Lists the five CleavageRule constructor parameters in constructor order, where Position
        /// 0 to 4 is the index each value takes in the argument array handed to the constructor.
        /// Only cleavageInhibitors has a default and accepts null, so a rule read from JSON without
        /// that member can still be built. The other four are marked as having no default and not
        /// accepting null, and how strictly that is enforced depends on the serializer options.
        /// </summary>
        private static JsonParameterInfoValues[] CleavageRuleCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "id",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "title",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "description",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "enzymeCuts",
                ParameterType = typeof(ICollection<Welveza.Digestion.EnzymeCut>),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "cleavageInhibitors",
                ParameterType = typeof(ICollection<Welveza.Digestion.CleavageInhibitor>),
                Position = 4,
                HasDefaultValue = true,
                DefaultValue = default,
                IsNullable = true,
            },
        };
        /// <summary>
        /// Resolved on first read and then kept in _CleavageRuleArray. Options.GetTypeInfo asks the
        /// options' resolver for the info, and the cast assumes the result is typed for
        /// CleavageRule[]. Two threads racing on first access may both do the lookup, and the later
        /// assignment simply wins.
        /// </summary>
        public JsonTypeInfo<global::Welveza.Digestion.CleavageRule[]> CleavageRuleArray
        {
            get => _CleavageRuleArray ??= (JsonTypeInfo<global::Welveza.Digestion.CleavageRule[]>)Options.GetTypeInfo(typeof(global::Welveza.Digestion.CleavageRule[]));
        }
    
        /// <summary>
        /// Builds the metadata for CleavageRule arrays against the given options. When those
        /// options carry a converter for CleavageRule[], TryGetTypeInfoForRuntimeCustomConverter
        /// returns info that wraps it, and the array setup below is skipped.
        /// </summary>
        private JsonTypeInfo<global::Welveza.Digestion.CleavageRule[]> Create_CleavageRuleArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Digestion.CleavageRule[]>(options, out JsonTypeInfo<global::Welveza.Digestion.CleavageRule[]> jsonTypeInfo))
            {
                // No ObjectCreator is given, since an array has no parameterless constructor to
                // call. SerializeHandler supplies the direct write path used alongside the array
                // metadata created below.
                JsonCollectionInfoValues<global::Welveza.Digestion.CleavageRule[]> objectInfo = new()
                {
                    ObjectCreator = default,
                    SerializeHandler = CleavageRuleArraySerializeHandler,
                };
    
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Welveza.Digestion.CleavageRule>(options, objectInfo);
                // A null NumberHandling sets no rule for this type, so whatever the options
                // specify for quoted or named-literal numbers applies.
                jsonTypeInfo.NumberHandling = null;
            }
    
            // Set on both branches, including the custom-converter one, so the info always records
            // this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes a CleavageRule array directly: a null array becomes a JSON null, and an empty
        /// array becomes an empty JSON array. A two-item array becomes a JSON array of two entries
        /// in index order, each written by CleavageRuleSerializeHandler, so how a null item is
        /// written is left to that handler.
        /// </summary>
        private void CleavageRuleArraySerializeHandler(Utf8JsonWriter writer, global::Welveza.Digestion.CleavageRule[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
    
            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                CleavageRuleSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
    
        public JsonTypeInfo<global::Welveza.Digestion.EnzymeCut> EnzymeCut
        {
            // Same lazy lookup and caching as CleavageRuleArray, kept in _EnzymeCut.
            get => _EnzymeCut ??= (JsonTypeInfo<global::Welveza.Digestion.EnzymeCut>)Options.GetTypeInfo(typeof(global::Welveza.Digestion.EnzymeCut));
        }
    
        /// <summary>
        /// Builds object metadata for EnzymeCut. Its properties have no setters, so reading relies
        /// entirely on its two-argument constructor unless a custom converter takes over.
        /// </summary>
        private JsonTypeInfo<global::Welveza.Digestion.EnzymeCut> Create_EnzymeCut(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Digestion.EnzymeCut>(options, out JsonTypeInfo<global::Welveza.Digestion.EnzymeCut> jsonTypeInfo))
            {
                // The creator lambda casts args[0] to string and args[1] to int, and those indexes
                // are the Positions listed in EnzymeCutCtorParamInit. Changing one without the
                // other makes the casts throw. The constructor lookup asks reflection for the
                // exact (string, int) signature, non-public ones included, so that constructor's
                // attributes can be read when needed.
                JsonObjectInfoValues<global::Welveza.Digestion.EnzymeCut> objectInfo = new()
                {
                    ObjectCreator = default,
                    ObjectWithParameterizedConstructorCreator = args => new global::Welveza.Digestion.EnzymeCut((string)args[0], (int)args[1]),
                    PropertyMetadataInitializer = _ => EnzymeCutPropInit(options),
                    ConstructorParameterMetadataInitializer = EnzymeCutCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::Welveza.Digestion.EnzymeCut).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, [typeof(string), typeof(int)], null),
                    SerializeHandler = EnzymeCutSerializeHandler,
                };
    
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Welveza.Digestion.EnzymeCut>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
    
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes the two EnzymeCut properties against the given options. Both have a getter and
        /// no setter, so the serializer can only read them after construction, and their values on
        /// deserialization come in through the constructor.
        /// </summary>
        private static JsonPropertyInfo[] EnzymeCutPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];
    
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Digestion.EnzymeCut),
                Converter = default,
                Getter = static (obj) => ((global::Welveza.Digestion.EnzymeCut)obj).MatchSequence,
                Setter = default,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MatchSequence",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Digestion.EnzymeCut).GetProperty("MatchSequence", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Records that MatchSequence is declared non-nullable when read. This is checked only
            // when the options ask the serializer to respect nullable annotations.
            properties[0].IsGetNullable = false;
            // Location is an int, a value type, so no nullability flag is set for it.
            var info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Digestion.EnzymeCut),
                Converter = default,
                Getter = static (obj) => ((global::Welveza.Digestion.EnzymeCut)obj).Location,
                Setter = default,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Location",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Digestion.EnzymeCut).GetProperty("Location", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }
        /// <summary>
        /// Writes an EnzymeCut as an object with MatchSequence first and Location second, using the
        /// prebuilt names PropName_MatchSequence and PropName_Location. For example, a cut whose
        /// Location is 7 gets the number 7 as its second member, after its sequence string. A null
        /// cut becomes a JSON null.
        /// </summary>
        private void EnzymeCutSerializeHandler(Utf8JsonWriter writer, global::Welveza.Digestion.EnzymeCut? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
    
            writer.WriteStartObject();
            // If MatchSequence is null at runtime despite its annotation, WriteString writes a
            // JSON null for it rather than failing.
            writer.WriteString(PropName_MatchSequence, value.MatchSequence);
            writer.WriteNumber(PropName_Location, value.Location);
            writer.WriteEndObject();
        }
    
        /// <summary>
        /// Parameter list for the EnzymeCut constructor: matchSequence at index 0 and location at
        /// index 1, neither with a default.
        /// </summary>
        private static JsonParameterInfoValues[] EnzymeCutCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // matchSequence pairs with the MatchSequence property and location with Location,
                // because constructor parameters are matched to properties by name, ignoring case.
                // Renaming either side alone breaks that binding.
                Name = "matchSequence",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "location",
                ParameterType = typeof(int),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
        };
    
        public JsonTypeInfo<ElementForJson> ElementForJson
        {
            // Cached in _ElementForJson after the first lookup, like the other accessors.
            get => _ElementForJson ??= (JsonTypeInfo<ElementForJson>)Options.GetTypeInfo(typeof(ElementForJson));
        }
    
        /// <summary>
        /// Builds object metadata for ElementForJson. Unlike EnzymeCut, this type has public
        /// setters too, but no parameterless creator is given, so reading goes through the
        /// six-argument constructor when no custom converter applies.
        /// </summary>
        private JsonTypeInfo<ElementForJson> Create_ElementForJson(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ElementForJson>(options, out JsonTypeInfo<ElementForJson> jsonTypeInfo))
            {
                // The lambda reads args[0] to args[5] as int, string, string, double, double and
                // IsotopeForJson[], in the Position order of ElementForJsonCtorParamInit. The
                // reflection lookup uses the same six types to find the constructor whose
                // attributes may be inspected.
                JsonObjectInfoValues<ElementForJson> objectInfo = new()
                {
                    ObjectCreator = default,
                    ObjectWithParameterizedConstructorCreator = args => new ElementForJson((int)args[0], (string)args[1], (string)args[2], (double)args[3], (double)args[4], (global::Welveza.IsotopeForJson[])args[5]),
                    PropertyMetadataInitializer = _ => ElementForJsonPropInit(options),
                    ConstructorParameterMetadataInitializer = ElementForJsonCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(ElementForJson).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, [typeof(int), typeof(string), typeof(string), typeof(double), typeof(double), typeof(global::Welveza.IsotopeForJson[])], null),
                    SerializeHandler = ElementForJsonSerializeHandler,
                };
    
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<ElementForJson>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
    
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lists seven properties for ElementForJson, while the constructor takes six. The extra
        /// one, Isotopes, is listed only so that it can be marked as ignored.
        /// </summary>
        private static JsonPropertyInfo[] ElementForJsonPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[7];
    
            // AtomicNumber is an int, so it gets no nullability flags, and the two double masses
            // below are handled the same way.
            var info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ElementForJson),
                Converter = default,
                Getter = static (obj) => ((ElementForJson)obj).AtomicNumber,
                Setter = static (obj, value) => ((ElementForJson)obj).AtomicNumber = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AtomicNumber",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ElementForJson).GetProperty("AtomicNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ElementForJson),
                Converter = default,
                Getter = static (obj) => ((ElementForJson)obj).Name,
                Setter = static (obj, value) => ((ElementForJson)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ElementForJson).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            // Name is declared non-nullable for both reading and writing. Like the other flags,
            // these checks apply only when the options respect nullable annotations.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ElementForJson),
                Converter = default,
                Getter = static (obj) => ((ElementForJson)obj).Symbol,
                Setter = static (obj, value) => ((ElementForJson)obj).Symbol = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Symbol",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ElementForJson).GetProperty("Symbol", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ElementForJson),
                Converter = default,
                Getter = static (obj) => ((ElementForJson)obj).MonoisotopicMass,
                Setter = static (obj, value) => ((ElementForJson)obj).MonoisotopicMass = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MonoisotopicMass",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ElementForJson).GetProperty("MonoisotopicMass", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ElementForJson),
                Converter = default,
                Getter = static (obj) => ((ElementForJson)obj).AverageMass,
                Setter = static (obj, value) => ((ElementForJson)obj).AverageMass = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AverageMass",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ElementForJson).GetProperty("AverageMass", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            // Isotopes is declared as object with no getter, no setter and no attribute source.
            // IgnoreCondition.Always keeps it out of both reading and writing, and IsotopesForJson
            // is the member that carries isotopes in JSON.
            var info5 = new JsonPropertyInfoValues<object>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ElementForJson),
                Converter = default,
                Getter = default,
                Setter = default,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Isotopes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => null,
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;
            // IsotopesForJson has both a getter and a setter and is also the sixth constructor
            // argument, so on reading the constructor receives its value.
            var info6 = new JsonPropertyInfoValues<global::Welveza.IsotopeForJson[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ElementForJson),
                Converter = default,
                Getter = static (obj) => ((ElementForJson)obj).IsotopesForJson,
                Setter = static (obj, value) => ((ElementForJson)obj).IsotopesForJson = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsotopesForJson",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ElementForJson).GetProperty("IsotopesForJson", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, global::System.Type.DefaultBinder, typeof(global::Welveza.IsotopeForJson[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            return properties;
        }
        /// <summary>
        /// Writes an ElementForJson object with its members in the fixed order AtomicNumber, Name,
        /// Symbol, MonoisotopicMass, AverageMass, IsotopesForJson. The ignored Isotopes property
        /// never appears, and a null element becomes a JSON null.
        /// </summary>
        private void ElementForJsonSerializeHandler(Utf8JsonWriter writer, ElementForJson? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
    
            writer.WriteStartObject();
            writer.WriteNumber(PropName_AtomicNumber, value.AtomicNumber);
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_Symbol, value.Symbol);
            // WriteNumber for a double throws on NaN or infinity, so an element with a non-finite
            // mass cannot be written along this path.
            writer.WriteNumber(PropName_MonoisotopicMass, value.MonoisotopicMass);
            writer.WriteNumber(PropName_AverageMass, value.AverageMass);
            // The property name is written on its own so that the isotope array's own handler can
            // write the value that follows it.
            writer.WritePropertyName(PropName_IsotopesForJson);
            IsotopeForJsonArraySerializeHandler(writer, value.IsotopesForJson);
            writer.WriteEndObject();
        }
    
        /// <summary>
        /// Six parameters, none with a default. Their names must pair, ignoring case, with
        /// AtomicNumber, Name, Symbol, MonoisotopicMass, AverageMass and IsotopesForJson for the
        /// constructor to bind.
        /// </summary>
        private static JsonParameterInfoValues[] ElementForJsonCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "atomicNumber",
                ParameterType = typeof(int),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "name",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "symbol",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "monoisotopicMass",
                ParameterType = typeof(double),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "averageMass",
                ParameterType = typeof(double),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "isotopesForJson",
                ParameterType = typeof(global::Welveza.IsotopeForJson[]),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = default,
                IsNullable = false,
            },
        };
    
        /// <summary>
        /// Lazily resolved and cached in _ElementForJsonArray.
        /// </summary>
        public JsonTypeInfo<ElementForJson[]> ElementForJsonArray
        {
            get => _ElementForJsonArray ??= (JsonTypeInfo<ElementForJson[]>)Options.GetTypeInfo(typeof(ElementForJson[]));
        }
    
        /// <summary>
        /// Array metadata for ElementForJson[], built the same way as for CleavageRule[], with each
        /// item handled through the ElementForJson metadata obtained from the same options.
        /// </summary>
        private JsonTypeInfo<ElementForJson[]> Create_ElementForJsonArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ElementForJson[]>(options, out JsonTypeInfo<ElementForJson[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<ElementForJson[]> objectInfo = new()
                {
                    ObjectCreator = default,
                    SerializeHandler = ElementForJsonArraySerializeHandler,
                };
    
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<ElementForJson>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
    
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes each element in index order through ElementForJsonSerializeHandler. For example,
        /// a two-element array yields a JSON array of two objects, a null entry inside it is
        /// written as null by that handler, and a null array becomes a single JSON null.
        /// </summary>
        private void ElementForJsonArraySerializeHandler(Utf8JsonWriter writer, ElementForJson[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
    
            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                ElementForJsonSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
    
        /// <summary>
        /// Cached in _InMemoryCoreInformationProvider on first access. The cast expects the options
        /// to return info typed for InMemoryCoreInformationProvider.
        /// </summary>
        public JsonTypeInfo<InMemoryCoreInformationProvider> InMemoryCoreInformationProvider
        {
            get => _InMemoryCoreInformationProvider ??= (JsonTypeInfo<InMemoryCoreInformationProvider>)Options.GetTypeInfo(typeof(InMemoryCoreInformationProvider));
        }
    }
}
#pragma warning restore
