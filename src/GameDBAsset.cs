/*
 * Pairs a file path with an AssetType, both read from XML.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBAsset : DatabaseEntry
{
	[XmlElement]
	public string File { get; set; }
	[XmlElement]
	public AssetType Type;

	public GameDBAsset()
	{
	}
}
