/*
 * Builds an XML-serializable pcsDataSet11 object tree from a search target (its precursors and
 * fragment sets), a chemical proteoform hypothesis and a set of fixed modifications, then writes
 * it to a file with XmlSerializer. GeneratePcsDataSet11 creates the root and its metadata and
 * applies any user parameters. It then fills the instrument and fixed-modification metadata, and
 * finally one experiment holding the observed masses and the hypothesised sequence with its
 * modifications. The helpers assign into objects they do not create, so the root metadata and the
 * experiment's hypothesis and observations must exist before their setters run. The first Write
 * overload chains generation and serialization; the second serializes a data set that is already
 * built.
 */
using Welveza.Biochemistry;
using Welveza.IO.Pcml11;
using Welveza.MassSpectrometry;
using Welveza.Proteomics;
using Welveza.Search;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Welveza.IO.Pcml
{
    public class PcmlWriter
    {
        /// <summary>
        /// Convenience path with no user parameters: the tree is built in memory first, so a
        /// failure while building leaves no file behind.
        /// </summary>
        public void Write(string output, ITarget target, IChemicalProteoform chemicalProteoform, ICollection<IModification> fixedModifications)
        {
            var pcs = GeneratePcsDataSet11(target, chemicalProteoform, fixedModifications);
            Write(output, pcs);
        }

        public void Write(string output, pcsDataSet11 pcsData)
        {
            var ser = new XmlSerializer(typeof(pcsDataSet11));

            // FileMode.Create replaces any existing file at this path, and the using block closes
            // the stream even if Serialize throws, which can leave a partly written file.
            using (FileStream stream = new FileStream(output, FileMode.Create))
            {
                ser.Serialize(stream, pcsData);
            }
        }

        public pcsDataSet11 GeneratePcsDataSet11(ITarget target, IChemicalProteoform chemicalProteoform, ICollection<IModification> fixedModifications)
        {
            // Passing null means no userParam entries are added.
            return GeneratePcsDataSet11(target, chemicalProteoform, fixedModifications, null);
        }

        public pcsDataSet11 GeneratePcsDataSet11(ITarget target, IChemicalProteoform chemicalProteoform, ICollection <IModification> fixedModifications, IEnumerable<KeyValuePair<string,string>> parameters = null)
        {
            pcsDataSet11 pcsDataSet11 = new pcsDataSet11();
            pcsDataSet11.metadata = new pcsDataSetMetadata();
            pcsDataSet11.metadata.parameters = new ParamGroupType();
            // Each key/value pair becomes one userParam in enumeration order, and duplicate keys
            // are kept as separate entries; with null input userParam stays unset.
            if (parameters != null )
            {
                pcsDataSet11.metadata.parameters.userParam = parameters.Select(x => new UserParamType() { name = x.Key, value = x.Value }).ToArray();
            }
            pcsDataSet11.version = 1.0;

            // Must run after metadata is created above, because the helper writes into
            // pcsDataSet11.metadata rather than replacing it.
            SetPcsDataSet11Metadata(pcsDataSet11, fixedModifications);

            SetPcsDataSet11ExperimentList(pcsDataSet11, target, chemicalProteoform);

            return pcsDataSet11;
        }

        private void SetPcsDataSet11Metadata(pcsDataSet11 pcsDataSet11, ICollection<IModification> fixedModifications)
        {
            pcsDataSet11.metadata.contact = new pcsDataSetMetadataContact();
            // Instrument values are fixed: the fragment tolerance is always 10 ppm, and the
            // precursor tolerance and calibration offset are default-constructed toleranceType
            // objects.
            pcsDataSet11.metadata.instrument = new pcsDataSetMetadataInstrument()
            {
                manufacturer = "None",
                model = "None",
                precursorTolerance = new toleranceType(),
                fragmentTolerance = new toleranceType() { value = 10, type = toleranceTypeType.ppm },
                constantcalibrationOffset = new toleranceType()
            };
            pcsDataSet11.metadata.sampleProcessing = new pcsDataSetMetadataSampleProcessing();
            
            pcsDataSet11.metadata.sampleProcessing.fixedModificationList = GetFixedModifications(fixedModifications);

            HashSet<ModificationSet> modificationSets = new HashSet<ModificationSet>();

            pcsDataSet11.metadata.modificationSourceList = modificationSets.Select(x => new pcsDataSetMetadataModificationSource() { id = x.Id, url = x.ModificationUrl})
                .ToArray();
        }

        /// <summary>
        /// Emits one entry per allowed residue of each modification, so a modification allowed on S
        /// and T yields two entries that share its source and ID, with aminoAcid "S" and "T". A
        /// null collection or a null residue list adds nothing, and the result is an empty array
        /// rather than null.
        /// </summary>
        private pcsDataSetMetadataSampleProcessingFixedModification[] GetFixedModifications(ICollection<IModification> modifications)
        {
            List<pcsDataSetMetadataSampleProcessingFixedModification> fixedModifications = new List<pcsDataSetMetadataSampleProcessingFixedModification>();
            if (modifications != null)
            {
                foreach (var modification in modifications)
                {
                    if (modification.AllowedResidueSymbols != null)
                    {
                        foreach (var residue in modification.AllowedResidueSymbols)
                        {
                            fixedModifications.Add(new pcsDataSetMetadataSampleProcessingFixedModification()
                            {
                                modificationSourceID = modification.ModificationSetId,
                                modificationID = modification.ModificationId,
                                aminoAcid = residue.ToString()
                            });
                        }
                    }
                }
            }
            return fixedModifications.ToArray();
        }

        /// <summary>
        /// Exactly one experiment, with id 1, is produced. Observations and hypothesis objects are
        /// created here because both setters assign into them and would throw on null.
        /// </summary>
        private void SetPcsDataSet11ExperimentList(pcsDataSet11 pcsDataSet11, ITarget target, IChemicalProteoform chemicalProteoform)
        {
            pcsDataSetExperiment pcsDataSetExperiment = new pcsDataSetExperiment();
            pcsDataSetExperiment.id = 1;
            pcsDataSetExperiment.hypothesis = new pcsDataSetExperimentHypothesis();
            pcsDataSetExperiment.observations = new pcsDataSetExperimentObservations();
            SetPcsDataSetExperimentObservations(pcsDataSetExperiment, target);
            SetPcsDataSetExperimentHypothesis(pcsDataSetExperiment, chemicalProteoform);

            pcsDataSet11.experimentList = new[] { pcsDataSetExperiment };
        }

        private void SetPcsDataSetExperimentObservations(pcsDataSetExperiment dataSetExperiment, ITarget target)
        {
            // Only the first precursor is used. With no precursors, mass falls back to 0 and type
            // to the default MassType, converted to massType by its underlying numeric value. A
            // first precursor that is not an IMassIntensityPair makes the cast throw
            // InvalidCastException. Charge is always 0.
            dataSetExperiment.observations.precursor = new pcsDataSetExperimentObservationsPrecursor()
            {
                mass = ((Welveza.SpectralProcessing.IMassIntensityPair)target.Precursors.FirstOrDefault())?.Mass ?? default(double),
                type = (massType)(target.Precursors.FirstOrDefault()?.MassType ?? default(TopDownProteomics.Chemistry.MassType)),
                charge = System.Convert.ToInt32(default(int))
            };

            // First() throws InvalidOperationException when the target has no fragment sets. The
            // method label comes from the first set only, while fragments from every set are
            // listed below.
            dataSetExperiment.observations.fragmentList = new pcsDataSetExperimentObservationsFragmentList()
            {
                fragmentationMethod = GetFragmentationMethod(target.FragmentSets.First().FragmentationMethodId),
                type = massType.monoisotopic,
                charge = default(int),
                intensityScale = pcsDataSetExperimentObservationsFragmentListIntensityScale.absolute
            };

            int index = 0;
            // The array is sized to the total fragment count over all sets, so the running index
            // fills it without gaps. For example, sets of 3 and 2 fragments give five slots with
            // ids 1 to 5 in iteration order.
            dataSetExperiment.observations.fragmentList.fragment = new pcsDataSetExperimentObservationsFragmentListFragment[target.FragmentSets.Sum(x => x.Fragments.Count)];
            foreach(var fragmentSet in target.FragmentSets)
            {
                foreach (var fragment in fragmentSet.Fragments)
                {
                    dataSetExperiment.observations.fragmentList.fragment[index] = new pcsDataSetExperimentObservationsFragmentListFragment()
                    {
                        id = System.Convert.ToUInt32(index + 1),
                        mass = System.Convert.ToDouble(fragment.Mass),
                        intensity = fragment.Intensity,
                    };
                    index++;
                }
            }
        }

        /// <summary>
        /// Laser-power-based methods, as judged by FragmentationMethod, are reported with the
        /// combined label "BY and CZ*"; any other method id is passed through unchanged.
        /// </summary>
        private string GetFragmentationMethod(string fragmentationMethodFromTarget)
        {
            if (FragmentationMethod.IsLaserPowerBasedFragmentation(fragmentationMethodFromTarget))
            {
                return "BY and CZ*";
            }

            return fragmentationMethodFromTarget;
        }

        private void SetPcsDataSetExperimentHypothesis(pcsDataSetExperiment dataSetExperiment, IChemicalProteoform chemicalProteoform)
        {
            dataSetExperiment.hypothesis.sequence = new pcsDataSetExperimentHypothesisSequence()
            {
                UniProtID = null,
                name = null,
                Value = chemicalProteoform.Sequence
            };

            // Terminal modifications are always tagged with source "PSI-MOD" whatever set they
            // came from, and only the ModificationId is copied; a missing terminal modification
            // leaves the element null.
            if (chemicalProteoform.NTerminalModification != null)
            {
                dataSetExperiment.hypothesis.nTerminalModification = new terminalModification()
                {
                    modificationSourceID = "PSI-MOD",
                    modificationID = chemicalProteoform.NTerminalModification.ModificationId
                };
            }

            if (chemicalProteoform.CTerminalModification != null)
            {
                dataSetExperiment.hypothesis.cTerminalModification = new terminalModification()
                {
                    modificationSourceID = "PSI-MOD",
                    modificationID = chemicalProteoform.CTerminalModification.ModificationId
                };
            }

            var mods = GetModifications(chemicalProteoform.Modifications);
            // modificationList is always assigned, possibly as an empty array, while
            // customModificationList is set only when at least one custom entry exists and
            // otherwise stays null.
            dataSetExperiment.hypothesis.modificationList = mods.Item1;
            if(mods.Item2.Length > 0)
            {
                dataSetExperiment.hypothesis.customModificationList = mods.Item2;
            }
        }

        /// <summary>
        /// Splits indexed modifications by set id. "DeltaM", "CustomFormula" and "CustomMass"
        /// become custom entries carrying monoisotopic and average delta masses, and every other
        /// set id becomes a standard entry that refers to its set and modification ID. Item1 holds
        /// the standard entries and Item2 the custom ones. Locations are shifted by one, so Index 0
        /// is written as locationIndex 1.
        /// </summary>
        private Tuple<pcsDataSetExperimentHypothesisModification[], pcsDataSetExperimentHypothesisCustomModification[]> GetModifications(ICollection<IIndexedModificationIdentifier> indexedModificationIdentifiers)
        {
            List<pcsDataSetExperimentHypothesisModification> pcsDataSetExperimentHypothesisModification = new List<pcsDataSetExperimentHypothesisModification>();
            List<pcsDataSetExperimentHypothesisCustomModification> pcsDataSetExperimentHypothesisCustomModification = new List<pcsDataSetExperimentHypothesisCustomModification>();

            if (indexedModificationIdentifiers != null)
            {
                foreach (var m in indexedModificationIdentifiers)
                {
                    if (m.ModificationSetId == "DeltaM")
                    {
                        // If the modification cannot be resolved, the out value is checked for
                        // null and the entry is dropped without error.
                        m.TryGetModification(out var modification);
                        if (modification != null)
                        {
                            pcsDataSetExperimentHypothesisCustomModification.Add(new pcsDataSetExperimentHypothesisCustomModification()
                            {
                                name = "DeltaM",
                                monoisotopicMass = modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Monoisotopic),
                                averageMass = modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Average),
                                locationIndex = m.Index + 1,                                
                                color = "#89A203"
                            });
                        }
                    }
                    else if(m.ModificationSetId == "CustomFormula")
                    {
                        // CustomFormula and CustomMass entries are written identically, with name
                        // "CustomMassMod" and the same colour; only DeltaM gets its own name and
                        // colour.
                        m.TryGetModification(out var modification);
                        if (modification != null)
                        {
                            pcsDataSetExperimentHypothesisCustomModification.Add(new pcsDataSetExperimentHypothesisCustomModification()
                            {
                                name = "CustomMassMod",
                                monoisotopicMass = modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Monoisotopic),
                                averageMass = modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Average),
                                locationIndex = m.Index + 1,
                                color = "#ffa500"
                            });
                        }
                    }
                    else if (m.ModificationSetId == "CustomMass")
                    {
                        m.TryGetModification(out var modification);
                        if (modification != null)
                        {
                            pcsDataSetExperimentHypothesisCustomModification.Add(new pcsDataSetExperimentHypothesisCustomModification()
                            {
                                name = "CustomMassMod",
                                monoisotopicMass = modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Monoisotopic),
                                averageMass = modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Average),
                                locationIndex = m.Index + 1,
                                color = "#ffa500"
                            });
                        }
                    }
                    else
                    {
                        // No lookup is done here, so the entry is written by reference even if its
                        // set or ID cannot be resolved.
                        pcsDataSetExperimentHypothesisModification.Add(new pcsDataSetExperimentHypothesisModification()
                        {
                            modificationSourceID = m.ModificationSetId,
                            modificationID = m.ModificationId,
                            locationIndex = m.Index + 1
                        });
                    }
                }
            }

            // Both arrays are non-null even when the input collection is null, so callers can read
            // Length without a null check.
            return new Tuple<pcsDataSetExperimentHypothesisModification[], pcsDataSetExperimentHypothesisCustomModification[]>(
                pcsDataSetExperimentHypothesisModification.ToArray(), pcsDataSetExperimentHypothesisCustomModification.ToArray());
        }
    }
}
