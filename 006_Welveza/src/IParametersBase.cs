/*
 * A named bag of string key-value parameters, possibly holding child bags. Values can be read back
 * as strings, parsed value types, delimited lists or tolerances.
 */
using System.Diagnostics.CodeAnalysis;

namespace Welveza
{
    public interface IParametersBase
    {
        string Name { get; set; }
        IEnumerable<KeyValuePair<string, string>> GetAllParameters();
        IEnumerable<T> GetDelimitedParameter<T>(string key) where T: struct;
        IEnumerable<T> GetDelimitedParameter<T>(string key, params char[] separator) where T: struct;
        IEnumerable<IParametersBase> GetChildParameters();
        /// <summary>
        /// T is constrained to value types, so string values go through the non-generic
        /// GetParameter overload.
        /// </summary>
        T GetParameter<T>(string key) where T : struct;
        T GetParameterIfExists<T>(string key, T fallbackValue) where T : struct;
        string GetParameter(string key);
        ITolerance? GetTolerance(string key);
        bool HasParameter(string key);
        void SetParameter(string key, object value, bool overwriteValue = true);
        void SetParameter(string key, string value, bool overwriteValue = true);
        /// <summary>
        /// The out value may be null only when the method returns false, as MaybeNullWhen(false)
        /// declares.
        /// </summary>
        bool TryGetParameter(string key, [MaybeNullWhen(false)] out string value);
        bool TryGetParameter<T>(string key, [MaybeNullWhen(false)] out T value) where T : struct;
    }
}
