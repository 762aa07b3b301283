/*
 * One equipment requirement of a procedure: a tag to match, an optional flag, hours and specialist
 * blocking.
 */
using System.Xml.Serialization;

[XmlRoot]
public class RequiredEquipment : DatabaseEntry
{
	public RequiredEquipment()
	{
	}

	[XmlElement]
	public string Tag { get; set; }

	[XmlElement]
	public bool EquipmentOptional { get; set; }

	[XmlElement]
	public float DurationHours { get; set; }

	[XmlElement]
	public bool BlocksSpecialist { get; set; }
}
