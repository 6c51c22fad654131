/*
 * Describes a rectangular mass and intensity window stored as minimum and maximum limits, with its
 * centre and width derived from them.
 */
namespace BrimerelFisher.CommonCore.Element
{
	public class MassIntensityBounds
	{
		/// <summary>
		/// Sets limits at centre ± delta, so centre 500 with delta 0.01 gives 499.99 to 500.01;
		/// intensity bounds are not clamped at zero.
		/// </summary>
		public static MassIntensityBounds FromCenterAndDeltas(double centerMass, double centerIntensity, double maximumMassDelta, double maximumIntensityDelta)
		{
			return new MassIntensityBounds
			{
				MinimumMass = centerMass - maximumMassDelta,
				MaximumMass = centerMass + maximumMassDelta,
				MinimumIntensity = centerIntensity - maximumIntensityDelta,
				MaximumIntensity = centerIntensity + maximumIntensityDelta
			};
		}
		
		public double MinimumMass { get; set; }
		public double MaximumMass { get; set; }
		public double MinimumIntensity { get; set; }
		public double MaximumIntensity { get; set; }

		public double CenterMass => (MaximumMass + MinimumMass) / 2;
		public double MassBand => MaximumMass - MinimumMass;
		public double CenterIntensity => (MaximumIntensity + MinimumIntensity) / 2;
		public double IntensityBand => MaximumIntensity - MinimumIntensity;
	}
}
