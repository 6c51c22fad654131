#nullable enable
using System.CodeDom.Compiler;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Welveza
{
    internal partial class InMemoryCoreInformationProviderJsonContext : JsonSerializerContext
    {
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        public JsonTypeInfo<global::Welveza.Biochemistry.Modification[]> ModificationArray => _ModificationArray ??= (JsonTypeInfo<global::Welveza.Biochemistry.Modification[]>)Options.GetTypeInfo(typeof(global::Welveza.Biochemistry.Modification[]));

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private JsonTypeInfo<global::Welveza.Biochemistry.Modification[]> Create_ModificationArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.Modification[]>(options, out JsonTypeInfo<global::Welveza.Biochemistry.Modification[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::Welveza.Biochemistry.Modification[]> defaults = new JsonCollectionInfoValues<global::Welveza.Biochemistry.Modification[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = ModificationArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Welveza.Biochemistry.Modification>(options, defaults);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private void ModificationArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Welveza.Biochemistry.Modification[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                ModificationSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        public JsonTypeInfo<global::Welveza.Biochemistry.Modification[][]> ModificationArrayArray => _ModificationArrayArray ??= (JsonTypeInfo<global::Welveza.Biochemistry.Modification[][]>)Options.GetTypeInfo(typeof(global::Welveza.Biochemistry.Modification[][]));

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private JsonTypeInfo<global::Welveza.Biochemistry.Modification[][]> Create_ModificationArrayArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.Modification[][]>(options, out JsonTypeInfo<global::Welveza.Biochemistry.Modification[][]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::Welveza.Biochemistry.Modification[][]> defaults = new JsonCollectionInfoValues<global::Welveza.Biochemistry.Modification[][]>
                {
                    ObjectCreator = null,
                    SerializeHandler = ModificationArrayArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Welveza.Biochemistry.Modification[]>(options, defaults);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private void ModificationArrayArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Welveza.Biochemistry.Modification[][]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                ModificationArraySerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        public JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup> ModificationGroup => _ModificationGroup ??= (JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup>)Options.GetTypeInfo(typeof(global::Welveza.Biochemistry.ModificationGroup));

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup> Create_ModificationGroup(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.ModificationGroup>(options, out JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Welveza.Biochemistry.ModificationGroup> defaults = new JsonObjectInfoValues<global::Welveza.Biochemistry.ModificationGroup>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Welveza.Biochemistry.ModificationGroup((int)args[0], (string)args[1], (bool)args[2]),
                    PropertyMetadataInitializer = _ => ModificationGroupPropInit(options),
                    ConstructorParameterMetadataInitializer = ModificationGroupCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationGroup).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, [typeof(int), typeof(string), typeof(bool)], null),
                    SerializeHandler = ModificationGroupSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Welveza.Biochemistry.ModificationGroup>(options, defaults);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private static JsonPropertyInfo[] ModificationGroupPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];
            JsonPropertyInfoValues<int> info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Biochemistry.ModificationGroup),
                Converter = null,
                Getter = static obj => ((global::Welveza.Biochemistry.ModificationGroup)obj).Id,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationGroup).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);
            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Biochemistry.ModificationGroup),
                Converter = null,
                Getter = static obj => ((global::Welveza.Biochemistry.ModificationGroup)obj).Name,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationGroup).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            JsonPropertyInfoValues<bool> info2 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Biochemistry.ModificationGroup),
                Converter = null,
                Getter = static obj => ((global::Welveza.Biochemistry.ModificationGroup)obj).IsSystemRole,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsSystemRole",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationGroup).GetProperty("IsSystemRole", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);
            return properties;
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private void ModificationGroupSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Welveza.Biochemistry.ModificationGroup? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_Id, value.Id);
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteBoolean(PropName_IsSystemRole, value.IsSystemRole);
            writer.WriteEndObject();
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private static JsonParameterInfoValues[]? ModificationGroupCtorParamInit()
        {
            return [
                new()
                {
                    Name = "id",
                    ParameterType = typeof(int),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "name",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "isSystemRole",
                    ParameterType = typeof(bool),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
            ];
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        public JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup[]> ModificationGroupArray => _ModificationGroupArray ??= (JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup[]>)Options.GetTypeInfo(typeof(global::Welveza.Biochemistry.ModificationGroup[]));

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup[]> Create_ModificationGroupArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.ModificationGroup[]>(options, out JsonTypeInfo<global::Welveza.Biochemistry.ModificationGroup[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::Welveza.Biochemistry.ModificationGroup[]> defaults = new JsonCollectionInfoValues<global::Welveza.Biochemistry.ModificationGroup[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = ModificationGroupArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Welveza.Biochemistry.ModificationGroup>(options, defaults);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private void ModificationGroupArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Welveza.Biochemistry.ModificationGroup[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                ModificationGroupSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        public JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet> ModificationSet => _ModificationSet ??= (JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet>)Options.GetTypeInfo(typeof(global::Welveza.Biochemistry.ModificationSet));

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet> Create_ModificationSet(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.ModificationSet>(options, out JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Welveza.Biochemistry.ModificationSet> defaults = new JsonObjectInfoValues<global::Welveza.Biochemistry.ModificationSet>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Welveza.Biochemistry.ModificationSet((string)args[0], (string)args[1], (string)args[2], (string)args[3]),
                    PropertyMetadataInitializer = _ => ModificationSetPropInit(options),
                    ConstructorParameterMetadataInitializer = ModificationSetCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationSet).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, [typeof(string), typeof(string), typeof(string), typeof(string)], null),
                    SerializeHandler = ModificationSetSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Welveza.Biochemistry.ModificationSet>(options, defaults);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private static JsonPropertyInfo[] ModificationSetPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[4];
            JsonPropertyInfoValues<string> info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::Welveza.Biochemistry.ModificationSet)obj).Id,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationSet).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::Welveza.Biochemistry.ModificationSet)obj).Description,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Description",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationSet).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            JsonPropertyInfoValues<string> info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::Welveza.Biochemistry.ModificationSet)obj).HomeUrl,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HomeUrl",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationSet).GetProperty("HomeUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            JsonPropertyInfoValues<string> info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Welveza.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::Welveza.Biochemistry.ModificationSet)obj).ModificationUrl,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ModificationUrl",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Welveza.Biochemistry.ModificationSet).GetProperty("ModificationUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3].IsGetNullable = false;
            return properties;
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private void ModificationSetSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Welveza.Biochemistry.ModificationSet? value)
        {
            if ((object?)value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_Id, value.Id);
            writer.WriteString(PropName_Description, value.Description);
            writer.WriteString(PropName_HomeUrl, value.HomeUrl);
            writer.WriteString(PropName_ModificationUrl, value.ModificationUrl);
            writer.WriteEndObject();
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private static JsonParameterInfoValues[]? ModificationSetCtorParamInit()
        {
            return [
                new()
                {
                    Name = "id",
                    ParameterType = typeof(string),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "description",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "homeUrl",
                    ParameterType = typeof(string),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "modificationUrl",
                    ParameterType = typeof(string),
                    Position = 3,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
            ];
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        public JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet[]> ModificationSetArray => _ModificationSetArray ??= (JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet[]>)Options.GetTypeInfo(typeof(global::Welveza.Biochemistry.ModificationSet[]));

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet[]> Create_ModificationSetArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Welveza.Biochemistry.ModificationSet[]>(options, out JsonTypeInfo<global::Welveza.Biochemistry.ModificationSet[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::Welveza.Biochemistry.ModificationSet[]> defaults = new JsonCollectionInfoValues<global::Welveza.Biochemistry.ModificationSet[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = ModificationSetArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Welveza.Biochemistry.ModificationSet>(options, defaults);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        private void ModificationSetArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Welveza.Biochemistry.ModificationSet[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                ModificationSetSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.23019")]
        public JsonTypeInfo<global::Welveza.Biochemistry.ModificationType> ModificationType => _ModificationType ??= (JsonTypeInfo<global::Welveza.Biochemistry.ModificationType>)Options.GetTypeInfo(typeof(global::Welveza.Biochemistry.ModificationType));
    }
}
