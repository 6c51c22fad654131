namespace Welveza.Scoring.Lambda
{
    /// <summary>
    /// A candidate's unit area for one fragmentation method, used in scoring.
    /// </summary>
    public interface IUnitArea
    {
    }
}
