using System;
using System.Globalization;
using BrimerelFisher.CommonCore.Data;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// The formula parser parses chemical formulas.
    /// </summary>
    public class FormulaParser
    {
        /// <summary>
        /// The largest value that is allowed for the term count in a formula.
        /// </summary>
        private const int MaxRepeatCount = 50000;    // Allow for countof carbons in high mass poly

        /// <summary>
        /// When parsing a chemical formula, the maximum number of parseable elements.
        /// </summary>
        private const int MaxElementCount = 100000;

        /// <summary>
        /// The abundance data instance to use
        /// </summary>
        private readonly IElementTable _abundanceData;

        /// <summary>
        /// The root element.
        /// </summary>
        private ElementList _rootElement;

        /// <summary>
        /// Gets the root element.
        /// </summary>
        internal ElementList RootElement
        {
            get { return _rootElement; }
        }

        /// <summary>
        /// Initializes a new instance of the FormulaParser class.
        /// </summary>
        /// <param name="table">
        /// The abundance table instance to use
        /// </param>
        public FormulaParser(IElementTable table)
        {
            _abundanceData = table;
        }

        /// <summary>
        /// Determines if the string at index i is a subscript character
        /// </summary>
        /// <param name="ch">
        /// The ch.
        /// </param>
        /// <returns>
        /// True if the string at index i is a subscript character
        /// </returns>
        internal static bool IsSubScript(char ch)
        {
            return ch >= 0x2080 && ch <= 0x2089;

        }

        /// <summary>
        /// The sub script to number.
        /// </summary>
        /// <param name="ch">
        /// The ch.
        /// </param>
        /// <returns>
        /// The conversion result
        /// </returns>
        private static int SubScriptToNumber(char ch)
        {
            switch (ch)
            {
                case (char)0x2080:
                    return 0;

                case (char)0x2081:
                    return 1;

                case (char)0x2082:
                    return 2;

                case (char)0x2083:
                    return 3;

                case (char)0x2084:
                    return 4;

                case (char)0x2085:
                    return 5;

                case (char)0x2086:
                    return 6;

                case (char)0x2087:
                    return 7;

                case (char)0x2088:
                    return 8;

                case (char)0x2089:
                    return 9;
            }

            return 0;
        }

        /// <summary>
        /// Determines if the character at the index i is a superscript character
        /// </summary>
        /// <param name="character">
        /// The ch.
        /// </param>
        /// <returns>
        /// True if the character at the index i is a superscript character
        /// </returns>
        internal static bool IsSuperScript(char character)
        {
            return character == 0x2070 ||
                   character == 0x00b9 ||
                   character == 0x00b2 ||
                   character == 0x00b3 ||
                   character >= 0x2074 && character <= 0x2079;

        }

        /// <summary>
        /// The super script to number.
        /// </summary>
        /// <param name="ch">
        /// The ch.
        /// </param>
        /// <returns>
        /// The conversion result
        /// </returns>
        private static int SuperScriptToNumber(char ch)
        {
            switch (ch)
            {
                case (char)0x2070:
                    return 0;
                case (char)0x00b9:
                    return 1;
                case (char)0x00b2:
                    return 2;
                case (char)0x00b3:
                    return 3;
                case (char)0x2074:
                    return 4;
                case (char)0x2075:
                    return 5;
                case (char)0x2076:
                    return 6;
                case (char)0x2077:
                    return 7;
                case (char)0x2078:
                    return 8;
                case (char)0x2079:
                    return 9;
            }

            return 0;
        }

        /// <summary>
        /// Parse a formula string
        /// </summary>
        /// <param name="input">
        /// The chemical formula to develop into an element list.
        /// </param>
        /// <returns>
        /// The resulting element list or null
        /// </returns>
        public ElementList DevelopElementStructuresFromString(string input)
        {
            // Delegates with no adduct and zero charges, so ParseAdducts adds nothing and any
            // earlier list is cleared first.
            return this.DevelopElementStructuresFromString(input, String.Empty, 0, 0, false);
        }

        /// <summary>
        /// Parse a formula string
        /// </summary>
        /// <param name="input">
        /// The chemical formula to develop into an element list.
        /// </param>
        /// <param name="adduct">chemical formula of the adduct element</param>
        /// <param name="numberOfAdducts">number of adducts</param> 
        /// <param name="adductLimit">number of adducts to use the adduct element</param> 
        /// <param name="savePreviousElements">if true, do not delete previously scanned formula elements </param>
        /// <returns>
        /// The resulting element list or null
        /// </returns>
        public ElementList DevelopElementStructuresFromString(string input, string adduct, int numberOfAdducts,
                                                 int adductLimit, bool savePreviousElements)
        {
            if (input == null) throw new ArgumentNullException("input");

            // With savePreviousElements true, new terms are merged into the list left by an
            // earlier call, so counts for the same element add up.
            if (savePreviousElements == false)
            {
                DeleteList();
            }
            string workingInput = input.Trim();
            // elementNames is sized to the whole trimmed input, because one term's letters can
            // never be longer than the input.
            int length = workingInput.Length;
            char[] elementNames = new char[length];
            int previouslyParsed = 0;

            // Each pass parses one term, either an element run such as "CH3" or a bracketed group,
            // and then moves previouslyParsed past it.
            while (length != 0)
            {
                // A fresh ParseState for each term, so isotope numbers and quantities never carry
                // over from one term into the next.
                ParseState state = new ParseState(this);
                if (state.ParseCharacters(length, workingInput, previouslyParsed, elementNames) == false)
                {
                    DeleteList();
                    return null;
                }

                previouslyParsed += state.TotalParsed;
                length = workingInput.Length - previouslyParsed;

                // Skips the spaces between terms; length and previouslyParsed move together so
                // that length stays the count of unread characters.
                for (; length > 0 && workingInput[previouslyParsed] == ' '; length--, previouslyParsed++)
                {
                }

                // A bracketed group has already been merged into the list inside RecurseFormula,
                // so only plain element terms are added here.
                if (state.Recursed == false)
                {
                    int quantity = state.Quantity;
                    int count = quantity;

                    // A zero quantity such as "C0" is skipped without error. A count above
                    // MaxElementCount fails the whole parse. A negative count from "C-2" passes
                    // this check.
                    if (quantity == 0 || count > MaxElementCount)
                    {
                        // count is zero only when quantity is zero, so this branch is reached only
                        // when the count is too large.
                        if (count != 0)
                        {
                            DeleteList();
                            return null;
                        }
                        continue;
                    }

                    // A single letter is looked up directly; longer runs such as "CH" are split at
                    // capital letters first.
                    if (state.ElementNameLength == 1)
                    {
                        if (AddElementToList(state.IsotopeNumber, elementNames[0], count) == false)
                        {
                            DeleteList();
                            return null;
                        }
                    }
                    else if (state.ElementNameLength != 0)
                    {
                        if (AddMultiCharacterElements(elementNames, state.ElementNameLength, state.IsotopeNumber,
                                                      count) == false)
                        {
                            DeleteList();
                            return null;
                        }
                    }
                }
            }

            // Adducts are merged only after the whole formula is parsed, because
            // MergeElementWithLinkedList adjusts elements that already exist in the list.
            if (this.ParseAdducts(adduct, numberOfAdducts, adductLimit) == false)
            {
                DeleteList();
                return null;
            }

            return _rootElement;
        }

        /// <summary>
        /// The add multi character elements.
        /// </summary>
        /// <param name="elementNames">
        /// The element names.
        /// </param>
        /// <param name="elementNameLength">
        /// The element name length.
        /// </param>
        /// <param name="isotopeNumber">
        /// The isotope number.
        /// </param>
        /// <param name="quantity">
        /// The quantity.
        /// </param>
        /// <returns>
        /// True if the multiple characters are converted to elements
        /// </returns>
        private bool AddMultiCharacterElements(char[] elementNames, int elementNameLength, int isotopeNumber,
                                               int quantity)
        {
            // letters[k] receives the length of the k-th capitalised name. For example "CHO" gives
            // {1,1,1} and "NaCl" gives {2,2}.
            int[] letters = new int[elementNameLength];
            int numberOfElementsFound = ParseMixedCase(elementNames, elementNameLength, letters);
            // Zero means there were no capitals, or there was lowercase text before the first
            // capital; either way it is a parse failure.
            if (numberOfElementsFound == 0)
            {
                return false;
            }

            return SeparateElements(elementNames, isotopeNumber, quantity, letters, numberOfElementsFound);
        }

        /// <summary>
        /// The separate elements.
        /// </summary>
        /// <param name="elementNames">
        /// The element names.
        /// </param>
        /// <param name="isotopeNumber">
        /// The isotope number.
        /// </param>
        /// <param name="quantity">
        /// The quantity.
        /// </param>
        /// <param name="letters">
        /// The letters.
        /// </param>
        /// <param name="numberOfElementsFound">
        /// The number of elements found.
        /// </param>
        /// <returns>
        /// True if the input has been parsed to the end
        /// </returns>
        private bool SeparateElements(char[] elementNames, int isotopeNumber, int quantity, int[] letters,
                                      int numberOfElementsFound)
        {
            int index = 0;
            for (int i = 0; i < numberOfElementsFound; i++)
            {
                //  this allows for the indefinite repeat as the  (xxx)n element
                int count = (i == numberOfElementsFound - 1) ? quantity : 1;
                int number = letters[i];
                if (AddElementToList(isotopeNumber, new string(elementNames, index, number), count) == false)
                {
                    return false;
                }

                index += number;
                // An isotope prefix such as [13] applies only to the first name of the run; the
                // names after it use natural abundance.
                isotopeNumber = 0;
            }
            return true;
        }

        /// <summary>
        /// The recurse formula.
        /// </summary>
        /// <param name="workingInput">The working input.</param>
        /// <param name="parsed">The parsed.</param>
        /// <param name="stringIndex">Index of the string.</param>
        /// <param name="state">The state of the parser</param>
        /// <returns>
        /// True if the formula could not be parsed
        /// </returns>
        private bool RecurseFormula(string workingInput, ref int parsed, int stringIndex, ParseState state)
        {
            bool returnValue;
            // Needs at least one character after '(', otherwise the group cannot be closed.
            if (workingInput.Length > stringIndex + 1)
            {
                string wantFirst = workingInput.Substring(stringIndex + 1);
                int length = wantFirst.Length;
                int parenthesis = 1;
                int i;
                // Counts nesting depth. The loop stops just past the ')' that matches the opening
                // '(' at stringIndex.
                for (i = 0; i < length && parenthesis > 0; i++)
                {
                    char c = wantFirst[i];
                    if (c == '(')
                    {
                        // Open Parentheses
                        parenthesis++;
                    }
                    else if (c == ')')
                    {
                        // Closed Parentheses
                        parenthesis--;
                    }
                }
                if (parenthesis == 0)
                {
                    // Alllow for an expected trailing character
                    i--;
                }
                else
                {
                    return true;
                }

                string parensContains = wantFirst.Substring(0, i);
                state.RecurseLength = parensContains.Length;
                returnValue = false;
                if (state.RecurseLength > 0)
                {
                    // parensContains may not be empty
                    int repeatNumber = 1;
                    // The group is parsed by a separate parser, so its list does not disturb this
                    // parser's _rootElement; it is then folded in by AddList.
                    FormulaParser formulaParser = new FormulaParser(_abundanceData);
                    ElementList developed =
                        formulaParser.DevelopElementStructuresFromString(parensContains);
                    if (developed != null)
                    {
                        // There are characters after ')', so they may hold a repeat count such as
                        // the 2 in "(SO4)2".
                        if (length > state.RecurseLength + 1)
                        {
                            // Allow for the term repeat
                            int cursor = 0;
                            // This starts just after ')'. The offset relies on stringIndex being
                            // the absolute index of '('.
                            string subP = workingInput.Substring(workingInput.Length - (length - state.RecurseLength - 1));

                            // While there is a number or sub script character
                            while (cursor < subP.Length)
                            {
                                if (char.IsDigit(subP[cursor]) == true)
                                {
                                    if (cursor != 0)
                                    {
                                        // Digits accumulate as decimal. For "(CH2)12" the repeat
                                        // becomes 1*10+2 = 12. The check against MaxRepeatCount
                                        // runs on each digit, so large input cannot overflow.
                                        if ((repeatNumber = repeatNumber * 10 + subP[cursor] - '0') > MaxRepeatCount)
                                        {
                                            // Too many no matter how you cut it.
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        // The first digit replaces the default repeat of 1 rather
                                        // than being appended to it.
                                        repeatNumber = subP[cursor] - '0';
                                    }
                                    cursor++;
                                }
                                else if (IsSubScript(subP[cursor]) == true)
                                {
                                    if (cursor != 0)
                                    {
                                        if ((repeatNumber = repeatNumber * 10 + SubScriptToNumber(subP[cursor])) > MaxRepeatCount)
                                        {
                                            // Still too many no matter how you cut it.
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        repeatNumber = SubScriptToNumber(subP[cursor]);
                                    }
                                    cursor++;
                                }
                                else
                                {
                                    // no More
                                    break;
                                }
                            }
                            // The repeat digits are counted into RecurseLength, so the caller
                            // skips past them.
                            state.RecurseLength += cursor;
                        }

                        // have to add them to the existing element counts
                        AddList(developed, repeatNumber);
                        // Moves the caller's cursor past the group contents, the ')' and any
                        // repeat digits.
                        parsed += state.RecurseLength + 1;    // recurseLength + length of (
                    }
                    else
                    {
                        returnValue = true;
                    }
                }
                else
                {
                    returnValue = true;
                }
            }
            else
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Parses the adducts.
        /// </summary>
        /// <param name="adductFormula">The formula of the adduct element</param>
        /// <param name="charges">The number of charges</param>
        /// <param name="adductLimit">The limit on which we use (adductFormula)Charges version of the adduct</param>
        /// <returns>
        /// True if the parse succeeded
        /// </returns>
        internal bool ParseAdducts(string adductFormula, int charges, int adductLimit)
        {
            bool returnvalue = true;

            // Zero charges or an empty adduct leaves the list unchanged and reports success.
            if ((charges != 0) && (adductFormula.Length != 0))
            {
                if (charges > 0)
                {
                    for (int i = 1; i <= charges; i++)
                    {
                        // Parse up to chargeLimit of the intended adduct if adductLimit is positive
                        if (i <= adductLimit)
                        {
                            returnvalue = this.MergeFormulaWithElementList(adductFormula, 1, false);
                        }
                        else
                        {
                            returnvalue = this.MergeFormulaWithElementList("H", 1, false);
                        }


                        if (returnvalue == false)
                        {
                            break;
                        }
                    }

                }
                else if (charges < 0)
                {
                    // Parse up to chargeLimit of the negatve of intended adduct if adductLimit is positive
                    for (int i = -1; i >= charges; i--)
                    {
                        if (i >= -adductLimit)
                        {
                            // In negative mode an "H" adduct means a proton is removed, so it is
                            // merged with -1. Any other adduct is added once per charge.
                            if (adductFormula == "H")
                            {
                                returnvalue = this.MergeFormulaWithElementList("H", -1, false);
                            }
                            else
                            {
                                returnvalue = this.MergeFormulaWithElementList(adductFormula, 1, false);
                            }
                        }
                        else
                        {
                            returnvalue = this.MergeFormulaWithElementList("H", -1, false);
                        }

                        if (returnvalue == false)
                        {
                            break;
                        }
                    }
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// The add element to list.
        /// </summary>
        /// <param name="elementToAdd">
        /// The element to add.
        /// </param>
        private void AddElementToList(ElementList elementToAdd)
        {
            // An index outside the symbol table is ignored without any error.
            if (elementToAdd._index > -1 && elementToAdd._index < _abundanceData.ChemicalSymbol.Length)
            {
                // The node is copied, so the caller's ElementList is never linked into this list.
                ElementList newElement = new ElementList(elementToAdd);
                ElementList element = _rootElement;
                ElementList last = null;
                while (element != null)
                {
                    last = element;
                    element = element.Next;
                }

                if (last == null)
                {
                    _rootElement = newElement;
                }
                else
                {
                    last.Next = newElement;
                }

                // A copied node may carry a Next link from its source; clearing it keeps the list
                // ending at this node.
                newElement.Next = null;
                newElement.GenerateIsotopeAbundances();
            }
        }

        /// <summary>
        /// Add an element to the internal data structure.
        /// </summary>
        /// <param name="massNumber">The isoptope mass number</param>
        /// <param name="element">The element symbol.</param>
        /// <param name="quantity">The quantity of the element.</param>
        /// <returns>
        /// The element has been added.
        /// </returns>
        private bool AddElementToList(int massNumber, string element, int quantity)
        {
            bool returnValue;

            // A nonzero mass number selects one isotope; zero means the element with natural
            // abundance.
            if (massNumber != 0)
            {
                returnValue = this.AddIsotopeToList(element, massNumber, quantity);
            }
            else
            {
                int index = _abundanceData.FindElement(element);
                if (index > -1)
                {
                    ElementList elementToAdd = new ElementList(_abundanceData, index, quantity);
                    this.AddList(elementToAdd, 1);
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The add element to list.
        /// </summary>
        /// <param name="massNumber">
        /// The isotope mass number.
        /// </param>
        /// <param name="element">
        /// The element symbol.
        /// </param>
        /// <param name="quantity">
        /// The quantity of the element.
        /// </param>
        /// <returns>
        /// True if the element has been added.
        /// </returns>
        private bool AddElementToList(int massNumber, char element, int quantity)
        {
            bool returnValue;

            if (massNumber != 0)
            {
                returnValue = this.AddIsotopeToList(element, massNumber, quantity);
            }
            else
            {
                int index = _abundanceData.FindElement(element);
                if (index > -1)
                {
                    ElementList elementToAdd = new ElementList(_abundanceData, index, quantity);
                    this.AddList(elementToAdd, 1);
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Add an isotope to the internal data structure.
        /// </summary>
        /// <param name="isotope">The element symbol that represents the isotope to add.
        /// </param>
        /// <param name="massNumber">The Mass Number of the isotope.</param>
        /// <param name="quantity">The quantity of the isotope to add.</param>
        /// <returns>
        /// True if the isotope was correctly added.
        /// </returns>
        private bool AddIsotopeToList(string isotope, int massNumber, int quantity)
        {
            bool returnValue = false;

            ElementList e = new ElementList(_abundanceData);
            int index = _abundanceData.FindElement(isotope);
            if (index > -1)
            {
                returnValue = e.CreateIsotopeOfElement(_abundanceData, index, massNumber);
            }

            // A zero quantity still reports success but adds nothing to the list.
            if (returnValue && quantity != 0)
            {
                e.Initialize(quantity, true);
                AddList(e, 1);
            }
            return returnValue;
        }

        /// <summary>
        /// Add an isotope to the list.
        /// </summary>
        /// <param name="isotope">The element.</param>
        /// <param name="massNumber">The atomic mass number.</param>
        /// <param name="quantity">The quantity of the isotope to add.</param>
        /// <returns>
        /// True if the isotope was correctly added.
        /// </returns>
        private bool AddIsotopeToList(char isotope, int massNumber, int quantity)
        {
            bool returnValue = false;

            ElementList e = new ElementList(_abundanceData);
            int index = _abundanceData.FindElement(isotope);
            if (index > -1)
            {
                returnValue = e.CreateIsotopeOfElement(_abundanceData, index, massNumber);
            }
            if (returnValue && quantity != 0)
            {
                e.Initialize(quantity, true);
                AddList(e, 1);
            }

            return returnValue;
        }

        /// <summary>
        /// Merge a parsed ion with the current molecule element list.
        /// </summary>
        /// <param name="ion">The ion to merge.</param>
        /// <param name="multiplier">The multiplicity of the system.</param>
        /// <param name="append">if false, append ionize element to the existing one</param>
        /// <returns>
        /// True if the merge was successful.
        /// </returns>
        internal bool MergeFormulaWithElementList(string ion, int multiplier, bool append)
        {
            // Consumes one element token per pass. A token is a capital letter, an optional
            // letter, and an optional count, as in "Na2".
            while (ion.Length != 0)
            {
                int length = ion.Length;

                // we know at least the first character will be a capital letter.
                string characters = ion.Substring(1);
                int lengthOfCharacters = 0;

                for (; lengthOfCharacters < characters.Length; lengthOfCharacters++)
                {
                    if (char.IsUpper(characters[lengthOfCharacters]) == true)
                    {
                        break;
                    }
                }

                characters = ion.Substring(0, lengthOfCharacters + 1);

                char firstCharacter = characters[0];
                int quantity;
                char secondCharacter;

                if (characters.Length == 1)
                {
                    quantity = 1;
                    secondCharacter = '\0';
                }
                else
                {
                    int subLength;
                    if (char.IsLetter(characters[1]) == true)
                    {
                        subLength = 2;
                        secondCharacter = characters[1];
                    }
                    else
                    {
                        secondCharacter = '\0';
                        subLength = 1;
                    }

                    // A missing, invalid or zero count is treated as 1, so "H0" merges one H.
                    if (!int.TryParse(characters.Substring(subLength), NumberStyles.Integer,
                                      CultureInfo.InvariantCulture, out quantity) || quantity == 0)
                    {
                        quantity = 1;
                    }
                }

                if (MergeElementWithLinkedList(firstCharacter, secondCharacter, quantity * multiplier, append) == false)
                {
                    return false;
                }

                // Removes the token just consumed. The remaining length is length - 1 -
                // lengthOfCharacters.
                ion = ion.Substring(ion.Length - (length - 1 - lengthOfCharacters));
            }
            return true;
        }

        /// <summary>
        /// Merges the element with linked list.
        /// </summary>
        /// <param name="firstCharacter">The first character scanned.</param>
        /// <param name="secondCharacter">The second character scanned.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="appendOnly">if false, add ionized element to the existing one</param>
        /// <returns>True if the element was paired to the proposed list</returns>
        private bool MergeElementWithLinkedList(char firstCharacter, char secondCharacter, int quantity,
                                                bool appendOnly)
        {
            bool returnValue = false;
            int index = _abundanceData.FindElement(firstCharacter, secondCharacter);
            if (index >= 0)
            {
                returnValue = true;
                ElementList single = new ElementList(_abundanceData, index, quantity);
                bool found = false;
                ElementList check = _rootElement;
                while (check != null)
                {
                    // An element counts as matching only when the index is the same and the
                    // average mass is within 0.1. This keeps an isotope-specific entry separate
                    // from the natural element.
                    if (check._index == single._index &&
                        Math.Abs(check.AverageAtomicMass - single.AverageAtomicMass) < 0.1)
                    {
                        found = true;
                        break;
                    }

                    check = check.Next;
                }

                if (found && !appendOnly)
                {
                    // A removal is applied only if it leaves a positive count. For example, H5
                    // with -1 becomes H4, but H1 with -1 is left unchanged.
                    if (quantity < 0 && -quantity < check.Quantity)
                    {
                        check.Quantity += quantity;
                    }
                    else if (quantity > 0 && check.Quantity > 0)
                    {
                        check.Quantity += quantity;
                    }
                }
                else
                {
                    // A negative quantity for an element that is not in the list is dropped;
                    // nothing is added.
                    if (quantity > 0)
                    {
                        AddElementToList(single);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Add a linked list to the internal data structure.
        /// </summary>
        /// <param name="toAdd">The element list structure to add.</param>
        /// <param name="multiplier">The multiplier of the system. Ions have multipliers.</param>
        internal void AddList(ElementList toAdd, int multiplier)
        {
            // toAdd is consumed. Its unmatched nodes are relinked into this list and their
            // quantities are scaled, so the caller must not reuse toAdd.
            ElementList source = toAdd;
            while (source != null)
            {
                // Next is saved before the node may be relinked; once relinked, its Next is reset
                // to null.
                ElementList next = source.Next;
                bool found = false;
                ElementList element = _rootElement;
                ElementList last = null;
                while (element != null)
                {
                    last = element;
                    if (element.Same(source))
                    {
                        found = true;
                        break;
                    }

                    element = element.Next;
                }

                if (found)
                {
                    element.Quantity += source.Quantity * multiplier;
                }
                else
                {
                    source.Quantity *= multiplier;
                    source.Next = null;
                    if (last == null)
                    {
                        _rootElement = source;
                    }
                    else
                    {
                        last.Next = source;
                    }
                }

                source = next;
            }
        }

        /// <summary>
        /// Delete the element list.
        /// </summary>
        internal void DeleteList()
        {
            _rootElement = null;
        }

        /// <summary>
        /// Separates mixed case characters into numbers of characters.
        /// </summary>
        /// <param name="elementChars">The characters.</param>
        /// <param name="elementNameLength">Length of element name.</param>
        /// <param name="letters">The number of letters.</param>
        /// <returns>
        /// The number of elements in the parsed element name, this could be a mix of merged names and
        /// those having the target quantity.
        /// </returns>
        private int ParseMixedCase(char[] elementChars, int elementNameLength, int[] letters)
        {
            // Only ASCII capitals start a new name. '*' and lowercase letters extend the current
            // name.
            int returnValue = 0;
            int index = -1;

            for (int i = 0; i < elementNameLength; i++)
            {
                char c = elementChars[i];
                if (c >= 'A' && c <= 'Z')
                {
                    if (index >= 0)
                    {
                        letters[returnValue - 1] = (i - index);
                    }
                    else
                    {
                        if (i > 0)
                        {
                            // There is leading garbage
                            return 0;
                        }
                    }

                    index = i;
                    returnValue++;
                }
            }

            if (index >= 0)
            {
                letters[returnValue - 1] = (elementNameLength - index);
            }

            return returnValue;
        }

        /// <summary>
        /// FormulaPaser State
        /// </summary>
        private class ParseState
        {
            private readonly FormulaParser _owner;

            public ParseState(FormulaParser formulaParser)
            {
                _owner = formulaParser;
            }

            /// <summary>
            /// An explicit quantity was seen
            /// </summary>
            /// <param name="toBeParsed">
            /// The to be parsed.
            /// </param>
            /// <param name="workingInput">
            /// The working input.
            /// </param>
            /// <param name="previouslyParsed">
            /// The previously parsed.
            /// </param>
            /// <param name="elementNames">
            /// The element names.
            /// </param>
            /// <returns>
            /// The formula is parseable
            /// </returns>
            public bool ParseCharacters(int toBeParsed, string workingInput, int previouslyParsed, char[] elementNames)
            {

                for (int cursor = 0; cursor < toBeParsed; cursor++)
                {
                    char c = workingInput[cursor + previouslyParsed];
                    // Digits end the term, so a count always closes an element run. For "CH3" the
                    // value 3 goes to FinalQuantity and parsing of this term stops.
                    if (c <= '9' && c >= '0')
                    {
                        if (HasElementName)
                        {
                            HasSpecifiedQuantity = true;
                            int mult = c - '0';
                            CharactersAccepted++;

                            while ((++cursor) < toBeParsed && ((c = workingInput[cursor + previouslyParsed]) <= '9' && c >= '0'))
                            {
                                mult = mult * 10 + c - '0';
                                CharactersAccepted++;
                            }
                            FinalQuantity = mult;
                            return true;
                        }

                        // Number precedes a character.
                        return false;
                    }

                    if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z')
                    {
                        HasElementName = true;
                        elementNames[ElementNameLength++] = c;
                    }
                    else if (c == ' ')
                    {
                        // A space ends the term unless only an isotope tag such as "[13] " came
                        // before it.
                        return HasElementName || this.IsotopeNumber == 0;
                    }
                    else if (c == '[')
                    {
                        // A '[' after letters begins the next term, so this term stops here
                        // without consuming it.
                        if (HasElementName)
                        {
                            return true;
                        }
                        CharactersAccepted++;   // for  [
                        // A mass number must start with 1 through 9; "[0]" and "[]" are rejected.
                        if (++cursor < toBeParsed && ((c = workingInput[cursor + previouslyParsed]) <= '9' && c >= '1'))
                        {
                            int mass = c - '0';
                            CharactersAccepted++;
                            while ((++cursor) < toBeParsed && ((c = workingInput[cursor + previouslyParsed]) <= '9' && c >= '0'))
                            {
                                mass = mass * 10 + c - '0';
                                CharactersAccepted++;
                            }

                            this.IsotopeNumber = mass;
                            // A closing ']' is required; "[13C" without it fails.
                            if (c == ']')
                            {
                                CharactersAccepted++;
                                continue;
                            }
                        }

                        // bad [ X form
                        return false;
                    }
                    else if (c == '(')
                    {
                        // Forbid ([Be]H)2(SO4)2([Be]H)2
                        // as an example of a nested ( pair
                        if (!(cursor == 0))
                        {
                            return true;
                        }

                        if (this._owner.RecurseFormula(workingInput, ref cursor, cursor + previouslyParsed, this))
                        {
                            return false;
                        }

                        Recursed = true;
                        // The '(' and ')' are not included in CharactersAccepted, so they are
                        // counted here for TotalParsed.
                        RecurseLength += 2;  // For ( and ) characters
                        break;
                    }
                    else if (c == '*')
                    {
                        if (!HasElementName)
                        {
                            return false;   // '*' shows up first
                        }

                        elementNames[ElementNameLength++] = c;
                    }
                    else if (c == '-')
                    {
                        // A '-' quantity such as "H-2" must follow a name and must not follow
                        // another quantity; the result is a negative count.
                        if (!HasElementName || HasSpecifiedQuantity)
                        {
                            return false;
                        }
                        CharactersAccepted++;
                        if (++cursor >= toBeParsed)
                        {
                            return false;
                        }

                        c = workingInput[cursor + previouslyParsed];
                        if (c < '0' || c > '9')
                        {
                            return false;
                        }

                        this.HasSpecifiedQuantity = true;
                        int quantity = c - '0';
                        CharactersAccepted++;
                        while ((++cursor) < toBeParsed && ((c = workingInput[cursor + previouslyParsed]) <= '9' && c >= '0'))
                        {
                            quantity = quantity * 10 + c - '0';
                            CharactersAccepted++;
                        }

                        FinalQuantity = -quantity;
                        break;
                    } else if (FormulaParser.IsSuperScript(c))
                    {
                        // A superscript after letters starts the next term's isotope, as in
                        // "C¹³C".
                        if (HasElementName)
                        {
                            return true;
                        }

                        int mass = FormulaParser.SuperScriptToNumber(c);

                        // The look-ahead uses cursor+1, so the first superscript digit is counted
                        // by the shared increment at the loop end.
                        while (cursor + 1 < toBeParsed && FormulaParser.IsSuperScript(c = workingInput[cursor + 1 + previouslyParsed]))
                        {
                            CharactersAccepted++;
                            cursor++;

                            mass = mass * 10 + FormulaParser.SuperScriptToNumber(c);
                        }
                        this.IsotopeNumber = mass;
                    } else if (FormulaParser.IsSubScript(c))
                    {
                        if (HasElementName)
                        {
                            this.HasSpecifiedQuantity = true;
                            int quantity = FormulaParser.SubScriptToNumber(c);
                            CharactersAccepted++;
                            while ((++cursor) < toBeParsed && FormulaParser.IsSubScript(c = workingInput[cursor + previouslyParsed]))
                            {
                                quantity = quantity * 10 + FormulaParser.SubScriptToNumber(c);
                                CharactersAccepted++;
                            }

                            FinalQuantity = quantity;
                            break;
                        }

                        return false;
                    }
                    else
                    {
                        // no idea
                        return false;
                    }

                    // Incrementing the element scanning index so that we accept the characters we successfully
                    // parsed, index is incremented here returns true 
                    CharactersAccepted++;
                }

                return true;
            }

            /// <summary>
            /// Gets TotalParsed
            /// </summary>
            public int TotalParsed
            {
                // Recursion lengths cover the group characters, which CharactersAccepted does not
                // count.
                get { return CharactersAccepted + RecurseLength; }
            }

            /// <summary>
            /// Gets the quantity of the element
            /// </summary>
            public int Quantity
            {
                get
                {
                    // A term with no count means one atom.
                    if (HasSpecifiedQuantity == false)
                    {
                        return 1;
                    }

                    return FinalQuantity;
                }
            }

            /// <summary>
            /// Gets a value indicating whether HasSpecifiedQuantity
            /// </summary>
            private bool HasSpecifiedQuantity { get; set; }

            /// <summary>
            /// Gets the ElementNameLength
            /// </summary>
            public int ElementNameLength { get; private set; }

            /// <summary>
            /// Gets the IsotopeNumber
            /// </summary>
            public int IsotopeNumber { get; private set; }

            /// <summary>
            /// Gets a value indicating whether HasElementName
            /// </summary>
            private bool HasElementName { get; set; }

            /// <summary>
            /// Gets FinalQuantity
            /// </summary>
            private int FinalQuantity { get; set; }

            /// <summary>
            /// Allow there to be a RecurseLength
            /// </summary>
            public int RecurseLength { get; set; }

            /// <summary>
            /// Gets the CharactersAccepted
            /// </summary>
            private int CharactersAccepted { get; set; }

            /// <summary>
            /// Gets a value indicating whether there was a Recursion
            /// </summary>
            public bool Recursed { get; private set; }
        }
    }
}
