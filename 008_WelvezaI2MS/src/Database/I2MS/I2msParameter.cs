/*
 * Holds one named setting inside a named group, passed on through II2msParameter. The value is
 * kept as text whatever it represents.
 */
namespace Welveza.I2MS.Database.I2MS
{
    public class I2msParameter : II2msParameter
    {
        public I2msParameter(string groupName, string name, string value)
        {
            GroupName = groupName;
            Name = name;
            Value = value;
        }

        public string GroupName { get; set; }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}
