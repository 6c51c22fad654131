/*
 * A confidence counts as global exactly when GlobalQvalue has a value.
 */
namespace Welveza.Reporting;

public static class ReportDatabaseCreatorUtility
{
    public static bool IsGlobal(this IQualitativeConfidence confidence) { return confidence.GlobalQvalue.HasValue; }
}
