/*
 * Saves and loads lists of parameter objects through ParametersUtility, using path extension
 * methods and a stream overload, with three small DataContract subclasses of ParametersBase
 * declared here. Each subclass declares defaults in EnsureDefaultValues; a loaded ReaderParameters
 * that lacks Mode gets "fast", while its stored Gain is kept. Loading restores the concrete type
 * named in $type, turns a name that cannot be found into an UnknownParameters placeholder that
 * keeps its name and values, and throws for types outside the allowed set.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace Welveza.Json.Tests
{
    [DataContract]
    public class ReaderParameters : ParametersBase
    {
        /// <summary>
        /// Both tests override Gain, so only the Mode default appears in their assertions.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            SetParameter("Gain", 2.5, false);
            SetParameter("Mode", "fast", false);
        }

        /// <summary>
        /// Public wrapper so the tests can attach child parameter sets.
        /// </summary>
        public void SetChildren(IList<ParametersBase> children) => SetChildParameters(children);
    }

    /// <summary>
    /// Adds nothing to ReaderParameters; it exists only to show that lookups by type match the
    /// exact type while single loads accept subclasses.
    /// </summary>
    [DataContract]
    public class SubReaderParameters : ReaderParameters
    {
    }

    [DataContract]
    public class AssignerParameters : ParametersBase
    {
        public override void EnsureDefaultValues()
        {
            SetParameter("MaxCharge", 250, false);
        }
    }

    public class ParametersUtilityTests
    {
        /// <summary>
        /// Returns the path of a new temp file, left empty unless text is given.
        /// </summary>
        private static string TempFile(string text = null)
        {
            string path = Path.GetTempFileName();
            if (text != null)
            {
                File.WriteAllText(path, text);
            }

            return path;
        }

        [Fact]
        public void MixedParameterSetsSaveAndLoadAsTheProgramCallsThem()
        {
            var reader = new ReaderParameters { Name = "Stori reader" };
            reader.SetParameter("Gain", 4.0);
            reader.SetChildren([new AssignerParameters { Name = "child" }]);
            var assigner = new AssignerParameters { Name = "Quick assigner" };
            assigner.SetParameter("MaxCharge", 100);

            string path = TempFile();
            path.Serialize(new List<ParametersBase> { reader, assigner });
            // Serialize and Deserialize are extension methods on the path string.
            IList<ParametersBase> loaded = path.Deserialize();
            File.Delete(path);

            Assert.Equal(2, loaded.Count);
            var loadedReader = loaded.GetParametersOfType<ReaderParameters>();
            Assert.Equal("Stori reader", loadedReader.Name);
            Assert.Equal(4.0, loadedReader.GetParameter<double>("Gain"));
            Assert.Equal("fast", loadedReader.GetParameter("Mode"));
            // The child keeps its runtime type, AssignerParameters, through the round trip, not
            // just its base type.
            var child = Assert.Single(loadedReader.GetChildParameters());
            Assert.IsType<AssignerParameters>(child);
            Assert.Equal("child", child.Name);
            // "Quick" finds "Quick assigner" though it is only the start of the name, while
            // "quick" finds nothing, so the match is case-sensitive.
            Assert.Equal(100, ParametersUtility.GetParametersOfType<AssignerParameters>(loaded, "Quick").GetParameter<int>("MaxCharge"));
            Assert.Null(ParametersUtility.GetParametersOfType<AssignerParameters>(loaded, "quick"));
        }

        [Fact]
        public void LoadFillsMissingDefaultsAndKeepsUnknownTypesAsPlaceholders()
        {
            // Gain is stored as the string "3" and must read back as the double 3.0. The second
            // entry names a type and assembly that cannot be resolved.
            string path = TempFile("""
                [
                  { "$type": "Welveza.Json.Tests.ReaderParameters, Welveza.Json.Tests", "name": "old", "parameters": { "Gain": "3" } },
                  { "$type": "Gone.Namespace.GoneParameters, Gone.Assembly", "name": "gone", "parameters": { "X": "1" } }
                ]
                """);
            IList<ParametersBase> loaded = path.Deserialize();
            File.Delete(path);

            var old = Assert.IsType<ReaderParameters>(loaded[0]);
            Assert.Equal(3.0, old.GetParameter<double>("Gain"));
            Assert.Equal("fast", old.GetParameter("Mode"));
            // The placeholder keeps the entry's name and its raw parameter values.
            Assert.Equal("UnknownParameters", loaded[1].GetType().Name);
            Assert.Equal("gone", loaded[1].Name);
            Assert.Equal("1", loaded[1].GetParameter("X"));
        }

        /// <summary>
        /// The second case hides FileInfo as a generic argument of List, so the type check must
        /// also cover nested type arguments.
        /// </summary>
        [Theory]
        [InlineData("System.IO.FileInfo, System.Private.CoreLib")]
        [InlineData("System.Collections.Generic.List`1[[System.IO.FileInfo, System.Private.CoreLib]], System.Private.CoreLib")]
        public void TypesOutsideTheAllowedSetAreRefused(string typeName)
        {
            string json = "[ { \"$type\": \"" + typeName + "\" } ]";
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));

            Assert.Throws<JsonSerializationException>(() => ParametersUtility.Deserialize(stream));
        }

        [Fact]
        public void GetParametersOfTypeMatchesTheExactTypeWhileSingleLoadAlsoTakesSubclasses()
        {
            var list = new List<ParametersBase> { new SubReaderParameters { Name = "sub" } };
            string path = TempFile();
            path.Serialize(list);

            // Exact-type lookup: a SubReaderParameters is not returned when ReaderParameters is
            // requested.
            Assert.Null(list.GetParametersOfType<ReaderParameters>());
            Assert.Equal("sub", ParametersUtility.DeserializeSingleParametersOfType<ReaderParameters>(path).Name);
            File.Delete(path);
        }
    }
}
