/*
 * Reads PSI-MI style XML files into the PsiMi model objects, using one forward-only XmlReader per
 * call. Each public method opens the file, moves to the root element and scans forward. Experiment
 * descriptions are gathered into a list before any is yielded, while interactors and interactions
 * are yielded one at a time as their start tags are met. Nested elements go through Parse<T> or
 * ParseList<T>, which run an attribute action on the start tag and pass each child start tag to a
 * per-type switch. A handler that recurses consumes that child's subtree, so every call ends on
 * its own end tag and the shared reader only moves forward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using static Welveza.IO.Mzml.XmlReaderUtility;

namespace Welveza.IO.PsiMi;

public class PsiMiParser {
    /// <summary>
    /// Runs as an iterator, so the file is opened only when enumeration starts and closed when it
    /// ends or the enumerator is disposed. The whole list is built on the first MoveNext, so
    /// nothing is yielded until every experimentDescription up to the experimentList end tag has
    /// been read.
    /// </summary>
    public IEnumerable<PsiMiExperimentDescription> ParseExperimentList(string filePath) {
        using Stream fs = File.OpenRead(filePath);
        using var reader = XmlReader.Create(fs);
        // MoveToContent skips the XML declaration and any leading whitespace or comments and stops
        // on the root element, where the list scan begins.
        reader.MoveToContent();
        foreach (PsiMiExperimentDescription x in ParseExperimentList(reader)) {
            yield return x;
        }
    }

    /// <summary>
    /// Yields each interactor element after the root up to the end of the interactorList, lazily.
    /// </summary>
    public IEnumerable<PsiMiInteractor> ParseInteractorList(string filePath) {
        using Stream fs = File.OpenRead(filePath);
        using var reader = XmlReader.Create(fs);

        reader.MoveToContent();
        // The stream stays open between yields, so the caller must finish or dispose the
        // enumeration to release the file.
        while (reader.Read()) {
            // If there is no interactorList end tag, the document is read to its end.
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "interactorList") {
                break;
            }

            if (reader.NodeType != XmlNodeType.Element) {
                continue;
            }

            if (reader.Name != "interactor") {
                continue;
            }

            // ParseInteractor leaves the reader on the interactor end tag, so the next Read moves
            // past it and nothing inside that interactor reaches this loop again.
            yield return ParseInteractor(reader);
        }
    }

    public IEnumerable<PsiMiInteraction> ParseInteractionList(string filePath) {
        using Stream fs = File.OpenRead(filePath);
        using var reader = XmlReader.Create(fs);
        reader.MoveToContent();
        while (reader.Read()) {
            // Matches interaction start tags at any depth and reads to the end of the document;
            // each ParseIteraction call consumes its interaction up to the end tag, so the scan
            // resumes after it.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "interaction") {
                yield return ParseIteraction(reader);
            }
        }
    }

    private PsiMiInteraction ParseIteraction(XmlReader reader) {
        // Convert.ToInt32 returns 0 for a missing id attribute and throws FormatException for text
        // that is not an integer.
        var id = Convert.ToInt32(reader.GetAttribute("id"));
        var interaction = new PsiMiInteraction {
            Id = id
        };
        // The start tag's depth is kept so that names and xref are taken only from direct children
        // of the interaction.
        var depth = reader.Depth;

        while (reader.Read()) {
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "interaction") {
                break;
            }

            // A names or xref below the direct children, for example inside a child element the
            // switch does not handle and so does not consume, would otherwise overwrite the
            // interaction's own values. The other cases match at any depth that no handler has
            // consumed.
            if (reader.NodeType != XmlNodeType.Element
                || (reader.Depth != depth + 1 && (reader.Name == "names" || reader.Name == "xref"))) {
                continue;
            }

            switch (reader.Name) {
                case "names":
                    interaction.Names = ParseNames(reader);
                    break;
                case "xref":
                    interaction.CrossReference = ParseXref(reader);
                    break;
                case "experimentDescription":
                    // The collection is created on the first inline description, so it stays null
                    // when the interaction has none; ExperimentReferences follows the same rule.
                    interaction.ExperimentDescriptions ??= new Collection<PsiMiExperimentDescription>();
                    interaction.ExperimentDescriptions.Add(ParseExperimentDescription(reader));
                    break;
                case "experimentRef":
                    interaction.ExperimentReferences ??= new Collection<int>();
                    // Each experimentRef text becomes an int id; the ids keep document order.
                    interaction.ExperimentReferences.Add(Convert.ToInt32(ReadElementText(reader)));
                    break;
                case "participantList":
                    interaction.Participants = ParseParticipants(reader);
                    break;
                case "interactionType":
                    interaction.InteractionType = ParseNamesCrossReference(reader, "interactionType");
                    break;
                case "attributeList":
                    interaction.Attributes = ParseAttributes(reader);
                    break;
            }
        }

        return interaction;
    }

    /// <summary>
    /// Parses a names element. A self-closing names element has no end tag and yields an empty
    /// object.
    /// </summary>
    private PsiMiNames ParseNames(XmlReader reader) {
        // shortLabel and fullName keep the last value if repeated. Aliases is created on the first
        // alias, so it stays null when there are none, and aliases keep document order.
        return Parse<PsiMiNames>(reader, "names", (x, name, obj) => {
            switch (name) {
                case "shortLabel":
                    obj.ShortLabel = ReadElementText(x);
                    break;
                case "fullName":
                    obj.FullName = ReadElementText(x);
                    break;
                case "alias":
                    obj.Aliases ??= new Collection<PsiMiAlias>();
                    obj.Aliases.Add(ParseAlias(x));
                    break;
            }
        });
    }

    /// <summary>
    /// Attributes are read before the element's text because reading the text moves the reader
    /// to its end tag.
    /// </summary>
    private PsiMiAlias ParseAlias(XmlReader reader) {
        // GetAttribute returns null for a missing type or typeAc, so that property stays null.
        return new PsiMiAlias {
            Type = reader.GetAttribute("type"),
            TypeAccession = reader.GetAttribute("typeAc"),
            Value = ReadElementText(reader)
        };
    }

    private PsiMiCrossReference ParseXref(XmlReader reader) {
        // PrimaryReference keeps the last primaryRef if several appear; SecondaryReferences stays
        // null when there is no secondaryRef.
        return Parse<PsiMiCrossReference>(reader, "xref", (x, name, obj) => {
            switch (name) {
                case "primaryRef":
                    obj.PrimaryReference = CreateReference(x);
                    break;
                case "secondaryRef":
                    obj.SecondaryReferences ??= new Collection<PsiMiReference>();
                    obj.SecondaryReferences.Add(CreateReference(x));
                    break;
            }
        });
    }

    /// <summary>
    /// Only attributes are read and the reader is not moved, so anything inside a primaryRef or
    /// secondaryRef sits two levels below the xref and is skipped by the depth check in Parse.
    /// Every value stays a string, null when its attribute is absent.
    /// </summary>
    private PsiMiReference CreateReference(XmlReader x) {
        return new PsiMiReference {
            Id = x.GetAttribute("id"),
            Database = x.GetAttribute("db"),
            DatabaseAccession = x.GetAttribute("dbAc"),
            ReferenceType = x.GetAttribute("refType"),
            ReferenceTypeAccession = x.GetAttribute("refTypeAc"),
            Secondary = x.GetAttribute("secondary"),
            Version = x.GetAttribute("version")
        };
    }

    /// <summary>
    /// Shares both actions with ParseExperimentList, so an experimentDescription is read the same
    /// way inline in an interaction and inside an experimentList.
    /// </summary>
    private PsiMiExperimentDescription ParseExperimentDescription(XmlReader reader) {
        return Parse<PsiMiExperimentDescription>(
                reader,
                "experimentDescription",
                ExperimentDescriptionParseAction,
                ExperimentDescriptionAttributeAction
            );
    }

    /// <summary>
    /// experimentDescription elements are matched at any depth until the experimentList end tag. If
    /// the element the reader stands on is empty, the result is an empty list.
    /// </summary>
    private ICollection<PsiMiExperimentDescription> ParseExperimentList(XmlReader reader) {
        return ParseList<PsiMiExperimentDescription>(
                reader,
                "experimentList",
                "experimentDescription",
                ExperimentDescriptionParseAction,
                ExperimentDescriptionAttributeAction
            );
    }

    private void ExperimentDescriptionParseAction(XmlReader x, string name, PsiMiExperimentDescription obj) {
        switch (name) {
            case "names":
                obj.Names = ParseNames(x);
                break;
            case "bibref":
                obj.BibliographicReference = ParseBibliographicReference(x);
                break;
            case "xref":
                obj.CrossReference = ParseXref(x);
                break;
            case "hostOrganismList":
                // Host organisms use the same actions as a single organism, so each hostOrganism
                // also gets its ncbiTaxId and names.
                obj.HostOrganisms = ParseOrganisms(x, "hostOrganismList", "hostOrganism");
                break;
            case "interactionDetectionMethod":
                obj.InteractionDetectionMethod = ParseNamesCrossReference(x, "interactionDetectionMethod");
                break;
            case "participantIdentificationMethod":
                obj.ParticipantIdentificationMethod = ParseNamesCrossReference(x, "participantIdentificationMethod");
                break;
            case "attributeList":
                obj.Attributes = ParseAttributes(x);
                break;
        }
    }

    private void ExperimentDescriptionAttributeAction(XmlReader reader, PsiMiExperimentDescription obj) {
        // Runs on the start tag before any child is read; a missing id gives 0.
        obj.Id = Convert.ToInt32(reader.GetAttribute("id"));
    }

    private PsiMiBibliographicReference ParseBibliographicReference(XmlReader reader) {
        return Parse<PsiMiBibliographicReference>(reader, "bibref", (x, name, obj) => {
            switch (name) {
                case "xref":
                    obj.CrossReference = ParseXref(x);
                    break;
                case "attributeList":
                    obj.Attributes = ParseAttributes(x);
                    break;
            }
        });
    }

    /// <summary>
    /// Each participant holds either a nested interactor, parsed fully by ParseInteractor, or an
    /// interactorRef id. InteractorReference stays 0 when there is no interactorRef, and Interactor
    /// stays null when there is no nested interactor.
    /// </summary>
    private ICollection<PsiMiParticipant> ParseParticipants(XmlReader reader) {
        return ParseList<PsiMiParticipant>(
            reader,
            "participantList",
            "participant",
            (x, name, obj) => {
                switch (name) {
                    case "interactor":
                        obj.Interactor = ParseInteractor(x);
                        break;
                    case "interactorRef":
                        obj.InteractorReference = Convert.ToInt32(ReadElementText(x));
                        break;
                    case "biologicalRole":
                        obj.BiologicalRole = ParseNamesCrossReference(x, "biologicalRole");
                        break;
                    case "experimentalRoleList":
                        // experimentalRoleList becomes one names and xref pair per
                        // experimentalRole, in document order.
                        obj.ExperimentalRoles = ParseNamesCrossReferences(
                                x,
                                "experimentalRoleList",
                                "experimentalRole"
                            );
                        break;
                }
            },
            (x, obj) => {
                obj.Id = Convert.ToInt32(x.GetAttribute("id"));
            }
        );
    }

    /// <summary>
    /// The same method serves interactors in an interactorList and interactors nested in a
    /// participant; the id attribute is read on the start tag before any child.
    /// </summary>
    private PsiMiInteractor ParseInteractor(XmlReader reader) {
        return Parse<PsiMiInteractor>(
            reader,
            "interactor",
            (x, name, obj) => {
                switch (name) {
                    case "names":
                        obj.Names = ParseNames(x);
                        break;
                    case "xref":
                        obj.CrossReference = ParseXref(x);
                        break;
                    case "interactorType":
                        obj.InteractorType = ParseInteractorType(x);
                        break;
                    case "organism":
                        obj.Organism = ParseOrganism(x);
                        break;
                    case "sequence":
                        obj.Sequence = ReadElementText(x);
                        break;
                    case "attributeList":
                        obj.Attributes = ParseAttributes(x);
                        break;
                }
            },
            (x, obj) => {
                obj.Id = Convert.ToInt32(x.GetAttribute("id"));
            }
        );
    }

    private PsiMiInteractorType ParseInteractorType(XmlReader reader) {
        return Parse<PsiMiInteractorType>(reader, "interactorType", (x, name, obj) => {
            switch (name) {
                case "names":
                    obj.Names = ParseNames(x);
                    break;
                case "xref":
                    obj.CrossReference = ParseXref(x);
                    break;
            }
        });
    }

    private ICollection<PsiMiOrganism> ParseOrganisms(XmlReader reader, string parentNode, string childNode) {
        return ParseList<PsiMiOrganism>(reader, parentNode, childNode, OrganismParseAction, OrganismAttributeAction);
    }

    /// <summary>
    /// Shares its actions with ParseOrganisms, so a single organism and each hostOrganism fill the
    /// same fields.
    /// </summary>
    private PsiMiOrganism ParseOrganism(XmlReader reader) {
        return Parse<PsiMiOrganism>(reader, "organism", OrganismParseAction, OrganismAttributeAction);
    }

    private void OrganismParseAction(XmlReader reader, string name, PsiMiOrganism obj) {
        switch (name) {
            case "names":
                obj.Names = ParseNames(reader);
                break;
            case "cellType":
                obj.CellType = ParseNamesCrossReferenceAttribute(reader, "cellType");
                break;
            case "compartment":
                obj.Compartment = ParseNamesCrossReferenceAttribute(reader, "compartment");
                break;
            case "tissue":
                obj.Tissue = ParseNamesCrossReferenceAttribute(reader, "tissue");
                break;
        }
    }

    private void OrganismAttributeAction(XmlReader reader, PsiMiOrganism obj) {
        // A missing ncbiTaxId gives 0; a negative value such as -1 converts unchanged.
        obj.NcbiTaxonId = Convert.ToInt32(reader.GetAttribute("ncbiTaxId"));
    }

    private PsiMiNamesCrossReference ParseNamesCrossReference(XmlReader reader, string nodeName) {
        return Parse<PsiMiNamesCrossReference>(reader, nodeName, (x, name, obj) => {
            switch (name) {
                case "names":
                    obj.Names = ParseNames(x);
                    break;
                case "xref":
                    obj.CrossReference = ParseXref(x);
                    break;
            }
        });
    }

    private ICollection<PsiMiNamesCrossReference> ParseNamesCrossReferences(
        XmlReader reader,
        string parentNode,
        string childNode
    ) {
        return ParseList<PsiMiNamesCrossReference>(reader, parentNode, childNode, (x, name, obj) => {
            switch (name) {
                case "names":
                    obj.Names = ParseNames(x);
                    break;
                case "xref":
                    obj.CrossReference = ParseXref(x);
                    break;
            }
        });
    }

    private PsiMiNamesCrossReferenceAttributes ParseNamesCrossReferenceAttribute(XmlReader reader, string nodeName) {
        return Parse<PsiMiNamesCrossReferenceAttributes>(reader, nodeName, (x, name, obj) => {
            switch (name) {
                case "names":
                    obj.Names = ParseNames(x);
                    break;
                case "xref":
                    obj.CrossReference = ParseXref(x);
                    break;
                case "attributes":
                    obj.Attributes = ParseAttributes(x);
                    break;
            }
        });
    }

    private ICollection<PsiMiNamesCrossReferenceAttributes> ParseNamesCrossReferenceAttributes(
        XmlReader reader,
        string parentNode,
        string childNode
    ) {
        return ParseList<PsiMiNamesCrossReferenceAttributes>(reader, parentNode, childNode, (x, name, obj) => {
            switch (name) {
                case "names":
                    obj.Names = ParseNames(x);
                    break;
                case "xref":
                    obj.CrossReference = ParseXref(x);
                    break;
                case "attributes":
                    obj.Attributes = ParseAttributes(x);
                    break;
            }
        });
    }

    private ICollection<PsiMiAttribute> ParseAttributes(XmlReader reader) {
        // Returns an empty list, never null, for a self-closing or childless attributeList; an
        // attribute without a name attribute gets a null Name.
        var attributes = new List<PsiMiAttribute>();
        if (reader.IsEmptyElement) {
            return attributes;
        }

        while (reader.Read()) {
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "attributeList") {
                break;
            }

            // Reading the text leaves the reader on the attribute end tag, which the next Read
            // moves past.
            if (reader.Name == "attribute") {
                attributes.Add(new PsiMiAttribute {
                    Name = reader.GetAttribute("name"),
                    Value = ReadElementText(reader)
                });
            }
        }

        return attributes;
    }

    /// <summary>
    /// Generic element parser. processAttributes runs first while the reader is on the start tag.
    /// processChildren then gets each direct child start tag until the end tag named nodeName. An
    /// empty element such as &lt;x/&gt; has no end tag, so it is returned at once.
    /// </summary>
    private T Parse<T>(XmlReader reader, string nodeName, Action<XmlReader, string, T> processChildren, Action<XmlReader, T> processAttributes = null)
        where T : new() {
        // The new() constraint supplies the empty object that the actions then fill.
        var obj = new T();

        // Attributes are applied before the empty-element check, so a self-closing interactor with
        // id 5 still gets Id 5.
        processAttributes?.Invoke(reader, obj);

        if (reader.IsEmptyElement) {
            return obj;
        }

        // Example: with the interactor start tag at depth 2, its names child at depth 3 is passed
        // to the handler, while the shortLabel at depth 4 is consumed inside ParseNames and never
        // seen by this loop.
        var depth = reader.Depth;
        while (reader.Read()) {
            // The loop stops at the first end tag named nodeName and leaves the reader on it, so
            // the caller's next Read moves past this element.
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName) {
                break;
            }

            if (reader.NodeType != XmlNodeType.Element || reader.Depth != depth + 1) {
                continue;
            }

            // Handlers that parse a subtree consume it, so the loop resumes after that subtree.
            // Names not handled are skipped, and their descendants never reach the handler.
            processChildren(reader, reader.Name, obj);
        }

        return obj;
    }

    private ICollection<T> ParseList<T>(
        XmlReader reader,
        string nodeName,
        string childName,
        Action<XmlReader, string, T> processChildren,
        Action<XmlReader, T> processAttributes = null
    )
        where T : new() {
        // Unlike Parse, children are matched by name at any depth, not only as direct children.
        // Each match is parsed up to its own end tag, so the scan resumes after it. An empty list
        // element gives an empty list, not null.
        var list = new List<T>();
        if (reader.IsEmptyElement) {
            return list;
        }

        while (reader.Read()) {
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName) {
                break;
            }

            if (reader.NodeType != XmlNodeType.Element || reader.Name != childName) {
                continue;
            }

            list.Add(Parse(reader, childName, processChildren, processAttributes));
        }

        return list;
    }
}
