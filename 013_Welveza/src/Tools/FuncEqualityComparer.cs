/*
 * Wraps an equality function and a hash function as an IEqualityComparer; for hash-based
 * collections, items the equality function deems equal must get equal hashes.
 */
namespace Welveza.Tools;

public class FuncEqualityComparer<T> : IEqualityComparer<T>
{
	private readonly Func<T, int> _getHashCodeFunc;

	private readonly Func<T, T, bool> _equalsFunc;

	public FuncEqualityComparer(Func<T, int> getHashCodeFunc, Func<T, T, bool> equalsFunc)
	{
		_getHashCodeFunc = getHashCodeFunc;
		_equalsFunc = equalsFunc;
	}

	public bool Equals(T x, T y)
	{
		return _equalsFunc(x, y);
	}

	public int GetHashCode(T obj)
	{
		return _getHashCodeFunc(obj);
	}
}
