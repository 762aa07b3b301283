/*
 * Describes a buildable object from XML that is made of several placed parts, with its cost, icon,
 * abbreviation text ID and tags; HasTag and HasAnyTag test those tags.
 */
using System;
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBCompositeObject : DatabaseEntry
{
	[XmlElement]
	public string AbbreviationLocID { get; set; }
	[XmlArray("Parts")]
	[XmlArrayItem("GameDBCompositeObjectPart")]
	public GameDBCompositeObjectPart[] CompositeObjectParts { get; set; }
	[XmlElement]
	public int Cost { get; set; }
	[XmlElement]
	public int IconIndex { get; set; }
	[XmlArray("Tags")]
	[XmlArrayItem("Tag")]
	public string[] Tags { get; set; }
	
	public GameDBCompositeObject()
	{
	}
	
	/// <summary>
	/// A null Tags array counts as having no tags; otherwise Array.IndexOf compares strings
	/// exactly, so case matters.
	/// </summary>
	public bool HasTag(string tag)
	{
		if (Tags == null)
		{
			return false;
		}
		
		return Array.IndexOf(Tags, tag) > -1;
	}
	
	/// <summary>
	/// Returns at the first tag found; an empty array gives false.
	/// </summary>
	public bool HasAnyTag(string[] tags)
	{
		foreach (string tag in tags)
		{
			if (HasTag(tag))
			{
				return true;
			}
		}
		
		return false;
	}
}
