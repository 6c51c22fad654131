using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welveza.Brimerel
{
	/// <summary>
	/// This class is similar in concept to MockRawFileReader.
	/// The difference is that this one begins the acquisition in a separate thread,
	/// making it with behavior that looks most similar to a RawFileReader in active acquisition.
	/// </summary>
	public class MockRealTimeRawFileReader : RawFileReader
	{
		private int _firstScanNumber;
		private int _lastScanNumber;

		private MockRealTimeRawFileReader(string filePath)
			: base(filePath)
		{
			CancellationTokenSource = new CancellationTokenSource();
		}

		/// <summary>
		/// Create one of these mock real time acquisition readers.
		/// Scan sets up a timer that will go from 'acquisitionStart' to 'acquisitionEnd',
		/// initially being haveing this reader look like its the first scan exists.
		/// Once the time is actually up, LastScanNumber will match the latest one visible to the reader.
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="firstScan">First scan initially visible</param>
		/// <param name="acquisitionStartScan">scan of data that will appear first (add to first scan)</param>
		/// <param name="acquisitionEndScan">this acquisition will say "in acquisition" until this point</param>
		/// <param name="scanFrequencyHz">data acquisition speed (default 1Hz)</param>
		public static MockRealTimeRawFileReader CreateAndStartAcquisition(string filePath,
			int? firstScan = null, int? acquisitionStartScan = null, int? acquisitionEndScan = null,
			double scanFrequencyHz = 1)
		{
			MockRealTimeRawFileReader fileReader = new MockRealTimeRawFileReader(filePath);
			fileReader.ScanFrequencyHz = scanFrequencyHz;

			fileReader.StartAcquisition(firstScan, acquisitionStartScan, acquisitionEndScan);
			return fileReader;
		}

		public override int FirstScanNumber
		{
			get { return _firstScanNumber; }
		}

		public override int LastScanNumber
		{
			get { return _lastScanNumber; }
		}

		/// <summary>
		/// True until the background task has published the end scan, whether or not
		/// RefreshViewOfFile has caught this reader up.
		/// </summary>
		public override bool InAcquisition => AcquisitionEndScan != null ? AcquisitionEndScan != CurrentAcquisitionScanNumber : base.LastScanNumber != CurrentAcquisitionScanNumber;

		public int AcquisitionStartScan { get; private set; }
		public int? AcquisitionEndScan { get; private set; }
		public double ScanFrequencyHz { get; private set; }

		public async Task WaitForAcquisitionToFinish()
		{
			if (AcquisitionTask != null)
			{
				await AcquisitionTask;
			}
		}

		private Task AcquisitionTask { get; set; }
		internal int CurrentAcquisitionScanNumber { get; set; }
		private CancellationTokenSource CancellationTokenSource { get; set; }

		public override void RefreshViewOfFile()
		{
			// LastScanNumber advances only here, so callers see new scans only after refreshing.
			_lastScanNumber = CurrentAcquisitionScanNumber;
		}

		private void StartAcquisition(int? firstScan, int? acquisitionStartScan, int? acquisitionEndScan)
		{
			_firstScanNumber = firstScan ?? base.FirstScanNumber;
			// With defaults and a first scan of 1, the start is 2, so scan 1 is visible at once
			// and scan 2 is the first to appear.
			AcquisitionStartScan = acquisitionStartScan ?? _firstScanNumber + 1;
			AcquisitionEndScan = acquisitionEndScan ?? base.LastScanNumber;

			_lastScanNumber = AcquisitionStartScan - 1;
			CurrentAcquisitionScanNumber = _lastScanNumber;

			var token = CancellationTokenSource.Token;

			AcquisitionTask = Task.Run(async () =>
			{
				// Period in whole milliseconds, truncated: 1 Hz gives 1000, 3 Hz gives 333.
				int delay = (int)(1d / ScanFrequencyHz * 1000);
				for (int i = AcquisitionStartScan; i <= AcquisitionEndScan; i++)
				{
					// Task.Delay will often throw when cancelled. That's okay, just return without setting the scan number.
					try
					{
						await Task.Delay(delay, token);
					}
					catch (TaskCanceledException)
					{
						return;
					}

					if (token.IsCancellationRequested) return; // Task.Delay didn't throw, but still cancelled. Just return without setting the scan number.
					// Each scan appears one full period after the previous one, so the start scan
					// appears only after the first delay.
					CurrentAcquisitionScanNumber = i;
				}
			});
		}

		public override void Dispose()
		{
			// Cancel before waiting; otherwise Wait blocks until the whole remaining acquisition
			// has been replayed.
			CancellationTokenSource?.Cancel();
			AcquisitionTask?.Wait();
			AcquisitionTask?.Dispose();
			base.Dispose();
		}
	}
}
