namespace Welveza.I2MS;

/// <summary>
/// Attribute used to represent parameters.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CadmiumParameterAttribute: System.Attribute
{
    /// <summary>
    /// Human readable name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Human readable description.
    /// </summary>
    public string? Description{ get; set; }

    /// <summary>
    /// The flag to use the Parameter on the Command line.
    /// </summary>
    public string? Parameter { get; set; }

    /// <summary>
    /// The type of the parameter to perform validation.
    /// </summary>
    public required Type Type { get; set; }

    /// <summary>
    /// The number of decimal places for parse to perform validation (-1 means no validation).
    /// </summary>
    public int DecimalPlaces { get; set; }
}
