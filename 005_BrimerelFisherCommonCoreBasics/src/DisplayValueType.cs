namespace BrimerelFisher.CommonCore.Basics
{
	/// <summary>
	/// Describes how various displayed values should be calculated for a peak list.
	/// </summary>
	public enum DisplayValueType
	{
		/// <summary> 
		/// Default value showing the masses of the peaks theoretically.
		/// </summary>
		TheoreticalMass,

		/// <summary> 
		/// Value representing thousandths of a Da/e.
		/// </summary>
		MmuMass,

		/// <summary> 
		/// Value representing ppm in DeltaMass value.
		/// </summary>
		PpmMass,

		/// <summary> 
		/// Value representing a fraction of the intensity value. 
		/// </summary>
		Intensity
	}
}
