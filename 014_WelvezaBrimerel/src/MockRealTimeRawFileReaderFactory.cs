/*
 * Starts one MockRealTimeRawFileReader acquisition and hands out wrapping readers that each take
 * their own thread accessor from a shared thread manager but read scan progress from that single
 * base reader. Each wrapper copies the base reader's first scan and current acquisition scan when
 * created, and moves its last scan forward only when RefreshViewOfFile is called. Dispose closes
 * the manager and then the base reader, which cancels and waits for its acquisition task.
 */
using System;
using System.Threading.Tasks;
using Welveza.SpectralProcessing;

namespace Welveza.Brimerel
{
	public class MockRealTimeRawFileReaderFactory : IInstrumentDataFileReaderFactory, IDisposable
	{
		private readonly BrimerelFisher.CommonCore.Data.Interfaces.IRawFileThreadManager _manager;
		private MockRealTimeRawFileReader _baseReader;

		private MockRealTimeRawFileReaderFactory(string filePath, MockRealTimeRawFileReader baseReader)
		{
			_manager = BrimerelFisher.CommonCore.Data.Business.RawFileReaderFactory.CreateThreadManager(filePath);
			_baseReader = baseReader;
		}

		public static MockRealTimeRawFileReaderFactory CreateAndStartAcquisition(string filePath,
			int? firstScan = null, int? acquisitionStartScan = null, int? acquisitionEndScan = null,
			double scanFrequencyHz = 1)
		{
			MockRealTimeRawFileReader baseReader = MockRealTimeRawFileReader.CreateAndStartAcquisition(filePath,
				firstScan, acquisitionStartScan, acquisitionEndScan, scanFrequencyHz);

			return new MockRealTimeRawFileReaderFactory(filePath, baseReader);
		}

		public Task<IInstrumentDataFileReader> GetFileReader()
		{
			var threadAccessor = _manager.CreateThreadAccessor();
			// Each call builds a new wrapper with a fresh accessor over the same base reader, and
			// the returned task is already complete.
			return Task.FromResult((IInstrumentDataFileReader)new WrappingMockReader(threadAccessor, _baseReader));
		}

		public void Dispose()
		{
			_manager?.Dispose();
			_baseReader.Dispose();
		}

		/// <summary>
		/// Needed for the SAME_THREAD sanity check test.
		/// </summary>
		private class WrappingMockReader : RawFileReader
		{
			private MockRealTimeRawFileReader bk;
			private int _firstScanNumber;
			private int _lastScanNumber;

			public WrappingMockReader(BrimerelFisher.CommonCore.Data.Interfaces.IRawDataExtended threadAccessor, MockRealTimeRawFileReader baseMockReader)
				: base(threadAccessor)
			{
				bk = baseMockReader;
				_firstScanNumber = bk.FirstScanNumber;
				// This reads the running acquisition counter rather than bk.LastScanNumber, so a
				// new wrapper sees progress even if the base reader was never refreshed.
				_lastScanNumber = bk.CurrentAcquisitionScanNumber;
			}

			public override int FirstScanNumber
			{
				get { return _firstScanNumber; }
			}

			public override int LastScanNumber
			{
				get { return _lastScanNumber; }
			}

			public override bool InAcquisition => bk.AcquisitionEndScan != null ? bk.AcquisitionEndScan != LastScanNumber : base.LastScanNumber != LastScanNumber;

			public override void RefreshViewOfFile()
			{
				_lastScanNumber = bk.CurrentAcquisitionScanNumber;
			}
		}
	}
}
