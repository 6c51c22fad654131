namespace Welveza.Tools;

/// <summary>
/// No relation between the two values is enforced; the caller supplies both.
/// </summary>
public class MassDifference(double difference, double differencePpm)
{
	/// <summary>
	/// Mass difference.
	/// </summary>
	public double Difference { get; } = difference;

	/// <summary>
	/// Mass difference in parts per million.
	/// </summary>
	public double DifferencePpm { get; } = differencePpm;
}
