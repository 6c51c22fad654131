/*
 * Describes one score column: name, description, keyword, display format, reference bad and good
 * values, log-scale flag and direction. The bad and good values follow the direction; for example
 * SpecEValue has bad 1E-8 and good 1E-100 because lower is better.
 */
namespace Welveza.Reporting;

public class ScoreType : IScoreType
{
    public ScoreType(string name, string description, string keyword, string format, double badValueRange, double goodValueRange, bool isLogScale, ScoreDirection scoreDirection)
    {
        Name = name;
        Description = description;
        Keyword = keyword;
        Format = format;
        ScoreDirection = scoreDirection;
        BadValueRange = badValueRange;
        GoodValueRange = goodValueRange;
        IsLogScale = isLogScale;
    }

    public string Name { get; }
    public string Description { get; }
    public string Keyword { get; }
    public string Format { get; }
    public double BadValueRange { get; }
    public double GoodValueRange { get; }
    public bool IsLogScale { get; }
    public ScoreDirection ScoreDirection { get; }
}
