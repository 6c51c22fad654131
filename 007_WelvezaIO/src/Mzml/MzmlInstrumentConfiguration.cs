/*
 * Immutable records that group controlled-vocabulary parameters for an instrument by its parts,
 * and describe data-processing entries by id, software reference and parameters.
 */
using System.Collections.Generic;

namespace Welveza.IO.Mzml
{
    public record MzmlInstrumentConfiguration(
        IList<MzmlCvParameter> BaseParameters,
        IList<MzmlCvParameter> SourceParameters,
        IList<MzmlCvParameter> AnalyzerParameters,
        IList<MzmlCvParameter> DetectorParameters);

    public record DataProcessing(string Id, ICollection<ProcessingMethod> ProcessingMethods);

    public record ProcessingMethod(string SoftwareRef, ICollection<MzmlParameter> MzmlParameters);
}
