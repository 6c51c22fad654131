/*
 * Writes search results, score types, hits, spectra and experimental design into a SQLite
 * database. It uses one connection, held inside a single transaction that begins in the
 * constructor. LoadFdrResults drives the work: it first records the data files, then for each
 * result inserts its score types, result set, decoy data and hits, and for each hit its spectra,
 * matching ions, scores and confidences. Child rows use the ids that sqlite-net writes back into
 * parent objects on insert, so parents are inserted first. Nothing is kept until Commit is called,
 * and Dispose closes the connection.
 */
using Welveza.Dto;
using Welveza;
using SQLite;
using Welveza.NamingConvention;
using System.Threading.Tasks;
using Welveza.SpectralProcessing;
using Welveza.MassSpectrometry;
using Welveza.IO;
using System.IO;

namespace Welveza.Reporting
{
    // implmentation of interface for writing ResultSet objects to SQLite files
    public class SQLiteReportingLoader : IReportingLoader
    {
        // for metadata
        public static string MetadataGroupName = "Metadata";

        /// <summary>
        /// Shared by every load call; the transaction opened on it spans all inserts until Commit.
        /// </summary>
        private readonly SQLiteConnection _conn;

        public SQLiteReportingLoader(string databasePath) : this(new SQLiteConnection(databasePath))
        {
        }

        /// <summary>
        /// Opening the transaction here puts every insert from every Load method into it instead of
        /// committing row by row, so callers must call Commit before Dispose to keep the data.
        /// </summary>
        public SQLiteReportingLoader(SQLiteConnection conn)
        {
            _conn = conn;

            _conn.BeginTransaction();
        }

        /// <summary>
        /// Metadata entries share the parameter table and are grouped under MetadataGroupName.
        /// </summary>
        public void LoadMetadata(string key, string value)
        {
            _conn.Insert(ResultParameterDto.Wrap(MetadataGroupName, key, value));
        }

        /// <summary>
        /// Writes each parameter set's key-value pairs under the set's name, then recurses into its
        /// children, so a tree is stored depth first with parents before children; a null child
        /// list ends that branch.
        /// </summary>
        public void LoadParameters(params ParametersBase[] parameters)
        {
            foreach (ParametersBase parameter in parameters)
            {
                foreach (KeyValuePair<string, string> valuePair in parameter.GetAllParameters())
                {
                    _conn.Insert(ResultParameterDto.Wrap(parameter.Name, valuePair.Key, valuePair.Value));
                }

                ParametersBase[] childParameters = parameter.GetChildParameters()?.ToArray();

                if (childParameters != null)
                {
                    LoadParameters(childParameters);
                }
            }
        }

        /// <summary>
        /// The order matters. Data files come first, so each hit can be matched to a file id. Score
        /// types come before the result set, which looks them up by keyword. Each hit row comes
        /// before its spectra, ions, scores and confidences, which use its id. scoreTypesDictionary
        /// and spectraCache live for the whole call, so a keyword or spectrum seen in one result is
        /// reused by later ones instead of being inserted twice.
        /// </summary>
        public async Task LoadFdrResults(IEnumerable<IFdrResult> fdrResults, IEnumerable<string> dataFilePaths,
            Func<string, Task<IInstrumentDataFileReader>> createFileReader, InstrumentFileSetInfo fileSet, IAverager averager,
                ICentroider centroider, IResultSetGenerator generator, bool loadSpectra = true)
        {
            // Keyed by file name without directory, so two paths with the same file name make
            // Dictionary.Add throw inside LoadDataFiles.
            Dictionary<string, InstrumentDataFileLoadState> dataFiles = await LoadDataFiles(dataFilePaths, createFileReader);

            // has variable fields
            if (fileSet != null && fileSet.HasVariableFields)
            {
                // Single throws unless exactly one FileInfo in the set has the loaded file's name.
                Dictionary<FileInfo, int> map = new();

                foreach (KeyValuePair<string, InstrumentDataFileLoadState> pair in dataFiles)
                {
                    map.Add(fileSet.FileInfos.Single(x => x.Name == pair.Key), pair.Value.InstrumentDataFileId);
                }

                AddFactorsAndLevels(fileSet, map);
            }

            Dictionary<string, int> spectraCache = new();

            Dictionary<string, int> scoreTypesDictionary = new();

            foreach (IFdrResult result in fdrResults)
            {
                IList<IScoreType> scoreTypes = result.ResultSet.ScoreTypes;

                // Must run before LoadResultSet, which looks up every keyword of this result in
                // the dictionary.
                LoadAndMapScoreTypes(scoreTypes, scoreTypesDictionary);

                int resultSetId = LoadResultSet(result.ResultSet, scoreTypesDictionary);

                // Decoy scores and decoy hits are stored against the result set only; decoy hits
                // get no spectra, ions or scores.
                if (result.DecoyScores != null)
                {
                    foreach (IDecoyScore decoyScore in result.DecoyScores)
                    {
                        _conn.Insert(DecoyScoreDto.Wrap(decoyScore, resultSetId));
                    }
                }

                if (result.DecoyWrappers != null)
                {
                    foreach (IMinimalHitWrapper decoyWrapper in result.DecoyWrappers)
                    {
                        IHitHash state = decoyWrapper.HitHash;

                        // A hit whose data file was not among dataFilePaths stops the whole load
                        // with an exception.
                        if (!dataFiles.ContainsKey(state.DataFileName))
                        {
                            throw new TopDownException("Can't find file (" + state.DataFileName + ") for hit.");
                        }

                        int id = dataFiles[state.DataFileName].InstrumentDataFileId;

                        DecoyHitDto decoyHit = DecoyHitDto.Wrap(state, resultSetId, id, state.ChemicalProteoformId);

                        _conn.Insert(decoyHit);
                    }
                }

                if (result.Wrappers != null)
                {
                    // Group by result file name so that, we only open once per file.
                    var groups = (from x in result.Wrappers
                                  group x by x.HitHash.ResultFileName into g
                                  orderby g.Key // Order by filename.
                                  select g);

                    // The generator turns each group's wrappers into full hits with one call per
                    // result file, and files are handled in name order.
                    foreach (var group in groups)
                    {
                        Console.WriteLine("Loading: " + group.Key);
                        var hitDatas = await generator.ConvertWrappersToHits(group.Key, group);

                        foreach (IHitExtendedInfo hitInfo in hitDatas)
                        {
                            IHitHash hitHash = hitInfo.HitHash;

                            if (!dataFiles.ContainsKey(hitHash.DataFileName))
                            {
                                throw new TopDownException("Can't find file (" + hitHash.DataFileName + ") for hit.");
                            }

                            InstrumentDataFileLoadState state = dataFiles[hitHash.DataFileName];

                            int id = state.InstrumentDataFileId;

                            // save confidences local id
                            SetExternalIds(hitInfo.QualitativeConfidences, hitHash);

                            // SetExternalIds has just written the hit's proteoform, isoform or
                            // entry id into its confidences, which LoadQualitativeConfidences
                            // stores later; this insert gives minimalHitDto the Id that the
                            // following calls need.
                            MinimalHitDto minimalHitDto = MinimalHitDto.Wrap(hitInfo, hitHash.IsCharacterized, resultSetId, id, hitHash.ChemicalProteoformId);

                            _conn.Insert(minimalHitDto);

                            // Asks createFileReader for a reader for each hit; spectraCache makes
                            // a scan set already stored for this file be linked rather than stored
                            // again.
                            await LoadSpectraAndMapToHit(createFileReader, spectraCache, hitInfo, state, minimalHitDto, loadSpectra, averager, centroider);

                            LoadMatchingIons(hitInfo, minimalHitDto.Id);
                            LoadHitScores(scoreTypesDictionary, scoreTypes, hitInfo, minimalHitDto);
                            LoadQualitativeConfidences(hitInfo, minimalHitDto);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one factor per variable header, numbered 1, 2, 3 in header order, then one level
        /// per possible value sorted by value text, then a link from each level to the data file
        /// ids in map. With headers A and B, A gets Level 1 and B Level 2, and if A has values low
        /// and high, high is inserted first. map must hold every FileInfo named in the mappings, or
        /// the indexer throws.
        /// </summary>
        private void AddFactorsAndLevels(InstrumentFileSetInfo fileSet, Dictionary<FileInfo, int> map)
        {
            int level = 1;

            if (fileSet.VariableFieldHeaders == null)
            {
                throw new TopDownException("Must have variable headers.");
            }

            foreach (InstrumentFileHeaderInfo header in fileSet.VariableFieldHeaders)
            {
                FactorDto factorDto = new()
                {
                    Name = header.Name,
                    Description = header.Name,
                    Level = level++,
                    Active = true
                };

                _conn.Insert(factorDto);

                foreach (InstrumentFileHeaderValueInfo value in header.PossibleValues.OrderBy(x => x.Value))
                {
                    LevelDto levelDto = new()
                    {
                        FactorId = factorDto.Id,
                        Name = value.Value,
                        Active = true
                    };

                    _conn.Insert(levelDto);

                    foreach (FileInfo fileInfo in value.DataFileMappings)
                    {
                        _conn.Insert(LevelToDataFileDto.Wrap(map[fileInfo], levelDto.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty dictionary when either the paths or the reader factory is null; any hit
        /// met later then makes LoadFdrResults throw for a missing file.
        /// </summary>
        private async Task<Dictionary<string, InstrumentDataFileLoadState>> LoadDataFiles(IEnumerable<string> dataFilePaths,
            Func<string, Task<IInstrumentDataFileReader>> createFileReader)
        {
            SQLiteInstrumentDataFileLoader dataFileLoader = new(_conn);

            Dictionary<string, InstrumentDataFileLoadState> dataFiles = new();

            if (dataFilePaths != null && createFileReader != null)
            {
                foreach (string dataFilePath in dataFilePaths)
                {
                    InstrumentDataFileDto instrumentDataFile = new()
                    {
                        Name = Path.GetFileName(dataFilePath),
                        FilePath = dataFilePath,
                        CreationDate = DateTime.Now,
                        Creator = "OBNEBEX"
                    };

                    // Captures the current path so the loader can open the reader itself when it
                    // needs one.
                    Func<Task<IInstrumentDataFileReader>> sFileReader = async () =>
                    {
                        return await Task.FromResult(await createFileReader(dataFilePath));
                    };

                    // The returned state carries the new file id and the map from scan number to
                    // scan header id that LoadScanHeaderMappings reads.
                    InstrumentDataFileLoadState state = await dataFileLoader.LoadInstrumentDataFile(instrumentDataFile, sFileReader);

                    dataFiles.Add(instrumentDataFile.Name, state);
                }
            }

            return dataFiles;
        }

        /// <summary>
        /// Inserts the result set, its parameters and one link per score type, marking the type at
        /// DefaultScoreIndex as default. ScoreVisibilityFlags is read at the same index, so it
        /// needs at least as many entries as ScoreTypes. Returns the id SQLite gave the new result
        /// set.
        /// </summary>
        private int LoadResultSet(IResultSet resultSet, Dictionary<string, int> scoreTypesDictionary)
        {
            ResultSetDto resultSetDto = ResultSetDto.Wrap(resultSet);

            _conn.Insert(resultSetDto);

            if (resultSet.Parameters != null)
            {
                foreach (IResultParameter parameter in resultSet.Parameters)
                {
                    _conn.Insert(ResultParameterDto.Wrap(parameter, resultSetDto.Id));
                }
            }

            IList<IScoreType> scoreTypes = resultSet.ScoreTypes;

            for (int i = 0; i < scoreTypes.Count; i++)
            {
                _conn.Insert(ResultSetToScoreTypeDto.Wrap(resultSetDto.Id, scoreTypesDictionary[scoreTypes[i].Keyword],
                    resultSet.DefaultScoreIndex == i, resultSet.ScoreVisibilityFlags[i]));
            }

            return resultSetDto.Id;
        }

        /// <summary>
        /// Inserts only keywords not yet in the dictionary and records their new ids, so a score
        /// type shared by several result sets gets a single row.
        /// </summary>
        private void LoadAndMapScoreTypes(IList<IScoreType> scoreTypes, Dictionary<string, int> dictionary)
        {
            for (int i = 0; i < scoreTypes.Count; i++)
            {
                IScoreType scoreType = scoreTypes[i];

                if (!dictionary.ContainsKey(scoreType.Keyword))
                {
                    ScoreTypeDto scoreTypeDto = ScoreTypeDto.Wrap(scoreType);

                    _conn.Insert(scoreTypeDto);

                    dictionary.Add(scoreType.Keyword, scoreTypeDto.Id);
                }
            }
        }

        /// <summary>
        /// Only proteoform, protein and protein-group confidences get an id, and other aggregation
        /// levels keep their ExternalId. The objects are changed in place, which is how the id
        /// reaches the rows written by LoadQualitativeConfidences.
        /// </summary>
        private void SetExternalIds(ICollection<IQualitativeConfidence> confidences, IHitHash state)
        {
            // save confidences local id
            foreach (IQualitativeConfidence confidence in confidences)
            {
                if (confidence.AggregationLevel == AggregationLevel.Proteoform)
                {
                    // proteoform
                    confidence.ExternalId = state.BiologicalProteoformId;
                }
                else if (confidence.AggregationLevel == AggregationLevel.Protein)
                {
                    // protein
                    confidence.ExternalId = state.IsoformId;
                }
                else if (confidence.AggregationLevel == AggregationLevel.ProteinGroup)
                {
                    // proteingroup
                    confidence.ExternalId = state.EntryId;
                }
            }
        }

        /// <summary>
        /// Links the hit to the ids of its precursor and fragment spectra, whether newly stored or
        /// cached; a null result from FindAndLoadSpectra leaves the hit with no spectrum links.
        /// </summary>
        private async Task LoadSpectraAndMapToHit(Func<string, Task<IInstrumentDataFileReader>> createFileReader,
            Dictionary<string, int> spectraCache, IHitExtendedInfo minimalHit, InstrumentDataFileLoadState state,
                MinimalHitDto minimalHitDto, bool loadSpectra, IAverager averager, ICentroider centroider)
        {
            ICollection<int> spectrumIds = await FindAndLoadSpectra(minimalHit, spectraCache, state,
                await createFileReader(minimalHit.HitHash.DataFileName), loadSpectra, averager, centroider);

            if (spectrumIds != null)
            {
                foreach (int spectrumId in spectrumIds)
                {
                    _conn.Insert(HitToSpectrumDto.Wrap(minimalHitDto.Id, spectrumId));
                }
            }
        }

        private async Task<ICollection<int>> FindAndLoadSpectra(IHitExtendedInfo minimalHit, Dictionary<string, int> spectra,
            InstrumentDataFileLoadState dataFileLoadState, IInstrumentDataFileReader fileReader, bool loadSpectra, IAverager averager, ICentroider centroider)
        {
            // Without a reader nothing is stored and null is returned.
            if (fileReader == null)
            {
                return null;
            }

            List<int> result = new();

            // load precursor

            if (minimalHit.PrecursorScanNumbers != null && minimalHit.PrecursorScanNumbers.Count > 0)
            {
                // The key is the file id plus the scans in collection order, so file 3 with scans
                // 10 and 11 gives 3:10,11; the same scans in another order make a separate
                // spectrum.
                string signature = GetSpectrumHashCode(dataFileLoadState.InstrumentDataFileId, minimalHit.PrecursorScanNumbers);

                if (spectra.ContainsKey(signature))
                {
                    result.Add(spectra[signature]);
                }
                else
                {
                    // load information about precursor scan

                    IScanInfo scanInfo = await fileReader.GetScanInfo(minimalHit.PrecursorScanNumbers.First());

                    // Only the first scan's info is read; the row is marked level 1 and centroid,
                    // matching the centroided data LoadSpectralData writes.
                    SpectrumDto spectrumDto = new()
                    {
                        Level = 1,
                        DetectionType = scanInfo.DetectionType,
                        PeakDataType = PeakDataType.Centroid
                    };

                    _conn.Insert(spectrumDto);

                    result.Add(spectrumDto.Id);

                    // Header mappings are written even when loadSpectra is false, so the spectrum
                    // row still points to its scans without holding peak data.
                    LoadScanHeaderMappings(minimalHit.PrecursorScanNumbers, dataFileLoadState, spectrumDto);

                    if (loadSpectra)
                    {
                        await LoadSpectralData(spectrumDto.Id, minimalHit.PrecursorScanNumbers, fileReader, averager, centroider);
                    }

                    // save to cache

                    spectra.Add(signature, spectrumDto.Id);
                }
            }

            // load fragment

            if (minimalHit.FragmentScanNumbers != null && minimalHit.FragmentScanNumbers.Count > 0)
            {
                string signature = GetSpectrumHashCode(dataFileLoadState.InstrumentDataFileId, minimalHit.FragmentScanNumbers);

                if (spectra.ContainsKey(signature))
                {
                    result.Add(spectra[signature]);
                }
                else
                {
                    // load information about fragment scan

                    IScanInfo scanInfo = await fileReader.GetScanInfo(minimalHit.FragmentScanNumbers.First());

                    // A fragment scan that lists no precursors cannot supply a fragmentation
                    // method, so loading stops.
                    if (scanInfo.Precursors?.Count == 0)
                    {
                        throw new TopDownException($"Can't find fragmentation method for scan {scanInfo.ScanNumber}.");
                    }

                    // Only the first precursor's fragmentation method is recorded.
                    string fragmentationMethod = scanInfo.Precursors?.First().FragmentationMethodId;

                    SpectrumDto spectrumDto = new()
                    {
                        Level = 2,
                        FragmentationMethodId = fragmentationMethod,
                        DetectionType = scanInfo.DetectionType,
                        PeakDataType = PeakDataType.Centroid
                    };

                    _conn.Insert(spectrumDto);

                    result.Add(spectrumDto.Id);

                    LoadScanHeaderMappings(minimalHit.FragmentScanNumbers, dataFileLoadState, spectrumDto);

                    if (loadSpectra)
                    {
                        await LoadSpectralData(spectrumDto.Id, minimalHit.FragmentScanNumbers, fileReader, averager, centroider);
                    }

                    // save to cache

                    spectra.Add(signature, spectrumDto.Id);
                }
            }

            return result;
        }

        private string GetSpectrumHashCode(int dataFileId, ICollection<int> scans)
        {
            return $"{dataFileId}:{String.Join(",", scans)}";
        }

        /// <summary>
        /// ScanNumberMapping must contain every scan number, or the indexer throws.
        /// </summary>
        private void LoadScanHeaderMappings(ICollection<int> scanNumbers, InstrumentDataFileLoadState dataFileLoadState,
            SpectrumDto spectrum)
        {
            foreach (int scanNumber in scanNumbers)
            {
                _conn.Insert(ScanHeaderToSpectrumDto.Wrap(dataFileLoadState.ScanNumberMapping[scanNumber], spectrum.Id));
            }
        }

        /// <summary>
        /// Averages the profile scans and centroids the result. If the reader reports no profile
        /// data, it reads each scan's centroids concurrently and averages those instead. The peaks
        /// are converted to binary data arrays, and each array becomes one row for the spectrum.
        /// </summary>
        private async Task LoadSpectralData(int spectrumId, ICollection<int> scanNumbers, IInstrumentDataFileReader fileReader, IAverager averager, ICentroider centroider)
        {
            // Checked only when spectra are loaded, so null arguments are fine when loadSpectra is
            // false.
            if (averager == null || centroider == null)
            {
                throw new TopDownException("Can't produce spectra will NULL Averager and/or Centroider.");
            }

            IMzSpectrum spectralData;

            try
            {
                IProfileSpectrum profileSpectrum = await fileReader.GetReaderExtended(averager).AverageProfile(scanNumbers);

                spectralData = centroider.CalculateCentroidData(profileSpectrum);
            }
            catch (NoProfileSpectrumException)
            {
                ICentroidSpectrum[] centroidSpectrums = await Task.WhenAll(scanNumbers.Select(async x => await fileReader.GetCentroidScanData(x)));

                spectralData = averager.Average(centroidSpectrums);
            }

            IBinarySpectrum binarySpectrum = BinarySpectrumUtility.CreateBinarySpectrum(spectralData);

            var x = binarySpectrum.DataArrays;

            foreach (var dataArray in x)
            {
                _conn.Insert(SpectrumDataArrayDto.Wrap(spectrumId, dataArray));
            }
        }

        private void LoadMatchingIons(IHitExtendedInfo minimalHit, int hitId)
        {
            if (minimalHit.MatchingFragmentIons != null)
            {
                foreach (IMatchingIon matchingIon in minimalHit.MatchingFragmentIons)
                {
                    _conn.Insert(MatchingIonDto.Wrap(matchingIon, hitId));
                }
            }
        }

        private void LoadHitScores(Dictionary<string, int> scoreTypesDictionary, IList<IScoreType> scoreTypes, IHitExtendedInfo minimalHit, MinimalHitDto minimalHitDto)
        {
            double[] scores = minimalHit.Scores;

            // scores[i] is taken to belong to scoreTypes[i]; a hit with more scores than its
            // result set has score types throws.
            for (int i = 0; i < scores.Length; i++)
            {
                _conn.Insert(HitScoreDto.Wrap(minimalHitDto.Id, scoreTypesDictionary[scoreTypes[i].Keyword], scores[i]));
            }
        }

        /// <summary>
        /// IsGlobal decides whether each confidence goes to the global or the local table; both
        /// kinds of row carry the hit id.
        /// </summary>
        private void LoadQualitativeConfidences(IHitExtendedInfo wrapper, MinimalHitDto minimalHitDto)
        {
            foreach (IQualitativeConfidence qualitativeConfidence in wrapper.QualitativeConfidences)
            {
                if (!ReportDatabaseCreatorUtility.IsGlobal(qualitativeConfidence)) // local
                {
                    _conn.Insert(LocalQualitativeConfidenceDto.Wrap(qualitativeConfidence, minimalHitDto.Id));
                }
                else // global
                {
                    _conn.Insert(GlobalQualitativeConfidenceDto.Wrap(qualitativeConfidence, minimalHitDto.Id));
                }
            }
        }

        /// <summary>
        /// Commits the transaction begun in the constructor; without this call the inserts are not
        /// kept.
        /// </summary>
        public void Commit()
        {
            _conn?.Commit();
        }

        /// <summary>
        /// Closes the connection, including one the caller passed in.
        /// </summary>
        public void Dispose()
        {
            _conn?.Dispose();
        }
    }
}
