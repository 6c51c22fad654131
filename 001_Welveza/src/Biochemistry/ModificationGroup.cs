using System;
using System.Text.Json.Serialization;

namespace Welveza.Biochemistry
{
    /// <summary>
    /// A named group of modifications.
    /// </summary>
    [Serializable]
    public class ModificationGroup : IModificationGroup
    {
        /// <summary>
        /// Used by System.Text.Json; parameter names must match the property names for binding.
        /// </summary>
        [JsonConstructor]
        public ModificationGroup(int id, string name, bool isSystemRole)
        {
            Id = id;
            Name = name;
            IsSystemRole = isSystemRole;
        }

        /// <summary>
        /// Copies the values from any IModificationGroup implementation.
        /// </summary>
        public ModificationGroup(IModificationGroup group)
        {
            Id = group.Id;
            Name = group.Name;
            IsSystemRole = group.IsSystemRole;
        }

        /// <summary>
        /// A unique identifier.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// The name of the modification group
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// True if this modification group is a built-in system group.
        /// </summary>
        public bool IsSystemRole { get; }
    }
}
