/*
 * Holds a growable array of named points and answers lookups on it: nearest or first index for an
 * X value, and the minimum or maximum Y over the whole array or over an X range. The binary
 * searches assume the points are in ascending X order. Each X-range query starts at the index
 * FindFirstPeak returns. Append and the PointsArray setter are the only members that change
 * _length. GetLimitsOverXRange hands very long ranges to IndexRangeMinMax chunks run through
 * ParallelSmallTasks and then merges the chunk results.
 */
using System;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	public class NamedPointArray : IXYData
	{
		#region Private Variables
		private int _length;
		private NamedPoint[] _points;
		/// <summary>
		/// Scans one slice of the shared array. The slice starts at _startIndex and stops before
		/// _endIndex. The scan can only widen MinValue and MaxValue, so the caller must seed both
		/// with a Y value from the data. Each instance writes only its own properties, so chunks
		/// can run side by side over one array.
		/// </summary>
		private class IndexRangeMinMax : IExecute
		{
			private readonly NamedPoint[] _points;
			private readonly int _startIndex;
			private readonly int _endIndex;
			public IndexRangeMinMax(NamedPoint[] points, int startIndex, int endIndex)
			{
				_points = points;
				_startIndex = startIndex;
				_endIndex = endIndex;
			}
			// minimum Y value found
			public double MinValue { get; set; }
			// maximum Y value found
			public double MaxValue { get; set; }
			#region IExecute Members
			public void Execute()
			{
				for (var i = _startIndex; i < _endIndex; i++)
				{
					var value = _points[i].Y;
					if (value < MinValue)
					{
						MinValue = value;
					}
					if (value > MaxValue)
					{
						MaxValue = value;
					}
				}
			}
			#endregion
		}
		#endregion
		/// <summary>
		/// Holds the size of the most recent Append only, not a running total.
		/// </summary>
		public int CountAdditionalPoints { get; set; }
		public int Length => _length;

		#region Methody things
		public NamedPoint this[int index]
		{
			get => _points[index];
			set => _points[index] = value;
		}
		public void Append(NamedPoint[] data)
		{
			var keepLength = Length;
			// If _points is null, Array.Resize creates a new array. For example, 3 points plus 2
			// appended gives 5 slots, and the new points go into indices 3 and 4.
			Array.Resize(ref _points, keepLength + data.Length);
			for (var i = 0; i < data.Length; i++)
			{
				_points[keepLength + i] = data[i];
			}
			_length = Length + data.Length;
			CountAdditionalPoints = data.Length;
		}
		/// <summary>
		/// binary search to find point value equal or greater than value passed.
		/// </summary>
		public int FindFirstPeak(double start)
		{
			if (_points == null)
			{
				return -1;
			}
			var theLength = _points.GetLength(0);
			if (theLength == 0)
			{
				return -1;
			}
			// Returns the first index whose X is at least start, or -1 when every X is smaller.
			// The loop keeps X[first] < start <= X[last]. For example, with X {1,3,5,7} and start
			// 4, first moves to 1, last moves to 2, and the method returns 2.
			if (_points[0].X >= start)
			{
				return 0;
			}
			var first = 0;
			var last = theLength - 1;
			if (_points[last].X < start)
			{
				return -1;
			}
			while (last > first + 1)
			{
				var pointIndex = (last + first) / 2;
				if (_points[pointIndex].X < start)
				{
					first = pointIndex;
				}
				else
				{
					last = pointIndex;
				}
			}
			return last;
		}
		public int FindFirstPointAfterStart(double rangeStart, double rangeEnd)
		{
			if (_points == null)
			{
				return -1;
			}
			var theLength = _points.GetLength(0);
			if (theLength == 0)
			{
				return -1;
			}
			// Works like FindFirstPeak but also returns -1 when even the first point lies beyond
			// rangeEnd. Later points are not checked against rangeEnd.
			if (_points[0].X > rangeEnd)
			{
				return -1;
			}
			if (_points[0].X >= rangeStart)
			{
				return 0;
			}
			var first = 0;
			var last = theLength - 1;
			if (_points[last].X < rangeStart)
			{
				return -1;
			}
			while (last > first + 1)
			{
				var pointIndex = (last + first) / 2;
				if (_points[pointIndex].X < rangeStart)
				{
					first = pointIndex;
				}
				else
				{
					last = pointIndex;
				}
			}
			return last;
		}
		public int FindPoint(double find)
		{
			if (_points == null)
			{
				return -1;
			}
			var theLength = _points.GetLength(0);
			if (theLength == 0)
			{
				return -1;
			}
			// Picks whichever of the first point at or after find and the point just before it is
			// closer. A tie goes to the later point. For example, with X {1,3,5,7} and find 3.9,
			// found is 2, but 3 is 0.9 away against 1.1, so the method returns 1. A value past the
			// last X returns the last index.
			var found = FindFirstPeak(find);
			if (found >= 0)
			{
				if (found == 0 || theLength == 1)
				{
					return 0;
				}
				var other = found - 1;
				if (Math.Abs(_points[other].X - find) < Math.Abs(_points[found].X - find))
				{
					return other;
				}
			}
			else
			{
				found = theLength - 1;
			}
			return found;
		}
		public int FindPointBeforeStart(double start, double end)
		{
			// Steps back one place so the point just before rangeStart is included. Results of 0
			// and -1 pass through unchanged.
			var index = FindFirstPointAfterStart(start, end);
			if (index > 0)
			{
				index--;
			}
			return index;
		}
		public double GetAbsoluteMaximumYOverXRange(double startRange, double endRange)
		{
			var max = 0.0;
			var index = FindFirstPeak(startRange);
			if (index < 0)
			{
				return 0.0;
			}
			// Seeding from the first in-range point lets an all-negative range report its real
			// extreme. If no point has X at or below endRange, the method returns 0.0.
			if (index < _length && _points[index].X <= endRange)
			{
				max = Math.Abs(_points[index].Y);
				index++;
			}
			while (index < _length && _points[index].X <= endRange)
			{
				var abs = Math.Abs(_points[index].Y);
				if (abs > max)
				{
					max = abs;
				}
				index++;
			}
			return max;
		}
		public int GetIndexOfMaximumY()
		{
			// Returns 0 for an empty array, while GetIndexOfMinimumY returns -1. Ties keep the
			// earliest index.
			var i = 1;
			var imax = 0;
			var max = 0.0;
			if (_length > 0)
			{
				max = _points[0].Y;
			}
			for (; i < _length; i++)
			{
				var y = _points[i].Y;
				if (y > max)
				{
					max = y;
					imax = i;
				}
			}
			return imax;
		}
		public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
		{
			var max = 0.0;
			var imax = 0;
			// Returns 0 both when nothing lies at or after startRange and when the first such
			// point is beyond endRange.
			var index = FindFirstPeak(startRange);
			if (index < 0)
			{
				return 0;
			}
			if (index < _length && _points[index].X <= endRange)
			{
				max = _points[index].Y;
				imax = index;
				index++;
			}
			while (index < _length && _points[index].X <= endRange)
			{
				var value = _points[index].Y;
				if (value > max)
				{
					max = value;
					imax = index;
				}
				index++;
			}
			return imax;
		}
		public int GetIndexOfMinimumY()
		{
			var i = 1;
			var imin = -1;
			var min = 0.0;
			if (_length > 0)
			{
				min = _points[0].Y;
				imin = 0;
			}
			for (; i < _length; i++)
			{
				var y = _points[i].Y;
				if (y < min)
				{
					min = y;
					imin = i;
				}
			}
			return imin;
		}
		public DoubleRange GetLimitsOfY()
		{
			var i = 1;
			if (_length <= 0)
			{
				return new DoubleRange(0.0, 0.0);
			}
			var ymax = _points[0].Y;
			var ymin = ymax;
			for (; i < _length; i++)
			{
				var y = _points[i].Y;
				if (y > ymax)
				{
					ymax = y;
				}
				if (y < ymin)
				{
					ymin = y;
				}
			}
			return new DoubleRange(ymin, ymax);
		}
		public DoubleRange GetLimitsOverXRange(double startRange, double endRange)
		{
			var max = 0.0;
			var min = 0.0;
			var index = FindFirstPeak(startRange);
			if (index < 0)
			{
				return new DoubleRange(0.0, 0.0);
			}
			if (index < _length && _points[index].X <= endRange)
			{
				min = max = _points[index].Y;
				index++;
			}
			// Turns endRange into an exclusive end index. That is the first X at or above
			// endRange, moved one further if that X equals endRange within 1E-20. A result of -1
			// means the range runs to the end. For example, with X {1,3,5,7} and endRange 5, last
			// becomes 3, so index 2 is included.
			var last = FindFirstPeak(endRange);
			if (last < 0)
			{
				last = _length;
			}
			else if (last >= _length)
			{
				last = _length;
			}
			else if (Math.Abs(_points[last].X - endRange) < 1E-20)
			{
				last++;
			}
			var actualPoints = _points;
			var workLength = last - index;
			// if work length is less than some arbitrary number, 
			// don't do the optimization - it has coding and processing overhead
			const int threshold = 30000;
			if (workLength > threshold)
			{
				// With workLength 70000, divide is 70000/30000+1 = 3 and piece is 23333. The last
				// chunk runs to last, so it also takes the remainder and covers 23334 points.
				var divide = workLength / threshold + 1;
				var piece = workLength / divide;
				var pieces = new IndexRangeMinMax[divide];
				int j;
				for (j = 0; j < divide; j++)
				{
					var start = piece * j + index;
					var end = last;
					if (j < divide - 1)
					{
						end = start + piece;
					}
					// Each chunk starts from the seeded min and max, so merging by the smallest
					// MinValue and largest MaxValue gives the same result as a single scan.
					var chunk = new IndexRangeMinMax(actualPoints, start, end) { MinValue = min, MaxValue = max };
					pieces[j] = chunk;
				}
				var pTask = new ParallelSmallTasks { MaxWorkers = Environment.ProcessorCount };
				pTask.RunInParallel(pieces);
				for (j = 0; j < divide; j++)
				{
					var chunk = pieces[j];
					if (chunk.MinValue < min)
					{
						min = chunk.MinValue;
					}
					if (chunk.MaxValue > max)
					{
						max = chunk.MaxValue;
					}
				}
			}
			else
			{
				// A serial scan over the same half-open range [index, last).
				while (index < last)
				{
					var value = actualPoints[index].Y;
					if (value > max)
					{
						max = value;
					}
					if (value < min)
					{
						min = value;
					}
					index++;
				}
			}
			return new DoubleRange(min, max);
		}
		public double GetMaximumY()
		{
			var i = 1;
			var max = 0.0;
			if (_length > 0)
			{
				max = _points[0].Y;
			}
			for (; i < _length; i++)
			{
				var y = _points[i].Y;
				if (y > max)
				{
					max = y;
				}
			}
			return max;
		}
		public double GetMaximumYOverXRange(double startRange, double endRange)
		{
			var max = 0.0;
			var index = FindFirstPeak(startRange);
			if (index < 0)
			{
				return 0.0;
			}
			if (index < _length && _points[index].X <= endRange)
			{
				max = _points[index].Y;
				index++;
			}
			while (index < _length && _points[index].X <= endRange)
			{
				var value = _points[index].Y;
				if (value > max)
				{
					max = value;
				}
				index++;
			}
			return max;
		}
		public double GetMinimumY()
		{
			var i = 1;
			var points = _points;
			var length = _length;
			// An empty array gives 0.0.
			var min = 0.0;
			if (length > 0)
			{
				min = points[0].Y;
			}
			for (; i < length; i++)
			{
				if (points[i].Y < min)
				{
					min = points[i].Y;
				}
			}
			return min;
		}
		public XYPoint Point(int index)
		{
			return new XYPoint { X = _points[index].X, Y = _points[index].Y };
		}
		/// <summary>
		/// Returns the internal array itself, so writes through it change this instance.
		/// </summary>
		public NamedPoint[] PointsArray()
		{
			return _points;
		}
		public void PointsArray(NamedPoint[] value)
		{
			// A null value is ignored. Otherwise the caller's array is adopted as is, and Length
			// becomes its full length.
			if (value == null)
			{
				return;
			}
			_points = value;
			_length = value.Length;
		}
		public double X(int index)
		{
			return _points[index].X;
		}
		public double Y(int index)
		{
			return _points[index].Y;
		}
		public double GetMinimumYOverXRange(double startRange, double endRange)
		{
			var min = 0.0;
			var index = FindFirstPeak(startRange);
			if (index < 0)
			{
				return 0.0;
			}
			if (index < _length && _points[index].X <= endRange)
			{
				min = _points[index].Y;
				index++;
			}
			// Uses the same exclusive end rule as GetLimitsOverXRange, but always scans serially.
			// A range with no points returns 0.0.
			var last = FindFirstPeak(endRange);
			if (last < 0)
			{
				last = _length;
			}
			else if (last >= _length)
			{
				last = _length;
			}
			else if (Math.Abs(_points[last].X - endRange) < 1E-20)
			{
				last++;
			}
			var points = _points;
			while (index < last)
			{
				if (points[index].Y < min)
				{
					min = points[index].Y;
				}
				index++;
			}
			return min;
		}
		#endregion
	}
}
