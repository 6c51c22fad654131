/*
 * Declares three enums: barcode read states, sample roles, and the analyzer kinds that
 * XtractParameters maps to resolution distributions.
 */
namespace Welveza.Brimerel;

public enum BarcodeStatusType
{
    NotRead,
    Read,
    Unreadable,
    Error,
    Wait
}

public enum SampleType
{
	Unknown,
	Blank,
	QC,
	StdClear,
	StdUpdate,
	StdBracket,
	StdBracketStart,
	StdBracketEnd,
	Program,
	SolventBlank,
	MatrixBlank,
	MatrixSpike,
	MatrixSpikeDuplicate
}

public enum XdkAnalyzerType
{
		Analyzer_FT,
		Analyzer_OT,
		Analyzer_Sector,
		Analyzer_Quad
}
