using System;
using System.Collections.Generic;
namespace BrimerelFisher.CommonCore.Element 
{
    /// <summary>
    /// Builds an element list from a peptide string, such as "GlyAla3(CH2)2K", by merging residue
    /// formulas into one shared FormulaParser. Any failure clears that list, so callers never see a
    /// partial composition.
    /// </summary>
    internal class AminoAcidParser : IPeptideParser 
    {
        public AminoAcidParser(IElementTable table)
        {
            _abundanceData = table;
            // The order here must match IndexFromOneCharToAaFormula position by position. Adding
            // or moving a letter without updating that table maps it to the wrong residue.
            _firstChars = "ACDEFGHIKLMNOPQRSTVWY";
            _formulaParser = new FormulaParser(_abundanceData);
        }
        
        /// <summary>
        /// One-letter names go through _firstChars. Any longer name must be an exact,
        /// case-sensitive key in ThreeCharacterLookup, so a two-letter name always fails.
        /// </summary>
        private bool MergeAAwithList(string name, int quantity)
        {
            // returns True if successful, False if unsuccessful
            if (quantity <= 0) 
            {
                // A zero count, as in "A0", is rejected rather than adding nothing.
                return false;
            }
            var size = name.Length;
            var formulaIndex = -1;
            if (size == 1) 
            {
                var idx = ElementTableBase.IndexOf(_firstChars, name[0]);
		        if (idx > -1) 
                { 
		            formulaIndex = IndexFromOneCharToAaFormula[idx];
		        }
	        }
	        else
            {
                
                if (ThreeCharacterLookup.TryGetValue(name,  out var index)) {
                    formulaIndex = index;
                }                
            }
            // Residue formulas are added without water. Water for the chain is added once in
            // ParsePeptide.
            return formulaIndex > -1 && _formulaParser.MergeFormulaWithElementList(Residue[formulaIndex], quantity, false);
        }

        private bool MergeFormulaWithElementList(string formula, int quantity)
        {
            return _formulaParser.MergeFormulaWithElementList(formula, quantity, false);
        }

        private bool AddAminoAcid(string aminoAcid, int quantity)
        {
            return MergeAAwithList(aminoAcid, quantity);
        }

        /// <summary>
        /// Returns null on any format or lookup error. The parser is shared, so its list is reset
        /// first to drop the result of a previous call.
        /// </summary>
        public ElementList? ParsePeptide(string peptide, string? adduct, int adducts, int adductLimit, bool addWater)
        {
            // Without this reset, residues from the last call would be added to this one.
            _formulaParser.DeleteList();

            // first guard against situation where bracketed set and then term not in bracket
	        var computation = peptide.Trim();

            var workingLength = computation.Length;
            while (workingLength != 0 )
            {
                if (computation[0] == '(') 
                {
                    // The bracket handler consumes the group and its trailing count and updates
                    // workingLength through ref.
                    computation = ComputeBracketedFormula(computation, ref workingLength);
                    if (computation is null) 
                    {
                        return null;
                    }
                }
                else
                {
                    // now look for a string containing alphas
                    var aminoAcidString = new System.Text.StringBuilder(100);
                    for (var i = 0; i < computation.Length; i++)
                    {
                        // Takes the longest run of letters. Digits or a bracket end the run.
                        if (!char.IsLetter(computation[i])) { break; }
                        aminoAcidString.Append(computation[i]);
                    }

                    var alphaAsString = aminoAcidString.ToString();    
                    var alphaStringLength = alphaAsString.Length;        
                    // we should have an string now but if it is zero length, then we
                    // have a format problem
                    if (alphaStringLength == 0) 
                    {
                        // The next character is neither a letter nor '('. An example is a stray
                        // digit or ')'.
                        _formulaParser.DeleteList();
                        return null;
                    }

                    // now remove it from main working string
                    computation = computation.Substring(alphaStringLength);
                    // now look for a number 
                    var digits = computation;
                    var digitsFound = 0;
                    var quantity = 1;
                    // Subtracting 48 converts an ASCII digit to its value. For example, "12"
                    // becomes 1 and then 1*10+2 = 12. With no digits the count stays 1.
                    for(; digitsFound < digits.Length && char.IsDigit(digits[digitsFound]); digitsFound++)
                    {
                        if (digitsFound != 0)
                        {
                            quantity = quantity*10 + digits[digitsFound] - 48;
                            // The cap is checked after every digit after the first, so a long
                            // digit string cannot overflow int.
                            if (quantity > MaxQuantity) { return null; }
                        }
                        else
                        {
                            quantity = digits[digitsFound]-48;
                        }
                    }
                    
                    computation = computation.Substring(digitsFound);

                    // at this point we have a string and a number if any was there              
                    if (!ValidateAlphaString(ref alphaAsString, alphaStringLength, digitsFound, quantity)) 
                    {
                        return null;
                    }

                    // at this point there may be other strings or numbers but they may be
                    // blank to start with
                    computation = computation.Trim();
                    workingLength = computation.Length;
                }
            }

            // Adds one H2O for the whole chain, not per residue.
            if (addWater && !MergeFormulaWithElementList("H2O", 1))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(adduct))
            {
                // Skipped for a null or empty adduct, so adducts and adductLimit are then ignored.
                if(!_formulaParser.ParseAdducts(adduct, adducts, adductLimit)) {
	                return null;
	            }
            }
            
            return _formulaParser.RootElement;
        }

        /// <summary>
        /// Parses "(formula)count" at the start of the string, adds the formula multiplied by
        /// count, and returns what follows. Returns null for a lone "(", unbalanced brackets, an
        /// empty "()" or a formula that cannot be parsed.
        /// </summary>
        private string? ComputeBracketedFormula(string workingString, ref int workingLength)
        {
            if (workingString.Length > 1) 
            {
                // start the process of building the compound
                var massWorking = workingString.Substring(1);
                var bracketLength = massWorking.Length;

                // Depth starts at 1 for the '(' already removed. Inner brackets raise and lower
                // it, so the scan stops at the matching ')'.
                var parenthesis = 1;
                int i;
                for (i=0; i < bracketLength && parenthesis > 0; i++) 
                {
                    var chr = massWorking[i];
                    if (chr == '(') 
                    {
                        parenthesis++;
                    }
                    else if (chr == ')') 
                    {
                        parenthesis--;
                    }
                }
                if (parenthesis == 0) 
                {
                    // The loop has stepped one past the closing ')'. Stepping back makes i its
                    // index. For example, with "CH2)3K", i goes from 4 to 3, and the formula is
                    // "CH2".
                    i--;
                }
                else 
                {
                    _formulaParser.DeleteList();
                    return null;
                }

                var formula = massWorking.Substring(0,i);
                var formulaLength = formula.Length;

                // Unlike Formula parser, we don't need the format of the bracket
                // so skip over i+2
                workingString = workingString.Substring(formulaLength+2);
                if (!FindCounter(ref workingString, out int multiplier)) { return null; }
                workingLength = workingString.Length;

                if (formulaLength != 0) 
                {
                    // A separate parser builds the bracket contents, so they can be scaled by
                    // multiplier before merging into the shared list.
                    var elementParser = new FormulaParser(_abundanceData);
                    var rootBracketElement = elementParser.DevelopElementStructuresFromString(formula);
                    if (rootBracketElement != null) 
                    {
                        _formulaParser.AddList(rootBracketElement, multiplier);
                    }
                    else 
                    {
                        _formulaParser.DeleteList();
                        return null;
                    }
                }
                else 
                { 
                    _formulaParser.DeleteList(); 
                    return null;
                }
            }
            else 
            {
                _formulaParser.DeleteList(); 
                return null;
            }

            // once bracketed value is done, then we will be done so we 
            // return immediately
            return workingString;
        } 

        /// <summary>
        /// Adds the amino acids in a letter run. A trailing count applies only to the last name,
        /// which is the part from the last upper-case letter. For example, "GlyAla3" adds Ala x3
        /// and then Gly x1.
        /// </summary>
        private bool ValidateAlphaString(ref string alphaAsString, int alphaStringLength, int digitsFound, int quantity)
        {   
            while (alphaStringLength != 0) 
            {
                // if we have a digit then we can swallow the entire contents of the alpha string
                // but only if we also had a string to go with it.
                if (digitsFound != 0) 
                {
                    int index = -1;
        	                                        // find the biggest upper case letter - this will point at the eol if it is all lower case
			        for(int internalCount=alphaStringLength-1; internalCount >= 0; internalCount--) 
                    {
                        if (char.IsUpper(alphaAsString[internalCount])) 
                        {
                            index = internalCount;
                            break;
                        }
			        }
        	 
        	                                        // if we had at least two upper case letters in the last word, we need to back up and 
        	                                        // deal with the next amino first
        	                                        // the index test is to prevent selecting the first char; since that would mean there
        	                                        // is no leading Upper Case
			        if (index > 0) 
                    {                                        
                        // This is the counted last name. After it is added, the rest is handled as
                        // an uncounted run.
                        var firstString = alphaAsString.Substring(index);
                        // back up and deal with the next amino first
                        if (AddAminoAcid(firstString, quantity)) 
                        {
                            alphaAsString = alphaAsString.Substring(0,index);
				            digitsFound = 0;
				            quantity = 1;
				            alphaStringLength = alphaAsString.Length;
                        }
                        else 
                        {
                            _formulaParser.DeleteList();
                            return false;
                        }
			        } 
                    else if (index == 0) 
                    {
				        // now deal with the amino we have been saving 
                        if (AddAminoAcid(alphaAsString, quantity)) 
                        {
                            return true;
                        }
                        else 
                        {
					        _formulaParser.DeleteList();
					        return false;
				        }
			        }
                    else 
                    {
                        _formulaParser.DeleteList();
				        return false;
			        }
		        }
		        else if (alphaStringLength > 1)
                {
			        // if pattern is Upper Lower Lower then we have a three character pattern
			        // otherwise we really have an error condition
			        // first we try a two character amino acid format
			        if (char.IsUpper(alphaAsString[1])) 
                    {
				        var tempAmino = alphaAsString.Substring(0,1);
                        if (AddAminoAcid(tempAmino, 1)) 
                        {
				            alphaAsString = alphaAsString.Substring(1);
					        alphaStringLength--;
			            }
                        else 
                        {
					        _formulaParser.DeleteList();
				            return false;
			            }
			        }
		            // then we try a three character amino acid
		            else if (alphaStringLength > 2 && char.IsLower(alphaAsString[1]) && char.IsLower(alphaAsString[2]))
                    {
				        var tempAmino = alphaAsString.Substring(0,3);
			            if (AddAminoAcid(tempAmino, 1)) 
                        {
					        alphaAsString = alphaAsString.Substring(3);
					        alphaStringLength -= 3;
				        }
                        else 
                        {
					        _formulaParser.DeleteList();
					        return false;
				        }
			        }
			        else 
                    {
				        _formulaParser.DeleteList();
				        return false;
			        }
			    } 
                else 
                {
			        // just finish off this numberless last amino acid with a quantity of one
			        if (AddAminoAcid(alphaAsString, 1)) 
                    {
			            alphaStringLength = 0; 
                    }
			        else 
                    {
				        _formulaParser.DeleteList();
				        return false;
			        }
		        }	                                        
	        }
            
            return true;
        }

        /// <summary>
        /// Reads an optional count after a bracket. It defaults to 1 and is capped at
        /// MaxFormulaQuantity. The remainder is trimmed.
        /// </summary>
        private bool FindCounter( ref string workingString, out int multiplier)
        {
            var i = 0;
            multiplier = 1;

            if (workingString.Length > 0) 
            {
                var counter = workingString;

                while(i < counter.Length && char.IsDigit(counter[i]))
                {
                    if (i != 0) 
                    {
                        // Uses the same ASCII conversion as in ParsePeptide. The cap is checked
                        // after each added digit.
                        multiplier = multiplier*10 + counter[i] - 48;
                        if (multiplier > MaxFormulaQuantity)
                        {
                            _formulaParser.DeleteList();
                            return false;
                        }
                    }
                    else
                    {
                        multiplier = counter[i] - 48;
                    }
                    i++;
                }
            }

            workingString = workingString.Substring(i).Trim();
            return true;
        }

        ElementList IPeptideParser.Parse(string aminoAcids)
        {
            // Plain parsing adds no adducts and no water.
            return ParsePeptide(aminoAcids, string.Empty, 0, 0, false);
        }

        /// <summary>
        /// The count cap after an amino acid. Bracket counts allow up to MaxFormulaQuantity.
        /// </summary>
        const int MaxQuantity = 10000;
        const int MaxFormulaQuantity = 50000;
        private readonly FormulaParser _formulaParser;
        private readonly IElementTable _abundanceData; 
        private readonly string _firstChars;

        private static readonly Dictionary<string, int> ThreeCharacterLookup = new Dictionary<string, int>{
	        {"Ala", 0},	
	        {"Val", 1},
	        {"Leu", 2},
	        {"Ile", 3},
	        {"Pro", 4},
	        {"Phe", 5},
	        {"Trp", 6},
	        {"Met", 7},
	        {"Gly", 8},
	        {"Ser", 9},
	        {"Thr", 10},
	        {"Cys", 11},
	        {"Tyr", 12},
	        {"Asn", 13},
	        {"Gln", 14},
	        {"Asp", 15},
	        {"Glu", 16},
	        {"Lys", 17},
	        {"Arg", 18},
	        {"His", 19},

	        {"Aln",	20},	
	        {"Aly",	21},	
	        {"Amc",	22},	
	        {"Aec",	23},	
	        {"Bcy",	24},	
	        {"Bgl",	25},	
	        {"Bse",	26},	
	        {"Bth",	27},	
	        {"Bly",	28},	
	        {"Cya",	29},	
	        {"Gcg",	30},	
	        {"Cmc",	31},	
	        {"Cml",	32},	
	        {"Cph",	33},	
	        {"Dpr",	34},	
	        {"Dty",	35},	
	        {"Ity",	36},	
	        {"Fcy",	37},	
	        {"Fph",	38},	
	        {"Ftr",	39},	
	        {"Gaa",	40},	
	        {"Glp",	41},	
	        {"Hse",	42},	
	        {"Hsl",	43},	
	        {"Hya",	44},	
	        {"Hyg",	45},	
	        {"Hyl",	46},	
	        {"Hyp",	47},	
	        {"Ils",	48},	
	        {"Nls",	49},	
	        {"Mes",	50},	
	        {"Mso",	51},	
	        {"Mme",	52},	
	        {"Mar",	53},	
	        {"Mbt",	54},	
	        {"Mga",	55},	
	        {"Mhi",	56},	
	        {"Mls",	57},	
	        {"Mph",	58},	
	        {"Mty",	59},	
	        {"Mas",	60},	
	        {"Mgl",	61},	
	        {"Nle",	62},	
	        {"Orn",	63},	
	        {"Pcy",	64},	
	        {"Pal",	65},	
	        {"Pec",	66},	
	        {"Psr",	67},	
	        {"Pth",	68},	
	        {"Pty",	69},	
	        {"Sar",	70},	
	        {"Sas",	71},	
	        {"Tml",	72},	
	        {"Tys",	73},	
	        {"Abu",	74},	
	        {"Aib",	75},	
	        {"Dha",	76},	
	        {"Dhb",	77},	
	        {"Iva",	78},	
	        {"Pip",	79},	
	        {"Pyr",	80},	
	        {"Gla",	81}
        };

        /// <summary>
        /// Residue formulas, indexed by the values in ThreeCharacterLookup and
        /// IndexFromOneCharToAaFormula. Those indexes must stay in range.
        /// </summary>
        private static readonly string[] Residue = {
	        "C3H5NO", 	//Ala 
	        "C5H9NO",   //Val	
	        "C6H11NO", 	//Leu	
	        "C6H11NO",  //Ile	
	        "C5H7NO", 	//Pro	
	        "C9H9NO", 	//Phe	
	        "C11H10N2O",//Trp	
	        "C5H9NOS", 	//Met	
	        "C2H3NO", 	//Gly	
	        "C3H5NO2",  //Ser	
	        "C4H7NO2", 	//Thr	
	        "C3H5NOS", 	//Cys	
	        "C9H9NO2", 	//Tyr	
	        "C4H6N2O2", //Asn	
	        "C5H8N2O2", //Gln	
	        "C4H5NO3", 	//Asp	
	        "C5H7NO3", 	//Glu	
	        "C6H12N2O", //Lys	
	        "C6H12N4O", //Arg	
	        "C6H7N3O", 	//His	
	        "C13H11NO", //Aln
	        "C12H22N2O6",//Aly
	        "C6H10N2O2S",//Amc
	        "C5H10N2OS",//Aec
	        "C10H11NOS",//Bcy
	        "C12H13NO3",//Bgl
	        "C10H11NO2",//Bse
	        "C11H13NO2",//Bth
	        "C16H26N4O3S",//Bly
	        "C3H5NO4S",//Cya
	        "C5H5NO4",//Gcg
	        "C5H7NO3S",//Cmc
	        "C8H14N2OS",//Cml
	        "C9H8NOCl",//Cph
	        "C5H5NO",//Dpr
	        "C9H7NO2I2",//Dty
	        "C9H8NO2I",//Ity
	        "C18H29NOS",//Fcy
	        "C9H8NOF",//Fph
	        "C12H10N2O2",//Ftr
	        "C4H7NO",//Gaa
	        "C5H5NO2",//Glp
	        "C4H7NO2",//Hse
	        "C4H5NO",//Hsl
	        "C4H5NO4",//Hya
	        "C5H7NO4",//Hyg
	        "C6H12N2O2",//Hyl
	        "C5H7NO2",//Hyp
	        "C9H18N2O",//Ils
	        "C12H15N3O2",//Nls
	        "C5H9NO3S",//Mes
	        "C5H9NO2S",//Mso
	        "C6H11NOS",//Mme
	        "C7H14N4O",//Mar
	        "C17H17NO2",//Mbt
	        "C6H10N2O2",//Mga
	        "C7H9N3O",//Mhi
	        "C7H14NO",//Mls
	        "C10H11NO",//Mph
	        "C10H11NO2",//Mty
	        "C5H7NO3",//Mas
	        "C6H9NO3",//Mgl
	        "C6H11NO",//Nle
	        "C5H10N2O",//Orn
	        "C19H35NO2S",//Pcy
	        "C8H8N2O",//Pal
	        "C10H12N2OS",//Pec
	        "C3H6NO5P",//Psr
	        "C4H8NO5P",//Pth
	        "C9H10NO5P",//Pty
	        "C3H5NO",//Sar
	        "C8H8NO5",//Sas
	        "C9H19N",//Tml
	        "C9H9NO5S",//Tys
	        "C4H7NO",//Abu
	        "C4H7NO",//Aib
	        "C3H3NO",//Dha
	        "C4H5NO",//Dhb
	        "C5H9NO",//Iva
	        "C6H9NO",//Pip
	        "C5H5NO2",//Pyr
	        "C6H7NO5"//Gla
        };

        /// <summary>
        /// Maps each position in _firstChars to an index in Residue. For example, 'A' maps to 0
        /// (Ala) and 'O' maps to 63 (Orn).
        /// </summary>
        private static readonly int[] IndexFromOneCharToAaFormula  = { 0, 11, 15, 16, 5, 8, 19, 3, 17, 2, 7, 13, 63, 4, 14, 18, 9, 10, 1, 6, 12 };
        
    }
}
