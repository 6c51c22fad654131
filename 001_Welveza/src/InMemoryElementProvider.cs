/*
 * Element lookup backed by an array indexed by atomic number. The constructor converts each given
 * element to Element and places it at its atomic number, leaving unsupplied numbers as null slots.
 * Lookup by number indexes the array directly, while lookup by symbol scans it. A requested fixed
 * isotope number is applied by wrapping the plain lookup result with
 * MockElementProvider.CreateFixedIsotopeElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welveza.Tests;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza;

public class InMemoryElementProvider : IElementProvider
{
    public InMemoryElementProvider(IEnumerable<IElement> elements)
    {
        Elements = InitializeElements(elements);
    }


    public Element[] Elements { get; }
    
    /// <summary>
    /// Skips the null slots left for atomic numbers that were not supplied.
    /// </summary>
    public IEnumerable<IElement> GetElements() => Elements.Where(x => x != null);


    #region Implementation of IElementProvider

    public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
    {
        if (fixedIsotopeNumber != null)
        {
            return MockElementProvider.CreateFixedIsotopeElement(this.GetElement(atomicNumber), fixedIsotopeNumber.Value);
        }

        // A number above the largest supplied throws IndexOutOfRangeException, and a gap returns
        // null.
        return Elements[atomicNumber];
    }

    public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
    {
        var symbolString = symbol.ToString();
        if (fixedIsotopeNumber != null)
        {
            return MockElementProvider.CreateFixedIsotopeElement(this.GetElement(symbolString.AsSpan()), fixedIsotopeNumber.Value);
        }

        // First throws InvalidOperationException when no element has the symbol; the comparison is
        // exact and case-sensitive.
        return Elements.First(a => a != null && symbolString == a.Symbol);
    }
    #endregion


    private static Element[] InitializeElements(IEnumerable<IElement> elements)
    {
        var elementList = elements
            .Select(x => new Element(x.AtomicNumber, x.Symbol, x.Name, x.Isotopes))
            .ToList();
        
        // Sized by the largest atomic number: elements 1, 6 and 8 give nine slots, with 0, 2 to 5
        // and 7 left null. An empty input makes Max throw.
        var elementArray = new Element[elementList.Max(y => y.AtomicNumber) + 1];

        foreach (var element in elementList)
        {
            // A later element with the same atomic number replaces the earlier one.
            elementArray[element.AtomicNumber] = element;
        }

        return elementArray;
    }
}
