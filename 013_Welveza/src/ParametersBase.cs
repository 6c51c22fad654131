/*
 * Holds named settings as strings in a dictionary, plus a list of child parameter sets, and marks
 * both for data contract serialization. Derived classes fill their defaults in
 * EnsureDefaultValues, which the constructor calls. Typed getters convert the stored text on each
 * read, and SetParameter writes objects as invariant-culture text. CloneAsType copies the name,
 * values and child list into a new instance of another derived type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using Welveza.Tools;

namespace Welveza;

[DataContract]
public abstract class ParametersBase : IParametersBase
{
	[DataMember(Name = "name", Order = 0)]
	public string Name { get; set; }

	/// <summary>
	/// Although private, this field is a data contract member, so it is serialized under the given
	/// name.
	/// </summary>
	[DataMember(Name = "parameters", Order = 1)]
	private readonly IDictionary<string, string> _parameters;

	[DataMember(Name = "child_parameters", Order = 2)]
	private IList<ParametersBase> _childParameters;

	public abstract void EnsureDefaultValues();

	protected ParametersBase()
	{
		_parameters = new Dictionary<string, string>();
		// Starts as an empty array rather than null, but CloneAsType still checks for null because
		// SetChildParameters accepts any list.
		_childParameters = Array.Empty<ParametersBase>();

		// Runs before any derived constructor body, so defaults must not rely on state set there.
		EnsureDefaultValues();
	}

	public T CloneAsType<T>() where T : ParametersBase, new()
	{
		if (Activator.CreateInstance(typeof(T)) is not T clone)
		{
			throw new TopDownException("Could not create type " + typeof(T).Name + ".");
		}

		clone.Name = Name;
		// The new instance already has T's defaults; this instance's values then overwrite them
		// key by key, so T's defaults survive only for keys this instance lacks.
		clone.EnsureDefaultValues();

		foreach (KeyValuePair<string, string> kvp in _parameters)
		{
			clone.SetParameter(kvp.Key, kvp.Value);
		}

		if (_childParameters != null)
		{
			// ToList builds a new list, but the child objects themselves are shared with this
			// instance.
			clone.SetChildParameters(_childParameters.ToList());
		}

		return clone;
	}

	public bool HasParameter(string key)
	{
		return _parameters.ContainsKey(key);
	}

	public string GetParameter(string key)
	{
		// A missing key throws KeyNotFoundException from the dictionary, unlike the typed
		// overload, which throws TopDownException.
		return _parameters[key];
	}

	public Tolerance GetTolerance(string key)
	{
		return Tolerance.Create(_parameters[key]);
	}

	public T GetParameter<T>(string key) where T : struct
	{
		if (_parameters.ContainsKey(key))
		{
			string parameter = _parameters[key];
			return parameter.GetSafe(default(T));
		}

		throw new TopDownException("Unknown parameter: " + key + ".");
	}

	public IEnumerable<T> GetDelimitedParameter<T>(string key) where T : struct
	{
		return GetDelimitedParameter<T>(key, [','])
            ;
	}

	public IEnumerable<T> GetDelimitedParameter<T>(string key, params char[] separator) where T : struct
	{
		string values = _parameters[key];

		// Null or empty text gives an empty sequence; "1,2,3" split on ',' gives three converted
		// items.
		return string.IsNullOrEmpty(values) ? [] : values.Split(separator).Select(x => x.GetSafe(default(T)));
	}

	public bool TryGetParameter(string key, [MaybeNullWhen(false)] out string value)
	{
		return _parameters.TryGetValue(key, out value);
	}

	public bool TryGetParameter<T>(string key, [MaybeNullWhen(false)] out T value) where T : struct
	{
		bool found = _parameters.TryGetValue(key, out string valueString);

		// Conversion runs even when the key is missing, so callers must check the returned flag.
		value = valueString.GetSafe(default(T));

		return found;
	}

	public T GetParameterIfExists<T>(string key, T fallbackValue) where T : struct
	{
		return HasParameter(key) ? GetParameter<T>(key) : fallbackValue;
	}

	public void SetParameter(string key, string value, bool overwriteValue = true)
	{
		// With overwriteValue false an existing key keeps its value, which lets defaults be seeded
		// without replacing stored settings.
		if (overwriteValue || !_parameters.ContainsKey(key))
		{
			_parameters[key] = value;
		}
	}

	public void SetParameter(string key, object value, bool overwriteValue = true)
	{
		// The invariant culture stores 0.5 as "0.5" whatever the current culture; a null value is
		// stored as an empty string.
		SetParameter(key, Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty, overwriteValue);
	}

	protected void SetChildParameters(IList<ParametersBase> childParameters)
	{
		_childParameters = childParameters;
	}

	public IEnumerable<KeyValuePair<string, string>> GetAllParameters()
	{
		// Returns the stored dictionary itself, not a copy.
		return _parameters;
	}

	public IEnumerable<ParametersBase> GetChildParameters()
	{
		return _childParameters;
	}

	IEnumerable<IParametersBase> IParametersBase.GetChildParameters()
	{
		return GetChildParameters();
	}

	ITolerance IParametersBase.GetTolerance(string key)
	{
		return GetTolerance(key);
	}
}
