/*
 * Contract for a disposable reporting loader that exposes only a Commit operation.
 */
namespace Welveza.Reporting;

public interface IReportingLoader : IDisposable
{
    void Commit();
}
