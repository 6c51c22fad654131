/*
 * Parses instrument file names shaped as date, user and project followed by optional custom
 * fields, and groups a file set by those custom fields. GetInstrumentFileSetInfo parses each name
 * with GetBasicInstrumentFileInfo and requires the same field count throughout. It then indexes
 * files by each field's value. Only fields taking more than one value across the set get a header,
 * named by the GetFieldHeader overloads from known tags or a running Factor or Treatment counter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Welveza.NamingConvention;

namespace Welveza.NamingConvention;

public class InstrumentFileNameParser
{
    public const string BlockHeader = "Block";
    public const string BioRepHeader = "Bio Rep";
    public const string TechRepHeader = "Tech Rep";
    public const string TreatmentPrefixHeader = "Treatment";
    public const string FactorPrefixHeader = "Factor";

    public const string BlockTag = "block";
    public const string BioRepTag = "biorep";
    public const string TechRepTag = "techrep";

    public const char Separator = '_';

    public InstrumentFileNameInfo GetBasicInstrumentFileInfo(string fileName)
    {
        if (string.IsNullOrEmpty( fileName ))
            throw new ArgumentException( "File name can't be null or empty.", nameof( fileName ) );

        // Directory parts and the last extension are dropped, so only the bare file name is split.
        var basicName = Path.GetFileNameWithoutExtension(fileName); //remove extension

        var infoParts = basicName.Split( Separator );

        // At least three parts are required: in D_U_P_block1_ctrl, D must be an eight-digit
        // yyyyMMdd date, U is the user, P the project, and block1 and ctrl become custom fields.
        if (infoParts.Length < 3)
            throw new InvalidInstrumentFileNameException(fileName + " has invalid name.");

        DateTime date;

        if ( !DateTime.TryParseExact( infoParts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date ) )
            throw new InvalidInstrumentFileNameException( fileName + " has improperly formatted date." );

        var info = new InstrumentFileNameInfo( date, infoParts[1], infoParts[2]);

        // With exactly three parts CustomFieldList stays null, not empty.
        if (infoParts.Length > 3)
        {
            info.CustomFieldList = new List<string>(); 

            for (int i = 3; i < infoParts.Length; i++)
            {
                info.CustomFieldList.Add( infoParts[i] );
            }
        }

        return info;
    }

    public InstrumentFileSetInfo GetInstrumentFileSetInfo(FileInfo[] fileInfos)
    {
        if ( fileInfos == null || fileInfos.Length == 0 )
            throw new ArgumentException("Must include at last one file in the collection.", nameof(fileInfos));

        var info = new InstrumentFileSetInfo();

        // -1 marks that no file has been seen yet; the first file fixes how many custom fields
        // every later file must have.
        int numFieldsExpected = -1;
        Dictionary<string, ICollection< FileInfo >>[] fieldDictionaries = null;

        foreach ( var fileInfo in fileInfos )
        { 
            var fileNameInfo = GetBasicInstrumentFileInfo( fileInfo.Name );

            if ( numFieldsExpected < 0 )
            {
                numFieldsExpected = fileNameInfo.CustomFieldList?.Count ?? 0;

                fieldDictionaries = new Dictionary<string, ICollection<FileInfo>>[numFieldsExpected];
                for ( int i = 0; i < fieldDictionaries.Length; i++ )
                    fieldDictionaries[i] = new Dictionary<string, ICollection<FileInfo>>();
                
            }

            if ( ( fileNameInfo.CustomFieldList?.Count ?? 0 ) != numFieldsExpected )
                throw new InvalidInstrumentFileNameException("Input files do not contain same number of fields.");

            info.FileInfos.Add( fileInfo );
            info.FileNameInfos.Add( fileNameInfo );
            
            for ( int i = 0; i < numFieldsExpected; i++ )
            {
                // Each field index has its own map from value to files; values compare
                // case-sensitively, so Block1 and block1 count as distinct.
                if ( !fieldDictionaries[i].ContainsKey( fileNameInfo.CustomFieldList[i] ) )
                    fieldDictionaries[i].Add( fileNameInfo.CustomFieldList[i], new List<FileInfo>());

                fieldDictionaries[i][fileNameInfo.CustomFieldList[i]].Add(fileInfo);
            }
        }

        if ( fieldDictionaries != null )
        {
            // Example: fields [block1, ctrl] and [block1, drug] leave index 0 with one value, so
            // it is skipped, while index 1 gets a header. If no index varies, VariableFieldHeaders
            // stays null.
            if ( fieldDictionaries.Any( x=> x.Count > 1 ) ) // Not a one-field value for all files
            {
                var factorCount = 0;

                // The set counts as quantitative when any file name contains the separator
                // followed by the tech rep tag, ignoring case.
                bool isQuant = fileInfos.Any(x => x.Name.Contains(Separator + TechRepTag, StringComparison.OrdinalIgnoreCase));

                info.VariableFieldHeaders = new List<InstrumentFileHeaderInfo>();

                for ( int i = 0; i < fieldDictionaries.Length; i++ )
                {
                    if ( fieldDictionaries[i].Count > 1 )
                    {
                        info.VariableFieldHeaders.Add( GetFieldHeader( fieldDictionaries[i], i, ref factorCount, isQuant ) );
                    }
                }
            }
        }

        return info;
    }

    /// <summary>
    /// The unknown-field counter is shared by reference across all variable fields, so unnamed
    /// fields are numbered in field order.
    /// </summary>
    private InstrumentFileHeaderInfo GetFieldHeader( Dictionary<string, ICollection<FileInfo>> fieldValues, int customFieldIndex, ref int unknownFieldCount, bool isQuant )
    {
        return new InstrumentFileHeaderInfo(
            GetFieldHeader( fieldValues.Keys, ref unknownFieldCount, isQuant ),
            customFieldIndex,
            fieldValues.Select( x => new InstrumentFileHeaderValueInfo( x.Key, x.Value ) ).ToList() );
    }

    private string GetFieldHeader( ICollection<string> fieldValues, ref int unknownFieldCount, bool isQuant )
    {
        // Tags are tested in the order block, biorep, techrep, and a single value starting with a
        // tag is enough to name the whole field.
        if ( fieldValues.Any( x => x.StartsWith( BlockTag, StringComparison.OrdinalIgnoreCase ) ) )
        {
            return BlockHeader;
        }

        if ( fieldValues.Any( x => x.StartsWith( BioRepTag, StringComparison.OrdinalIgnoreCase ) ) )
        {
            return BioRepHeader;
        }

        if ( fieldValues.Any( x => x.StartsWith( TechRepTag, StringComparison.OrdinalIgnoreCase ) ) )
        {
            return TechRepHeader;
        }

        unknownFieldCount++;

        if ( isQuant )
        {
            // In quantitative sets the first unnamed field is plain Treatment and later ones are
            // Treatment 2, Treatment 3 and so on; otherwise each is numbered from Factor 1.
            return unknownFieldCount == 1 ? TreatmentPrefixHeader : TreatmentPrefixHeader + " " + unknownFieldCount;
        }

        return FactorPrefixHeader + " " + unknownFieldCount;
    }
}
