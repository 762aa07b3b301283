/*
 * Holds the saved state of one map cell's floor: floor type, random rotation and dirt index, dirt,
 * texture variation and color, with an HSV copy of the color kept beside the RGB value. Setting
 * FloorType picks a random texture variation for the new floor and calls SetDirty, and setting
 * Color recomputes the HSV copy. WriteXml writes a single Tile element with attributes. ReadXml
 * reads them back, replacing an unknown floor ID with the construction floor and leaving fields
 * untouched when optional attributes are absent.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using UnityEngine;
using GLib;
using System.Globalization;
using Solrelix;


//////////////////////////////////////////////////////////////////////////
// Tile
//////////////////////////////////////////////////////////////////////////
namespace Solrelix
{
	public class Tile :	// base classes

		Entity,

		// interfaces

		IXmlSerializable
	{

		private GameDBFloorType	m_floorType = null;		//< Floor database pointer (own copy)
		public int					m_randomRotation;		//< Value 0 to 3, relative angle for some floor types
		public			DirtType				m_dirtType;									
		public float					m_dirtLevel;						// between 1.0 and 0.0, to modify the dirttex.
		public int					m_randomDirtType;	//< 0 to 1, if looked up dirttype is a list, this is an index into array.
		private Vector2i				m_position;					// this is the map position coordinate of the tile
		public EntityIDPointer<Entity>	m_user;					// the user / building interior this tile is placed in
		public int m_textureVariation = -1;		//< Assigned random variation for when using tile mapping

		public Color					m_color;					// This is the RGB color of the tile
		public	Color					m_colorHSV;					// Storing the hue, saturation and value to minimize calculation overhead


		//////////////////////////////////////////////////////////////////////////
		public Tile()
		{
			// Integer Random.Range excludes its upper bound, so rotation falls in 0 to 3 and the
			// dirt index in 0 to 1.
			m_randomRotation = UnityEngine.Random.Range(0, 4);
			m_randomDirtType = UnityEngine.Random.Range(0, 2);
		}

		//////////////////////////////////////////////////////////////////////////
		public Tile(Vector2i position)
		{
			m_position = position;
			m_randomRotation = UnityEngine.Random.Range(0, 4);
			m_randomDirtType = UnityEngine.Random.Range(0, 2);
		}


		public GameDBFloorType FloorType
		{
			get
			{
				return m_floorType;
			}
			set
			{
				m_floorType = value;
				// A null floor gets variation 0; a floor with TextureVariations of 3 gets 0, 1 or
				// 2.
				m_textureVariation = m_floorType == null ? 0 : UnityEngine.Random.Range(0, m_floorType.TextureVariations);
				SetDirty(true);
			}
		}


		public Color Color
		{
			get
			{
				return m_color;
			}
			set
			{
				m_color = value;
				// The HSV copy only stays in step when the color is set through this property, not
				// by writing m_color directly.
				m_colorHSV = MathUtils.ConvertRGBToHSV(m_color);
			}
		}


		//////////////////////////////////////////////////////////////////////////
		public XmlSchema GetSchema() {
			return null;
		}
		 
	
		//////////////////////////////////////////////////////////////////////////
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Tile");

			writer.WriteAttributeString("X", m_position.m_x.ToString());
			writer.WriteAttributeString("Y", m_position.m_y.ToString());
			// The database ID written here is the key that ReadXml passes to GetEntry.
			writer.WriteAttributeString("Floor", m_floorType.DatabaseID.ToString());
			writer.WriteAttributeString("DirtType", m_dirtType.ToString());
			// Invariant culture keeps the decimal point the same in any locale, matching the
			// invariant float.Parse in ReadXml.
			writer.WriteAttributeString("DirtLevel", m_dirtLevel.ToString(CultureInfo.InvariantCulture));

			writer.WriteAttributeString("TextureVariation", m_textureVariation.ToString());

			writer.WriteAttributeString("R", m_color.r.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("G", m_color.g.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("B", m_color.b.ToString(CultureInfo.InvariantCulture));

			writer.WriteEndElement();
		}	 	 	 	
	 	

		//////////////////////////////////////////////////////////////////////////
		public void ReadXml(XmlReader reader)
		{
			string floorId = reader.GetAttribute("Floor");
			m_floorType = Database.Instance.GetEntry<GameDBFloorType>(floorId);

			if (m_floorType == null)
			{
				Debug.LogWarning("Missing floor " + floorId + " changed to default");
				// A tile whose saved floor is no longer in the database still loads, with the
				// construction floor in its place.
				m_floorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONSTRUCTION");
			}

			// If the attribute is absent, the dirt level keeps its current value.
			if (reader.GetAttribute("DirtLevel") != null)
			{
				m_dirtLevel = float.Parse(reader.GetAttribute("DirtLevel"), CultureInfo.InvariantCulture);
			}

			if (reader.GetAttribute("DirtType") != null)
			{
				// The name is matched ignoring case, and a name that is not in DirtType throws.
				m_dirtType = (DirtType)Enum.Parse(typeof(DirtType), reader.GetAttribute("DirtType"), true);
			}
			if (reader.GetAttribute("TextureVariation") != null)
			{
				m_textureVariation = int.Parse(reader.GetAttribute("TextureVariation"));
			}
			else
			{
				m_textureVariation = 0;
			}

			string r = reader.GetAttribute("R");
			string g = reader.GetAttribute("G");
			string b = reader.GetAttribute("B");
			if (r != null && g != null && b != null)
			{
				// Assigning through the Color property also refreshes the HSV copy. The color
				// changes only when all three channels are present, and alpha becomes 1.
				Color = new Color(
					float.Parse(r, CultureInfo.InvariantCulture),
					float.Parse(g, CultureInfo.InvariantCulture),
					float.Parse(b, CultureInfo.InvariantCulture)
					);
			}
		}
	}
}
