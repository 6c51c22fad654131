/*
 * Ion counts for one scan of one stori group: total, preprocessed, processed and charge assigned.
 * The group, scan number and retention time are set only by the full constructor, while the four
 * counts stay settable. The empty constructor leaves every value at its default.
 */
namespace Welveza.I2MS.Database.I2MS
{
    public class ScanIonCount : IScanIonCount
    {
        public ScanIonCount()
        {
        }

        public ScanIonCount(int storiGroupId, int scanNumber, double? retentionTime, int total, int preprocessed, int processed, int chargeAssigned)
        {
            this.StoriGroupId = storiGroupId;
            this.ScanNumber = scanNumber;
            this.RetentionTime = retentionTime;
            this.Total = total;
            this.Preprocessed = preprocessed;
            this.Processed = processed;
            this.ChargeAssigned = chargeAssigned;
        }
        public int StoriGroupId { get; }
        public int ScanNumber { get; }
        public double? RetentionTime { get; }
        public int Total { get; set; }
        public int Preprocessed { get; set; }
        public int Processed { get; set; }
        public int ChargeAssigned { get; set; }
    }
}
