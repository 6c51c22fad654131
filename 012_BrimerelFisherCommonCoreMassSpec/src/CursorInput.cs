/*
 * Keeps the plot regions that respond to the cursor and converts screen points into data values
 * through them. Regions sit in a singly linked list with the newest first, so each Find returns
 * the most recently added matching region. Unless PermitOverlaps is set, Add first removes
 * existing regions that clash with the new one. Lock makes Add and the clash removal do nothing
 * until Unlock. The range methods find the region under each point and ask it to convert pixels
 * into X and Y values.
 */
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
	public class CursorInput
	{
		/// <summary>
		/// List node; every search skips a node whose Region is null.
		/// </summary>
		private class CursorRegionList
		{
			public CursorRegion Region
			{
				get;
				set;
			}

			public CursorRegionList Next
			{
				get;
				set;
			}
		}

		private CursorRegionList _regionList;

		private bool _isLocked;

		/// <summary>
		/// When false, Add drops the existing regions that clash with the one being added.
		/// </summary>
		public bool PermitOverlaps
		{
			get;
			set;
		}

		public void Lock()
		{
			_isLocked = true;
		}

		public void Unlock()
		{
			_isLocked = false;
		}

		public CursorRegion Find(Point point, CursorRegion.CursorRegionProperties style)
		{
			return Find(point.X, point.Y, style);
		}

		/// <summary>
		/// Drops every region, even while locked.
		/// </summary>
		public void Clear()
		{
			_regionList = null;
		}

		/// <summary>
		/// Removes every region that clashes with a temporary region whose outer and inner bounds
		/// are area; the temporary region itself is not added.
		/// </summary>
		public void Clear(Rectangle area)
		{
			CursorRegion cursorRegion = new CursorRegion(CursorRegion.CursorInputType.CursorMass, CursorRegion.CursorInputType.CursorMass, 0.0, 1.0, 0.0, 1.0, CursorRegion.TraceType.DefaultTrace, 1.0, string.Empty, -1)
			{
				Outer = area,
				Inner = area
			};
			RemoveClashes(cursorRegion);
		}

		public void Add(CursorRegion cursorRegion)
		{
			if (cursorRegion != null && !_isLocked)
			{
				CursorRegionList entry = new CursorRegionList
				{
					Region = cursorRegion
				};
				if (!PermitOverlaps)
				{
					RemoveClashes(cursorRegion);
				}
				entry.Next = _regionList;
				_regionList = entry;
			}
		}

		/// <summary>
		/// Unlinks clashing nodes in a single pass. previous advances only past kept nodes, so
		/// consecutive removals still relink correctly; nothing happens while locked.
		/// </summary>
		private void RemoveClashes(CursorRegion region)
		{
			if (region == null || _isLocked)
			{
				return;
			}
			CursorRegionList current = _regionList;
			CursorRegionList previous = null;
			while (current != null)
			{
				CursorRegion existing = current.Region;
				if (existing != null && existing.Clash(region))
				{
					if (previous == null)
					{
						_regionList = current.Next;
					}
					else
					{
						previous.Next = current.Next;
					}
				}
				else
				{
					previous = current;
				}
				current = current.Next;
			}
		}

		/// <summary>
		/// Returns the first region, newest first, that contains the point and, unless MatchAll is
		/// requested, has every flag of styleToCheck set in its Style.
		/// </summary>
		public CursorRegion Find(int x, int y, CursorRegion.CursorRegionProperties styleToCheck)
		{
			CursorRegionList entry = _regionList;
			while (entry != null)
			{
				CursorRegion region = entry.Region;
				if (region != null && region.Within(x, y) && (styleToCheck == CursorRegion.CursorRegionProperties.CursorRegionMatchAll || (region.Style & styleToCheck) == styleToCheck))
				{
					return region;
				}
				entry = entry.Next;
			}
			return null;
		}

		/// <summary>
		/// Returns the first region of the given trace type whose data limits contain dataToFind in
		/// the sense of dataStyle.
		/// </summary>
		public CursorRegion Find(double dataToFind, CursorPick.Style dataStyle, CursorRegion.TraceType cursorRegionTraceType)
		{
			for (CursorRegionList entry = _regionList; entry != null; entry = entry.Next)
			{
				CursorRegion region = entry.Region;
				if (region != null && cursorRegionTraceType == region.RegionTraceType)
				{
					Box<double> innerLimits = region.InnerLimits;
					if (RegionContainsPoint(dataStyle, innerLimits, dataToFind))
					{
						return region;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Vertical tests the X limits and horizontal tests the Y limits. Neutral loss tests
		/// whether the line y = x - dataToFind meets the bottom or left edge; for X 100..500, Y
		/// 0..200 and dataToFind 150, Y is -50 at Left and 350 at Right, which spans Bottom 0, so
		/// the result is true. Other styles give false.
		/// </summary>
		private static bool RegionContainsPoint(CursorPick.Style dataStyle, Box<double> region, double dataToFind)
		{
			bool result = false;
			switch (dataStyle)
			{
			case CursorPick.Style.WideVertical:
				result = region.Left <= dataToFind && dataToFind <= region.Right;
				break;
			case CursorPick.Style.WideHorizontal:
				result = region.Bottom <= dataToFind && dataToFind <= region.Top;
				break;
			case CursorPick.Style.WideNeutralLoss:
			{
				double left = region.Left - dataToFind;
				double right = region.Right - dataToFind;
				result = (left <= region.Bottom && region.Bottom <= right) || (region.Bottom <= left && left <= region.Top);
				break;
			}
			}
			return result;
		}

		/// <summary>
		/// Converts a drag into X and Y value ranges. A point outside every region borrows the
		/// other point's region unless clipping is requested; the two regions must then be the
		/// same, or the start must be a drag-drop source, or the result is null. With order, each
		/// pair is sorted; with rangeInPercent, both Y values are scaled by the end region's
		/// conversion factor.
		/// </summary>
		public GenericRange<DoubleRange> ConvertRange(Point startCursor, Point endCursor, bool order, bool rangeInPercent, bool clipToStartRegion, bool clipToEndRegion)
		{
			CursorRegion startRegion = Find(startCursor.X, startCursor.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
			CursorRegion endRegion = Find(endCursor.X, endCursor.Y, CursorRegion.CursorRegionProperties.CursorRegionMatchAll);
			if (!clipToStartRegion && startRegion == null && endRegion != null)
			{
				startRegion = endRegion;
			}
			if (!clipToEndRegion && startRegion != null && endRegion == null)
			{
				endRegion = startRegion;
			}
			if (startRegion != null && endRegion != null && (startRegion == endRegion || startRegion.DragDropSource()))
			{
				CursorRegionPoint regionPoint = startRegion.XValue(startCursor.X, startCursor.Y);
				double startX = regionPoint.Value;
				regionPoint = endRegion.XValue(endCursor.X, endCursor.Y);
				double endX = regionPoint.Value;
				if (order && startX > endX)
				{
					double swap = startX;
					startX = endX;
					endX = swap;
				}
				regionPoint = startRegion.YValue(startCursor.Y);
				double startY = regionPoint.Value;
				regionPoint = endRegion.YValue(endCursor.Y);
				double endY = regionPoint.Value;
				double conversionFactor = regionPoint.ConversionFactor;
				if (order && startY > endY)
				{
					double swap = startY;
					startY = endY;
					endY = swap;
				}
				if (rangeInPercent)
				{
					startY *= conversionFactor;
					endY *= conversionFactor;
				}
				return new GenericRange<DoubleRange>(new DoubleRange(startX, endX), new DoubleRange(startY, endY));
			}
			return null;
		}

		/// <summary>
		/// Both points must fall in the same region with the given properties, otherwise (0, 0) is
		/// returned; the values keep drag order.
		/// </summary>
		public DoubleRange UnorderedXdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
		{
			CursorRegion startRegion = Find(start.X, start.Y, properties);
			CursorRegion endRegion = Find(end.X, end.Y, properties);
			if (startRegion == null || startRegion != endRegion)
			{
				return new DoubleRange(0.0, 0.0);
			}
			double startValue = startRegion.XdataValue(start.X, start.Y);
			double endValue = startRegion.XdataValue(end.X, end.Y);
			return new DoubleRange(startValue, endValue);
		}

		public DoubleRange UnorderedYdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
		{
			CursorRegion startRegion = Find(start.X, start.Y, properties);
			CursorRegion endRegion = Find(end.X, end.Y, properties);
			if (startRegion == null || startRegion != endRegion)
			{
				return new DoubleRange(0.0, 0.0);
			}
			double startValue = startRegion.YdataValue(start.Y);
			double endValue = startRegion.YdataValue(end.Y);
			return new DoubleRange(startValue, endValue);
		}

		/// <summary>
		/// Works like UnorderedXdataRange, then swaps the values so the smaller one comes first.
		/// </summary>
		public DoubleRange OrderedXdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
		{
			CursorRegion startRegion = Find(start.X, start.Y, properties);
			CursorRegion endRegion = Find(end.X, end.Y, properties);
			if (startRegion == null || startRegion != endRegion)
			{
				return new DoubleRange(0.0, 0.0);
			}
			double startValue = startRegion.XdataValue(start.X, start.Y);
			double endValue = startRegion.XdataValue(end.X, end.Y);
			if (startValue > endValue)
			{
				double swap = startValue;
				startValue = endValue;
				endValue = swap;
			}
			return new DoubleRange(startValue, endValue);
		}

		/// <summary>
		/// Works like UnorderedYdataRange, then swaps the values so the smaller one comes first.
		/// </summary>
		public DoubleRange OrderedYdataRange(Point start, Point end, CursorRegion.CursorRegionProperties properties)
		{
			CursorRegion startRegion = Find(start.X, start.Y, properties);
			CursorRegion endRegion = Find(end.X, end.Y, properties);
			if (startRegion == null || startRegion != endRegion)
			{
				return new DoubleRange(0.0, 0.0);
			}
			double startValue = startRegion.YdataValue(start.Y);
			double endValue = startRegion.YdataValue(end.Y);
			if (startValue > endValue)
			{
				double swap = startValue;
				startValue = endValue;
				endValue = swap;
			}
			return new DoubleRange(startValue, endValue);
		}
	}
}
