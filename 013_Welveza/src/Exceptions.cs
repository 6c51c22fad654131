/*
 * Defines the exceptions raised for an unknown delta mass, an unknown element, missing centroid or
 * profile data for a scan, and a missing resolution, each deriving from TopDownException. The scan
 * exceptions keep the scan number and build their message from it.
 */
using Welveza.Biochemistry;

namespace Welveza;

public class UnknownDeltaMassException : TopDownException, IModificationIdentifier
{
	/// <summary>
	/// Keeps the modification set and id so a catch site can report which modification had no known
	/// delta mass.
	/// </summary>
	public UnknownDeltaMassException(string modificationSetId, int modificationId)
	{
		ModificationSetId = modificationSetId;
		ModificationId = modificationId;
	}

	public UnknownDeltaMassException(string modificationSetId, int modificationId, string message) : base(message)
	{
		ModificationSetId = modificationSetId;
		ModificationId = modificationId;
	}

	public UnknownDeltaMassException(string modificationSetId, int modificationId, string message, Exception innerException) : base(message, innerException)
	{
		ModificationSetId = modificationSetId;
		ModificationId = modificationId;
	}

	public string ModificationSetId { get; set; }

	public int ModificationId { get; private set; }

	/// <summary>
	/// Always returns false and sets the out value to null.
	/// </summary>
	public bool TryGetModification(out IModification modification)
	{
		modification = null;
		return false;
	}
}

[Serializable]
public class UnknownElementException : TopDownException
{
	public UnknownElementException() { }
	public UnknownElementException(string message) : base(message) { }
	public UnknownElementException(string message, Exception inner) : base(message, inner) { }
}

public class NoCentroidSpectrumException(int scanNumber) : TopDownException($"Can't access centroid data for scan {scanNumber}.")
{
	public int ScanNumber { get; } = scanNumber;
}

public class NoProfileSpectrumException(int scanNumber) : TopDownException($"Can't access profile data for scan {scanNumber}.")
{
	public int ScanNumber { get; } = scanNumber;
}

public class NoResolutionException : TopDownException
{
	public NoResolutionException() : base("No resolution found for scan.") { }

	public NoResolutionException(string message) : base(message) { }
}
