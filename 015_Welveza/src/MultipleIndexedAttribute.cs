/*
 * Indexed column attribute that one property may carry more than once.
 */
namespace Welveza;
using SQLite;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class MultipleIndexedAttribute : IndexedAttribute
{
    public MultipleIndexedAttribute()
    {
    }
}
