/*
 * Ties a room type to a minimum and maximum count; its public fields are serialized like
 * properties.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBDepartmentRoomRequirement : DatabaseItem
{
	public DatabaseEntryRef<GameDBRoomType> RoomDatabaseEntryRef;
	public int MinCount;
	public int MaxCount;

	public GameDBDepartmentRoomRequirement()
	{
	}
}
