/*
 * Turns one transient's peaks and calibration values into a FlatBuffers Stori table and writes the
 * finished bytes to a file. WriteTransientInfo asks GetPeakData to flatten the peak list into
 * arrays. It writes each array as a buffer vector and the source file name as a string, then
 * passes their offsets with the scalar values to Stori.CreateStori. The builder is created inside
 * each call, so separate writes share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.FlatBuffers;
using Welveza.Tools;
using thermofisher.schema.stori;

namespace Welveza.I2MS.Transients;

public class FlatBufferWriter
{
    /// <summary>
    /// Each array holds one entry per peak, except SpectrumArray, which holds two floats per
    /// complex sample, peak after peak; SpectrumChunkPerPeak counts complex samples, not floats.
    /// </summary>
    private record PeakData(float[] FreqKHzArray, int SpectrumChunkPerPeak, float[] SpectrumArray, int[] SectionOffsetArray, float[] SignalToNoiseRatioArray);
    
    public void WriteTransientInfo(string fileName, TransientInfo transientInfo, string originalFileName, long scanNumber)
    {
        // Step 1: Instantiate the builder.
        FlatBufferBuilder builder = new FlatBufferBuilder(1);
        
        // The string and all vectors are written before CreateStori because a FlatBuffers table
        // can only reference offsets of objects already in the builder.
        StringOffset     storiFileName                 = builder.CreateString(originalFileName);
        double           deltaFrequencyKhz             = transientInfo.DeltaFrequencyKhz;     // double
        PeakData         peakData                      = GetPeakData(transientInfo); 
        VectorOffset     frequenciesKHzVectorBlock     = Stori.CreateFrequenciesKHzVectorBlock(builder, peakData.FreqKHzArray);                 // float[]
        VectorOffset     spectrumVectorBlock           = Stori.CreateSpectrumVectorBlock(builder, peakData.SpectrumArray);                      // float[] VectorOffset
        VectorOffset     offsetVectorBlock             = Stori.CreateOffsetVectorBlock(builder, peakData.SectionOffsetArray);                   // int[]   VectorOffset
        int              transientSize                 = transientInfo.TransientSize;         // int
        VectorOffset     signalToNoiseRatioVectorBlock = Stori.CreateSignalToNoiseRatioVectorBlock(builder, peakData.SignalToNoiseRatioArray);  // float[] VectorOffset
        double           calB                          = transientInfo.CalB;                  // double
        double           calC                          = transientInfo.CalC;                  // double
        VectorOffset     spectrumChunkPerPeak          = default; // optional, not set
        
        var stor = Stori.CreateStori(builder, 
                                     storiFileName, 
                                     scanNumber, 
                                     (float)deltaFrequencyKhz, 
                                     peakData.SpectrumChunkPerPeak, 
                                     frequenciesKHzVectorBlock, 
                                     spectrumVectorBlock, 
                                     offsetVectorBlock, 
                                     transientSize, 
                                     signalToNoiseRatioVectorBlock, 
                                     calB, 
                                     calC, 
                                     spectrumChunkPerPeak);
        builder.Finish(stor.Value);

        // After Finish the data sits at the end of the builder's buffer, and ToSizedArray takes
        // only that finished part, not the unused space in front of it.
        System.IO.File.WriteAllBytes(fileName, builder.DataBuffer.ToSizedArray());
        
        
    }

    private PeakData GetPeakData(TransientInfo transientInfo)
    {
        // With no peaks every array is empty and the chunk size is 0, so the table is still
        // written with all its vectors at zero length.
        if (!transientInfo.Peaks.IsNotNullAndAny())
        {
            return new PeakData(Array.Empty<float>(), 
                                0, 
                                Array.Empty<float>(), 
                                Array.Empty<int>(),
                                Array.Empty<float>());
        }
        
        IList<float> freqKHzArray               = new List<float>(transientInfo.Peaks.Count);
        // The chunk size is read from the first peak only and is stored as the single per-peak
        // chunk size for the whole table.
        int                 spectrumChunkPerPeak        = transientInfo.Peaks[0].FTSection.Section.Length;
        IList<float> spectrumArray               = new List<float>(spectrumChunkPerPeak * 2 * transientInfo.Peaks.Count);
        IList<int> sectionOffsetArray            = new List<int>(transientInfo.Peaks.Count);
        IList<float> signalToNoiseRatioArray     = new List<float>(transientInfo.Peaks.Count);
        
        for (int i = 0; i < transientInfo.Peaks.Count; i++)
        {
            FTPeak             peak      = transientInfo.Peaks[i];
            FTSection          ftSection = peak.FTSection;
            
            // Hz is scaled to kHz, so a peak at 12345 Hz is stored as 12.345.
            freqKHzArray.Add(peak.Hz/1000f);
            sectionOffsetArray.Add(peak.FTSectionOffset);
            signalToNoiseRatioArray.Add(peak.SNR);

            // Real and imaginary parts are interleaved and narrowed to float; 3 peaks of 5 samples
            // each give 30 floats: re0, im0, re1, im1… of peak 0, then peak 1, then peak 2.
            for (int j = 0; j < ftSection.Section.Length; j++)
            {
                var complex = ftSection.Section[j];
                spectrumArray.Add((float)complex.Real);
                spectrumArray.Add((float)complex.Imaginary);
            }
        }
        
        return new PeakData(freqKHzArray.ToArray(),
                            spectrumChunkPerPeak,
                            spectrumArray.ToArray(),
                            sectionOffsetArray.ToArray(),
                            signalToNoiseRatioArray.ToArray());
    }
}
