/*
 * Holds one prefab type read from XML: a prefab name per facing, cost, icon, tags, colour set and
 * four layer flags. GetLayers packs the flags into a bitmask, HasTag and HasAnyTag search Tags,
 * and three setters replace facing prefab names.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
public class GameDBPrefabObject : DatabaseEntry
{
	public GameDBPrefabObject()
	{
	}

	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public string PrefabNW { get; set; }

	[XmlElement]
	public string PrefabNE { get; set; }

	[XmlElement]
	public string PrefabSW { get; set; }

	[XmlElement]
	public string PrefabSE { get; set; }

	[XmlElement]
	public int Cost { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public string IconFile { get; set; }

	[XmlElement]
	public bool AllFloors { get; set; }

	[XmlArray("Tags")]
	[XmlArrayItem("Tag")]
	public string[] Tags { get; set; }

	[XmlElement]
	public bool LayerFloors { get; set; }

	[XmlElement]
	public bool LayerWalls { get; set; }

	[XmlElement]
	public bool LayerDoors { get; set; }

	[XmlElement]
	public bool LayerObjects { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; set; }

	/// <summary>
	/// A null Tags matches nothing; matching is exact and case-sensitive.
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
	/// Each tag goes through HasTag, so a null Tags gives false; an empty argument also gives
	/// false.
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

	/// <summary>
	/// Floors give 8, doors 4, walls 2 and objects 1; e.g. floors and walls gives 8 | 2 = 10, and
	/// no flags gives 0.
	/// </summary>
	public int GetLayers()
	{
		int layers = 0;
		if (LayerFloors)
		{
			layers |= 8;
		}
		if (LayerDoors)
		{
			layers |= 4;
		}
		if (LayerWalls)
		{
			layers |= 2;
		}
		if (LayerObjects)
		{
			layers |= 1;
		}
		return layers;
	}

	public void SetPrefabNE(string prefabNE)
	{
		PrefabNE = prefabNE;
	}

	public void SetPrefabSE(string prefabSE)
	{
		PrefabSE = prefabSE;
	}

	public void SetPrefabSW(string prefabSW)
	{
		PrefabSW = prefabSW;
	}
}
