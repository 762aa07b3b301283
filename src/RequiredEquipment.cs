using System.Xml.Serialization;

/// <summary>
/// One equipment need of a procedure, matched to objects by Tag.
/// </summary>
[XmlRoot]
public class RequiredEquipment : DatabaseEntry
{
	public RequiredEquipment()
	{
	}

	[XmlElement]
	public string Tag { get; private set; }

	/// <summary>
	/// When true, the procedure can still take place without this equipment.
	/// </summary>
	[XmlElement]
	public bool EquipmentOptional { get; private set; }

	[XmlElement]
	public float DurationHours { get; private set; }

	[XmlElement]
	public bool BlocksSpecialist { get; private set; }
}
