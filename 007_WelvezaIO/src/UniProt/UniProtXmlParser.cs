/*
 * Reads UniProt XML into UniProtEntry objects, and separately scans such input for counts without
 * building any entries. The public Parse overloads open an XmlReader over a path, a string or a
 * caller's stream and pass it to ParseAux, which lazily yields one entry for each entry element.
 * ParseUniProtXmlEntries then walks that element and hands each child to a matching parser, many
 * of them built on the generic Parse<T>. Parse<T> creates the object, reads the start tag's
 * attributes and feeds each element below it to a handler until the matching end tag. All parsers
 * share one forward-only reader, so each starts on its element's start tag and must read
 * attributes before any call that moves the reader. GetSummary and the entry-count methods are
 * separate streaming passes that only tally elements, feature types or text matches.
 */
using Welveza.Proteomics;
using Welveza.Tools;

using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using static Welveza.IO.Mzml.XmlReaderUtility;

namespace Welveza.IO.UniProt;

#region Xml Parsing

/// <summary>
/// Holds no per-parse state; only the static count regex is shared, so each parse call works
/// entirely through its own reader.
/// </summary>
public class UniProtXmlParser : IProteinEntryFileParser<UniProtEntry>
{
    /// <summary>
    /// Matches the literal text "&lt;entry " (an entry start tag followed by a space); a bare
    /// &lt;entry&gt; with no attributes is not matched, while the same text inside an XML comment
    /// is.
    /// </summary>
    static readonly Regex _countRegex = new(@"\<entry ", RegexOptions.Compiled);
    
    /// <summary>
    /// Nothing is opened until the first MoveNext; the file and reader stay open until enumeration
    /// completes or the enumerator is disposed.
    /// </summary>
    public IEnumerable<UniProtEntry> Parse(string path)
    {
        using Stream stream = File.OpenRead(path);
        using XmlReader reader = XmlReader.Create(stream, GetXmlReaderSettings());

        foreach (UniProtEntry entry in this.ParseAux(reader))
        {
            yield return entry;
        }
    }

    /// <summary>
    /// Works like the path overload but over an in-memory XML string, e.g. a string with two entry
    /// elements under one root yields two entries.
    /// </summary>
    public IEnumerable<UniProtEntry> ParseText(string text)
    {
        using StringReader stream = new(text);

        using XmlReader reader = XmlReader.Create(stream, GetXmlReaderSettings());

        foreach (UniProtEntry entry in ParseAux(reader))
        {
            yield return entry;
        }
    }

    /// <summary>
    /// CloseInput is false, so disposing the reader when enumeration ends leaves the stream open,
    /// and the caller stays responsible for disposing it.
    /// </summary>
    public IEnumerable<UniProtEntry> Parse(Stream stream)
    {
        using XmlReader reader = XmlReader.Create(stream, GetXmlReaderSettings());

        foreach (UniProtEntry entry in ParseAux(reader))
        {
            yield return entry;
        }
    }

    /// <summary>
    /// Ignore skips any DOCTYPE instead of rejecting it. CloseInput false keeps the underlying
    /// stream or text reader open when the XmlReader is disposed, so ownership stays with whoever
    /// created it.
    /// </summary>
    static XmlReaderSettings GetXmlReaderSettings()
    {
        return new()
        { DtdProcessing = DtdProcessing.Ignore, CloseInput = false };
    }

    IEnumerable<UniProtEntry> ParseAux(XmlReader reader)
    {
        // Positions the reader on the root element; the following Read steps past the root start
        // tag, so only entry elements below the root are matched.
        reader.MoveToContent();

        while (reader.Read())
        {
            // ParseUniProtXmlEntries reads up to the entry's end tag, so the next Read continues
            // after that entry rather than re-reading its children.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "entry")
            {
                yield return ParseUniProtXmlEntries(reader);
            }
        }
    }

    /// <summary>
    /// Uses default XmlReaderSettings rather than GetXmlReaderSettings, and the whole file is
    /// scanned before returning; the file is closed on return.
    /// </summary>
    public IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default)
    {
        using Stream stream = File.OpenRead(path);
        using XmlReader reader = XmlReader.Create(stream);
        return GetSummaryTextAux(reader, token);
    }

    /// <summary>
    /// Text counterpart of GetSummary, making the same single pass over the string.
    /// </summary>
    public IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default)
    {
        using StringReader stringReader = new(text);
        using XmlReader reader = XmlReader.Create(stringReader);
        return GetSummaryTextAux(reader, token);
    }

    /// <summary>
    /// Makes one forward pass, counting entry start tags and tallying feature elements by their
    /// type attribute, without building entries. Cancellation stops the pass and returns the counts
    /// gathered so far instead of throwing, so a cancelled summary is partial rather than empty.
    /// </summary>
    ProteinDatabaseSummary GetSummaryTextAux(XmlReader reader, CancellationToken token = default)
    {
        int entries = 0;
        // A set, so a modification named in many features or entries is listed once; e.g. 500
        // descriptions that clean to the same identifier add one member.
        HashSet<string> modifications = new();
        reader.MoveToContent();

        int sequenceVariations = 0;
        int bondCount = 0;

        while (reader.Read())
        {
            // Checked once per node, so a cancellation request takes effect at the next node read.
            if (token.IsCancellationRequested)
            {
                break;
            }

            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (reader.Name == "entry")
                    {
                        // Only start tags reach this case; end tags have NodeType EndElement and
                        // are ignored.
                        entries++;
                    }
                    else if (reader.Name == "feature")
                    {
                        string? type = reader.GetAttribute("type");

                        switch (type)
                        {
                            case "modified residue":
                                // Only modified-residue features contribute names; one without a
                                // description attribute adds nothing.
                                string? description = reader.GetAttribute("description");

                                if (description is not null)
                                {
                                    // Descriptions are normalized by CleanUniprotIdentifier before
                                    // insertion, so duplicates are judged on the cleaned value.
                                    modifications.Add(UniProtIdentifierUtility.CleanUniprotIdentifier(description));
                                }
                                break;

                            case "disulfide bond":
                                bondCount++;
                                break;

                            case "sequence variant":
                                sequenceVariations++;
                                break;

                            // Any other feature type leaves every count unchanged.
                            default:
                                break;
                        }
                    }
                    break;
            }
        }

        // Arguments are, in order, entry count, modification names, sequence variants and
        // disulfide bonds.
        return new(entries, modifications, sequenceVariations, bondCount);
    }

    /// <summary>
    /// Gets the entry count.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>System.Int32.</returns>
    public int GetEntryCount(string path, CancellationToken token = default)
    {
        using FileStream fileStream = File.OpenRead(path);
        using StreamReader reader = new(fileStream);
        
        // Counts line by line with the regex instead of parsing XML; a line counts once if it
        // holds at least one match, so two entry tags on one line count as one.
        string? line = reader.ReadLine();
        int count = default;

        while (line is not null)
        {
            // Cancellation returns the count so far rather than throwing.
            if (token.IsCancellationRequested)
            {
                break;
            }

            if (_countRegex.Match(line).Success)
            {
                count++;
            }

            line = reader.ReadLine();
        }

        return count;
    }

        /// <summary>
        /// Gets the entry count from text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.Int32.</returns>
        public int GetEntryCountText(string text, CancellationToken token = default)
        {
            // Counts every match in the whole string, so several entry tags on one line each count
            // here; the token is not consulted.
            return _countRegex.Matches(text).Count;
        }

        #endregion

        #region Module Level methods

        /// <summary>
        /// Parses the uni prot XML entries.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtEntry.</returns>
        private UniProtEntry ParseUniProtXmlEntries(XmlReader reader)
        {
            // Entered on an entry start tag. The attribute callback runs first, while the reader
            // is still on that tag; then each element below is dispatched by name. A child handled
            // by a sub-parser has its subtree consumed, but an element no handler consumes is
            // stepped into, so its own descendants are dispatched here too, e.g. a dbReference
            // nested under an unhandled element lands in DatabaseReferences.
            return this.Parse<UniProtEntry>(reader, "entry",
                (x, name, obj) =>
                {
                    // Child handlers read element text with ReadElementText, which leaves the
                    // reader on the element's end tag, so the next Read of the loop reaches a
                    // sibling directly following with no whitespace between.
                    if (reader.Name == "accession")
                    {
                        // Accessions are appended in document order, so the first one in the file
                        // is AccessionNumbers[0].
                        obj.AccessionNumbers.Add(ReadElementText(reader));
                    }
                    else if (reader.Name == "sequence")
                    {
                        this.ParseEntrySequence(obj, reader);
                    }
                    else if (reader.Name == "protein")
                    {
                        ParseProteinNames(obj, reader);
                    }
                    else if (reader.Name == "gene")
                    {
                        // An entry may carry several gene elements; each becomes one UniProtGene.
                        obj.Genes.Add(this.ParseGene(reader));
                    }
                    else if (reader.Name == "organism")
                    {
                        // Only one organism is kept; a later organism element replaces an earlier
                        // one.
                        obj.Organism = this.ParseOrganisms(reader);
                    }
                    else if (reader.Name == "reference")
                    {
                        obj.References.Add(this.ParseReferences(reader));
                    }
                    else if (reader.Name == "comment")
                    {
                        // ParseComments either adds a UniProtComment to Comments or, for certain
                        // comment types, fills a dedicated entry property instead.
                        ParseComments(obj, reader);
                    }
                    else if (reader.Name == "proteinExistence")
                    {
                        // Only the proteinExistence element's type attribute is used.
                        obj.Evidence = GetEvidence(reader);
                    }
                    else if (reader.Name == "feature")
                    {
                        // One UniProtFeature per feature element, kept in document order.
                        obj.Features.Add(this.ParseFeatures(reader));
                    }
                    else if (reader.Name == "keyword")
                    {
                        obj.Keywords.Add(this.ParseKeywords(reader));
                    }
                    else if (reader.Name == "name")
                    {
                        // Only name elements that reach this handler set Id, and the last one
                        // wins; names inside protein, gene, organism and other elements handled by
                        // sub-parsers never get here.
                        obj.Id = ReadElementText(reader);
                    }
                    else if (reader.Name == "dbReference")
                    {
                        // An empty dbReference has no children, so only its id and type attributes
                        // are taken; one with content goes through ParseDBReference, which also
                        // collects property and molecule children.
                        obj.DatabaseReferences.Add(reader.IsEmptyElement ? this.CreatedbReference(reader) : this.ParseDBReference(reader));
                    }
                },
                (x, obj) =>
                {
                    // Both dates are required: a missing or unparseable created or modified
                    // attribute throws TopDownException through ParseDateTime.
                    obj.EntryCreatedDate = ParseDateTime(x.GetAttribute("created"));
                    obj.EntryModifiedDate = ParseDateTime(x.GetAttribute("modified"));
                    // Convert.ToInt32 gives 0 when the version attribute is absent and throws
                    // FormatException on non-numeric text.
                    obj.EntryVersion = Convert.ToInt32(x.GetAttribute("version"));
                    // Reviewed is true only for an exact dataset value of "Swiss-Prot"; any other
                    // value, or no attribute, gives false.
                    obj.Reviewed = x.GetAttribute("dataset") == "Swiss-Prot";
                });
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture; a null value fails to parse, so a missing
        /// attribute raises TopDownException quoting the raw value.
        /// </summary>
        private DateTime ParseDateTime(string? value)
        {
            if (!DateTime.TryParse(value, out DateTime res))
            {
                throw new TopDownException("Can't parse date '" + value + "'");
            }

            return res;
        }

        /// <summary>
        /// Gets the evidence.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniprotProteinEvidence.</returns>
        private UniprotProteinEvidence GetEvidence(XmlReader reader)
        {
            // Starts at the enum's default, which is returned for a missing type or any text not
            // matched below; comparisons are exact and case-sensitive.
            UniprotProteinEvidence res = default(UniprotProteinEvidence);
            string? type = reader.GetAttribute("type");

            if (type == "evidence at protein level")
            {
                res = UniprotProteinEvidence.EvidenceAtProteinLevel;
            }
            else if (type == "evidence at transcript level")
            {
                res = UniprotProteinEvidence.EvidenceAtTranscriptLevel;
            }
            else if (type == "inferred from homology")
            {
                res = UniprotProteinEvidence.InferredFromHomology;
            }
            else if (type == "predicted")
            {
                res = UniprotProteinEvidence.Predicted;
            }
            else if (type == "uncertain")
            {
                res = UniprotProteinEvidence.Uncertain;
            }

            return res;
        }

        /// <summary>
        /// Parses the protein names.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="reader">The reader.</param>
        private void ParseProteinNames(UniProtEntry entry, XmlReader reader)
        {
            // Walks the protein element's descendants until its closing tag, assigning single
            // names and appending to lists created on first use, so a list property stays null
            // when the entry has no such names.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "protein")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "recommendedName")
                    {
                        // A later recommendedName replaces an earlier one; ParseNamePair consumes
                        // the element up to its own end tag.
                        entry.RecommendedName = this.ParseNamePair(reader, "recommendedName");
                    }
                    else if (reader.Name == "alternativeName")
                    {
                        entry.AlternativeNames ??= new List<UniProtNamePair>();
                        entry.AlternativeNames.Add(this.ParseNamePair(reader, "alternativeName"));
                    }
                    else if (reader.Name == "component")
                    {
                        // Component and domain groups are parsed as wholes, so the names inside
                        // them do not overwrite the entry's top-level names.
                        entry.NameComponents ??= new List<UniProtProteinNameGroup>();
                        entry.NameComponents.Add(this.ParseProteinNameGroup(reader, "component"));
                    }
                    else if (reader.Name == "domain")
                    {
                        entry.NameDomains ??= new List<UniProtProteinNameGroup>();
                        entry.NameDomains.Add(this.ParseProteinNameGroup(reader, "domain"));
                    }
                    else if (reader.Name == "submittedName")
                    {
                        entry.SubmittedName = this.ParseNamePair(reader, "submittedName");
                    }
                }
            }
        }

        /// <summary>
        /// Parses the protein name group.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <returns>UniProtProteinNameGroup.</returns>
        private UniProtProteinNameGroup ParseProteinNameGroup(XmlReader reader, string nodeName)
        {
            // Called on a component or domain start tag; nodeName tells Parse which end tag closes
            // the group.
            return this.Parse<UniProtProteinNameGroup>(reader, nodeName,
                (x, name, obj) =>
                {
                    if (name == "recommendedName")
                    {
                        obj.RecommendedName = this.ParseNamePair(reader, "recommendedName");
                    }
                    else if (reader.Name == "alternativeName")
                    {
                        obj.AlternativeNames ??= new List<UniProtNamePair>();
                        obj.AlternativeNames.Add(this.ParseNamePair(reader, "alternativeName"));
                    }
                });
        }

        /// <summary>
        /// Parses the name pair.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <returns>UniProtNamePair.</returns>
        private UniProtNamePair ParseNamePair(XmlReader reader, string nodeName)
        {
            // Reads the fullName, shortName and ecNumber children of the given element; repeated
            // children overwrite, e.g. two shortName children leave Short set to the second.
            return this.Parse<UniProtNamePair>(reader, nodeName,
                (x, name, obj) =>
                {
                    if (name == "fullName")
                    {
                        obj.Full = ReadElementText(reader);
                    }
                    else if (name == "shortName")
                    {
                        obj.Short = ReadElementText(reader);
                    }
                    else if (name == "ecNumber")
                    {
                        obj.EcNumber = ReadElementText(reader);
                    }
                });
        }

        /// <summary>
        /// Parses the entry sequence.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="reader">The reader.</param>
        private void ParseEntrySequence(UniProtEntry entry, XmlReader reader)
        {
            // All attributes are read first, while the reader is still on the sequence start tag.
            // A missing length, mass or version gives 0 through Convert.ToInt32, and non-integer
            // text throws FormatException.
            entry.SequenceLength = Convert.ToInt32(reader.GetAttribute("length"));
            entry.SequenceMass = Convert.ToInt32(reader.GetAttribute("mass"));
            entry.Checksum =reader.GetAttribute("checksum");
            // A missing modified attribute gives DateTime.MinValue; unlike the entry dates, this
            // value does not go through ParseDateTime.
            entry.SequenceModifiedDate = Convert.ToDateTime(reader.GetAttribute("modified"));
            entry.SequenceVersion = Convert.ToInt32(reader.GetAttribute("version"));
            entry.SequenceRef = reader.GetAttribute("ref");
            entry.SequenceType = reader.GetAttribute("type");
            // Removes every whitespace character, including line breaks inside the residue text,
            // e.g. "MKTA LLV\n  GAA" becomes "MKTALLVGAA".
            entry.Sequence = Regex.Replace(ReadElementText(reader), @"\s", string.Empty).Trim();
        }

        /// <summary>
        /// Parses the organisms.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtOrganism.</returns>
        /// <exception cref="TopDownException">The taxonomy id cannot be converted to an integer.</exception>
        private UniProtOrganism ParseOrganisms(XmlReader reader)
        {
            // Organism name elements are collected into a list, an NCBI Taxonomy dbReference sets
            // TaxonId, other dbReferences are kept as references, and each taxon element is
            // appended to Lineage in document order.
            return Parse<UniProtOrganism>(reader, "organism",
                (x, name, obj) =>
                {
                    if (name == "name")
                    {
                        obj.Name ??= new Collection<UniProtName>();

                        obj.Name.Add(CreateName(x));
                    }
                    else if (name == "dbReference")
                    {
                        // The type comparison is exact; if several NCBI Taxonomy references
                        // appear, the last one's id is kept.
                        if (x.GetAttribute("type") == "NCBI Taxonomy")
                        {
                            if (int.TryParse(x.GetAttribute("id"), out int res))
                            {
                                obj.TaxonId = res;
                            }
                            else
                            {
                                // A non-integer taxonomy id, e.g. "9606a", throws
                                // TopDownException, which propagates out of the enumeration.
                                throw new TopDownException("Cannot convert " + x.GetAttribute("id") + " to an integer.");
                            }
                        }
                        else
                        {
                            obj.DatabaseReferences ??= new Collection<UniProtDatabaseReference>();

                            obj.DatabaseReferences.Add(this.CreatedbReference(x));
                        }
                    }
                    else if (name == "taxon")
                    {
                        obj.Lineage ??= new List<UniProtTaxon>();

                        obj.Lineage.Add(CreateTaxon(x));
                    }
                });
        }

        /// <summary>
        /// Parses the references.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtReference.</returns>
        private UniProtReference ParseReferences(XmlReader reader)
        {
            // The key attribute is read from the reference start tag, then citation and scope
            // children are handled, with each scope's text appended in order.
            return Parse<UniProtReference>(reader, "reference",
                (x, name, obj) =>
                {
                    if (name == "citation")
                    {
                        obj.Citation ??= new UniProtReferenceCitation();

                        // The citation element is parsed as a whole, including its title, author
                        // and dbReference children, and the result is assigned to Citation.
                        obj.Citation = CreatedReferenceCitation(x);
                    }
                    else if (name == "scope")
                    {
                        obj.Scopes ??= new Collection<string>();

                        obj.Scopes.Add(CreatedScope(x));
                    }
                },
                (x, obj) =>
                {
                    // A missing key gives 0.
                    obj.Key = Convert.ToInt32(x.GetAttribute("key"));
                });
        }

        /// <summary>
        /// Parses the comments.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="reader">The reader.</param>
        private void ParseComments(UniProtEntry entry, XmlReader reader)
        {
            // Every comment attribute is captured up front, because every path below moves the
            // reader off the comment start tag.
            string? type = reader.GetAttribute("type");
            string? name = reader.GetAttribute("name");
            string? locationType = reader.GetAttribute("locationType");
            string? mass = reader.GetAttribute("mass");
            string? error = reader.GetAttribute("error");
            string? method = reader.GetAttribute("method");
            string? evidence = reader.GetAttribute("evidence");
            // The evidence attribute is a space-separated list of integers, e.g. "3 7" gives [3,
            // 7]; a token that is not an integer, including an empty one from two adjacent spaces,
            // throws FormatException.
            List<int>? evidList = !string.IsNullOrEmpty(evidence) ? evidence.Split(' ').Select(int.Parse).ToList() : null;

            // Parsed with the invariant culture, so "1234.5" is 1234.5 whatever the current
            // locale; an absent or empty mass stays null.
            double? dMass = string.IsNullOrEmpty(mass) ? null : Convert.ToDouble(mass, CultureInfo.InvariantCulture);

            UniProtComment comment = new()
            {
                Type = type, Name = name, LocationType = locationType,
                Error = error, Method = method, Mass = dMass, Evidence = evidList
            };

            // These five comment types fill dedicated entry properties and return early, so the
            // UniProtComment built above is not added to Comments. Each of their parsers reads up
            // to the closing comment tag.
            switch (comment.Type)
            {
                case "subcellular location":
                    // A later subcellular location comment replaces the earlier one.
                    entry.SubcellularLocation = this.ParseSubcellularLocation(reader);
                    return;

                case "alternative products":
                    this.ParseAlternativeProducts(reader, entry);
                    return;

                case "online information":
                    entry.OnlineInformation = this.ParseOnlineInformation(reader);
                    return;

                case "cofactor":
                    ParseCofactors(reader, entry);
                    return;

                case "interaction":
                    ParseInteraction(reader, entry);
                    return;
            }

            // Every other comment type keeps its attributes plus the text of its text child.
            string? text = ParseCommentText(reader);

            // Text stays unset both for an empty element (null) and for one with no text child
            // (empty string).
            if (!string.IsNullOrEmpty(text))
            {
                comment.Text = text;
            }

            // Every comment that reaches here is added, even one without text.
            entry.Comments.Add(comment);
        }

        /// <summary>
        /// Parses the features.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtFeature.</returns>
        private UniProtFeature ParseFeatures(XmlReader reader)
        {
            // The attribute callback reads the feature's attributes from its start tag, then
            // children set the original and variation residues and the location. A begin or end
            // whose status is absent or "certain" sets a position; any other status, e.g.
            // "unknown", leaves that position at its default.
            return Parse<UniProtFeature>(reader, "feature",
                (x, name, obj) =>
                {
                    if (reader.Name == "original")
                    {
                        obj.Original = ReadElementText(reader);
                    }
                    else if (reader.Name == "variation")
                    {
                        obj.Variation = ReadElementText(reader);
                    }
                    else if (reader.Name == "begin")
                    {
                        string? status = reader.GetAttribute("status");

                        if (string.IsNullOrEmpty(status) || status == "certain")
                        {
                            // A missing position attribute gives 0 through Convert.ToInt32.
                            obj.StartPosition = Convert.ToInt32(reader.GetAttribute("position"));
                        }
                    }
                    else if (reader.Name == "end")
                    {
                        string? status = reader.GetAttribute("status");

                        if (string.IsNullOrEmpty(status) || status == "certain")
                        {
                            obj.EndPosition = Convert.ToInt32(reader.GetAttribute("position"));
                        }
                    }
                    else if (reader.Name == "position")
                    {
                        // A single-residue location sets both ends to the same value, e.g.
                        // position 45 gives start 45 and end 45.
                        obj.StartPosition = Convert.ToInt32(reader.GetAttribute("position"));
                        obj.EndPosition = Convert.ToInt32(reader.GetAttribute("position"));
                    }
                    else if (reader.Name == "location")
                    {
                        string? filter = reader.GetAttribute("sequence");

                        // An absent or empty sequence attribute leaves IsoformAccessionFilter
                        // unchanged.
                        if (!string.IsNullOrEmpty(filter))
                        {
                            obj.IsoformAccessionFilter = filter;
                        }
                    }
                },
                (x, obj) =>
                {
                    // The feature's type text is mapped by UniprotUtility.GetFeatureFromKeyName.
                    obj.Type = UniprotUtility.GetFeatureFromKeyName(x.GetAttribute("type"));
                    obj.Description = reader.GetAttribute("description");
                    obj.Id = reader.GetAttribute("id");
                    obj.Status = reader.GetAttribute("status");
                    obj.Evidence = reader.GetAttribute("evidence");
                    // Convert.ToBoolean gives false for a missing attribute, accepts "true" or
                    // "false" in any letter case, and throws on any other text.
                    obj.IsAlwaysPresent = Convert.ToBoolean(reader.GetAttribute("isAlwaysPresent"));
                    obj.Accession = reader.GetAttribute("accession");
                });
        }

        /// <summary>
        /// Parses the keywords.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtKeyword.</returns>
        private UniProtKeyword ParseKeywords(XmlReader reader)
        {
            // The id is captured before the element text is read, while the reader is still on the
            // keyword start tag.
            string? id = reader.GetAttribute("id");
            string keyword = ReadElementText(reader);

            return new()
            {
                Id = id,
                Keyword = keyword
            };
        }

        /// <summary>
        /// Parses the DB reference.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtDatabaseReference.</returns>
        private UniProtDatabaseReference ParseDBReference(XmlReader reader)
        {
            // Used for dbReference elements with content: type and id come from the start tag,
            // property children are collected, and a molecule child's id attribute is stored.
            return Parse<UniProtDatabaseReference>(reader, "dbReference",
                (x, name, obj) =>
                {
                    if (name == "property")
                    {
                        obj.Properties ??= new Collection<UniProtProperty>();

                        obj.Properties.Add(this.CreateProperties(x));
                    }
                    else if (name == "molecule")
                    {
                        // With several molecule children, the last one's id is kept.
                        obj.Molecule = reader.GetAttribute("id");
                    }
                },
                (x, obj) =>
                {
                    obj.Type = reader.GetAttribute("type");
                    obj.Id = reader.GetAttribute("id");
                });
        }

        /// <summary>
        /// Parses the comment text.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>System.String.</returns>
        private string? ParseCommentText(XmlReader reader)
        {
            // Returns null for an empty comment element, the empty string when it has no text
            // child, and otherwise the text of the last text element found.
            string text = "";

            if (reader.IsEmptyElement)
            {
                return null;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "comment")
                {
                    break;
                }

                // Matches text elements only: ReadElementText leaves the reader on the end tag,
                // which the next Read moves past.
                if (reader.Name == "text")
                {
                    text = ReadElementText(reader);
                }
            }

            return text;
        }

        /// <summary>
        /// Parses the subcellular location.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtSubcellularLocation.</returns>
        private UniProtSubcellularLocation ParseSubcellularLocation(XmlReader reader)
        {
            // Entered on the comment start tag; each location element inside, at any depth,
            // becomes one UniProtCommentLocation holding its status and trimmed text.
            return Parse<UniProtSubcellularLocation>(reader, "comment",
                (x, name, obj) =>
                {
                    if (reader.Name == "location")
                    {
                        obj.Locations ??= new Collection<UniProtCommentLocation>();

                        obj.Locations.Add(this.CreateCommentLocations(reader));
                    }
                });
        }

        /// <summary>
        /// Parses the alternative products.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="entry">The entry.</param>
        private void ParseAlternativeProducts(XmlReader reader, UniProtEntry entry)
        {
            // Appends every isoform in an alternative-products comment to entry.Isoforms, stopping
            // at the comment's closing tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "comment")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "isoform")
                {
                    entry.Isoforms.Add(this.ParseIsoForm(reader));
                }
            }
        }

        /// <summary>
        /// Parses the iso form.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtIsoform.</returns>
        private UniProtIsoform ParseIsoForm(XmlReader reader)
        {
            // Reads one isoform: its id, name, sequence and note children, plus the feature ids
            // listed in the sequence element's ref attribute.
            return Parse<UniProtIsoform>(reader, "isoform",
                (x, name, obj) =>
                {
                    if (reader.Name == "id")
                    {
                        // Only the first id element is kept; later ones are skipped once Id is
                        // non-empty.
                        if (string.IsNullOrEmpty(obj.Id))
                        {
                            obj.Id = ReadElementText(x);
                        }
                    }
                    else if (reader.Name == "name")
                    {
                        obj.Name = ReadElementText(x);
                    }
                    else if (reader.Name == "sequence")
                    {
                        // True only when the type attribute is exactly "displayed".
                        obj.IsDisplaySequence = x.GetAttribute("type") == "displayed";
                        string? seq = x.GetAttribute("ref");

                        if (seq is not null)
                        {
                            // Splits on commas and spaces and drops empty pieces, e.g. "VSP_001,
                            // VSP_002" gives "VSP_001" and "VSP_002".
                            string[]? splitIds = seq.Split([',', ' '], StringSplitOptions.RemoveEmptyEntries).Select(y => y.Trim()).ToArray();

                            foreach (var splitId in splitIds)
                            {
                                obj.FeatureIds.Add(splitId);
                            }
                        }
                    }
                    else if (reader.Name == "note")
                    {
                        obj.Note = ReadElementText(x);
                    }
                });
        }

        /// <summary>
        /// Parses the information.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtOnlineInformation.</returns>
        private UniProtOnlineInformation ParseOnlineInformation(XmlReader reader)
        {
            // Reads the comment's type and name attributes and the uri of its link child; a later
            // link replaces an earlier one.
            return Parse<UniProtOnlineInformation>(reader, "comment",
                (x, name, obj) =>
                {
                    if (name == "link")
                    {
                        obj.Link = reader.GetAttribute("uri");
                    }
                },
                (x, obj) =>
                {
                    obj.Type = reader.GetAttribute("type");
                    obj.Name = reader.GetAttribute("name");
                });
        }

        /// <summary>
        /// Parses the cofactors.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="entry">The entry.</param>
        private void ParseCofactors(XmlReader reader, UniProtEntry entry)
        {
            // Appends each cofactor element to entry.Cofactors until the closing comment tag; the
            // list is created on the first cofactor.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "comment")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "cofactor")
                {
                    entry.Cofactors ??= new List<UniProtCofactor>();
                    entry.Cofactors.Add(this.ParseCofactor(reader));
                }
            }
        }

        /// <summary>
        /// Parses the cofactor.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtCofactor.</returns>
        private UniProtCofactor ParseCofactor(XmlReader reader)
        {
            // Reads the cofactor's name and its dbReference; the dbReference goes through
            // ParseDBReference, so its properties are included.
            return Parse<UniProtCofactor>(reader, "cofactor",
                (x, name, obj) =>
                {
                    if (reader.Name == "name")
                    {
                        obj.Name = ReadElementText(x);
                    }
                    else if (reader.Name == "dbReference")
                    {
                        obj.DatabaseReference = this.ParseDBReference(reader);
                    }
                });
        }

        /// <summary>
        /// Parses the interaction.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="entry">The entry.</param>
        private void ParseInteraction(XmlReader reader, UniProtEntry entry)
        {
            // Values are gathered across the whole comment and combined only at the end, because
            // organismsDiffer and experiments may come before or after the interactants.
            IList<UniProtInteractant>? interactants = null;
            bool? orgsDiffer = null;
            int? experiments = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "comment")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "interactant")
                    {
                        interactants ??= new List<UniProtInteractant>();
                        interactants.Add(this.ParseInteractant(reader));
                    }
                    else if (reader.Name == "organismsDiffer" && bool.TryParse(ReadElementText(reader), out bool b))
                    {
                        orgsDiffer = b;
                    }
                    else if (reader.Name == "experiments" && int.TryParse(ReadElementText(reader), out int i))
                    {
                        experiments = i;
                    }
                }
            }

            // A comment with no interactant adds nothing, even if it held organismsDiffer or
            // experiments.
            if (interactants is not null)
            {
                entry.Interactions ??= new List<UniProtInteraction>();

                entry.Interactions.Add(new(interactants) { OrganismsDiffer = orgsDiffer, Experiments = experiments });
            }
        }

        /// <summary>
        /// Parses the interactant.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtInteractant.</returns>
        private UniProtInteractant ParseInteractant(XmlReader reader)
        {
            // intactId is read before Parse, which moves the reader off the interactant start tag.
            string? id = reader.GetAttribute("intactId");

            UniProtInteractant res = Parse<UniProtInteractant>(reader, "interactant",
                (x, name, obj) =>
                {
                    if (reader.Name == "id")
                    {
                        obj.Id = ReadElementText(x);
                    }
                    else if (reader.Name == "label")
                    {
                        obj.Label = ReadElementText(x);
                    }
                });

            // Set on the object Parse returned, after its children are read.
            res.IntactId = id;

            return res;
        }

        /// <summary>
        /// Parses the gene.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtGene.</returns>
        private UniProtGene ParseGene(XmlReader reader)
        {
            // Delegates from the gene start tag, so Parse sees gene's own IsEmptyElement flag; the
            // loop then stops at the closing gene tag.

            return Parse<UniProtGene>(reader, "gene",
                (x, name, obj) =>
                {
                    // A name of type "primary" sets PrimaryName, replacing any earlier primary;
                    // every other name, whatever its type, is appended to Synomyms.
                    if (name == "name")
                    {
                        if (reader.GetAttribute("type") == "primary")
                        {
                            obj.PrimaryName = ReadElementText(reader);
                        }
                        else
                        {
                            obj.Synomyms ??= new List<string>();

                            obj.Synomyms.Add(ReadElementText(reader));
                        }
                    }
                });
        }

        /// <summary>
        /// Createds the reference citation.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>UniProtReferenceCitation.</returns>
        private UniProtReferenceCitation CreatedReferenceCitation(XmlReader reader)
        {
            // Reads the citation attributes on its start tag, then titles, person and consortium
            // authors, and dbReferences, each appended in document order.
            return Parse<UniProtReferenceCitation>(reader, "citation",
                (x, name, obj) =>
                {
                    if (reader.Name == "title")
                    {
                        obj.Titles ??= new Collection<UniProtReferenceTitle>();

                        obj.Titles.Add(this.CreateReferencedbTitle(reader));
                    }
                    else if (reader.Name == "person" || reader.Name == "consortium")
                    {
                        obj.Authors ??= new Collection<UniProtName>();

                        // Person and consortium elements are both stored as UniProtName with only
                        // their name attribute.
                        obj.Authors.Add(this.CreateReferenceAuthorList(reader));
                    }
                    else if (reader.Name == "dbReference")
                    {
                        obj.DatabaseReferences ??= new Collection<UniProtDatabaseReference>();

                        // Citation dbReferences keep only their id and type attributes.
                        obj.DatabaseReferences.Add(this.CreatedbReference(reader));
                    }
                },
                (x, obj) =>
                {
                    obj.Type = reader.GetAttribute("type");
                    obj.Date = reader.GetAttribute("date");
                    obj.Name = reader.GetAttribute("name");
                    obj.Volume = reader.GetAttribute("volume");
                    obj.First = reader.GetAttribute("first");
                    obj.Last = reader.GetAttribute("last");
                });
        }

        /// <summary>
        /// Createds the comment locations.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>UniProtCommentLocation.</returns>
        private UniProtCommentLocation CreateCommentLocations(XmlReader x)
        {
            // Status is read before the element text, while the reader is still on the location
            // start tag.
            return new()
            {
                Status = x.GetAttribute("status"),
                Text = ReadElementText(x).Trim()
            };
        }

        /// <summary>
        /// Creates the referencedb title.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>UniProtReferenceTitle.</returns>
        private UniProtReferenceTitle CreateReferencedbTitle(XmlReader x)
        {
            return new()
            {
                Title = ReadElementText(x).Trim()
            };
        }

        /// <summary>
        /// Creates the name of the reference author list.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>UniProtName.</returns>
        private UniProtName CreateReferenceAuthorList(XmlReader x)
        {
            // Only the name attribute is kept; the element's content is not read.
            return new()
            {
                Name = x.GetAttribute("name")
            };
        }

        /// <summary>
        /// Creates the name.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>UniProtName.</returns>
        private UniProtName CreateName(XmlReader x)
        {
            // Type is read from the start tag before the text is read.
            return new()
            {
                Type = x.GetAttribute("type"),
                Name = ReadElementText(x)
            };
        }

        /// <summary>
        /// Createds the scope.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>System.String.</returns>
        private string CreatedScope(XmlReader x)
        {
            return ReadElementText(x);
        }

        /// <summary>
        /// Creates the properties.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>UniProtProperty.</returns>
        private UniProtProperty CreateProperties(XmlReader x)
        {
            // Reads only attributes, so the reader does not move.
            return new()
            {
                Value = x.GetAttribute("value"),
                Type = x.GetAttribute("type")
            };
        }

        /// <summary>
        /// Creates the type of the database reference.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>UniProtDatabaseReference.</returns>
        private UniProtDatabaseReference CreatedbReference(XmlReader x)
        {
            // Reads only attributes and does not move the reader; used for empty dbReference
            // elements and wherever only id and type are kept.
            return new()
            {
                Id = x.GetAttribute("id"),
                Type = x.GetAttribute("type")
            };
        }

        /// <summary>
        /// Creates the taxon.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>UniProtTaxon.</returns>
        private UniProtTaxon CreateTaxon(XmlReader x)
        {
            // The taxon's element text becomes its name.
            return new()
            {
                Name = ReadElementText(x)
            };
        }

        /// <summary>
        /// Parses the specified reader.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reader">The reader.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="processChildren">The process children.</param>
        /// <param name="processAttributes">The process attributes.</param>
        /// <returns>T.</returns>
        private T Parse<T>(XmlReader reader, string nodeName, Action<XmlReader, string, T> processChildren, Action<XmlReader, T>? processAttributes = null) where T : new()
        {
            // Requires the reader on nodeName's start tag. processAttributes runs before any Read,
            // because attributes belong to the start tag and are lost once the reader moves.
            T toRet = new();

            processAttributes?.Invoke(reader, toRet);

            // A self-closing element has no end tag, so reading on would run into following
            // siblings; the object is returned with only its attributes applied.
            if (reader.IsEmptyElement)
            {
                return toRet;
            }

            while (reader.Read())
            {
                // Stops at the first end tag named nodeName, so a nested element of the same name
                // must be consumed by its handler before the loop reaches its end tag.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Every element start at any depth arrives here, not just direct children; a
                    // handler that wants a whole subtree must consume it, or its descendants come
                    // through this call next.
                    processChildren(reader, reader.Name, toRet);
                }
            }

            return toRet;
        }

        /// <summary>
        /// Parses the list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reader">The reader.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="childName">Name of the child.</param>
        /// <param name="processChildren">The process children.</param>
        /// <param name="processAttributes">The process attributes.</param>
        /// <returns>ICollection&lt;T&gt;.</returns>
        private ICollection<T> ParseList<T>(XmlReader reader, string nodeName, string childName, Action<XmlReader, string, T> processChildren, Action<XmlReader, T>? processAttributes = null) where T : new()
        {
            // Entered on a container start tag; reads until the container's end tag and parses
            // each childName element with Parse, returning them in document order.
            List<T> toRet = new();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == childName)
                {
                    // The same processors are applied to every matching child.
                    toRet.Add(this.Parse(reader, childName, processChildren, processAttributes));
                }
            }

            return toRet;
        }

        #endregion
    }
