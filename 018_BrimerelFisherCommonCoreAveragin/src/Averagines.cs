/*
 * Builds and stores an averagine table, which is a list of element ratios for an average molecule
 * plus a mass-ordered list of isotope distributions, one per mass step. A table is loaded from the
 * built-in JSON text, from a JSON file or from a binary file whose types are filtered by
 * AveragineBinder. It can also be computed: add element ratios, then call CreateTable, which
 * weighs each element with a Simulation, sorts the elements heaviest first, builds an integer
 * formula per mass with CalcMonoIsoComp and runs one AveragineEntryCreator per mass in parallel.
 * The lookup methods pick, or linearly blend, the two stored entries on either side of a mass.
 * JsonSupport mirrors this state for saving and loading.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BrimerelFisher.CommonCore.Element;
using BrimerelFisher.CommonCore.Data;
using System.Text.Json;

namespace BrimerelFisher.CommonCore.Averagine
{
    public partial class Averagines
    {
        #region Private and internal variables
        /// <summary>
        /// [OptionalField] lets binary table data that lacks this field still deserialize.
        /// </summary>
        [OptionalField]
        internal uint m_VersionID = 1;
        #endregion

        #region integer number of elements

        public int NumberOfElements
        {
            // Counts element ratios, not the isotope distribution entries.
            get { return m_Elements.Count; }
        }

        #endregion

        #region string FriendlyName

        public string FriendlyName
        {
            get { return m_FriendlyName; }
            set { m_FriendlyName = value; }
        }

        #endregion

        #region double MaximumMass

        public double MaximumMass
        {
            get { return m_MaximumMass; }
            set { m_MaximumMass = value; }
        }
        #endregion

        #region integer MassIncrement
        public int MassIncrement
        {
            get { return m_MassIncrement; }
            set { m_MassIncrement = value; }
        }
        #endregion

        #region constructor
        /// <summary>
        /// With these defaults CreateTable computes masses 500, 1000, … 5000, giving ten computed
        /// entries after the zero-mass entry.
        /// </summary>
        public Averagines()
        {
            m_FriendlyName = string.Empty;
            m_Elements = new ArrayList(10);
            m_MaximumMass = 5000.0;
            m_MassIncrement = 500;
            m_AveragineEntries = new ArrayList(200);
        }
        #endregion

        /// <summary>
        /// Relies on ArrayList indexing, so an index outside 0..NumberOfElements-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ElementRatio GetElement(int ii) { return (ElementRatio)m_Elements[ii]; }

        /// <summary>
        /// Loads an averagine table either from the built-in table, from a disk JSON file or from a binary file
        /// </summary>
        /// <param name="name">The complete path to a file on disk, or an empty string to load the built-in table</param>
        /// <returns>The loaded object</returns>
        public static Averagines LoadAveragine(string name)
        {
            // name must not be null; an empty string selects the built-in table.
            if (name.Length < 1)
            {
                return CreateObject();
            }

            // The suffix test ignores case, so "TABLE.JSON" is read as JSON; every other name goes
            // to the binary reader.
            if (name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                return CreateObjectFromJson(name);
            }
            else
            {
                return CreateObject(name);
            }
        }

        [Obsolete]
        public static Averagines CreateObject(string fileName)
        {
            var serializer = new BinaryFormatter();
            // The binder rejects any type outside this library and the plain core types before an
            // object of it is created.
            serializer.Binder = new AveragineBinder();
            FileStream fs = null;

            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                object obj = serializer.Deserialize(fs);
                // The cast throws InvalidCastException when the file's root object is not an
                // Averagines.
                return (Averagines)obj;
            }
            finally
            {
                // The stream is closed in finally, so it is released even when deserialization or
                // the cast throws.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        public static Averagines CreateObject()
        {
            // AveragineTableStringJson holds the built-in table as JSON text; the ! assumes it
            // never parses to a JSON null.
            return JsonSerializer.Deserialize<JsonSupport>(AveragineTableStringJson)!.ToAveragines();
        }

        public static Averagines CreateObjectFromJson(string fileName)
        {
            var file = File.ReadAllText(fileName);
            return JsonSerializer.Deserialize<JsonSupport>(file)!.ToAveragines();
        }

        /// <summary>
        /// Sets only the table's metadata; no entries exist until CreateTable runs.
        /// </summary>
        public void InitializeTable(string friendlyName, int maxMass, int massIncrement)
        {
            FriendlyName = friendlyName;
            MaximumMass = maxMass;
            MassIncrement = massIncrement;
        }

        #region Methods for averagine calculation
        /// <summary>
        /// Adds predetermined average ratios for natural peptides.  More than
        /// good enough since it is impossible to quantitate really small isotope peaks
        /// at that level of precision, but better than an big spreadsheet table.
        /// </summary>
        public void AddAveragineElements()
        {
            // Appends rather than replaces, so calling this twice puts every peptide element in
            // the list twice.
            AddCustomElements(this.GetCustomElements(CustomElementType.Peptide));
        }

        public void AddCustomElements(IEnumerable<ElementRatio> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            foreach (var element in elements)
            {
                // Only the symbol and ratio are copied; the atomic weight and integer count of the
                // new ratio are filled in later by CreateTable.
                var newElem = new ElementRatio(element.m_Element, element.m_Occurence);
                m_Elements.Add(newElem);
            }
        }
        #endregion
        #region Known peptide ratios
        public enum CustomElementType
        {
            Peptide,
            Nucleotid,
            CarboHydrate
        }

        /// <summary>
        /// Returns a new list on each call; a value outside the enum falls through the switch and
        /// yields an empty list.
        /// </summary>
        public List<ElementRatio> GetCustomElements(CustomElementType type)
        {
            List<ElementRatio> elements = new List<ElementRatio>(5);
            switch (type)
            {
                case CustomElementType.Peptide:
                    elements.Add(new ElementRatio("C", 4.9384));
                    elements.Add(new ElementRatio("H", 7.7583));
                    elements.Add(new ElementRatio("N", 1.3577));
                    elements.Add(new ElementRatio("O", 1.4773));
                    elements.Add(new ElementRatio("S", 0.0417));
                    break;
                //The following elements could be added: F, Cl, Na, K, Br, I
                //but most people tune actually do not use these.
                case CustomElementType.Nucleotid:
                    //some papers claim that these averages are nuber from Horn et al. but this is not correct.
                    //values are taken from http://www.bioinformatics.sdstate.edu/book/node124.html
                    elements.Add(new ElementRatio("C", 3.0551));
                    elements.Add(new ElementRatio("H", 3.8090));
                    elements.Add(new ElementRatio("N", 1.1903));
                    elements.Add(new ElementRatio("O", 2.0632));
                    elements.Add(new ElementRatio("P", 0.3174));
                    break;
                case CustomElementType.CarboHydrate:
                    // The carbohydrate set keeps C:H:O at 1:2:1, since 6.6643198 is exactly twice
                    // 3.3321599.
                    elements.Add(new ElementRatio("C", 3.3321599));
                    elements.Add(new ElementRatio("H", 6.6643198));
                    elements.Add(new ElementRatio("O", 3.3321599));
                    break;
            }

            return elements;
        }
        #endregion

        public void CreateTable()
        {
            CreateTable(new AveraginePerformanceOptions());
        }
        
        /// <summary>
        /// Create the table for the averagine object.
        /// </summary>
        /// <param name="options">Options to use for the creation of the table.  These may be changed based on the value of AutoEstimate and the MaximumMass of the table</param>
        /// <param name="useProteinElements">True to use the Protein elements, false to use the Representative element set (default false).</param>
        public double CreateTable(AveraginePerformanceOptions options, bool useProteinElements = false)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            //Requires options be mutable, but prior code expected an immutable state, so clones are created for any value
            //calculation
            if (options.AutoEstimate)
            {
                // Auto-estimation changes the caller's options object in place, sized for the
                // table's maximum mass.
                options.EstimateOptionsAtMass(m_MaximumMass);
            }

            // This value is replaced by the scan at the end of the method.
            double exactMassFirstEntry = 0.0;

            //Customize the table if need be
            ElementTableBase elTable;
            if (useProteinElements)
            {
                elTable = new ProteinElements();
            }
            else
            {
                elTable = new RepresentativeElements();
            }

            if (options.UseCustomCarbonRatio)
            {
                // A copy of the element table is edited, so the chosen table and its carbon data
                // are left unchanged.
                var temp = new CustomElements(elTable);
                var carbonIsotopes = temp.FindIsotopes("C");
                var abundances = carbonIsotopes.AbundanceArray();
                // Assumes carbon has at least three isotope slots. With Carbon13Percent 1.1 the
                // slots become 0.989, 0.011 and 0.
                abundances[2] = 0.0;
                abundances[1] = options.Carbon13Percent / 100.0;
                abundances[0] = 1.0 - abundances[1];
                carbonIsotopes.AbundanceArray(abundances);
                temp.ReplaceElement(carbonIsotopes);
                // The parse tables are rebuilt so formulas are read against the changed carbon
                // abundances.
                temp.MakeParseTables();
                elTable = temp;
            }

            var S = new Simulation() { AbundanceData = elTable };

            // Weights must be set before the sort, because ElementRatio orders by atomic weight,
            // heaviest first; CalcMonoIsoComp depends on that order.
            CalculateWeights(S);
            m_Elements.Sort();

            // A zero-mass entry with only the first peak at 100 anchors the low end, so lookups
            // below the first computed mass still have a lower neighbour.
            var ae = new AveragineEntry(4, exactMassFirstEntry);
            ae.AddValue(0, 100f);
            ae.AddValue(1, 0f);
            ae.AddValue(2, 0f);
            ae.AddValue(3, 0f);
            m_AveragineEntries.Add(ae);

            foreach (ElementRatio element in m_Elements)
            {
                // The sum is added onto the current field value; CalcMonoIsoComp divides by it to
                // scale the ratios to a mass.
                m_AveragineMolecularWeight += element.m_AtomicWeight * element.m_Occurence;
            }


            //This is the key to this code...create all the creators
            var entries = new List<AveragineEntryCreator>();
            // True only when a single mass is computed, for example 5000 and 5000; then that one
            // simulation may run in parallel itself.
            bool useParallelForCreations = m_MassIncrement == MaximumMass;
            // Starts from the table-wide worker count and is raised to the largest per-mass
            // estimate below.
            int currentCustomWorkers = options.WorkersToQueue;
            for (double mass = m_MassIncrement; mass <= m_MaximumMass; mass += m_MassIncrement)
            {
                AveraginePerformanceOptions optionsForEntry = options;
                double maxMassForEntry = m_MaximumMass;

                //Overrides for different values of the maximum mass
                if (options.AutoEstimate)
                {
                    // Each mass gets its own clone, so estimating options for one mass does not
                    // alter the others.
                    optionsForEntry = (AveraginePerformanceOptions) options.Clone();
                    optionsForEntry.EstimateOptionsAtMass(mass);
                    currentCustomWorkers = Math.Max(currentCustomWorkers, optionsForEntry.WorkersToQueue);
                    // Rounds the mass up to a multiple of 10000. 2500 gives (2500+9999)/10000 = 1,
                    // so 10000; 10500 gives 20000.
                    maxMassForEntry = ((((int) mass) + 9999) / 10000) * 10000;
                }


                var formula = CalcMonoIsoComp(mass);
                // The long literal forces 64-bit arithmetic, so a value such as 3000 million
                // isotopes does not overflow int.
                long isotopes = optionsForEntry.MillionsOfIsotopes * 1000000L;

                //Each step up in mass makes a new half as many isotopes necessary
                if (optionsForEntry.ReduceIsotopesForLowerMasses)
                {
                    // The count halves once per HalfIsotopesMassStep below maxMassForEntry. With
                    // mass 1000, maximum 5000 and a step of 1000 there are 4 half steps, so the
                    // count is divided by 16.
                    double halfSteps = (maxMassForEntry - mass) / optionsForEntry.HalfIsotopesMassStep;
                    double divideBy = Math.Pow(2.0, halfSteps);
                    isotopes = (long) (isotopes / divideBy);
                }

                entries.Add(new AveragineEntryCreator
                {
                    ElementTable = elTable,
                    Formula = formula ?? "", //fix nullable warning
                    Mass = mass,
                    Options = optionsForEntry,
                    Isotopes = isotopes,
                    SimulateUseParallel = useParallelForCreations,
                    DefaultResolution = defaultResolution
                });
            }

            //Small lower mass number of isotopes calculations can have more threads hovering
            var tasks = new ParallelSmallTasks();
            // With UseParallelCode off, the creators run one at a time.
            tasks.MaxWorkers = options.UseParallelCode ? currentCustomWorkers : 1;

            var entriesAreray = entries.ToArray(); //Needed for granular reverse operators
            // Creators are queued heaviest first and reversed back afterwards, so results are
            // collected in ascending mass order.
            Array.Reverse(entriesAreray);
            // Simulation caches are cleared before and after the run, so no cached simulation data
            // is carried into or out of the batch.
            Simulation.ClearCaches();
            tasks.RunInParallel(entriesAreray);
            Simulation.ClearCaches();
            Array.Reverse(entriesAreray);

            exactMassFirstEntry = 0.0;
            bool hasReachedExactMassForFirstEntry = false;

            // Every entry is stored, but the returned mass comes only from the leading run whose
            // MassError is under 0.5 in magnitude. With errors 0.1, 0.3, 0.7 at masses 500, 1000,
            // 1500, it returns 1000; if the first error already fails, it returns 0.
            foreach (AveragineEntryCreator entry in entriesAreray)
            {
                m_AveragineEntries.Add(entry.Entry);

                if (hasReachedExactMassForFirstEntry)
                {
                    continue;
                }

                if (Math.Abs(entry.MassError) < 0.5)
                {
                    exactMassFirstEntry = entry.Mass;
                    continue;
                }

                hasReachedExactMassForFirstEntry = true;
            }

            return exactMassFirstEntry;
        }

        private void CalculateWeights(Simulation s)
        {
            foreach (ElementRatio ratio in m_Elements)
            {
                if (ratio.m_Element.Length == 0)
                {
                    return;
                }

                // Each element is simulated alone as an uncharged formula, without peptide
                // handling or added water.
                s.IsPeptide = false;
                s.AddWater = false;
                s.Charge = 0;
                s.ChargeWidth = 0;
                s.FormulaToSimulate = ratio.Element;

                FormulaStatistics fs = s.Analyze();
                // The weight used for each element is the mass of its largest isotope peak.
                ratio.m_AtomicWeight = fs.LargestIsotopeMass;
            }
        }

        public void SaveTableAsJsonString(string averaginePath, bool formatted = false)
        {
            var convert = new JsonSupport(this);
            var str = formatted
                ? JsonSerializer.Serialize(convert, new JsonSerializerOptions {WriteIndented = true})
                : JsonSerializer.Serialize(convert);
            // An existing file at the path is overwritten.
            File.WriteAllText(averaginePath, str);
        }

        internal string? CalcMonoIsoComp(double mass)
        {
            string? formula = string.Empty;
            // Scales the per-unit ratios to the target mass and truncates each to a whole atom
            // count.
            var newMass = mass / m_AveragineMolecularWeight;
            foreach (ElementRatio ratio in m_Elements)
            { ratio.m_IntOccurences = (int) (newMass * ratio.Occurrence); }
            // Greedy fill, heaviest element first: each element receives as many whole atoms as
            // fit into the remaining mass. If 20 is missing and the weights are about 32, 16, 14,
            // 12 and 1, then S adds 0, O adds 1, N and C add 0, and H adds 4.
            foreach (ElementRatio ratio in m_Elements)
            {
                double computedWeight = CalculateWeight();
                var intOccurenceDiff = (int) ((mass - computedWeight) / ratio.AtomicWeight);
                if (intOccurenceDiff <= 0)
                {
                    continue;
                }
                ratio.IntOccurences += intOccurenceDiff;
                CalculateWeight();
            }

            var formulaBuilder = new StringBuilder();
            // The match is written to the trace; the returned formula holds only the "C44 H69 "
            // style parts, each followed by a space.
            formulaBuilder.AppendFormat("Best match for mass {0}: ", mass);
            Trace.Write(formulaBuilder);
            foreach (ElementRatio ratio in m_Elements)
            {
                formulaBuilder.Length = 0;
                formulaBuilder.AppendFormat("{0}{1} ",ratio.Element, ratio.IntOccurences );
                Trace.Write(formulaBuilder);
                formula += formulaBuilder;
            }

            formulaBuilder.Length = 0;
            formulaBuilder.AppendFormat("Real mass: {0}", CalculateWeight());
            Trace.WriteLine(formulaBuilder);

            return formula;
        }

        /// <summary>
        /// Sums integer counts times atomic weights over all elements, which is the mass of the
        /// current integer formula.
        /// </summary>
        private double CalculateWeight()
        {
            double sum = 0.0;
            foreach (ElementRatio ratio in m_Elements)
            {
                sum += ratio.m_IntOccurences * ratio.m_AtomicWeight;
            }
            return sum;
        }

        public AveragineEntry GetLowerAveragineDistribution(double mass)
        {
            var aeRet = new AveragineEntry();

            //Start at one since we want the previous one
            for (int ii = 1; ii < m_AveragineEntries.Count; ii++)
            {
                var ae = (AveragineEntry)m_AveragineEntries[ii];
                if (mass >= ae.MonoisotopicMass)
                {
                    continue;
                }
                aeRet = (AveragineEntry)m_AveragineEntries[ii - 1];
                break;
            }
            return aeRet;
        }

        /// <summary>
        /// Uses the same scan as GetLowerAveragineDistribution but returns the first entry above
        /// the mass, so mass 700 with entries at 0, 500 and 1000 returns the 1000 entry.
        /// </summary>
        public AveragineEntry GetUpperAveragineDistribution(double mass)
        {
            var aeRet = new AveragineEntry();
            //Start at one since we want the next one
            for (int ii = 1; ii < m_AveragineEntries.Count; ii++)
            {
                var ae = (AveragineEntry)m_AveragineEntries[ii];
                if (mass >= ae.MonoisotopicMass)
                {
                    continue;
                }
                aeRet = ae;
                break;
            }
            return aeRet;
        }

        public AveragineEntry GetInterpolatedAveragineDistribution(double mass)
        {
            var aeLow = GetLowerAveragineDistribution(mass);
            var aeHigh = GetUpperAveragineDistribution(mass);
            // Only the peak positions present in both neighbours are blended.
            int numEntries = Math.Min(aeHigh.NumberOfEntries, aeLow.NumberOfEntries);
            var aeRet = new AveragineEntry(numEntries, mass);

            double normalizeFactor = 0.0;
            for (int ii = 0; ii < numEntries; ii++)
            {
                // Linear blend by position between the two neighbours. At mass 700 between 500 and
                // 1000 the fraction is 0.4, so intensities 100 and 80 give 100 − 20·0.4 = 92.
                double intensity = aeLow.GetIntensity(ii)
                    - (aeLow.GetIntensity(ii) - aeHigh.GetIntensity(ii)) * (mass - aeLow.MonoisotopicMass) / (aeHigh.MonoisotopicMass - aeLow.MonoisotopicMass);
                if(intensity > normalizeFactor)
                {
                    normalizeFactor = intensity;
                }
                aeRet.SetIntensity(intensity, ii);
            }

            // Rescales the blended peaks so the largest becomes 100, matching the stored entries'
            // scale.
            for (int ii = 0; ii < numEntries; ii++)
            {
                aeRet.SetIntensity(aeRet.GetIntensity(ii) * 100.0 / normalizeFactor, ii); 
            }

            return aeRet;
        }

        // Restricts binary table files to the types of this library and plain core types
        [Obsolete]
        private sealed class AveragineBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var ownAssembly = typeof(Averagines).Assembly;
                // Types named for this library's assembly are resolved inside it; any other type
                // is resolved through its assembly-qualified name.
                Type? type = new AssemblyName(assemblyName).Name == ownAssembly.GetName().Name
                    ? ownAssembly.GetType(typeName)
                    : Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                {
                    // An unresolvable or disallowed type aborts the whole load.
                    throw new SerializationException("Type not allowed in an averagine table: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type, delegates are refused, and core-library
            /// types must pass IsPlainCoreType. Other assemblies are refused, and generic arguments
            /// are checked recursively, so List&lt;ElementRatio&gt; passes while a dictionary
            /// holding Action values fails.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType()!);
                }
                if (typeof(Delegate).IsAssignableFrom(type))
                {
                    return false;
                }
                if (type.Assembly == typeof(object).Assembly)
                {
                    if (!IsPlainCoreType(type))
                    {
                        return false;
                    }
                }
                else if (type.Assembly != typeof(Averagines).Assembly)
                {
                    return false;
                }
                if (type.IsGenericType)
                {
                    foreach (var argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            private static bool IsPlainCoreType(Type type)
            {
                // Nullable<T> is accepted here because IsAllowed still checks T as a generic
                // argument; the collection namespaces admit ArrayList and List<T>.
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
                {
                    return true;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    return true;
                }
                return type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic";
            }
        }

        // Used for JSON serializing
        private class JsonSupport
        {
            /// <summary>
            /// The parameterless constructor is what JsonSerializer uses to create the object when
            /// reading.
            /// </summary>
            public JsonSupport()
            {
            }

            /// <summary>
            /// Copies the element ratios, the entries and the scalar settings into serializable
            /// members.
            /// </summary>
            public JsonSupport(Averagines table)
            {
                var ratios = new List<Ratio>();
                foreach (ElementRatio element in table.m_Elements)
                {
                    ratios.Add(new Ratio(element.m_VersionID, element.Element, element.Occurrence, element.AtomicWeight, element.IntOccurences));
                }
                ElementRatios = ratios;

                var entries = new List<AveragineEntry.AveragineEntryData>();
                foreach (AveragineEntry entry in table.m_AveragineEntries)
                {
                    entries.Add(new AveragineEntry.AveragineEntryData(entry));
                }
                Entries = entries;

                FriendlyName = table.FriendlyName;
                MaximumMass = table.MaximumMass;
                MassIncrement = table.MassIncrement;
                AveragineMolecularWeight = table.m_AveragineMolecularWeight;
            }

            /// <summary>
            /// Positional record so that each element's version, symbol, ratio, weight and integer
            /// count appear as one JSON object.
            /// </summary>
            public record Ratio(uint Id, string Elem, double Occur, double Weight, int Count);

            public List<Ratio> ElementRatios { get; set; }
            public List<AveragineEntry.AveragineEntryData> Entries { get; set; }

            public string FriendlyName { get; set; }

            public double MaximumMass { get; set; }

            public int MassIncrement { get; set; }

            public double AveragineMolecularWeight { get; set; }

            /// <summary>
            /// Rebuilds a table from the deserialized members; the molecular weight is restored
            /// directly so no recalculation is needed.
            /// </summary>
            public Averagines ToAveragines()
            {
                var averagines = new Averagines
                {
                    FriendlyName = FriendlyName,
                    MaximumMass = MaximumMass,
                    MassIncrement = MassIncrement,
                    m_AveragineMolecularWeight = AveragineMolecularWeight
                };

                var ratios = new ElementRatio[ElementRatios.Count];
                for (int ii = 0; ii < ElementRatios.Count; ii++)
                {
                    var ratio = ElementRatios[ii];
                    ratios[ii] = new ElementRatio(ratio.Elem, ratio.Occur)
                    {
                        m_VersionID = ratio.Id,
                        m_AtomicWeight = ratio.Weight,
                        m_IntOccurences = ratio.Count
                    };
                }
                averagines.AddCustomElements(ratios);

                var entries = new AveragineEntry[Entries.Count];
                for (int ii = 0; ii < Entries.Count; ii++)
                {
                    entries[ii] = Entries[ii].ToAveragineEntry();
                }
                // The entries keep the order in which they were saved, which the ascending lookups
                // rely on.
                averagines.m_AveragineEntries.AddRange(entries);

                return averagines;
            }
        }
    }
}
