/*
 * Stores one named parameter value under a group name as a Parameter row. Wrap copies the three
 * strings and leaves Id for sqlite-net to assign on insert.
 */
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("Parameter")]
internal class I2msParameterDto : II2msParameter
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	public string GroupName { get; set; }

	public string Name { get; set; }

	public string Value { get; set; }

	public I2msParameterDto(string groupName, string name, string value)
	{
		GroupName = groupName;
		Name = name;
		Value = value;
	}

	public static I2msParameterDto Wrap(II2msParameter parameter)
	{
		return new I2msParameterDto(parameter.GroupName, parameter.Name, parameter.Value);
	}
}
