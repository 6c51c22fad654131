/*
 * Serves protein entries from one database file by running the inherited Parse over it with the
 * stored information provider, modification mapper and initial-methionine flag. Each lookup or
 * enumeration starts Parse again from the beginning, and nothing is cached between calls. A lookup
 * by accession stops at the first match. The enumeration yields entries lazily and supports
 * cancellation and progress reporting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welveza.Proteomics;
using Welveza.Search;
using Welveza.Tools;

namespace Welveza.IO;

public class ProteinDatabaseEntryProvider : ProteinDatabaseParser, IProteinEntryProvider, IDisposable
{
    #region Public Constructors

    public ProteinDatabaseEntryProvider(string filePath, ICoreInformationProvider informationProvider, IUniprotModificationMapper mapper, bool ensureInitialMethionine)
    {
        InformationProvider = informationProvider;
        PtmProvider = mapper;
        EnsureInitialMethionine = ensureInitialMethionine;
        FilePath = filePath;
    }

    #endregion Public Constructors

    #region Public Properties
    public ICoreInformationProvider InformationProvider { get; private set; }

    public IUniprotModificationMapper PtmProvider { get; private set; }

    public string FilePath { get; private set; }

    public bool EnsureInitialMethionine { get; private set; }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Delegates to the inherited overload using the stored FilePath.
    /// </summary>
    public int GetEntryCount(CancellationToken token = default) => GetEntryCount(FilePath, token);

    public void Dispose()
    {
    }

    /// <summary>
    /// Returns the first entry whose accession matches exactly. If parsing throws, the scan stops
    /// and InvalidEntry is raised; the method then throws the same not-found TopDownException as
    /// when there is simply no match.
    /// </summary>
    IProteinEntry IProteinEntryProvider.GetProteinEntry(string accessionNumber)
    {
        try
        {
            foreach (IProteinEntryInfo info in Parse(FilePath, InformationProvider, PtmProvider, EnsureInitialMethionine))
            {
                if (info.ProteinEntry != null && info.ProteinEntry.AccessionNumber == accessionNumber)
                {
                    return info.ProteinEntry;
                }
            }
        }
        catch (Exception e)
        {
            InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(e));
        }

        throw new TopDownException("Can't find protein entry with accession number '" + accessionNumber + "'.");
    }

    public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        // The entry count is fetched only when progress is wanted. Without progress, totalCount
        // stays 0.
        int totalCount = progress != null ? GetEntryCount() : 0;
        int count = 0;

        foreach (IProteinEntryInfo values in Parse(FilePath, InformationProvider, PtmProvider, EnsureInitialMethionine))
        {
            // Checked before each item, so cancellation ends the sequence quietly rather than
            // throwing.
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            if (values.ProteinEntry != null)
            {
                yield return values.ProteinEntry;
            }

            // Progress advances for every parsed item, including items with no entry, so it tracks
            // parse position rather than the number of entries yielded.
            Utility.IncrementAndReportProgress(progress, totalCount, ref count);
        }
    }

    #endregion Public Methods

    /// <summary>
    /// Raised only by GetProteinEntry, when parsing throws during a lookup.
    /// </summary>
    public event EventHandler<InvalidProteinEntryArgs>? InvalidEntry;
}
