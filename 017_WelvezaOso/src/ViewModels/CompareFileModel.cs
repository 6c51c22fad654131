/*
 * Holds one spectrum's state in the comparison dialog: its source file, the cached ions it is
 * rebuilt from, the current spectrum, the chart series id, and its color, visibility, flip and
 * delete flags. Each setter raises change notifications, which the dialog watches for IsVisible
 * and IsFlipped.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Welveza.MassSpectrometry;
using System.IO;
using System.Windows.Media;

namespace Welveza.Oso.ViewModels;

/// <summary>
/// Represents a single spectrum
/// </summary>
public class CompareFileModel : ObservableObject
{
    #region Public Properties

    private FileInfo? _File;
    public FileInfo? File
    {
        get => _File;
        set => SetProperty(ref _File, value);
    }

    /// <summary>
    /// A null File marks the base entry.
    /// </summary>
    public string Name => File == null ? "(Original)" : File.Name;

    private Color _color;
    public Color Color
    {
        get => _color;
        set => SetProperty(ref _color, value);
    }

    /// <summary>
    /// Creates a new brush from the current Color on every read.
    /// </summary>
    public Brush ColorBrush => new SolidColorBrush(Color);

    private ReadOnlyMemory<PlotIonInfo> _CachedIons;
    public ReadOnlyMemory<PlotIonInfo> CachedIons
    {
        get => _CachedIons;
        set => SetProperty(ref _CachedIons, value);
    }

    private IMzSpectrum? _spectrum;
    public IMzSpectrum? Spectrum
    {
        get => _spectrum;
        set => SetProperty(ref _spectrum, value);
    }

    private Guid? _spectrumId;
    /// <summary>
    /// Handle of this entry's chart series; null while the entry is hidden or not yet added.
    /// </summary>
    public Guid? SpectrumId
    {
        get => _spectrumId;
        set => SetProperty(ref _spectrumId, value);
    }

    private bool _CanDelete;
    public bool CanDelete
    {
        get => _CanDelete;
        set => SetProperty(ref _CanDelete, value);
    }

    private bool _IsVisible;
    public bool IsVisible
    {
        get => _IsVisible;
        set => SetProperty(ref _IsVisible, value);
    }

    private bool _IsFlipped;
    public bool IsFlipped
    {
        get => _IsFlipped;
        set => SetProperty(ref _IsFlipped, value);
    }

    #endregion
};
