using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
	/// <summary>
	/// feature to test ability to add keys etc to plot points
	/// </summary>
	public struct NamedPoint
	{
		/// <summary>
		/// x value (byte cast as needed)
		/// </summary>
		public double X { get; set; }
		/// <summary>
		/// Y value(maybe an offset to get on plot)
		/// </summary>
		public double Y { get; set; }
		/// <summary>
		/// used to find points inded on spectrum
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// used if this is a label for a peak so the peak x and y values can be found
		/// </summary>
		public string PeakKey { get; set; }

		/// <summary>
		/// standard equal
		/// </summary>
		/// <param name="obj">obj to test</param>
		/// <returns>equal</returns>
		public override bool Equals(Object obj)
		{
			// If parameter is null return false.
			if (obj == null)
				return false;
			
			// If parameter cannot be cast to Point return false.
			if (!(obj is NamedPoint))
				return false;
			// Equals compares all four fields.
			NamedPoint p = (NamedPoint)obj;
			
			// Return true if the fields match:
			return (X == p.X) && (Y == p.Y) && (Key == p.Key) && (PeakKey == p.PeakKey);
		}

		/// <summary>
		/// standard equals
		/// </summary>
		/// <param name="point">item to test</param>
		/// <returns>equal</returns>
		public bool Equals(NamedPoint point)
		{
			return X == point.X && Y == point.Y && Key == point.Key && PeakKey == point.PeakKey;
		}

		/// <summary>
		/// standard get hash code
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode()
		{
			// Null keys hash as 0, which keeps the hash consistent with Equals for null strings.
			return (X.GetHashCode()) ^ (Y.GetHashCode()) ^ (Key?.GetHashCode() ?? 0) ^ (PeakKey?.GetHashCode() ?? 0);
		}

		/// <summary>
		/// standard equal
		/// </summary>
		/// <param name="first">compare to</param>
		/// <param name="second">item two</param>
		/// <returns>equal</returns>
		public static bool operator ==(NamedPoint first, NamedPoint second)
		{
			// The == operator compares all four fields, like Equals.
			return first.X == second.X && first.Y == second.Y && first.Key == second.Key && first.PeakKey == second.PeakKey;
		}

		/// <summary>
		/// not equal
		/// </summary>
		/// <param name="first">compare to</param>
		/// <param name="second">item two</param>
		/// <returns>not equal</returns>
		public static bool operator !=(NamedPoint first, NamedPoint second)
		{
		    return !(first == second);
		}
	}

	/// <summary>
	/// a wrapper class for a NamedPoint array
	/// </summary>
	public class NamedPointArray : IXYData
	{
		NamedPoint[] _points = Array.Empty<NamedPoint>();

		/// <summary>
		/// length
		/// </summary>
		public int Length
		{
			get
			{
				return _length;
			}
		}
        int _length;

		/// <summary>
		/// get array
		/// </summary>
		/// <returns>all the points</returns>
		public NamedPoint[] PointsArray()
		{
			return _points;
		}

		/// <summary>
		/// set array
		/// </summary>
		/// <param name="value">points to set</param>
		public void PointsArray(NamedPoint[] value)
		{
			// A null argument is ignored, and the previous points and length are kept.
			if (value != null)
			{
				_points = value; 
				_length = value.Length;
			}
		}

		/// <summary>
		/// get or set a point
		/// </summary>
		/// <param name="index">index of the point</param>
		/// <returns>the point</returns>
		public NamedPoint this[int index]
		{
			get
			{
				return _points[index];
			}
			set
			{
				_points[index] = value;
			}
		}

		/// <summary>
		/// find index into points of the first point on or after start
		/// </summary>
		/// <param name="rangeStart">the x value we need to search for</param>
		/// <param name="rangeEnd">the end of the range we are looking for</param>
		/// <returns>the dindex of the peak that is just after X pos</returns>
		public int FindFirstPointAfterStart(double rangeStart, double rangeEnd)
		{
			if (_points == null)
			{
				return -1;
			}
			int len = _points.GetLength(0);
			if (len == 0)
			{
				return -1;
			}
			// This returns -1 when the data lies wholly after rangeEnd or wholly before
			// rangeStart. rangeEnd is used only in this check. The X values must be in ascending
			// order.
			if (_points[0].X > rangeEnd)
				return -1; // whole plot after this

			if (_points[0].X >= rangeStart)
				return 0;

			int startIndex = 0;
			int endIndex = len - 1;
			
			if (_points[endIndex].X < rangeStart) // last one is before - no data
				return -1;

			// the index is inbetween

			// there will be gaps in the start scans of a multiplexed run
			while (endIndex > (startIndex + 1))
			{
				int mid = (endIndex + startIndex) / 2;
				if (_points[mid].X < rangeStart)
				{
					startIndex = mid;
				}
				else
				{
					endIndex = mid;
				}
			}
			return endIndex;  // end index is >= rangeStart
		}

		/// <summary>
		/// find the first point on or before the start of the range.
		/// </summary>
		/// <param name="start">start of range</param>
		/// <param name="end">range end (i"do not actually use unless optimised</param>
		/// <returns>the xindex</returns>
		public int FindPointBeforeStart(double start, double end)
		{
			var ret = FindFirstPointAfterStart(start, end);
			// find point we need to start with - scan back once
			if (ret > 0)
				ret--;

			return ret;
		}


		/// <summary>
		/// find the spot for a given 
		/// </summary>
		/// <param name="find">the x position to find</param>
		/// <returns>the point on or before the find point</returns>
		public int FindPoint(double find)
		{
			if (_points == null)
			{
				return -1;
			}
			int len = _points.GetLength(0);
			if (len == 0)
			{
				return -1;
			}

			// FindFirstPeak gives the first X >= find. The point before it is returned if it is
			// strictly closer, and a tie goes to the later point. For example, with X values 10
			// and 20 and find 14, the result is index 0.
			var pos = FindFirstPeak(find);
			if (pos >= 0)   // inside points
			{
				if (pos == 0 || len == 1)
					return 0;
				var prevPos = pos - 1;
				var distPrev = Math.Abs(_points[prevPos].X - find);

				var distPos = Math.Abs(_points[pos].X - find);

				if (distPrev < distPos) // one back is closer
					return prevPos;
			}
			else  // past the end
			{
				// A value past the last X is clamped to the last index.
				pos = len - 1; // we will just clip at the last
			}
			return pos;  // clip at this
		}

		/// <summary>
		/// find index of positon that is just after start
		/// </summary>
		/// <param name="start">time or mass we need to search for</param>
		/// <returns>the dindex peak is just after X pos</returns>
		public int FindFirstPeak(double start)
		{
			if (_points == null)
			{
				return -1;
			}
			int len = _points.GetLength(0);
			if (len == 0)
			{
				return -1;
			}
			if (_points[0].X >= start)
				return 0;

			int startIndex = 0;
			int endIndex = len - 1;

            // end index is its own pos if it is past the point, may be before 

			if (_points[endIndex].X < start) // last one is before - no data
				return -1;

			// the index is inbetween

			// there will be gaps in the start scans of a multiplexed run
			while (endIndex > (startIndex + 1))
			{
				int mid = (endIndex + startIndex) / 2;
				if (_points[mid].X < start)
				{
					startIndex = mid;
				}
				else
				{
					endIndex = mid;
				}
			}
			return endIndex;  // end index is >= start
		}
		/// <summary>
		/// count of any additional points.
		/// </summary>
		public int CountAdditionalPoints
		{
			get; set;
		}

		/// <summary>
		/// get an x value
		/// </summary>
		/// <param name="index">index to get</param>
		/// <returns>the X</returns>
		public double X(int index)
		{
			return _points[index].X;
		}
		/// <summary>
		/// get Y value
		/// </summary>
		/// <param name="index">index to get</param>
		/// <returns>the Y</returns>
		public double Y(int index)
		{
			return _points[index].Y;
		}
		/// <summary>
		/// get x,y value
		/// </summary>
		/// <param name="index">index to get</param>
		/// <returns>the x,y pair</returns>
		public XYPoint Point(int index)
		{
			return new XYPoint { X = _points[index].X, Y = _points[index].Y};
		}

		/// <summary>
		/// add some points to the end
		/// </summary>
		/// <param name="data">the points to add</param>
		/// <remarks>this will SLOW everything down - a couple dozen points max to be sensible - once only</remarks>
		public void Append(NamedPoint[] data)
		{
			var originalLength = Length;
			// Array.Resize grows _points from Length, which is the length last recorded, and not
			// from the size of the current array.
			Array.Resize(ref _points, originalLength + data.Length);
			
			for (int i = 0; i < data.Length; i++)
				_points[originalLength + i] = data[i];

			// Length has not changed yet at this point, so this evaluates to the original length
			// plus the appended count. CountAdditionalPoints records only the size of the latest
			// append.
			_length = (Length + data.Length);
			CountAdditionalPoints = data.Length;
		}

		/// <summary>
        /// get maximum Y, 0 if no data
		/// </summary>
		/// <returns>max y</returns>
		public double GetMaximumY()
		{
			// like RangeY but single version
			int i;
			// This returns 0 when there are no points. Otherwise it starts from the first Y, so a
			// result made of all negative values stays negative.
			double max = 0.0;
			if (_length > 0)
			{
				max = _points[0].Y;
			}
			for (i = 1; i < _length; i++)
			{
				double y = _points[i].Y;
				if (y > max)
				{
					max = y;
				}
			}
			return max;
		}
		/// <summary>
		/// get minimum Y or 0 if no data
		/// </summary>
		/// <returns>min y</returns>
		public double GetMinimumY()
		{
			// like RangeY but single version
			int i;
		    var points = _points;
		    var length = _length;
		    double min = 0.0;
			if (length > 0)
			{
				min = points[0].Y;
			}
			
            for (i = 1; i < length; i++)
			{
				if (points[i].Y < min)
				{
					min = points[i].Y;
				}
			}
			return min;
		}
		/// <summary>
		/// find the index of maximum peak
		/// </summary>
		/// <returns>the index of the max peak</returns>
		public int GetIndexOfMaximumY()
		{
			// maximum negative returns zero
		  int i;
		  // Index 0 is returned both when there are no points and when the first point is the
		  // maximum. A tie keeps the earliest index.
		  int retIndex = 0;
		  double max = 0.0;
		  if (_length > 0)
		  {
				max = _points[0].Y;
		  }
		  for (i = 1; i < _length; i++)
		  {
				double y = _points[i].Y;
				if (y > max)
				{
			    max = y;
			    retIndex = i;
				}
		  }
		  return retIndex;
		}

     /// <summary>
     /// Find the max Y over a range. If all the Y's are minus, it still form base
     /// </summary>
     /// <param name="startRange">start of range</param>
     /// <param name="endRange">range end</param>
     /// <returns>max value or 0</returns>
     public double GetMaximumYOverXRange(double startRange, double endRange)
     {
       // maximum negative returns zero
       double max = 0.0;
       var start = FindFirstPeak(startRange);
       // There is no point at or after startRange, so 0.0 is returned. The same 0 is also returned
       // when the range contains no points.
       if (start < 0)
         return 0.0;
       if (start < _length && _points[start].X <= endRange)
       {
         max = _points[start].Y;
         start++;
       }

       while (start < _length && _points[start].X <= endRange)
       {
         var y = _points[start].Y;
         if (y > max)
         {
           max = y;
         }
         start++;
       }
       return max;
     }

     /// <summary>
     /// Return index of peak in X range that has max Y
     /// </summary>
     /// <param name="startRange">start of range</param>
     /// <param name="endRange">range end</param>
     /// <returns>max value or 0</returns>
     public int GetIndexOfMaximumYOverXRange(double startRange, double endRange)
     {
       // maximum negative returns zero
       double max = 0.0;
       int index = 0;
       var start = FindFirstPeak(startRange);
       // 0 is returned both when nothing is found and when index 0 holds the maximum, so callers
       // cannot tell the two cases apart.
       if (start < 0)
         return 0;
       if (start < _length && _points[start].X <= endRange)
       {
         max = _points[start].Y;
         index = start;
         start++;
       }

       while (start < _length && _points[start].X <= endRange)
       {
         var y = _points[start].Y;
         if (y > max)
         {
           max = y;
           index = start;
         }
         start++;
       }
       return index;
     }
  }
}
