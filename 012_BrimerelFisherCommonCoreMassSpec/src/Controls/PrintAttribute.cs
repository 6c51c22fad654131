using System;
using System.Drawing;
using System.Drawing.Printing;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
	/// <summary>
	/// PrintAttribute describes the user interface element to be printed using custom attribute, 
	/// suitable to be applied to class, enum, interface, and delegate.
	/// </summary>
	/// <remarks>PrintAttribute takes in PrintRectangle & PrintGraphics as parameters.
	/// PrintRectangle is the associated graphic object's area to be printed.
	/// PrinGraphics is the Print Graphic for the associate graphic object</remarks>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Interface, AllowMultiple=false)]
	public sealed class PrintAttribute : Attribute
	{
		/// <summary>
		/// Both values are unset when the default constructor is used.
		/// </summary>
		private Graphics m_graphics;
		private Rectangle m_rectangle;

		public Graphics PrintGraphics
		{
			get{return m_graphics;}
		}

		public Rectangle PrintRectangle
		{
			get{return m_rectangle;}
		}

		/// <summary>
		/// Default constructor.  Initializes the PrintAttribute instance.
		/// </summary>
		public PrintAttribute()
		{}

		/// <summary>
		/// C'tor that takes in PrintRectangle & PrintGraphics as parameters.
		/// </summary>
		/// <param name="printRectangle"></param>
		/// <param name="printGraphics"></param>
		public PrintAttribute (Rectangle printRectangle, Graphics printGraphics)
		{
			m_rectangle = printRectangle;
			m_graphics = printGraphics;
		}
	}
}
