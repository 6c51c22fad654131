/*
 * Models mzML parameters as records that write themselves. A user parameter passes its name and
 * value to the writer, while a controlled-vocabulary parameter hands over the whole record,
 * including its accession and a CvRef that defaults to MS.
 */
namespace Welveza.IO.Mzml
{
    public abstract record MzmlParameter(string Name, string Value)
    {
        public abstract void Write(MzmlWriter writer);
    }

    

    public record MzmlUserParameter(string Name, string Value) : MzmlParameter(Name, Value)
    {
        public override void Write(MzmlWriter writer)
        {
            writer.WriteUserParam(Name, Value);
        }
    }

    public record MzmlCvParameter(string Accession, string Name, string Value = "", string CvRef = "MS") : MzmlParameter(Name, Value)
    {
        public override void Write(MzmlWriter writer)
        {
            writer.WriteCvParam(this);
        }
    }
}
