/*
 * Holds the bed position for each of five surgery staff roles, read from XML as a child of a
 * procedure.
 */
using System.Xml.Serialization;

[XmlRoot]
public class BedPositionsStaff : DatabaseEntry
{
	public BedPositionsStaff()
	{
	}

	[XmlElement]
	public BedPositions MainSurgeonPosition { get; set; }

	[XmlElement]
	public BedPositions SurgeonAsistantPosition { get; set; }

	[XmlElement]
	public BedPositions AnesthesiologistPosition { get; set; }

	[XmlElement]
	public BedPositions SurgeryNursePosition { get; set; }

	[XmlElement]
	public BedPositions AssistantNursePosition { get; set; }
}
