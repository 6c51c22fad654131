/*
 * Reads core reference data from a SQLite database, opening a new read-only connection for each
 * query and closing it when the query or enumeration ends. Element data are read once into an
 * in-memory element provider. That provider serves later element lookups and supplies the chemical
 * formulas of residues and modifications. Modification types are cached by id across calls, so
 * each type row is fetched at most once per instance. Methods returning lists materialize them
 * before the connection closes, while iterator methods keep their connection open until
 * enumeration finishes.
 */
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.Dto;
using Welveza.MassSpectrometry;
using SQLite;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace Welveza.CoreInformation;

public class SQLiteCoreInformationProvider : ICoreInformationProvider
{
    readonly string _databasePath;

    /// <summary>
    /// Maps a modification type id to its loaded type; a null lookup result is stored too, so a
    /// missing type is not queried again.
    /// </summary>
    Dictionary<int, IModificationType> _modificationTypeCache;
    /// <summary>
    /// Built on first use by GetElementProvider and reused for the lifetime of this instance.
    /// </summary>
    IElementProvider? _elementProvider;

    public SQLiteCoreInformationProvider(string databasePath)
    {
        _databasePath = databasePath;

        _modificationTypeCache = new Dictionary<int, IModificationType>();
    }

    /// <summary>
    /// Iterator: the connection stays open until enumeration completes or the enumerator is
    /// disposed. Each yielded rule gets its enzyme cuts and inhibitors from two more queries on
    /// that connection.
    /// </summary>
    public IEnumerable<ICleavageRule> GetCleavageRules()
    {
        using var conn = GetConnection();
        foreach (var rule in conn.Table<CleavageRuleDto>().Deferred())
        {
            if (rule is not null)
            {
                rule.EnzymeCuts = new List<IEnzymeCut>(
                conn.Table<EnzymeCutDto>().Where(x => x.CleavageRuleId == rule.Id));

                rule.CleavageInhibitors = new List<ICleavageInhibitor>(
                conn.Table<CleavageInhibitorDto>().Where(x => x.CleavageRuleId == rule.Id));

                yield return rule;
            }
        }
    }

    public IElement? GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        => GetElementProvider().GetElement(atomicNumber, fixedIsotopeNumber);

    public IElement? GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        => GetElementProvider().GetElement(symbol, fixedIsotopeNumber);

    public IEnumerable<IElement> GetElements()
        => GetElementProvider().GetElements();

    IElementProvider GetElementProvider()
    {
        if (_elementProvider is null)
        {
            // GetElementsInternal is an iterator, so its connection opens only when the provider
            // enumerates the sequence.
            _elementProvider = new InMemoryElementProvider(GetElementsInternal());
        }

        return _elementProvider;
    }

    IEnumerable<IElement> GetElementsInternal()
    {
        using var conn = GetConnection();
        foreach (var element in conn.Table<ElementDto>().Deferred())
        {
            if (element is not null)
            {
                yield return PopulateElement(conn, element);
            }
        }
    }

    /// <summary>
    /// Attaches the isotopes with a matching atomic number; the list constructor runs the query at
    /// once, while the connection is still open.
    /// </summary>
    IElement PopulateElement(SQLiteConnection conn, ElementDto element)
    {
        element.Isotopes = new List<IIsotope>(conn.Table<IsotopeDto>()
            .Where(x => x.AtomicNumber == element.AtomicNumber));

        return element;
    }

    public IFragmentationMethod? GetFragmentationMethod(string id)
    {
        using var conn = GetConnection();
        return conn.Table<FragmentationMethodDto>().FirstOrDefault(x => x.Id == id);
    }

    public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
    {
        using var conn = GetConnection();
        // ToList runs the query before the using statement disposes the connection, so the
        // returned rows no longer depend on it.
        return conn.Table<FragmentationMethodDto>().ToList();
    }

    public IIonType? GetIonType(IonPair pair, Terminus terminus)
    {
        using var conn = GetConnection();
        // Matches only standard ion types, those with neither a custom addition formula nor a
        // custom subtraction formula; returns null when none match.
        return conn.Table<IonTypeDto>().FirstOrDefault(x => 
        x.IonPair == pair &&
        x.Terminus == terminus &&
        x.CustomAdditionFormula == null &&
        x.CustomSubtractFormula == null);
    }

    public IEnumerable<IIonType> GetIonTypes()
    {
        using var conn = GetConnection();
        return conn.Table<IonTypeDto>().ToList();
    }

    public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
    {
        var query = @"
select i.*
from IonType i
inner join IonPairFragmentationMethodMap map on map.IonTypeId = i.Id
where map.FragmentationMethodId = ?";

        using var conn = GetConnection();
        // Query returns a fully read list, so the result stays usable after the connection is
        // disposed.
        return conn.Query<IonTypeDto>(query, fragmentationMethodId);
    }

    public IEnumerable<IModification> GetModifications()
    {
        using var conn = GetConnection();
        // Iterator that keeps the connection open during enumeration; each row is completed by
        // PopulateModification before it is yielded.
        foreach (var modification in conn.Table<ModificationDto>().Deferred())
        {
            yield return PopulateModification(conn, modification);
        }
    }

    public IModification? GetModification(IModificationIdentifier modification)
        => GetModification(modification.ModificationSetId, modification.ModificationId);

    public IModification? GetModification(string modificationSetId, int id)
    {
        using var conn = GetConnection();
        // Returns null when no row matches both the set id and the modification id.
        var modification = conn.Table<ModificationDto>().FirstOrDefault(x =>
            x.ModificationSetId == modificationSetId && x.Id == id);

        if (modification is null)
            return null;

        return PopulateModification(conn, modification);
    }

    /// <summary>
    /// Completes a modification DTO with its type, taken from the cache or from one query, and with
    /// a chemical formula built through the element provider. That provider loads all elements on
    /// its first call.
    /// </summary>
    IModification PopulateModification(SQLiteConnection conn, ModificationDto modification)
    {
        if (_modificationTypeCache.ContainsKey(modification.ModificationTypeId))
        {
            modification.ModificationType = _modificationTypeCache[modification.ModificationTypeId];
        }
        else
        {
            modification.ModificationType = conn.Table<ModificationTypeDto>()
                .FirstOrDefault(x => x.Id == modification.ModificationTypeId);

            _modificationTypeCache.Add(modification.ModificationTypeId, modification.ModificationType);
        }

        modification.SetChemicalFormula(GetElementProvider());

        return modification;
    }

    public IEnumerable<IModificationGroup> GetModificationGroups()
    {
        using var conn = GetConnection();
        return conn.Table<ModificationGroupDto>().ToList();
    }

    public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group)
    {
        var query = @"
select m.*
from Modification m
inner join ModificationRolePairMap map on map.ModificationSetId = m.ModificationSetId and map.ModificationId = m.Id
where map.ModificationRoleId = ?";

        using var conn = GetConnection();
        // DeferredQuery streams rows, and the iterator's using keeps the connection open across
        // the iteration. The join selects modifications mapped to the group's Id.
        foreach (var modification in conn.DeferredQuery<ModificationDto>(query, group.Id))
        {
            yield return PopulateModification(conn, modification);
        }
    }

    public IEnumerable<IModificationSet> GetModificationSets()
    {
        using var conn = GetConnection();
        return conn.Table<ModificationSetDto>().ToList();
    }

    public IResidue GetResidue(char symbol)
    {
        using var conn = GetConnection();
        // The char is turned into a string for comparison with the SymbolSQL column; for example,
        // 'K' becomes "K".
        var symbolString = symbol.ToString();
        var residue = conn.Table<ResidueDto>().FirstOrDefault(x => x.SymbolSQL == symbolString)!;
        residue.SetChemicalFormula(GetElementProvider());

        return residue;
    }

    public IEnumerable<IResidue> GetResidues()
    {
        using var conn = GetConnection();
        var residues = conn.Table<ResidueDto>().ToList()!;
        // Each residue gets its chemical formula from the shared element provider, which is built
        // on the first call.
        residues.ForEach(x => x.SetChemicalFormula(GetElementProvider()));

        return residues;
    }

    public double GetWaterMass(MassType massType) => GetMass("water", massType);

    public double GetHydrogenMass(MassType massType) => GetMass("hydrogen", massType);

    public double GetProtonMass() => GetMass("proton", MassType.Monoisotopic);

    public double GetElectronMass() => GetMass("electron", MassType.Monoisotopic);

    public double GetNeutronMass() => GetMass("neutron", MassType.Monoisotopic);

    public double GetIsotopeDifferenceMass() => GetMass("isotope_difference", MassType.Monoisotopic);

    /// <summary>
    /// Looks up a named constant row and picks a column by mass type. For example,
    /// GetWaterMass(MassType.Average) returns the AverageMass of the row with Id "water". Mass
    /// types other than Monoisotopic and Average throw TopDownException.
    /// </summary>
    double GetMass(string id, MassType massType)
    {
        CommonMassDto commonMass;
        using (var conn = GetConnection())
        {
            commonMass = conn.Table<CommonMassDto>().FirstOrDefault(x => x.Id == id)!;
        }

        if (massType == MassType.Monoisotopic) return commonMass.MonoisotopicMass;
        if (massType == MassType.Average) return commonMass.AverageMass;

        throw new TopDownException("Unknown common mass Id or mass type.");
    }

    /// <summary>
    /// Each call opens a separate read-only connection that the caller disposes, so this provider
    /// never writes to the database.
    /// </summary>
    SQLiteConnection GetConnection() => new SQLiteConnection(_databasePath, openFlags: SQLiteOpenFlags.ReadOnly, storeDateTimeAsTicks: true);
}
