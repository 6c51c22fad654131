/*
 * Extends ILabel with multi-line text, where parallel per-line flags mark formula and small-text
 * lines, plus calls to size and fill those arrays.
 */
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore;

public interface ITextLabel : ILabel
{
    TextLabel.TextAlign TextAlign { get; set; }
    string[] LineList { get; set; }
    bool[] Formula { get; set; }
    bool[] SmallText { get; set; }
    int Lines { get; set; }

    void EnsureCapacity();

    void FillLabel(ReadOnlyCollection<TextLabelData> textLabelData);
}
