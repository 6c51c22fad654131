using System;
using System.Collections;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using BrimerelFisher.CommonCore.MassSpecPlot;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
	/// <summary>
	/// PlotControlTable contains list of plot controls (i.e. Plot controls, Plot Print and Show Panel).
	/// <remarks> Plot controls are stored as a Hashtable, where KeyName is the name of the control and the value is a 
	/// reference to control.</remarks>
	/// </summary>
	public class PlotControlTable
	{
		#region Class Variables
			
		/// <summary>
		/// hashTable containing list of plot controls.
		/// </summary>
		private Hashtable m_plotControls = new Hashtable();

		/// <summary>
		/// Property PlotControls returns Hashtable containing list of recursive controls i.e. Plot and Print control.
		/// </summary>
		public Hashtable PlotControls
		{
			get
			{
				return m_plotControls;
			}
		}

		#endregion Class Variables

		#region Constructor
		/// <summary>
		/// C'tor that takes in parameter, used to populate its corresponding hashing table.  
		/// </summary>
		/// <param name="controls"> parameter Controls is used to Register its respective control.</param>
		public PlotControlTable(Control.ControlCollection controls)
		{
			RegisterPlotControls(controls);
		}
		#endregion Constructor

		#region methods
		/// <summary>
		/// This function is used to Register controls that currently is used through out out MS
		/// </summary>
		/// <param name="Controls">Controls</param>
		private void RegisterPlotControls(Control.ControlCollection Controls)
		{
			// Only types from this assembly that derive from UserControl at some level count as
			// plot control types; controls from other assemblies are never registered.
			Type[] types= Assembly.GetAssembly(typeof(PlotControlTable))?.GetTypes();
			ArrayList ctrlTypes = new ArrayList();
			if (types != null) foreach(Type t in types) if (IsDerivedFromUserControl(t)) ctrlTypes.Add(t);
			// Each top-level control is walked depth first, so plot controls nested inside panels
			// or group boxes are found too.
			foreach(Control ctrl in Controls)
			{
				if (ctrl != null) RegisterRecursiveControl(ctrl, ctrlTypes);
			}
		}

		/// <summary>
		/// Walks the base type chain; true only when UserControl appears as an ancestor, so
		/// UserControl itself and types that do not derive from it give false.
		/// </summary>
		private bool IsDerivedFromUserControl(Type t)
		{
			bool ctrlType = false;
			if (t.BaseType != null)
			{
				if (t.BaseType != typeof(UserControl))
					ctrlType = IsDerivedFromUserControl(t.BaseType);
				else
					ctrlType = true;
			}

			return ctrlType;
		}

		/// <summary>
		/// Registers controls recursively.
		/// </summary>
		private void RegisterRecursiveControl(Control Ctrl, ArrayList ctrlTypes)
		{
			Type ctrlType = Ctrl.GetType();
			Type baseType = ctrlType == null? null: ctrlType.BaseType;
			// Controls with an empty Name are never registered, but their children are still
			// searched.
			if (Ctrl.Name.Length > 0)
			{
				// A control whose own type or direct base type is a plot type is registered, which
				// also picks up a subclass declared outside this assembly one level below a plot
				// type.
				if (ctrlTypes.Contains(ctrlType) || ctrlTypes.Contains(baseType))
				{
					// Hashtable.Add throws ArgumentException when two plot controls share a Name,
					// so names must be unique across the whole form tree.
					m_plotControls.Add(Ctrl.Name, Ctrl);
					// Children of a registered control are not searched, so plot controls nested
					// inside another plot control stay unregistered.
					return;
				}
			}
			if (Ctrl.Controls.Count > 0)
			{
				foreach(Control childCtrl in Ctrl.Controls)
				{
					if (childCtrl != null) RegisterRecursiveControl(childCtrl, ctrlTypes);
				}
			}
		}

		/// <summary>
		/// This method search for an active plot control.
		/// </summary>
		public Control FindActiveControl()
		{
			// Hashtable order is unspecified, so when several controls report an active selection,
			// which one is returned is arbitrary.
			IDictionaryEnumerator enumerate = m_plotControls.GetEnumerator();
			while (enumerate.MoveNext())
			{
				ISelectable ctrl = enumerate.Value as ISelectable;
				if (ctrl != null && ctrl.ActiveSelection)
					return (Control)enumerate.Value;
			}
			return null;
		}

		/// <summary>
		/// This method search for an active plot control of the specified type.
		/// </summary>
		/// <param name="interfaceType">type the control must be an instance of</param>
		public Control FindActiveControl(Type interfaceType)
		{
			if (interfaceType == null) return null;
			foreach (DictionaryEntry entry in m_plotControls)
			{
				// Entries that are not instances of the requested type are skipped before checking
				// ISelectable.
				if (!interfaceType.IsInstanceOfType(entry.Value)) continue;
				ISelectable ctrl = entry.Value as ISelectable;
				if (ctrl != null && ctrl.ActiveSelection)
					return (Control)entry.Value;
			}
			return null;
		}

		/// <summary>
		/// Returns all registered controls of the specified type, or null when there are none.
		/// </summary>
		/// <param name="interfaceType">type the controls must be an instance of</param>
		public Control[] GetControls(Type interfaceType)
		{
			if (interfaceType == null) return null;
			ArrayList matches = new ArrayList();
			foreach (DictionaryEntry entry in m_plotControls)
			{
				if (interfaceType.IsInstanceOfType(entry.Value)) matches.Add(entry.Value);
			}
			// An empty result gives null rather than an empty array, so callers must check for
			// null.
			return matches.Count > 0 ? (Control[])matches.ToArray(typeof(Control)) : null;
		}

		/// <summary>
		/// notify all controls, Since Hashtable does not allow duplicate entry of the same type, 
		/// we know we do not have to worry about overriding notifing the same object.
		/// </summary>
		public void NotifyAll(string methodName, object[] args, bool invalidate)
		{
			// Nothing is called when the method name is null or empty or args is null; pass an
			// empty array for a method with no parameters.
			if (!string.IsNullOrEmpty(methodName) && args != null)
			{
				IDictionaryEnumerator enumerator = m_plotControls.GetEnumerator();
				while (enumerator != null && enumerator.MoveNext())
				{
					// The method is looked up by name on each control's runtime type; controls
					// without a public method of that name are skipped. An overloaded name makes
					// GetMethod throw AmbiguousMatchException.
					MethodInfo methodInfo = enumerator?.Value?.GetType()?.GetMethod(methodName);
					if (methodInfo != null)
					{
						// Exceptions thrown by the invoked method surface wrapped in
						// TargetInvocationException and stop the remaining notifications.
						methodInfo.Invoke(enumerator?.Value, args);
						if (invalidate) { ((Control)enumerator?.Value)?.Invalidate(); }
					}
				}
			}
		}

		/// <summary>
		/// notify all controls of specified type by calling the named method of that type.
		/// </summary>
		/// <param name="interfaceType">type whose method is called</param>
		/// <param name="methodName">name of the method to call</param>
		/// <param name="args">arguments for the method</param>
		/// <param name="invalidate">if true, the controls are invalidated after the call</param>
		public void NotifyByType(Type interfaceType, string methodName, object[] args, bool invalidate)
		{
			if (interfaceType == null || string.IsNullOrEmpty(methodName) || args == null) return;
			Control[] controls = GetControls(interfaceType);
			if (controls == null) return;
			// The method is taken from the given type rather than each control, so every matching
			// control gets the same declaration, dispatched virtually where it is virtual or an
			// interface member.
			MethodInfo methodInfo = interfaceType.GetMethod(methodName);
			if (methodInfo == null) return;
			foreach (Control ctrl in controls)
			{
				methodInfo.Invoke(ctrl, args);
				if (invalidate) ctrl.Invalidate();
			}
		}
		#endregion methods
	}
}
