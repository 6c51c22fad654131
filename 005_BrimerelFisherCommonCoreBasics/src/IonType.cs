namespace BrimerelFisher.CommonCore.Basics
{
	/// <summary>
	/// Ion types of peptide fragmentation
	/// </summary>
	public enum IonType
	{
		/// <summary>
		/// Ion Types BIon or Bn cleavage of N-Ca
		/// </summary>
		BIon,

		/// <summary>
		/// Ion Types IonTypes YIon or Yn cleavage of C-N
		/// </summary>
		YIon,

		/// <summary>
		/// Ion Types IonTypes CIon or Cn q-N cleavage + NH2
		/// </summary>
		CIon,

		/// <summary>
		/// Ion Types IonTypes ZIon or Zn cleavage of q-N
		/// </summary>
		ZIon,

		/// <summary>
		/// Ion Types IonTypes AIon or An cleavage of Ca-C
		/// </summary>
		AIon,

		/// <summary>
		/// Ion Types IonTypes XIon or Xn cleavage + cO
		/// </summary>
		XIon,

		/// <summary>
		/// Ion Types IonTypes AStarIon or A*n cleavage of Ca-C minus NH3
		/// </summary>
		AStarIon,

		/// <summary>
		/// Ion Types IonTypes AZeroIon or A0n cleavage of Ca-C minus H2O
		/// </summary>
		AZeroIon,

		/// <summary>
		/// Ion Types IonTypes BStarIon or B*n cleavage of N-Ca minus NH3
		/// </summary>
		BStarIon,

		/// <summary>
		/// Ion Types IonTypes BZeroIon or B0n cleavage of N-Ca minus H2O
		/// </summary>
		BZeroIon,

		/// <summary>
		/// Ion Types IonTypes YStarIon or Y*n cleavage of C-N minus NH3
		/// </summary>
		YStarIon,

		/// <summary>
		/// Ion Types IonTypes YZeroIon or Y0n cleavage of C-N minus H2O
		/// </summary>
		YZeroIon,

		/// <summary>
		/// Ion Types IonTypes C'Ion or C'n cleavage + H-O plus proton transfer
		/// </summary>
		CPrimeIon,

		/// <summary>
		/// Ion Types IonTypes ZDotIon or Z.n cleavage of q-N minus NH2
		/// </summary>
		ZDotIon,

		/// <summary>
		/// Ion Types IonTypes IonTypesCMinusOneIon or C(n - 1) cleavage + NH2 minus CO 
		/// </summary>
		CMinusOneIon,

		/// <summary>
		/// Ion Types IonTypes CMinusTwoIon or C(n - 2) cleavage + NH2 minus 2CO
		/// </summary>
		CMinusTwoIon
	}
}
