using System;
using System.Globalization;
using System.Text;

namespace BrimerelFisher.CommonCore.Element
{
	/// <summary>
	/// Defines a single component of a chemical formula where the compound contains a finite amount of the molecule proportional to the Multiplier  
	/// </summary>
	public class MixtureComponent : ICloneable
	{
		/// <summary>
		/// Gets or sets the Format to use in the formatting of the Multiplier. Including Formula formatting and ToString(MixtureComponent[]).
		/// </summary>
		public string Format { get; set; }

		/// <summary>
		/// Gets or sets a Formula with Molecular Formatting that specifies a single "Molecular Component" of the chemical species (such as H2O)
		/// </summary>
		public string Formula { get; set; }

		/// <summary>
		/// Gets or sets the Multiplier specifying how much of the chemical is present relative to other Components
		/// </summary>
		public double Multiplier { get; set; } // relative amounts

		/// <summary>
		/// Creates a MixtureComponent from a single component string
		/// </summary>
		/// <param name="component">Component Formula and Multiplier</param>
		/// <returns>MixtureComponent specifying the Formula and Multiplier of its components</returns>
		public static MixtureComponent FromString(string component)
		{
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}
			// The last '*' splits formula from multiplier, so "H2O*2.5" gives Formula "H2O" and
			// Multiplier 2.5.
			int indexofmult = component.LastIndexOf("*", StringComparison.OrdinalIgnoreCase);
			// With no '*', or with a number that fails to parse, the multiplier stays 0, so "H2O"
			// yields Multiplier 0.
			double mult = 0.0;
			if (indexofmult > -1)
			{
				// convert the formula number
				double.TryParse(component.Substring(indexofmult + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out mult);
				component = component.Substring(0, indexofmult);
			}

			return new MixtureComponent { Formula = component, Multiplier = mult };
		}

		/// <summary>
		/// Separate a set of Mixtures in a set of MixtureComponents
		/// </summary>
		/// <param name="mixture">Mixture containing multiple formulas with multipliers</param>
		/// <returns>MixtureComponent[] containing the formula and multiplier for each mixture component</returns>
		public static MixtureComponent[] GetMixtureComponents(string mixture)
		{
			if (mixture == null)
			{
				throw new ArgumentNullException("mixture");
			}
			// Every '+' starts a new component; an empty piece, as from "A++B", gives a component
			// with an empty formula and multiplier 0.
			string[] Components = mixture.Split('+');
			MixtureComponent[] ComponentSet = new MixtureComponent[Components.Length];
			for (int i = 0; i < Components.Length; i++)
			{
				ComponentSet[i] = FromString(Components[i]);
			}
			return ComponentSet;
		}

		/// <summary>
		/// Separate a single formula into an array of Mixtures in a set of MixtureComponents
		/// </summary>
		/// <param name="formula">Formula Enterable into the PreferrencesInputHandler</param>
		/// <param name="previous">previous Mixtures (not used)</param>
		/// <returns>MixtureComponent[] containing the formula and multiplier for each mixture component</returns>
		public static MixtureComponent[] GetMixtureComponents(string formula, MixtureComponent[] previous)
		{
			// The previous argument is ignored; the result depends only on formula.
			return GetMixtureComponents(formula);
		}

		/// <summary>
		/// Converts a string back from a MixtureComponent[]
		/// </summary>
		/// <param name="mixture">List of MixtureComponents containing individual formulas and multipliers</param>
		/// <returns>Single string re-specifying the entire formula of multiple molecular components </returns>
		public static string ToString(MixtureComponent[] mixture)
		{
			if (mixture == null)
			{
				throw new ArgumentNullException("mixture");
			}
			StringBuilder Composite = new StringBuilder(200);
			foreach (MixtureComponent mix in mixture)
			{
				// A separator goes only between non-empty output, so a first component with an
				// empty formula adds no leading '+'.
				if (Composite.Length > 0)
				{
					Composite.Append("+");
				}
				// An element that is null throws here when ToString is called.
				Composite.Append(mix.ToString());
			}
			return Composite.ToString();
		}

		/// <summary>
		/// Initializes the default format to two decimal places. 
		/// </summary>
		public MixtureComponent()
		{
			// set the default format to two decimal places. 
			Format = "F2";
		}

		#region ICloneable Members

		/// <summary>
		/// Makes a copy of the MixtureComponent including the formula and multiplier
		/// </summary>
		/// <returns>A (shallow) copy of self</returns>
		public object Clone()
		{
			// shallow copy is fine since all properties are immutable.
			return MemberwiseClone();
		}

		#endregion ICloneable Members

		/// <summary>
		/// A string formatting of the mixture where each component of the formula is separated by a plus sign and the multiplier is separated from the formula by a star. The formula of the molecular mixture concatenated with the InvariantCulture ToString of the multiple for that formula. 
		/// </summary>
		public override string ToString()
		{
			// A component with a null or empty formula writes nothing, dropping its multiplier
			// from the text.
			if (!String.IsNullOrEmpty(Formula))
			{
				// Format defaults to "F2", so a multiplier of 2.5 is written as "2.50".
				return Formula + "*" + Multiplier.ToString(Format, CultureInfo.InvariantCulture);
			}
			return string.Empty;
		}
	}
}
