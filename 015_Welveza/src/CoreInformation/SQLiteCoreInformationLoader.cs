/*
 * Writes core reference data, such as residues, cleavage rules, elements, common masses,
 * fragmentation methods, ion types and modifications, into a SQLite database through one
 * connection. The constructor opens the connection and starts a transaction. Every Load method
 * then inserts DTO wrappers into that transaction, and the data stay uncommitted until Commit is
 * called; Dispose closes the connection. Parent rows are inserted before their children so the
 * children can carry the parent key.
 */
using Welveza.Biochemistry;
using Welveza.Digestion;
using Welveza.Dto;
using Welveza.MassSpectrometry;
using SQLite;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.CoreInformation;

public class SQLiteCoreInformationLoader : ICoreInformationLoader
{
    string _databasePath;
    SQLiteConnection _conn;

    public SQLiteCoreInformationLoader(string databasePath)
    {
        _databasePath = databasePath;
        // One connection serves the whole load, and the transaction begun here covers every insert
        // until Commit.
        _conn = new SQLiteConnection(databasePath, storeDateTimeAsTicks: true);
        _conn.BeginTransaction();
    }

    public void LoadAminoAcids(IEnumerable<IResidue> aminoAcids)
        => _conn.InsertAll(aminoAcids.Select(x => ResidueDto.Wrap(x)));


    public void LoadCleavageRules(IEnumerable<ICleavageRule> cleavageRules)
    {
        foreach (var rule in cleavageRules)
        {
            // The rule is inserted before its inhibitors and enzyme cuts because both are wrapped
            // with ruleDto.Id.
            var ruleDto = CleavageRuleDto.Wrap(rule);
            _conn.Insert(ruleDto);

            // Inhibitors are optional and are skipped when null; enzyme cuts are inserted without
            // a null check.
            if (rule.CleavageInhibitors is not null)
                _conn.InsertAll(rule.CleavageInhibitors.Select(x => CleavageInhibitorDto.Wrap(x, ruleDto.Id)));

            _conn.InsertAll(rule.EnzymeCuts.Select(x => EnzymeCutDto.Wrap(x, ruleDto.Id)));
        }
    }

    public void LoadCommonMass(string id, double monoisotopicMass, double averageMass)
        => _conn.Insert(new CommonMassDto { Id = id, MonoisotopicMass = monoisotopicMass, AverageMass = averageMass });

    public void LoadElements(IEnumerable<IElement> elements)
    {
        foreach (var element in elements)
        {
            var elementDto = ElementDto.Wrap(element);
            _conn.Insert(elementDto);
            // Isotopes are linked to their element by atomic number, so they need no generated
            // key.
            _conn.InsertAll(element.Isotopes.Select(x => IsotopeDto.Wrap(x, elementDto.AtomicNumber)));
        }
    }

    public void LoadEnum<T>()
        => _conn.CreateEnumTable<T>();

    public void LoadFragmentationMethods(IEnumerable<IFragmentationMethod> fragmentationMethods)
        => _conn.InsertAll(fragmentationMethods.Select(x => FragmentationMethodDto.Wrap(x)));

    public void LoadIonTypeFragmentationMethodMapping(IIonType ionType, IFragmentationMethod fragmentationMethod)
        => _conn.Insert(new IonTypeFragmentationMethodPairDto(ionType.Id, fragmentationMethod.Id));

    public void LoadIonTypes(IEnumerable<IIonType> ionTypes)
        => _conn.InsertAll(ionTypes.Select(x => IonTypeDto.Wrap(x)));

    public IModificationGroup LoadModificationGroup(string name, bool isSystemGroup = false)
    {
        // The inserted DTO itself is returned as the group, so the caller can pass it to
        // LoadModificationGroupMap.
        var dto = new ModificationGroupDto { Name = name, IsSystemRole = isSystemGroup };
        _conn.Insert(dto);
        return dto;
    }

    public void LoadModificationGroupMap(IModification modification, IModificationGroup group)
        => _conn.Insert(new ModificationGroupMapDto()
        {
            ModificationSetId = modification.ModificationSetId,
            ModificationId = modification.ModificationId,
            ModificationGroupId = group.Id
        });

    public void LoadModifications(params IModification[] modifications)
        => LoadModifications((IEnumerable<IModification>)modifications);

    public void LoadModifications(IEnumerable<IModification> modifications)
        => _conn.InsertAll(modifications.Select(x => ModificationDto.Wrap(x)));

    public void LoadModificationSet(IModificationSet modificationSet)
        => _conn.Insert(ModificationSetDto.Wrap(modificationSet));

    public IModificationType LoadModificationType(string name, string color)
    {
        var dto = new ModificationTypeDto { Name = name, Color = color };
        _conn.Insert(dto);
        return dto;
    }

    public void Commit()
    {
        // Commits the transaction opened in the constructor; the null-conditional call does
        // nothing when there is no connection.
        _conn?.Commit();
    }

    public void Dispose()
    {
        _conn?.Dispose();
    }
}
