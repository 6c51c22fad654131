// Stands in for the TopDownProteomics package (entity/count pairs).
namespace TopDownProteomics
{
    /// <summary>An entity together with how many times it occurs.</summary>
    public interface IEntityCardinality<out T>
    {
        T Entity { get; }
        int Count { get; }
    }

    /// <summary>An entity together with how many times it occurs.</summary>
    public class EntityCardinality<T> : IEntityCardinality<T>
    {
        public EntityCardinality(T entity, int count)
        {
            Entity = entity;
            Count = count;
        }

        public T Entity { get; }
        public int Count { get; }

        public override string ToString() => $"{Entity}{Count}";
    }
}
