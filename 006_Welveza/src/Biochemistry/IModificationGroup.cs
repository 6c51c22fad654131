namespace Welveza.Biochemistry
{
    /// <summary>
    /// A named group of modifications; system groups come with the core information.
    /// </summary>
    public interface IModificationGroup
    {
        int Id { get; }
        string Name { get; }
        bool IsSystemRole { get; }
    }
}
