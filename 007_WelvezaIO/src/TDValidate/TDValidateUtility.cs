/*
 * Serializes one precursor spectrum, one fragmentation spectrum and one or more proteoform
 * hypotheses into a TDValidate XML file rooted in a pvsDataSet10 object. WriteTDValidateFile
 * builds the document tree: metadata, a controlled-vocabulary list and a single experiment.
 * CreateObservation and CreateSpectrumObject turn each TDValidateSpectrumInfo into an observation
 * described by mzML-style cvParam entries that reference the "MS" vocabulary. CreateHypothesis
 * maps each TDValidateChemicalProteoformInfo to a sequence with its terminal and indexed
 * modifications. The file is opened only after the whole tree is built, so an exception thrown
 * while building leaves the target path untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welveza.Biochemistry;
using Welveza.MassSpectrometry;
using Welveza.Proteomics;
using Welveza.SpectralProcessing;

namespace Welveza.IO.TDValidate
{
    /// <summary>
    /// Stateless helper whose only public entry points are the two WriteTDValidateFile overloads;
    /// every private method returns a freshly built fragment of the serialized tree, so calls have
    /// no side effects except the final file write.
    /// </summary>
    public static class TDValidateUtility
    {
        /// <summary>
        /// Writes a TDValidate file containing spectral information.
        /// </summary>
        /// <param name="filePath">The path of the resulting TDValidate file.</param>
        /// <param name="precursorSpectrum">Information about the precursor spectrum.</param>
        /// <param name="fragmentationSpectrum">Information about the fragmentation spectrum.</param>
        /// <param name="chemicalProteoformInfo">Chemical formula and glycan composition of the proteoform</param>
        public static void WriteTDValidateFile(string filePath, TDValidateSpectrumInfo precursorSpectrum, TDValidateSpectrumInfo fragmentationSpectrum, TDValidateChemicalProteoformInfo chemicalProteoformInfo)
        {
            // Wraps the single proteoform in a one-element array and passes null for both optional
            // collections, so the written file has an empty userParam list and no
            // fixedModificationList.
            WriteTDValidateFile(filePath, precursorSpectrum, fragmentationSpectrum, new[] { chemicalProteoformInfo }, null, null);
        }

        /// <summary>
        /// Writes TDValidate file containing spectral information as well as one or more identifications to examine.
        /// </summary>
        /// <param name="filePath">The path of the resulting TDValidate file.</param>
        /// <param name="precursorSpectrum">Information about the precursor spectrum.</param>
        /// <param name="fragmentationSpectrum">Information about the fragmentation spectrum.</param>
        /// <param name="chemicalProteoformInfos">A collection of chemical formulae and/or glycan compositions of the proteoform.</param>
        /// <param name="parameters">An optional collection of the parameters that will be saved with the file.</param>
        /// <param name="fixedModifications">An optional collection of fixed modifications that will be saved with the file.</param>
        public static void WriteTDValidateFile(string filePath, TDValidateSpectrumInfo precursorSpectrum, TDValidateSpectrumInfo fragmentationSpectrum, ICollection<TDValidateChemicalProteoformInfo> chemicalProteoformInfos, IEnumerable<KeyValuePair<string, string>> parameters = null, ICollection<ITargetedModificationIdentifier> fixedModifications = null)
        {
            // The serializer is built for the root type, so every object hung under dataSet must
            // be one of the generated schema types for the XML to serialize.
            var s = new XmlSerializer(typeof(pvsDataSet10));
            var dataSet = new pvsDataSet10();
            dataSet.metadata = new pvsDataSetMetadata();
            // The version stays fixed at 1 whatever the input.
            dataSet.version = 1;
            // The list declares the "MS" vocabulary, which every cvRef = "MS" written later in
            // this class refers to.
            dataSet.cvList = CreateCvList();

            dataSet.metadata.contact = new pvsDataSetMetadataContact();
            // A new GUID is drawn on every call, so writing the same inputs twice produces files
            // that differ in this value.
            dataSet.metadata.contact.guid = Guid.NewGuid().ToString();

            dataSet.metadata.sampleProcessing = new pvsDataSetMetadataSampleProcessing();
            // The parameters group is always created, even when no parameters are given, so the
            // element is present but empty in that case.
            dataSet.metadata.parameters = new ParamGroupType();
            
            if (parameters != null)
            {
                // Each key/value pair becomes one userParam in enumeration order; duplicate keys
                // are kept as separate entries rather than merged.
                dataSet.metadata.parameters.userParam = parameters.Select(x => new UserParamType { name = x.Key, value = x.Value }).ToArray();
            }

            if (fixedModifications != null)
            {
                // The array is sized from Count before enumeration, and the loop below fills it by
                // a running index. This relies on the collection yielding exactly Count items.
                dataSet.metadata.sampleProcessing.fixedModificationList = new pvsDataSetMetadataSampleProcessingFixedModification[fixedModifications.Count];
                int i = 0;
                foreach (var mod in fixedModifications)
                {
                    // aminoAcid is the target's symbol as text, or null when the modification has
                    // no Target, so untargeted fixed modifications omit the residue.
                    dataSet.metadata.sampleProcessing.fixedModificationList[i++] = new pvsDataSetMetadataSampleProcessingFixedModification
                    {
                        modificationSourceID = mod.ModificationSetId,
                        modificationID = mod.ModificationId,
                        aminoAcid = mod.Target?.Symbol.ToString() ?? null
                    };
                }
            }

            var experiment = new pvsDataSetExperiment();
            // Exactly one experiment is written, with id 1, holding both observations and all
            // hypotheses.
            dataSet.experimentList = new[] { experiment}; 
            experiment.id = 1;
            // The observation array always has two slots: precursor first, fragmentation second.
            experiment.observationList = new pvsDataSetExperimentObservation[2];

            // The precursor gets index 0 and level 1, so no activation data is written for it and
            // its FragmentationMethodId is never checked. A null precursorSpectrum leaves a null
            // entry in the array.
            experiment.observationList[0] = CreateObservation(precursorSpectrum, 0, 1);
            // The fragmentation spectrum gets index 1 and level 2, which forces
            // CreateSpectrumObject to resolve FragmentationMethodId. An unknown or null method id
            // throws before any file is created.
            experiment.observationList[1] = CreateObservation(fragmentationSpectrum, 1, 2);

            // chemicalProteoformInfos must not be null, since Count is read here. An empty
            // collection yields an empty hypothesis list.
            experiment.hypothesisList = new pvsDataSetExperimentHypothesis[chemicalProteoformInfos.Count];

            int hypId = 0;
            foreach (var cfi in chemicalProteoformInfos)
            {
                // Hypotheses are stored in the collection's enumeration order; hypId is only the
                // array position and is not written into the hypothesis.
                experiment.hypothesisList[hypId++] = CreateHypothesis(cfi);
            }
            
            // write to tdValidate file
            using (var fs = new FileStream(filePath, FileMode.Create))
            {
                // FileMode.Create truncates an existing file at filePath. If Serialize throws
                // partway through, a partial file can remain.
                s.Serialize(fs, dataSet);
            }
        }

        /// <summary>
        /// Creates a container for a proteoform hypothesis.
        /// </summary>
        /// <param name="chemicalProteoformInfo">Information about the composition of the proteoform.</param>
        private static pvsDataSetExperimentHypothesis CreateHypothesis(TDValidateChemicalProteoformInfo chemicalProteoformInfo)
        {
            // Builds one hypothesis. chemicalProteoformInfo and its Proteoform must be non-null
            // because both are dereferenced without checks.
            var proteoform = new pvsDataSetExperimentHypothesis();

            proteoform.proteoform = new proteoformType();

            proteoform.proteoform.sequence = new proteoformTypeSequence();

            // A null or empty UniProtID or Name is replaced by a fixed literal, so both sequence
            // attributes always carry text.
            proteoform.proteoform.sequence.UniProtID = !string.IsNullOrEmpty(chemicalProteoformInfo.UniProtID) ? chemicalProteoformInfo.UniProtID : "Protein Accession";
            proteoform.proteoform.sequence.name = !string.IsNullOrEmpty(chemicalProteoformInfo.Name) ? chemicalProteoformInfo.Name : "Protein Name";
            // The sequence text is copied from the proteoform as is, with no validation against
            // the modification indexes below.
            proteoform.proteoform.sequence.Value = chemicalProteoformInfo.Proteoform.Sequence;

            // A terminal modification element is written only when one is present; otherwise the
            // field stays null and is left out of the output.
            if (chemicalProteoformInfo.Proteoform.NTerminalModification != null)
            {
                proteoform.proteoform.nTerminalModification = new terminalModification
                {
                    modificationSourceID = chemicalProteoformInfo.Proteoform.NTerminalModification.ModificationSetId,
                    modificationID = chemicalProteoformInfo.Proteoform.NTerminalModification.ModificationId
                };
            }

            if (chemicalProteoformInfo.Proteoform.CTerminalModification != null)
            {
                proteoform.proteoform.cTerminalModification = new terminalModification
                {
                    modificationSourceID = chemicalProteoformInfo.Proteoform.CTerminalModification.ModificationSetId,
                    modificationID = chemicalProteoformInfo.Proteoform.CTerminalModification.ModificationId
                };
            }

            // The list is filled only from Modifications, so a proteoform with null or no
            // modifications still gets an empty, non-null modificationList.
            var mods = new List<proteoformTypeModification>();
            if (chemicalProteoformInfo.Proteoform.Modifications != null)
            {
                // regular modifications
                foreach (IIndexedModificationIdentifier modLocation in chemicalProteoformInfo.Proteoform.Modifications)
                {
                    // locationIndex is written as Index + 1, so a modification at Index 0, the
                    // first residue, is written as location 1.
                    mods.Add(new proteoformTypeModification
                    {
                        modificationSourceID = modLocation.ModificationSetId,
                        modificationID = modLocation.ModificationId,
                        locationIndex = modLocation.Index + 1
                    });
                }
            }

            proteoform.proteoform.modificationList = mods.ToArray();

            return proteoform;
        }

        /// <summary>
        /// Creates a CvList for a tdValidate file.
        /// </summary>
        private static CVListType CreateCvList()
        {
            // Builds the vocabulary list that the cvRef values "MS" and, by id, "UO" point into.
            var cvList = new CVListType();

            // count is a string in this schema type and must be kept equal to the number of CVType
            // entries assigned below, here 2.
            cvList.count = "2";

            var cv = new CVType[2]
                {
                    new CVType
                    {
                        // The id "MS" must match the cvRef used by every cvParam this class
                        // writes, including GetCVParam's fixed cvRef.
                        id = "MS",
                        fullName = "Proteomics Standards Initiative Mass Spectrometry Ontology",
                        version = "1.18.1",
                        URI = @"http://psidev.cvs.sourceforge.net/*checkout*/psidev/psi/psi-ms/mzML/controlledVocabulary/psi-ms.obo",
                    },
                    new CVType
                    {
                        id = "UO",
                        fullName = "Unit Ontology",
                        version = "1.20",
                        URI = @"http://obo.cvs.sourceforge.net/*checkout*/obo/obo/ontology/phenotype/unit.obo",
                    },
                };

            // Only id, fullName, version and URI are set on each entry.
            cvList.cv = cv;

            return cvList;
        }

        /// <summary>
        /// Creates an Observation.
        /// </summary>
        /// <param name="spectrumInfo">A container of informatin about the spectrum.</param>
        /// <param name="index">The experiment index of this spectrum. Must be a minimum of 0.</param>
        /// <param name="level">The level of this spectrum. Must be a minimum of 1.</param>
        private static pvsDataSetExperimentObservation CreateObservation(TDValidateSpectrumInfo spectrumInfo, int index, int level)
        {
            // A null spectrumInfo yields a null observation rather than an exception, so the
            // caller's observation array can hold null slots.
            if (spectrumInfo == null)
            {
                return null;
            }

            // The spectrum object is built here, before the instrument file check below.
            // Exceptions from CreateSpectrumObject, such as an unknown fragmentation method,
            // therefore come before a missing-file exception.
            pvsDataSetExperimentObservation observation = new pvsDataSetExperimentObservation
            {
                sourceFile = new SourceFileType()
                {
                    id = string.Format("SF{0}", index),
                    cvParam = new CVParamType[3]
                    {
                        new CVParamType
                        {
                            // The three source-file cvParams are the same for every observation;
                            // only the id differs, as "SF0" or "SF1" from the index. The MD5 value
                            // is the literal "none", not a computed checksum.
                            cvRef = "MS",
                            accession = "MS:1000563",
                            name = "Brimerel RAW file",
                        },

                        new CVParamType
                        {
                            cvRef = "MS",
                            accession = "MS:1000568",
                            name = "MD5",
                            value = "none",
                        },
                        new CVParamType
                        {
                            cvRef = "MS",
                            accession = "MS:1000768",
                            name = "Brimerel nativeID format",
                        }

                    }
                },
                calibrationOffset = new toleranceType
                {
                    value = spectrumInfo.CalibrationPpm ?? 0,
                    type = toleranceTypeType.ppm
                },
                scanRangeText = spectrumInfo.ScanText,
                spectrum = CreateSpectrumObject(spectrumInfo.Spectrum, spectrumInfo.FragmentationMethodId, index, spectrumInfo.ScanInfos, level),
            };
            // InstrumentDataPath is optional. When it is null or empty, sourceFile has no name or
            // location.
            if (!string.IsNullOrEmpty(spectrumInfo.InstrumentDataPath))
            {
                FileInfo fileInfo = new FileInfo(spectrumInfo.InstrumentDataPath);
                // A non-empty path must point to an existing file at write time, otherwise a
                // TopDownException aborts the whole write.
                if (!fileInfo.Exists)
                {
                    throw new TopDownException("Can't find file " + spectrumInfo.InstrumentDataPath);
                }
                // The path is split into the bare file name and its directory. For example, a path
                // whose last segment is run1.raw gives name "run1.raw" and location set to the
                // containing folder.
                observation.sourceFile.name = fileInfo.Name;
                observation.sourceFile.location = fileInfo.DirectoryName;
            }
            return observation;
        }

        /// <summary>
        /// Creates an object containing information about a spectrum.
        /// </summary>
        /// <param name="data">A spectrum.</param>
        /// <param name="fragmentationMethodId">A fragmentation method.</param>
        /// <param name="index">An index.</param>
        /// <param name="level">A level.</param>
        private static SpectrumType CreateSpectrumObject(IMzSpectrum data, string fragmentationMethodId, int index, IList<IScanInfo> scanInfos, int level)
        {
            // Builds the mzML-like spectrum element. cvParam always holds two entries: the MS
            // level, then profile or centroid.
            var spectrumObject = new SpectrumType();
            spectrumObject.index = index.ToString();
            // id is the text "scan=" followed by the index, for example "scan=1" for the
            // fragmentation spectrum. It is not the instrument scan number.
            spectrumObject.id = $"scan={index}";
            spectrumObject.cvParam = new CVParamType[2];
            spectrumObject.cvParam[0] = new CVParamType
            {
                cvRef = "MS",
                accession = "MS:1000511",
                name = "ms level",
                value = level.ToString()
            };
            spectrumObject.cvParam[1] = new CVParamType();
            spectrumObject.cvParam[1].cvRef = "MS";

            // GetPeakDataType throws when there is neither spectrum data nor at least one scan
            // info, so a spectrum info with both missing aborts the write here.
            if (GetPeakDataType(data, scanInfos) == PeakDataType.Profile)
            {
                spectrumObject.cvParam[1].accession = "MS:1000128";
                spectrumObject.cvParam[1].name = "profile spectrum";
            }
            else
            {
                spectrumObject.cvParam[1].accession = "MS:1000127";
                spectrumObject.cvParam[1].name = "centroid spectrum";
            }

            // Only spectra above level 1 get a precursor list with activation. Level 1 spectra
            // skip the whole method-id mapping.
            if (level > 1)
            {
                CVParamType activation = null;
                // Method ids are matched by exact, case-sensitive string comparison. Variants that
                // share one accession, such as the UVPD and ETD families, are told apart by the
                // value field.
                if (fragmentationMethodId == "CID")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000133",
                        name = "collision-induced dissociation",
                    };
                }
                else if (fragmentationMethodId == "ETD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000598",
                        name = "electron transfer dissociation",
                    };
                }
                else if (fragmentationMethodId == "ETD Expanded")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000598",
                        name = "electron transfer dissociation",
                        value = "ETD Expanded"
                    };
                }
                else if (fragmentationMethodId == "ECD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000250",
                        name = "electron capture dissociation",
                    };
                }
                else if (fragmentationMethodId == "HCD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000422",
                        name = "high-energy collision-induced dissociation",
                    };
                }
                else if (fragmentationMethodId == "EThcD" || fragmentationMethodId == "BY and CZ*")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1002631",
                        name = "Electron - Transfer / Higher - Energy Collision Dissociation (EThcD)", 
                    };
                }
                else if (fragmentationMethodId == "ETciD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1003182",
                        name = "Electron - Transfer / Collision-induced Dissociation (ETciD)",
                    };
                }
                else if (fragmentationMethodId == "IRMPD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000262",
                        name = "infrared multiphoton dissociation",
                    };
                }
                else if (fragmentationMethodId == "SID")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1001880",
                        name = "in-source collision-induced dissociation",
                    };
                }
                else if (fragmentationMethodId == "UVPD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000435",
                        name = "photodissociation",
                    };
                }
                else if (fragmentationMethodId == "UVPD 4")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000435",
                        name = "photodissociation",
                        value = "UVPD 4"
                    };
                }
                else if (fragmentationMethodId == "UVPD 6")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000435",
                        name = "photodissociation",
                        value = "UVPD 6"
                    };
                }
                else if (fragmentationMethodId == "UVPD 9")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000435",
                        name = "photodissociation",
                        value = "UVPD 9"
                    };
                }
                else if (fragmentationMethodId == "IR-ETD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000044",
                        name = "IR-activated Electron Transfer Dissociation (IR-ETD)",
                        value = "IR-ETD"
                    };
                }
                else if (fragmentationMethodId == "IR-EThcD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000044",
                        name = "IR-activated Electron - Transfer / Higher - Energy Collision Dissociation (IR-EThcD)",
                        value = "IR-EThcD"
                    };
                }
                else if (fragmentationMethodId == "IR-ETciD")
                {
                    activation = new CVParamType
                    {
                        cvRef = "MS",
                        accession = "MS:1000044",
                        name = "IR-activated Electron - Transfer / Collision-induced Dissociation (IR-ETciD)",
                        value = "IR-ETciD"
                    };
                }
                else
                {
                    // Any id not listed above, including null, throws, so callers must supply one
                    // of these exact strings for every fragmentation spectrum.
                    throw new TopDownException("Unknown fragmentation type " + fragmentationMethodId);
                }

                // Exactly one precursor is written, count "1". Its activation group holds the
                // chosen method and a collision energy param with a fixed value of "25", whatever
                // the actual spectrum.
                spectrumObject.precursorList = new PrecursorListType
                {
                    count = "1",
                    precursor = new PrecursorType[1]
                    {
                        new PrecursorType
                        {
                            activation = new ParamGroupType()
                            {
                                cvParam = new CVParamType[2]
                                {
                                    activation,
                                    new CVParamType
                                    {
                                        cvRef = "MS",
                                        accession = "MS:1000045",
                                        name = "collision energy",
                                        value = "25"
                                    }
                                }
                            }
                        }
                    }
                    
                };
            }

            // A null scanInfos omits the scan list. An empty list writes a scan list with count
            // "0" and no scans.
            if (scanInfos != null)
            {
                // count is the scan-info count as text and must equal the length of the scan array
                // allocated alongside it.
                spectrumObject.scanList = new ScanListType
                {
                    count = scanInfos.Count.ToString(),
                    cvParam = new CVParamType[1]
                    {
                        new CVParamType { cvRef = "MS", accession = "MS:1000571", name = "sum of spectra" }
                    },
                    scan = new ScanType[scanInfos.Count]
                };
                for (int i = 0; i < scanInfos.Count; i++)
                {
                    IScanInfo scanInfo = scanInfos[i];
                    var scan = new ScanType()
                    {
                        cvParam = new CVParamType[1]
                        {
                            new CVParamType
                            {
                                // Retention time is formatted with the invariant culture so the
                                // decimal separator does not depend on the machine. For example,
                                // 12.5 becomes "12.5", and a null RetentionTime becomes an empty
                                // string.
                                cvRef = "MS",
                                accession = "MS:1000016",
                                name = "scan start time",
                                value = scanInfo.RetentionTime?.ToString(CultureInfo.InvariantCulture) ?? string.Empty
                            }
                        }
                    };
                    spectrumObject.scanList.scan[i] = scan;
                }
            }
                                              
            // With no spectrum data, no binary arrays are written; the element then carries only
            // metadata and, if present, scan info.
            if (data != null)
            {
                // The spectrum is converted with zlib compression requested. Each resulting data
                // array is described below by its own type, compression and array kind as reported
                // by the converter.
                var bSpectrum = BinarySpectrumUtility.CreateBinarySpectrum(data, mzMLCompressionModes.Zlib);
                spectrumObject.binaryDataArrayList = new BinaryDataArrayListType()
                {
                    count = bSpectrum.DataArrays.Count.ToString(CultureInfo.InvariantCulture),
                };

                // The array is sized from DataArrays.Count and filled by a running index, so the
                // foreach must yield exactly Count items.
                spectrumObject.binaryDataArrayList.binaryDataArray = new BinaryDataArrayType[bSpectrum.DataArrays.Count];
                int i = 0;
                foreach (var da in bSpectrum.DataArrays)
                {
                    // encodedLength is 4 × ceil(bytes / 3), the length of padded Base64 text for
                    // that many bytes. For example, 10 bytes give ceil(10/3) = 4, so "16".
                    var binaryDataArray = new BinaryDataArrayType()
                    {
                        binary = da.Data,
                        encodedLength = (4 * (int)Math.Ceiling((double)da.Data.Length / 3)).ToString(CultureInfo.InvariantCulture),
                        cvParam = new CVParamType[3]
                    };
                    // The array is stored before its cvParams are filled; this works because
                    // binaryDataArray is a reference to the same object.
                    spectrumObject.binaryDataArrayList.binaryDataArray[i++] = binaryDataArray;

                    // Slot 0 describes the numeric type. A type other than single or double leaves
                    // this slot null.
                    if (da.BinaryDataType == BinaryDataType.Single)
                    {
                        binaryDataArray.cvParam[0] = GetCVParam("MS:1000521", "32-bit float");
                    }
                    else if (da.BinaryDataType == BinaryDataType.Double)
                    {
                        binaryDataArray.cvParam[0] = GetCVParam("MS:1000523", "64-bit float");
                    }

                    // Slot 1 describes the compression. An unlisted compression type leaves it
                    // null.
                    if (da.CompressionType == BinaryDataCompressionType.NoCompression)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1000576", "no compression");
                    }
                    else if (da.CompressionType == BinaryDataCompressionType.ZlibCompression)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1000574", "zlib compression");
                    }
                    else if (da.CompressionType == BinaryDataCompressionType.MSNumpressLinearPrediction)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1002312", "MS-Numpress linear prediction compression");
                    }
                    else if (da.CompressionType == BinaryDataCompressionType.MSNumpressPositiveInteger)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1002313", "MS-Numpress positive integer compression");
                    }
                    else if (da.CompressionType == BinaryDataCompressionType.MSNumpressShortLoggedFloat)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1002314", "MS-Numpress short logged float compression");
                    }
                    else if (da.CompressionType == BinaryDataCompressionType.MSNumpressLinearPredictionZlib)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1002746", "MS-Numpress linear prediction compression followed by zlib compression");
                    }
                    else if (da.CompressionType == BinaryDataCompressionType.MSNumpressPositiveIntegerZlib)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1002747", "MS-Numpress positive integer compression followed by zlib compression");
                    }
                    else if (da.CompressionType == BinaryDataCompressionType.MSNumpressShortLoggedFloatZlib)
                    {
                        binaryDataArray.cvParam[1] = GetCVParam("MS:1002748", "MS-Numpress short logged float compression followed by zlib compression");
                    }

                    // Slot 2 names the array kind. m/z and intensity kinds also carry a unit via
                    // GetCVParam's unit arguments, while other kinds have no unit. An unlisted
                    // kind leaves the slot null.
                    if (da.DataArrayType == DataArrayType.MzArray)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1000514", "m/z array", "", "MS", "MS:1000040", "m/z");
                    }
                    else if (da.DataArrayType == DataArrayType.IntensityArray)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1000515", "intensity array", "", "MS", "MS:1000131", "number of counts");
                    }
                    else if (da.DataArrayType == DataArrayType.NoiseArray)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1002742", "noise array");
                    }
                    else if (da.DataArrayType == DataArrayType.BaselineArray)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1002530", "baseline array");
                    }
                    else if (da.DataArrayType == DataArrayType.ResolutionArray)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1002529", "resolution array");
                    }
                    else if (da.DataArrayType == DataArrayType.NoiseMz)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1002743", "sampled noise m/z array", "", "MS", "MS:1000040", "m/z");
                    }
                    else if (da.DataArrayType == DataArrayType.NoiseIntensity)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1002744", "sampled noise intensity array", "", "MS", "MS:1000131", "number of counts");
                    }
                    else if (da.DataArrayType == DataArrayType.NoiseBaseline)
                    {
                        binaryDataArray.cvParam[2] = GetCVParam("MS:1002745", "sampled noise baseline array");
                    }
                }
            }

            return spectrumObject;
        }

        /// <summary>
        /// Decides whether the spectrum is written as profile or centroid. Actual data takes
        /// precedence: any spectrum implementing IProfileSpectrum is profile, and any other
        /// spectrum is centroid.
        /// </summary>
        private static PeakDataType GetPeakDataType(IMzSpectrum data, IList<IScanInfo> scanInfos)
        {
            if (data != null)
            {
                if (data is IProfileSpectrum)
                    return PeakDataType.Profile;
                else
                    return PeakDataType.Centroid;
            }
            // Without data, the first scan info alone decides; later scan infos are not consulted
            // even if they differ.
            if (scanInfos != null && scanInfos.Count > 0)
            {
                return scanInfos[0].PeakDataType;
            }
            throw new TopDownException("Didn't find any scan infos.");
        }

        /// <summary>
        /// Every parameter built here uses cvRef "MS". value defaults to an empty string rather
        /// than null, so the value attribute is still set.
        /// </summary>
        private static CVParamType GetCVParam(string accession, string name, string value = "", string unitRef = "", string unitAccession = "", string unitName = "")
        {
            var cvParam = new CVParamType
            {
                cvRef = "MS",
                accession = accession,
                name = name,
                value = value
            };
            // Unit fields are set only when unitRef is non-empty. Passing unitAccession or
            // unitName without unitRef has no effect.
            if (string.IsNullOrEmpty(unitRef) == false)
            {
                cvParam.unitCvRef = unitRef;
                cvParam.unitAccession = unitAccession;
                cvParam.unitName = unitName;
            }
            return cvParam;
        }
    }

    /// <summary>
    /// Input for one observation. CreateObservation reads every property: Spectrum and ScanInfos
    /// for peaks and timing, FragmentationMethodId only for level-2 spectra, a null CalibrationPpm
    /// written as 0 ppm, and InstrumentDataPath for the source file, which must exist if set.
    /// </summary>
    public class TDValidateSpectrumInfo
    {
        /// <summary>
        /// The location of the original file on the instrument computer.
        /// </summary>
        public string InstrumentDataPath { get; set; }

        /// <summary>
        /// A spectrum.
        /// </summary>
        public IMzSpectrum Spectrum { get; set; }

        /// <summary>
        /// Scan info objects.
        /// This should contain the same information as Spectrum, or null if only scan info is available.
        /// </summary>
        public IList<IScanInfo> ScanInfos { get; set; }

        /// <summary>
        /// The scan range text of this spectrum in the original dataset.
        /// </summary>
        public string ScanText { get; set; }

        /// <summary>
        /// The fragmentation method used to collect this spectrum.
        /// </summary>
        public string FragmentationMethodId { get; set; }

        /// <summary>
        /// The instrument calibration level of this instrument
        /// </summary>
        public double? CalibrationPpm { get; set; }
    }

    /// <summary>
    /// Input for one hypothesis. Proteoform is required and fixed at construction, while Name and
    /// UniProtID may be null or empty, in which case CreateHypothesis writes fixed literal text for
    /// them.
    /// </summary>
    public class TDValidateChemicalProteoformInfo
    {
        /// <summary>
        /// Creates a TDValidateChemicalProteoformInfo object with the information about the composition of the proteoform
        /// </summary>
        /// <param name="proteoform">The chemical composition of a proteoform</param>
        public TDValidateChemicalProteoformInfo(IChemicalProteoform proteoform)
        {
            Proteoform = proteoform;
        }

        /// <summary>
        /// Creates a TDValidateChemicalProteoformInfo object with the information about the composition of the proteoform
        /// </summary>
        /// <param name="proteoform">The chemical composition of a proteoform</param>
        /// <param name="name">A protein name, i.e. APOH</param>
        /// <param name="uniProtID">The protein identifier</param>
        public TDValidateChemicalProteoformInfo(IChemicalProteoform proteoform, string name, string uniProtID) : this(proteoform)
        {
            Name = name;
            UniProtID = uniProtID;
        }

        /// <summary>
        /// Set only by the constructor and never checked for null here; CreateHypothesis
        /// dereferences it directly, so passing null fails only when the file is written.
        /// </summary>
        public IChemicalProteoform Proteoform { get; }
        public string Name { get; set; }
        public string UniProtID { get; set; }
    }
}
