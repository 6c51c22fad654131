/*
 * Stores inferred charge-state values of precursors and fragments as SQLite rows. ChargeStateDto
 * carries the shared columns and the copy routine, while the two subclasses add only the owning id
 * and a table name. Which Wrap is called decides whether a charge state lands in the
 * PrecursorChargeState or the FragmentChargeState table.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using SQLite;

namespace Welveza.Dto
{
    /// <summary>
    /// Has no Table attribute; the subclasses name the tables and inherit these columns.
    /// </summary>
    class ChargeStateDto : IInferredChargeState
    {
        /// <summary>
        /// Copies the eight values field by field; a new member of IInferredChargeState must be
        /// added here too, or it will not be stored.
        /// </summary>
        protected void SetChargeStateValues(IInferredChargeState chargeState)
        {
            this.Charge = chargeState.Charge;
            this.Intensity = chargeState.Intensity;
            this.MonoisotopicMz = chargeState.MonoisotopicMz;
            this.MostAbundantMz = chargeState.MostAbundantMz;
            this.AverageMz = chargeState.AverageMz;
            this.Score = chargeState.Score;
            this.ScalingFactor = chargeState.ScalingFactor;
            this.AppliedPpmShift = chargeState.AppliedPpmShift;
        }

        /// <summary>
        /// Parameterless constructors are kept for sqlite-net, which builds rows through them when
        /// reading.
        /// </summary>
        public ChargeStateDto()
        {

        }

        public int Charge { get; set; }
        public double Intensity { get; set; }
        /// <summary>
        /// Nullable m/z and ppm-shift values map to nullable columns, so a missing value stays null
        /// rather than becoming zero.
        /// </summary>
        public double? MonoisotopicMz { get; set; }
        public double? MostAbundantMz { get; set; }
        public double? AverageMz { get; set; }
        public double Score { get; set; }
        public double ScalingFactor { get; set; }
        public double? AppliedPpmShift { get; set; }
    }

    [Table("PrecursorChargeState")]
    class PrecursorChargeStateDto : ChargeStateDto
    {
        public PrecursorChargeStateDto()
        {
        }

        public PrecursorChargeStateDto(IInferredChargeState chargeState, int precursorId)
        {
            SetChargeStateValues(chargeState);

            this.PrecursorId = precursorId;
        }

        public static PrecursorChargeStateDto Wrap(IInferredChargeState mass, int precursorId)
        {
            return new PrecursorChargeStateDto(mass, precursorId);
        }

        /// <summary>
        /// Id of the precursor this charge state belongs to, taken from the caller without any
        /// check that such a row exists.
        /// </summary>
        public int PrecursorId { get; set; }
    }

    [Table("FragmentChargeState")]
    class FragmentChargeStateDto : ChargeStateDto
    {
        public FragmentChargeStateDto()
        {
            
        }

        public FragmentChargeStateDto(IInferredChargeState chargeState, int fragmentId)
        {
            SetChargeStateValues(chargeState);

            this.FragmentId = fragmentId;
        }

        public static FragmentChargeStateDto Wrap(IInferredChargeState chargeState, int fragmentId)
        {
            return new FragmentChargeStateDto(chargeState, fragmentId);
        }

        public int FragmentId { get; set; }
    }
}
