/*
 * Collects the ion results of one run in memory and writes them to a freshly created SQLite
 * database, along with calibration, parameter, log, filter and threshold data. Ions are buffered
 * in _i2msIons, keyed by group, scan and ion number, and per-scan tallies in _scanIonCounts, keyed
 * by group and scan. Pipeline stages add, update, remove and charge-assign ions through these
 * buffers, mostly via StoriGroupLoader. FinalizeIons writes both buffers and empties them, and
 * Dispose commits. A scan's total must be registered first, because the later count updates skip
 * scans that are unknown.
 */
using System.Collections.Concurrent;
using Welveza.Tools;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Database.Dto;
using Welveza.I2MS.IO;
using Welveza.I2MS.Transients;
using SQLite;

namespace Welveza.I2MS.Database.I2MS;

public class SQLiteI2msLoader : IDisposable
{
	/// <summary>
	/// With the path constructor, every insert runs inside one transaction that is committed only
	/// in Dispose.
	/// </summary>
	protected internal readonly SQLiteConnection _conn;

	/// <summary>
	/// Running sum of the scan counts of all groups added so far; it becomes the next group's
	/// Offset.
	/// </summary>
	private int _totalScans;

	/// <summary>
	/// Pending ions, keyed "group_scan_ion", held until FinalizeIons inserts them.
	/// </summary>
	private ConcurrentDictionary<string, IChargeAssignedIon> _i2msIons = new ConcurrentDictionary<string, IChargeAssignedIon>();

	/// <summary>
	/// Pending per-scan tallies keyed "group_scan". Only LoadTotalTransientPeakCount creates
	/// entries.
	/// </summary>
	private ConcurrentDictionary<string, ScanIonCount> _scanIonCounts = new ConcurrentDictionary<string, ScanIonCount>();

	public SQLiteI2msLoader(string databasePath)
	{
		// Initialize runs before _conn is set, so neither it nor any override may use the
		// connection. It recreates the database file, overwriting any existing one.
		Initialize(databasePath);
		_conn = new SQLiteConnection(databasePath, storeDateTimeAsTicks: true);
		_conn.BeginTransaction();
	}

	public SQLiteI2msLoader(SQLiteConnection conn)
	{
		// An existing connection is used as it is: the database is not recreated, no metadata is
		// written and no transaction is begun here.
		_conn = conn;
		InitializeDatabases();
	}

	public virtual void Initialize(string databasePath)
	{
		SQLiteI2msDatabaseAdmin databaseAdmin = new SQLiteI2msDatabaseAdmin(databasePath);
		databaseAdmin.CreateDatabase(overwrite: true);
		System.Reflection.AssemblyName? name = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
		// The entry assembly's name and version are written as metadata. If either is missing,
		// this throws after the database has already been created.
		if (name == null || name.Name == null || name.Version == null)
		{
			throw new Exception("Could not get assembly name");
		}
		databaseAdmin.WriteMetadata(name.Name, name.Version.ToString());
		InitializeDatabases();
	}

	public virtual void InitializeDatabases()
	{
		_i2msIons = new ConcurrentDictionary<string, IChargeAssignedIon>();
		_scanIonCounts = new ConcurrentDictionary<string, ScanIonCount>();
		_totalScans = 0;
	}

	public void LoadCalibrationSummary(IEnumerable<CalibrationChargeState> chargeStates)
	{
		foreach (CalibrationChargeState chargeState in chargeStates)
		{
			_conn.Insert(CalibrationChargeStateDto.Wrap(chargeState));
		}
	}

	public void LoadCalibrationSummary(IChargeData chargeData)
	{
		// A null model or a null SingleChargeDatas list is reported as a null chargeData. An empty
		// list writes nothing.
		if (chargeData?.SingleChargeDatas == null)
		{
			throw new ArgumentNullException("chargeData");
		}
		foreach (ISingleChargeData singleChargeData in chargeData.SingleChargeDatas)
		{
			_conn.Insert(CalibrationChargeStateDto.Wrap(singleChargeData));
		}
	}

	public StoriGroupLoader AddStoriGroupLoader(string filepath, IStoriBytesProvider flatBufferProvider, int? storiGroupId = null)
	{
		return AddStoriGroupLoader(filepath, flatBufferProvider.GetFileCount(), storiGroupId);
	}

	public StoriGroupLoader AddStoriGroupLoader(string filePath, int currentScanCount, int? storiGroupId = null)
	{
		// An explicit id is used as given; otherwise the id is one above the largest StoriGroup
		// Id. Offset is the scan total before this group: groups of 100 and then 50 scans get
		// offsets 0 and 100 and leave _totalScans at 150.
		StoriGroupDto storiGroup = new StoriGroupDto(storiGroupId ?? AutoIncrementId(), filePath, currentScanCount, _totalScans);
		_conn.Insert(storiGroup);
		_totalScans += currentScanCount;
		return new StoriGroupLoader(this, storiGroup.Id);
	}

	private int AutoIncrementId()
	{
		return _conn.ExecuteScalar<int>("Select Max(Id) from StoriGroup") + 1;
	}

	private void LoadScanIonCounts()
	{
		LoadScanIonCounts(_scanIonCounts.Values);
		// Clearing the buffer stops a later FinalizeIons from inserting the same rows again.
		_scanIonCounts.Clear();
	}

	private void LoadIons()
	{
		foreach (KeyValuePair<string, IChargeAssignedIon> i2msIon in _i2msIons)
		{
			_conn.Insert(I2msIonDto.Wrap(i2msIon.Value));
		}
		_i2msIons.Clear();
	}

	public void LoadParameters(string groupName, ParametersBase parameters)
	{
		// Each key/value pair reported by the parameters object becomes one row under groupName.
		LoadParameters(parameters.GetAllParameters().Select((KeyValuePair<string, string> x) => new I2msParameter(groupName, x.Key, x.Value)));
	}

	public void LoadParameters(IEnumerable<II2msParameter> parameters)
	{
		foreach (II2msParameter parameter in parameters)
		{
			_conn.Insert(I2msParameterDto.Wrap(parameter));
		}
	}

	public void LoadLogLines(IEnumerable<ILogLine> logLines)
	{
		foreach (ILogLine logLine in logLines)
		{
			_conn.Insert(LogLineDto.Wrap(logLine));
		}
	}

	public void LoadScanIonCounts(IEnumerable<IScanIonCount> scanIonCounts)
	{
		foreach (IScanIonCount scanIonCount in scanIonCounts)
		{
			_conn.Insert(ScanIonCountDto.Wrap(scanIonCount));
		}
	}

	public void LoadStoriGroupFilters(IEnumerable<IStoriGroupFilter> storiGroupFilters)
	{
		foreach (IStoriGroupFilter storiGroupFilter in storiGroupFilters)
		{
			_conn.Insert(StoriGroupFilterDto.Wrap(storiGroupFilter));
		}
	}

	public void LoadStoriGroupScanInfoRanges(IEnumerable<IScanInfoRange> ranges, int storiGroupId)
	{
		foreach (IScanInfoRange range in ranges)
		{
			StoriGroupScanInfoRangeDto storiGroupScanInfoRangeDto = StoriGroupScanInfoRangeDto.Wrap(storiGroupId, range);
			_conn.Insert(storiGroupScanInfoRangeDto);
		}
	}

	public virtual void LoadThresholdAggregates(ThresholdAggregator agg)
	{
		ArgumentNullException.ThrowIfNull(agg, "agg");
		// Distinct keeps one row per underlying value when several enum names share that value.
		// Each row takes its text from ThresholdAttribute and its count and flag from the
		// aggregator.
		foreach (ThresholdEvent value in Enum.GetValues<ThresholdEvent>().Distinct())
		{
			_conn.Insert(ThresholdAggregateDto.Create(value, ThresholdAttribute.GetName(value), ThresholdAttribute.GetDescription(value), ThresholdAttribute.GetParameter(value), agg.GetCount(value), agg.GetIsChargeAssignment(value)));
		}
		foreach (RejectedIon rejectedIon in agg.RejectedIons)
		{
			_conn.Insert(RejectedIonDto.Wrap(rejectedIon));
		}
	}

	public void FinalizeIons()
	{
		// Counts are written before ions, and both buffers are empty afterwards.
		LoadScanIonCounts();
		LoadIons();
	}

	public SQLiteI2msLoader Clone(string databasePath)
	{
		// The clone writes to a new, overwritten database at databasePath. Only the in-memory
		// buffers are copied, not rows already inserted here.
		SQLiteI2msLoader clone = new SQLiteI2msLoader(databasePath);
		clone._i2msIons = new ConcurrentDictionary<string, IChargeAssignedIon>();
		foreach (KeyValuePair<string, IChargeAssignedIon> i2msIon in _i2msIons)
		{
			// Ion entries are shared by reference between the two loaders.
			clone._i2msIons[i2msIon.Key] = i2msIon.Value;
		}
		clone._totalScans = _totalScans;
		clone._scanIonCounts = new ConcurrentDictionary<string, ScanIonCount>();
		foreach (KeyValuePair<string, ScanIonCount> scanIonCount in _scanIonCounts)
		{
			// Counts are copied into new objects because their fields are changed in place, so
			// later updates in one loader leave the other's counts alone.
			clone._scanIonCounts[scanIonCount.Key] = new ScanIonCount(scanIonCount.Value.StoriGroupId, scanIonCount.Value.ScanNumber, scanIonCount.Value.RetentionTime, scanIonCount.Value.Total, scanIonCount.Value.Preprocessed, scanIonCount.Value.Processed, scanIonCount.Value.ChargeAssigned);
		}
		return clone;
	}

	public void Dispose()
	{
		// With the path constructor, inserts become durable only at this commit.
		_conn?.Commit();
		_conn?.Dispose();
		GC.SuppressFinalize(this);
	}

	internal void LoadTotalTransientPeakCount(TransientInfo transient, int storiGroupId)
	{
		// Registers a scan with Total set to the unfiltered peak count and its other tallies at 0.
		// Registering the same group and scan twice throws.
		if (!_scanIonCounts.ContainsKey($"{storiGroupId}_{transient.ScanNumber}"))
		{
			_scanIonCounts.TryAdd($"{storiGroupId}_{transient.ScanNumber}", new ScanIonCount(storiGroupId, transient.ScanNumber, transient.RetentionTime, transient.UnfilteredPeakCount, 0, 0, 0));
			return;
		}
		throw new Exception("Transient Key Already present");
	}

	internal void LoadFilteredTransientPeakCount(TransientInfo transient, int storiGroupId)
	{
		// A scan never registered by LoadTotalTransientPeakCount is skipped silently.
		if (_scanIonCounts.ContainsKey($"{storiGroupId}_{transient.ScanNumber}"))
		{
			_scanIonCounts[$"{storiGroupId}_{transient.ScanNumber}"].Preprocessed = transient.Peaks.Count;
		}
	}

	internal void RemoveIons(IReadOnlyCollection<ISingleIon> ions)
	{
		// Processed for each scan drops by the number of removed ions that count as processed.
		// This happens before the key checks below, so a missing ion throws after the counts have
		// already been lowered.
		foreach (KeyValuePair<string, int> scanCount in GenerateSingleIonScanCounts(ions))
		{
			if (_scanIonCounts.TryGetValue(scanCount.Key, out var value))
			{
				value.Processed -= scanCount.Value;
			}
		}
		foreach (ISingleIon ion in ions)
		{
			string ionKey = GetIonKey(ion);
			if (_i2msIons.ContainsKey(ionKey))
			{
				_i2msIons.TryRemove(ionKey, out var _);
				continue;
			}
			// Ions earlier in the collection stay removed when this throws.
			throw new Exception("Single Ion Key Cannot Be Found");
		}
	}

	private static string GetIonKey(ISingleIon ion)
	{
		return $"{ion.StoriGroupId}_{ion.ScanNumber}_{ion.IonNumber}";
	}

	private static I2msIon CreateI2msIon(ISingleIon ion)
	{
		int storiGroupId = ion.StoriGroupId;
		int scanNumber = ion.ScanNumber;
		int ionNumber = ion.IonNumber;
		double mz = ion.Mz;
		double slope = ion.Slope;
		double? rSquared = Utility.GetSafe<double>(ion.RSquared, 0.0);
		double? timeOfBirth = Utility.GetSafe<double>(ion.TimeOfBirth, 0.0);
		double? timeOfDeath = Utility.GetSafe<double>(ion.TimeOfDeath, 0.0);
		// Charge and score come from the ion only when it is charge-assigned; a plain single ion
		// is stored with charge 0 and score 0.
		return new I2msIon(storiGroupId, scanNumber, ionNumber, mz, slope, rSquared, timeOfBirth, timeOfDeath, (ion as IChargeAssignedIon)?.Charge ?? 0, (ion as IChargeAssignedIon)?.ChargeScore ?? 0.0, ion.IsMultiIonProduct, ion.InverseInjectionTimeSeconds, ion.FrequencyCorrectionMzDistance);
	}

	internal void UpdateIons(IReadOnlyCollection<ISingleIon> ions)
	{
		foreach (ISingleIon item in ions)
		{
			string ionKey = GetIonKey(item);
			// TryUpdate replaces the entry only if it still holds the value just read. An
			// unbuffered key throws, and scan tallies are not touched.
			if (_i2msIons.TryGetValue(ionKey, out var value))
			{
				_i2msIons.TryUpdate(ionKey, CreateI2msIon(item), value);
				continue;
			}
			throw new Exception("Single Ion Key Cannot Be Found");
		}
	}

	public void LoadSingleIons(IReadOnlyCollection<ISingleIon> ions)
	{
		// Processed is set rather than added, so a later batch for the same scan replaces the
		// earlier figure. Scans that were never registered are skipped.
		foreach (KeyValuePair<string, int> scanCount in GenerateSingleIonScanCounts(ions))
		{
			if (_scanIonCounts.TryGetValue(scanCount.Key, out var value))
			{
				value.Processed = scanCount.Value;
			}
		}
		foreach (ISingleIon ion in ions)
		{
			string ionKey = GetIonKey(ion);
			if (!_i2msIons.ContainsKey(ionKey))
			{
				_i2msIons.TryAdd(ionKey, CreateI2msIon(ion));
				continue;
			}
			// A duplicate group, scan and ion number throws, and ions earlier in the batch stay
			// added.
			throw new Exception("Single Ion Key Already present");
		}
	}

	private static Dictionary<string, int> GenerateSingleIonScanCounts(IReadOnlyCollection<ISingleIon> ions)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (ISingleIon ion in ions)
		{
			// An ion with slope, birth and death all at 0 is left out of the processed tally. A
			// null birth or death compares unequal to 0, so such an ion is still counted. For
			// example, three ions in group 2, scan 5, one of them all zeros, give {"2_5": 2}.
			if (ion.Slope == 0.0 && ion.TimeOfBirth == 0.0 && ion.TimeOfDeath == 0.0)
			{
				continue;
			}
			string key = $"{ion.StoriGroupId}_{ion.ScanNumber}";
			if (dictionary.ContainsKey(key))
			{
				dictionary[key]++;
			}
			else
			{
				dictionary.Add(key, 1);
			}
		}
		return dictionary;
	}

	public void LoadChargeAssignedIons(IEnumerable<IChargeAssignedIon> ions)
	{
		// ions is enumerated twice. ChargeAssigned becomes the number of ions with a nonzero
		// charge in each registered scan.
		foreach (KeyValuePair<string, int> scanIonCount in GenerateChargeAssignedScanCounts(ions))
		{
			if (_scanIonCounts.TryGetValue(scanIonCount.Key, out var value))
			{
				value.ChargeAssigned = scanIonCount.Value;
			}
		}
		foreach (IChargeAssignedIon ion in ions)
		{
			string ionKey = GetIonKey(ion);
			// Only ions loaded earlier through LoadSingleIons can be replaced; an unknown key
			// throws.
			if (_i2msIons.ContainsKey(ionKey))
			{
				_i2msIons[ionKey] = CreateI2msIon(ion);
				continue;
			}
			throw new Exception("No single ion");
		}
	}

	private static Dictionary<string, int> GenerateChargeAssignedScanCounts(IEnumerable<IChargeAssignedIon> ions)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (IChargeAssignedIon ion in ions)
		{
			// Charge 0 is treated as unassigned and is not counted.
			if (ion.Charge != 0)
			{
				string key = $"{ion.StoriGroupId}_{ion.ScanNumber}";
				if (dictionary.ContainsKey(key))
				{
					dictionary[key]++;
				}
				else
				{
					dictionary.Add(key, 1);
				}
			}
		}
		return dictionary;
	}
}
