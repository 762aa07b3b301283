/*
 * Stores a tile's wall data: SW and SE walls with their RGB colors and cached HSV copies, two
 * opposite walls with their colors, and SW/SE doors. The color properties keep each RGB value and
 * its HSV cache in step. Through IXmlSerializable, WriteXml stores the wall database IDs and RGB
 * channels as attributes of one element. ReadXml restores the walls and colors and also builds
 * doors from door attributes if they are present.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class TileWalls : Entity, IXmlSerializable
	{
	    /// <summary>
	    /// XmlSerializer needs a parameterless constructor. With it, m_position keeps its default
	    /// value.
	    /// </summary>
	    public TileWalls()
		{
		}

		public TileWalls(Vector2i position)
		{
			this.m_position = position;
		}

		/// <summary>
		/// Destroys only the doors. The wall entries and colors need no teardown.
		/// </summary>
		public override void Destroy()
		{
			if (this.m_doorSE != null)
			{
				this.m_doorSE.Destroy();
			}
			if (this.m_doorSW != null)
			{
				this.m_doorSW.Destroy();
			}
		}

		/// <summary>
		/// The IXmlSerializable convention is to return null here.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// The setter recomputes m_wallColorSEHSV. Writing m_wallColorSE directly leaves the HSV
		/// cache out of date. XmlIgnore keeps this property out of reflection-based serialization,
		/// which WriteXml and ReadXml handle instead.
		/// </summary>
		[XmlIgnore]
		public Color WallColorSE
		{
			get
			{
				return this.m_wallColorSE;
			}
			set
			{
				this.m_wallColorSE = value;
				this.m_wallColorSEHSV = MathUtils.ConvertRGBToHSV(this.m_wallColorSE);
			}
		}

		/// <summary>
		/// The setter keeps m_wallColorSWHSV in step, as WallColorSE does for its side.
		/// </summary>
		[XmlIgnore]
		public Color WallColorSW
		{
			get
			{
				return this.m_wallColorSW;
			}
			set
			{
				this.m_wallColorSW = value;
				this.m_wallColorSWHSV = MathUtils.ConvertRGBToHSV(this.m_wallColorSW);
			}
		}

		/// <summary>
		/// Emits a TileWalls element with X and Y, then one attribute group per present wall: a
		/// database ID plus R, G and B. Door data is not emitted here.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// The element is written only if the SW or SE wall exists. A tile holding only
			// opposite walls produces no output.
			if (this.m_wallSE != null || this.m_wallSW != null)
			{
				writer.WriteStartElement("TileWalls");
				writer.WriteAttributeString("X", this.m_position.m_x.ToString());
				writer.WriteAttributeString("Y", this.m_position.m_y.ToString());
				if (this.m_wallSW != null)
				{
					writer.WriteAttributeString("WallSW", this.m_wallSW.DatabaseID.ToString());
					// Uses the invariant culture so the decimal separator survives a round trip on
					// any locale. Alpha is not stored.
					writer.WriteAttributeString("WallColorSWR", this.m_wallColorSW.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWG", this.m_wallColorSW.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWB", this.m_wallColorSW.b.ToString(CultureInfo.InvariantCulture));
				}
				if (this.m_wallSE != null)
				{
					writer.WriteAttributeString("WallSE", this.m_wallSE.DatabaseID.ToString());
					writer.WriteAttributeString("WallColorSER", this.m_wallColorSE.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEG", this.m_wallColorSE.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEB", this.m_wallColorSE.b.ToString(CultureInfo.InvariantCulture));
				}
				if (this.m_wallSWOpposite != null)
				{
					writer.WriteAttributeString("WallSWOpposite", this.m_wallSWOpposite.DatabaseID.ToString());
					writer.WriteAttributeString("WallColorSWOppositeR", this.m_wallColorSWOpposite.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWOppositeG", this.m_wallColorSWOpposite.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSWOppositeB", this.m_wallColorSWOpposite.b.ToString(CultureInfo.InvariantCulture));
				}
				if (this.m_wallSEOpposite != null)
				{
					writer.WriteAttributeString("WallSEOpposite", this.m_wallSEOpposite.DatabaseID.ToString());
					writer.WriteAttributeString("WallColorSEOppositeR", this.m_wallColorSEOpposite.r.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEOppositeG", this.m_wallColorSEOpposite.g.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("WallColorSEOppositeB", this.m_wallColorSEOpposite.b.ToString(CultureInfo.InvariantCulture));
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads attributes from the reader's current element without moving the reader. A missing
		/// wall attribute leaves that field untouched, and a malformed number or orientation name
		/// makes float.Parse or Enum.Parse throw.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			string wallSW = reader.GetAttribute("WallSW");
			if (wallSW != null)
			{
				// The attribute holds whatever DatabaseID.ToString produced in WriteXml. The entry
				// is looked up by that string.
				this.m_wallSW = Database.Instance.GetEntry<GameDBWall>(wallSW);
				string wallColorSWR = reader.GetAttribute("WallColorSWR");
				string wallColorSWG = reader.GetAttribute("WallColorSWG");
				string wallColorSWB = reader.GetAttribute("WallColorSWB");
				// The color is applied only when all three channels are present. The
				// three-argument Unity Color gives alpha 1.
				if (wallColorSWR != null && wallColorSWG != null && wallColorSWB != null)
				{
					this.WallColorSW = new Color(float.Parse(wallColorSWR, CultureInfo.InvariantCulture), float.Parse(wallColorSWG, CultureInfo.InvariantCulture), float.Parse(wallColorSWB, CultureInfo.InvariantCulture));
				}
				// Door attributes are read only inside the SW wall branch, so a door without a
				// WallSW attribute is ignored.
				string doorSW = reader.GetAttribute("DoorSW");
				if (doorSW != null)
				{
					string doorSWOrientation = reader.GetAttribute("DoorSWOrientation");
					// A missing orientation or the text "None" falls back to Direction.SW. Any
					// other text must match a Direction member name exactly.
					if (doorSWOrientation == null || doorSWOrientation == "None")
					{
						this.m_doorSW = new Door(Database.Instance.GetEntry<GameDBDoor>(doorSW), this.m_position, Direction.SW, 0, this, null);
					}
					else
					{
						this.m_doorSW = new Door(Database.Instance.GetEntry<GameDBDoor>(doorSW), this.m_position, (Direction)Enum.Parse(typeof(Direction), doorSWOrientation), 0, this, null);
					}
					string doorColorSWR = reader.GetAttribute("DoorColorSWR");
					string doorColorSWG = reader.GetAttribute("DoorColorSWG");
					string doorColorSWB = reader.GetAttribute("DoorColorSWB");
					if (doorColorSWR != null && doorColorSWG != null && doorColorSWB != null)
					{
						// Door colors follow the same all-three-channels rule as wall colors.
						this.m_doorSW.Color = new Color(float.Parse(doorColorSWR, CultureInfo.InvariantCulture), float.Parse(doorColorSWG, CultureInfo.InvariantCulture), float.Parse(doorColorSWB, CultureInfo.InvariantCulture));
					}
				}
			}
			string wallSE = reader.GetAttribute("WallSE");
			if (wallSE != null)
			{
				this.m_wallSE = Database.Instance.GetEntry<GameDBWall>(wallSE);
				string wallColorSER = reader.GetAttribute("WallColorSER");
				string wallColorSEG = reader.GetAttribute("WallColorSEG");
				string wallColorSEB = reader.GetAttribute("WallColorSEB");
				if (wallColorSER != null && wallColorSEG != null && wallColorSEB != null)
				{
					this.WallColorSE = new Color(float.Parse(wallColorSER, CultureInfo.InvariantCulture), float.Parse(wallColorSEG, CultureInfo.InvariantCulture), float.Parse(wallColorSEB, CultureInfo.InvariantCulture));
				}
				// Like the SW side, the SE door is read only when a WallSE attribute is present.
				string doorSE = reader.GetAttribute("DoorSE");
				if (doorSE != null)
				{
					string doorSEOrientation = reader.GetAttribute("DoorSEOrientation");
					if (doorSEOrientation == null || doorSEOrientation == "None")
					{
						this.m_doorSE = new Door(Database.Instance.GetEntry<GameDBDoor>(doorSE), this.m_position, Direction.SW, 0, this, null);
					}
					else
					{
						this.m_doorSE = new Door(Database.Instance.GetEntry<GameDBDoor>(doorSE), this.m_position, (Direction)Enum.Parse(typeof(Direction), doorSEOrientation), 0, this, null);
					}
					string doorColorSER = reader.GetAttribute("DoorColorSER");
					string doorColorSEG = reader.GetAttribute("DoorColorSEG");
					string doorColorSEB = reader.GetAttribute("DoorColorSEB");
					if (doorColorSER != null && doorColorSEG != null && doorColorSEB != null)
					{
						this.m_doorSE.Color = new Color(float.Parse(doorColorSER, CultureInfo.InvariantCulture), float.Parse(doorColorSEG, CultureInfo.InvariantCulture), float.Parse(doorColorSEB, CultureInfo.InvariantCulture));
					}
				}
			}
			// Opposite walls have no HSV cache, so their colors are written to the fields
			// directly.
			string wallSWOpposite = reader.GetAttribute("WallSWOpposite");
			if (wallSWOpposite != null)
			{
				this.m_wallSWOpposite = Database.Instance.GetEntry<GameDBWall>(wallSWOpposite);
				string wallColorSWOppositeR = reader.GetAttribute("WallColorSWOppositeR");
				string wallColorSWOppositeG = reader.GetAttribute("WallColorSWOppositeG");
				string wallColorSWOppositeB = reader.GetAttribute("WallColorSWOppositeB");
				if (wallColorSWOppositeR != null && wallColorSWOppositeG != null && wallColorSWOppositeB != null)
				{
					this.m_wallColorSWOpposite = new Color(float.Parse(wallColorSWOppositeR, CultureInfo.InvariantCulture), float.Parse(wallColorSWOppositeG, CultureInfo.InvariantCulture), float.Parse(wallColorSWOppositeB, CultureInfo.InvariantCulture));
				}
			}
			string wallSEOpposite = reader.GetAttribute("WallSEOpposite");
			if (wallSEOpposite != null)
			{
				this.m_wallSEOpposite = Database.Instance.GetEntry<GameDBWall>(wallSEOpposite);
				string wallColorSEOppositeR = reader.GetAttribute("WallColorSEOppositeR");
				string wallColorSEOppositeG = reader.GetAttribute("WallColorSEOppositeG");
				string wallColorSEOppositeB = reader.GetAttribute("WallColorSEOppositeB");
				if (wallColorSEOppositeR != null && wallColorSEOppositeG != null && wallColorSEOppositeB != null)
				{
					this.m_wallColorSEOpposite = new Color(float.Parse(wallColorSEOppositeR, CultureInfo.InvariantCulture), float.Parse(wallColorSEOppositeG, CultureInfo.InvariantCulture), float.Parse(wallColorSEOppositeB, CultureInfo.InvariantCulture));
				}
			}
		}

		public GameDBWall m_wallSW;

		public Color m_wallColorSW;

		/// <summary>
		/// A Color struct used to hold the HSV form of m_wallColorSW. It is set only through the
		/// WallColorSW setter.
		/// </summary>
		public Color m_wallColorSWHSV;

		public GameDBWall m_wallSE;

		public Color m_wallColorSE;

		public Color m_wallColorSEHSV;

		/// <summary>
		/// Both opposite walls are saved and restored with their colors but are not destroyed here.
		/// </summary>
		public GameDBWall m_wallSWOpposite;

		public Color m_wallColorSWOpposite;

		public GameDBWall m_wallSEOpposite;

		public Color m_wallColorSEOpposite;

		/// <summary>
		/// Each door is created in ReadXml with this TileWalls as an argument and the current
		/// m_position. Destroy tears it down.
		/// </summary>
		public Door m_doorSW;

		public Door m_doorSE;

		public Vector2i m_position;
	}
}
