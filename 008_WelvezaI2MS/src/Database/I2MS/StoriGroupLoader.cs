/*
 * Binds one StoriGroup id to the parent loader so callers need not pass it each time. The
 * transient and scan-range calls forward this Id. The ion calls pass the ions through unchanged,
 * so those ions are keyed by the StoriGroupId they carry, not by Id.
 */
using Welveza.I2MS.Transients;

namespace Welveza.I2MS.Database.I2MS;

public class StoriGroupLoader
{
	public SQLiteI2msLoader ParentLoader { get; }

	public int Id { get; }

	public StoriGroupLoader(SQLiteI2msLoader parentLoader, int id)
	{
		ParentLoader = parentLoader;
		Id = id;
	}

	public void LoadTotalTransientPeakCount(TransientInfo transient)
	{
		ParentLoader.LoadTotalTransientPeakCount(transient, Id);
	}

	public void LoadFilteredTransientPeakCount(TransientInfo transient)
	{
		ParentLoader.LoadFilteredTransientPeakCount(transient, Id);
	}

	public void LoadSingleIons(IReadOnlyCollection<ISingleIon> ions)
	{
		ParentLoader.LoadSingleIons(ions);
	}

	public void RemoveIons(IReadOnlyCollection<ISingleIon> ions)
	{
		ParentLoader.RemoveIons(ions);
	}

	public void UpdateIons(IReadOnlyCollection<ISingleIon> ions)
	{
		ParentLoader.UpdateIons(ions);
	}

	public void LoadScanInfoRanges(IEnumerable<IScanInfoRange> ranges)
	{
		ParentLoader.LoadStoriGroupScanInfoRanges(ranges, Id);
	}
}
