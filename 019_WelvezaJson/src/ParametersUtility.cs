/*
 * Saves and loads lists of ParametersBase objects as indented JSON in which every object carries
 * its type name, so the concrete parameter classes survive a round trip. All reading goes through
 * Deserialize(Stream), which also fills in default values on each loaded entry and its direct
 * children. A private binder resolves the stored type names on load, maps legacy assembly names,
 * substitutes a placeholder for types that cannot be found and rejects resolved types outside a
 * fixed set. Lookup helpers then pick one entry by type.
 */
namespace Welveza.Json
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    public static class ParametersUtility
    {
        [RequiresUnreferencedCode("Parameter system relies on reflection.")]
        public static void Serialize(this string parametersFilePath, IList<ParametersBase> parameters)
        {
            // With TypeNameHandling.Objects each object gets a "$type" entry built by BindToName
            // from the full type and assembly names; reading it back needs the same binder and
            // handling.
            JsonSerializerSettings settings = new()
            {
                SerializationBinder = new UnknownParametersBinder(),                
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Objects
            };

            // FileMode.Create truncates an existing file, so earlier contents are replaced rather
            // than appended to.
            using (FileStream fs = new(parametersFilePath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (StreamWriter sw = new(fs))
                {
                    var serializedParams = JsonConvert.SerializeObject(parameters, settings);             
                    sw.Write(serializedParams);
                }
            }
        }

        [RequiresUnreferencedCode("Parameter system relies on reflection.")]
        public static IList<ParametersBase> Deserialize(this string parametersFilePath)
        {
            using (FileStream fs = new(parametersFilePath, FileMode.Open, FileAccess.Read))
            {
                return Deserialize(fs);
            }
        }

        [RequiresUnreferencedCode("Parameter system relies on reflection.")]
        public static IList<ParametersBase> Deserialize(Stream parametersStream)
        {
            JsonSerializerSettings settings = new()
            {
                SerializationBinder = new UnknownParametersBinder(),
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Objects                
            };

            // Disposing the StreamReader also closes the caller's stream, so it cannot be reused
            // after this call.
            using (StreamReader sr = new(parametersStream))
            {
                // Empty text or the JSON null literal yields null, and that null is returned as
                // is.
                var parameters = JsonConvert.DeserializeObject<List<ParametersBase>>(sr.ReadToEnd(), settings);                

                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        // Defaults are applied to each top-level entry and then to its children;
                        // this loop goes only one level deep.
                        param.EnsureDefaultValues();

                        var children = param.GetChildParameters();

                        if (children != null)
                        {
                            foreach (var child in children)
                            {
                                child.EnsureDefaultValues();
                            }
                        }
                    }
                }

                return parameters;
            }             
        }

        /// <summary>
        /// Matches the exact runtime type only, so subclasses of T are skipped and entries with a
        /// null Name never match; SingleOrDefault throws if two entries match, e.g. two T entries
        /// whose names both contain the given text.
        /// </summary>
        public static T? GetParametersOfType<T>(IList<ParametersBase> parameters, string nameContains) where T : ParametersBase
        {
            return (T?)parameters.SingleOrDefault(x => x.GetType() == typeof(T) && x.Name != null && x.Name.Contains(nameContains));
        }

        /// <summary>
        /// Same exact-type rule without the name filter; throws when the list holds more than one
        /// T.
        /// </summary>
        public static T? GetParametersOfType<T>(this IList<ParametersBase> parameters) where T : ParametersBase
        {
            return (T?)parameters.SingleOrDefault(x => x.GetType() == typeof(T));
        }

        [RequiresUnreferencedCode("Parameter system relies on reflection.")]
        public static T? DeserializeSingleParametersOfType<T>(string parametersFilePath) where T : ParametersBase
        {
            IList<ParametersBase>? parameters = Deserialize(parametersFilePath);

            // Unlike GetParametersOfType, "is T" also accepts subclasses of T; more than one such
            // entry throws.
            var param = parameters?.SingleOrDefault(x => x is T);

            return param as T;
        }

        [RequiresUnreferencedCode("Parameter system relies on reflection.")]
        public static T? DeserializeSingleParametersOfType<T>(Stream parametersFileStream) where T : ParametersBase
        {
            IList<ParametersBase>? parameters = Deserialize(parametersFileStream);

            var param = parameters?.SingleOrDefault(x => x is T);

            return param as T;
        }

        [DataContract]
        private class UnknownParameters : ParametersBase
        {
            /// <summary>
            /// Placeholder for entries whose type cannot be resolved; it has nothing to default, so
            /// one unknown entry does not fail the whole file.
            /// </summary>
            public override void EnsureDefaultValues()
            {

            }
        }

        private class UnknownParametersBinder : ISerializationBinder
        {
            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly.FullName;
                typeName = serializedType.FullName;
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                // NOTE: Since the introduction of the version system in Welveza the assembly
                //       name is now Welveza prefixed (for I2MS tools) and TopDown-Core is 
                //       Welveza.Core. This is a hack added just to deserialize the
                //       old parameters files.
                if (assemblyName == "TopDown.Cadmium")
                {
                    assemblyName = "Welveza.I2MS";
                    typeName = typeName.Replace("TopDown.Cadmium", "Welveza.I2MS");
                }
                else if (assemblyName == "TopDown.Core")
                {
                    assemblyName = "Welveza.Core";
                    // The shorter prefix is replaced everywhere in the type name, so any segment
                    // containing it changes too.
                    typeName = typeName.Replace("TopDown", "Welveza");
                }

                // Type.GetType returns null rather than throwing when the type or assembly cannot
                // be found, which leads to the placeholder below.
                var resolvedType = Type.GetType($"{typeName}, {assemblyName}");

                if (resolvedType == null)
                {
                    return typeof(UnknownParameters);
                }

                // TypeNameHandling.Objects lets the file name any type. Only parameter types,
                // Welveza assemblies, primitives and a few value types are let through,
                // along with System.Collections.Generic types from the core library.
                if (!IsBindable(resolvedType))
                {
                    throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not permitted in a parameters file.");
                }

                return resolvedType;
            }

            private static bool IsBindable(Type type)
            {
                // Arrays are judged by their element type, so int[] passes and an array of a
                // rejected type fails.
                if (type.IsArray)
                {
                    return IsBindable(type.GetElementType()!);
                }

                // Every generic argument must pass on its own; List<string> passes, while a
                // dictionary whose value type comes from another library is rejected.
                if (type.IsGenericType && !type.GetGenericArguments().All(IsBindable))
                {
                    return false;
                }

                // Checking the open definition lets List<> match by assembly and namespace
                // whatever its arguments.
                var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;

                return typeof(ParametersBase).IsAssignableFrom(definition)
                    || definition.Assembly.GetName().Name?.StartsWith("Welveza", StringComparison.Ordinal) == true
                    || definition.IsPrimitive
                    || definition.IsEnum
                    || definition == typeof(string)
                    || definition == typeof(decimal)
                    || definition == typeof(DateTime)
                    || definition == typeof(TimeSpan)
                    || definition == typeof(Guid)
                    || (definition.Assembly == typeof(List<>).Assembly && definition.Namespace == "System.Collections.Generic");
            }
        }
    }
}
