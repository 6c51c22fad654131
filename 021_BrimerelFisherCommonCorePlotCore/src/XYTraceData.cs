/*
 * Holds X/Y points in an array and answers queries on them: binary searches turn an X value into
 * an index, and linear scans find Y minima, maxima and limits over all points or between two X
 * values. The searches assume X ascends through the array. Each range scan starts at the index
 * from FindFirstPeak and walks forward while X stays within the range end.
 */
using System;
using System.Linq;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
	public class XYTraceData: IXYData
	{
		/// <summary>
		/// The setter keeps the caller's array, and the getter and indexer expose it directly.
		/// </summary>
		private XYPoint[] _points;
		private int _length;

		///<summary> This is a holdover: The number of points in the array should be the length </summary>
		public int Length { get { return _length; } }

		/// <summary>
		/// Returns the points array
		/// </summary>
		/// <returns></returns>
		public XYPoint[] PointsArray()
		{
			return _points;
		}

		/// <summary>
		/// Setter for PointsArray
		/// </summary>
		/// <param name="value"></param>
		public void PointsArray(XYPoint[] value)
		{
			// A null argument is ignored, leaving the previous points and length in place.
			if (value != null)
			{
				_points = value;
				_length = value.Length;
			}
		}

		public XYPoint this[int index]
		{
			get { return _points[index]; }
			set { _points[index] = value; }
		}

		/// <summary>
		/// Returns -1 with no points, when the first X is past rangeEnd or when the last X is below
		/// rangeStart; otherwise returns the first index with X at or above rangeStart.
		/// </summary>
		public int FindFirstPointAfterStart(double rangeStart, double rangeEnd)
		{
			if (_points == null)
			{
				return -1;
			}
			var numPoints = _points.GetLength(0);
			if (numPoints == 0) return -1;
			if (_points[0].X > rangeEnd) return -1;
			if (_points[0].X >= rangeStart) return 0;
			var indxStart = 0;
			var indxEnd = numPoints - 1;
			if (_points[indxEnd].X < rangeStart) return -1;
			// Invariant: X at indxStart is below rangeStart and X at indxEnd is not. For X =
			// 0,1,2,3 and rangeStart 1.5, mid 1 moves indxStart to 1, mid 2 moves indxEnd to 2,
			// and 2 is returned.
			while (indxEnd > indxStart + 1)
			{
				var mid = (indxEnd + indxStart) / 2;
				if (_points[mid].X < rangeStart) indxStart = mid;
				else indxEnd = mid;
			}
			return indxEnd;
		}

		public int FindPointBeforeStart(double start, double end)
		{
			var index = FindFirstPointAfterStart(start, end);
			// Steps back one point so the result is the last point before the start where one
			// exists; 0 and -1 pass through unchanged.
			if (index > 0) index -= 1;
			return index;
		}

		public int FindPoint(double find)
		{
			if (_points == null)
			{
				return -1;
			}
			var numPoints = _points.GetLength(0);
			if (numPoints == 0) return -1;
			//start is <= start of the array - return 0
			var v = FindFirstPeak(find);
			if (v >= 0)
			{
				if (0 == v || 1 == numPoints) return 0;
				var vBefore = v - 1;
				if (Math.Abs(_points[vBefore].X - find) < Math.Abs(_points[v].X - find)) return vBefore;
			}
			else
			{
				v = numPoints - 1;
			}
			return v;
		}

		/// <summary>
		/// Same search as FindFirstPointAfterStart without the rangeEnd check, so -1 means no
		/// points or every X below start.
		/// </summary>
		public int FindFirstPeak(double start)
		{
			if (_points == null)
			{
				return -1;
			}
			var numPoints = _points.GetLength(0);
			if (numPoints == 0) return -1;
			//start is <= start of the array - return 0
			if (_points[0].X >= start) return 0;
			var indxStart = 0;
			var indxEnd = numPoints - 1;
			if (_points[indxEnd].X < start) return -1;
			while (indxEnd > indxStart + 1)
			{
				var mid = (indxEnd + indxStart) / 2;
				if (_points[mid].X < start) indxStart = mid;
				else indxEnd = mid;
			}
			return indxEnd;
		}

		///<summary>After a call to .Append(), this value will be the count of the additional points </summary>
		public int CountAdditionalPoints { get; set; }

		public double GetMaximumY()
		{
			var i = 0;
			var maxMax = 0.0;
			if (_length > 0)
			{
				maxMax = _points[0].Y;
			}
			for (i = 1; i < _length; i++)
			{
				var yVal = _points[i].Y;
				if (yVal > maxMax) maxMax = yVal;
			}
			return maxMax;
		}

		public int GetIndexOfMaximumY()
		{
			var i = 0;
			var maxIndex = 0;
			var maxMax = 0.0;
			if (_length > 0)
			{
				maxMax = _points[0].Y;
			}
			for (i = 1; i < _length; i++)
			{
				var yVal = _points[i].Y;
				// Strict comparison keeps the first index on ties; with no points 0 is returned.
				if (yVal > maxMax)
				{
					maxMax = yVal;
					maxIndex = i;
				}
			}
			return maxIndex;
		}

		public double GetMaximumYOverXRange(double startRange, double endRange)
		{
			var maxMax = 0.0;
			var i = FindFirstPeak(startRange);
			if (i < 0)
				return 0.0;

			// If the first point at or above startRange is already past endRange, no point is in
			// range and 0.0 is returned.
			if (i < _length && _points[i].X <= endRange)
			{
				maxMax = _points[i].Y;
				i++;
			}
			while (i < _length && _points[i].X <= endRange)
			{
				var yVal = _points[i].Y;
				if (yVal > maxMax) maxMax = yVal;
				i++;
			}
			return maxMax;
		}

		public DoubleRange GetLimitsOverXRange(double startRange, double endRange)
		{
			double max = 0, min = 0;

			var i = FindFirstPeak(startRange);
			if(i<0)
				return new DoubleRange(0.0, 0.0);

			if (i < _length && _points[i].X <= endRange)
            {
				min= max = _points[i].Y;
				i++;
			}
			while (i < _length && _points[i].X <= endRange)
			{
				var yVal = _points[i].Y;
				if (yVal > max) max = yVal;
				if (yVal < min) min = yVal;
				i++;
			}
			return new DoubleRange(min, max);
		}

		public DoubleRange GetLimitsOfY()
		{
			if (_length == 0) return new DoubleRange(0.0,0.0);
			double min, max;
			min = max = _points[0].Y;
			for (int i = 1; i < _length; i++)
			{
				var yVal = _points[i].Y;
				if (yVal > max) max = yVal;
				if (yVal < min) min = yVal;
			}
			return new DoubleRange(min, max);
		}

		public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
		{
			var maxMax = 0.0;
			int maxIndex = 0;
			var i = FindFirstPeak(startRange);
			if(i<0)
				return 0;
			if (i < _length && _points[i].X <= endRange)
			{
				maxMax = _points[i].Y;
				maxIndex = i;
				i++;
			}
			while (i < _length && _points[i].X <= endRange)
			{
				var yVal = _points[i].Y;
				if (yVal > maxMax)
				{
					maxMax = yVal;
					maxIndex = i;
				}
				i++;
			}
			return maxIndex;
		}

		public double X(int index)
		{
			return _points[index].X;
		}

		public double Y(int index)
		{
			return _points[index].Y;
		}

		//IXYData
		public XYPoint Point(int index)
		{
			return new XYPoint {X = _points[index].X, Y = _points[index].Y};
		}

		public void Append(XYPoint[] data)
		{
			var endV = Length;
			// Array.Resize creates the array when none was set and keeps the existing points; the
			// new ones are written after them.
			Array.Resize(ref _points, endV + data.Length);
			for (var i = 0; i < data.Length; i++)
			{
				_points[endV + i] = data[i];
			}
			_length = endV + data.Length;
			CountAdditionalPoints = data.Length;
		}

		public double GetMinimumY()
		{
			var i = 0;
			var minMin = 0.0;
			if (_length > 0)
			{
				minMin = _points[0].Y;
			}
			for (i = 1; i < _length; i++)
			{
				var yVal = _points[i].Y;
				if (yVal < minMin) minMin = yVal;
			}
			return minMin;
		}

		public int GetIndexOfMinimumY()
		{
			var i = 0;
			// Unlike GetIndexOfMaximumY, an empty trace gives -1 here.
			var minIndex = -1;
			var minMin = 0.0;
			if (_length > 0)
			{
				minMin = _points[0].Y;
				minIndex = 0;
			}
			for (i = 1; i < _length; i++)
			{
				var yVal = _points[i].Y;
				if (yVal < minMin)
				{
					minMin = yVal;
					minIndex = i;
				}
			}
			return minIndex;
		}

		public double GetAbsoluteMaximumYOverXRange(double startRange, double endRange)
		{
			var maxMax = 0.0;
			var i = FindFirstPeak(startRange);
			if (i < 0) return 0.0;
			if (i < _length && _points[i].X <= endRange)
			{
				maxMax = Math.Abs(_points[i].Y);
				i++;
			}
			while (i < _length && _points[i].X <= endRange)
			{
				var yVal = Math.Abs(_points[i].Y);
				if (yVal > maxMax) maxMax = yVal;
				i++;
			}
			return maxMax;
		}

		public double GetMinimumYOverXRange(double startRange, double endRange)
		{
			var minimum = 0.0;
			var i = FindFirstPeak(startRange);
			if(i<0)
				return 0.0;
			if (i < _length && _points[i].X <= endRange)
			{
				minimum = _points[i].Y;
				i++;
			}
			// end is one past the last point with X at or below endRange: it is bumped on an exact
			// match, or set to the full length when every X is below endRange. For X = 0,1,2,3 and
			// range 1 to 2, i is 2 after the first point and end becomes 3.
			var end = FindFirstPeak(endRange);
			if (end < 0)
				end = _length;
			else if (end >= _length)
				end = _length;
			else if (Math.Abs(_points[end].X - endRange) < 1e-20) end++;
			var points = _points;
			for (; i < end; i++)
			{
				if (points[i].Y < minimum)
					minimum = points[i].Y;
			}
			return minimum;
		}
	}
}
