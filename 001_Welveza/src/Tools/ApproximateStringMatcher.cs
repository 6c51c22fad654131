/*
 * Finds every place where a short string aligns inside a longer one with at most a given number of
 * differing characters, comparing position by position with no insertions or deletions. Each
 * accepted start index is returned with the positions and character pairs that differ.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welveza.Tools;

public class ApproximateStringMatcher
{
    
    public static IList<ApproximateStringMatch> FindApproximateMatch(string largerString, 
        string smallerString, int maxNumberOfErrorsAllowed)
    {
        var output = new List<ApproximateStringMatch>();
        // Holds up to one more mismatch than allowed. A window is abandoned on the mismatch after
        // the array is full, and one with exactly that many is rejected by the check after the
        // loop.
        var errors = new int[maxNumberOfErrorsAllowed + 1];
        // Covers each start where the smaller string fits, so a smaller string longer than the
        // larger one gives an empty result. Example with one error allowed: "ABCD" against "BD"
        // accepts start 1 (index 1, C for D) and start 2 (index 0, C for B), and rejects start 0
        // with two mismatches.
        for (var i = 0; i < largerString.Length - smallerString.Length + 1; i++)
        {
            var errorIndex = 0;
            int j;
            for (j = 0; j < smallerString.Length; j++)
            {
                if (largerString[j + i] != smallerString[j])
                {
                    if (errorIndex > maxNumberOfErrorsAllowed) break;
                    errors[errorIndex++] = j;
                }
            }

            if (errorIndex <= maxNumberOfErrorsAllowed)
            {
                output.Add(new ApproximateStringMatch
                {
                    LargerStringStartIndex = i,
                    Errors = Enumerable.Range(0, errorIndex).Select(x =>
                        new ApproximateStringMatchError(errors[x], largerString[i + errors[x]], smallerString[errors[x]]))
                        .ToList()
                });
            }
        }
        return output;
    }

    public class ApproximateStringMatch
    {
        public int LargerStringStartIndex { get; set; }
        public IList<ApproximateStringMatchError> Errors { get; set; }
    }

    public class ApproximateStringMatchError
    {
        public ApproximateStringMatchError(int index, char largerStringValue, char smallerStringValue)
        {
            this.Index = index;
            this.LargerStringValue = largerStringValue;
            this.SmallerStringValue = smallerStringValue;
        }
        public int Index { get; }
        public char LargerStringValue { get; }
        public char SmallerStringValue { get; }
    }
}
