using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Walls and doors on a tile's SW and SE edges, plus the opposite-side walls, each with a
	/// colour, read from and written to XML attributes.
	/// </summary>
	public class TileWalls : Entity, IXmlSerializable
	{
	    public TileWalls()
		{
		}

		public TileWalls(Vector2i position)
		{
			this.m_position = position;
		}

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

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Setting either wall colour also refreshes its HSV copy; writing m_wallColorSE or
		/// m_wallColorSW directly leaves the HSV copy out of date.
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
		/// A tile with only opposite walls writes no element, because output needs a SW or SE wall.
		/// Colours use the invariant culture so they parse back on any locale.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (this.m_wallSE != null || this.m_wallSW != null)
			{
				writer.WriteStartElement("TileWalls");
				writer.WriteAttributeString("X", this.m_position.m_x.ToString());
				writer.WriteAttributeString("Y", this.m_position.m_y.ToString());
				if (this.m_wallSW != null)
				{
					writer.WriteAttributeString("WallSW", this.m_wallSW.DatabaseID.ToString());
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
		/// Reads the attributes of the element the reader is on. Attributes that are missing leave
		/// their fields unchanged. A colour is applied only when all three channels are present.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			string attribute = reader.GetAttribute("WallSW");
			if (attribute != null)
			{
				this.m_wallSW = Database.Instance.GetEntry<GameDBWall>(attribute);
				string attribute2 = reader.GetAttribute("WallColorSWR");
				string attribute3 = reader.GetAttribute("WallColorSWG");
				string attribute4 = reader.GetAttribute("WallColorSWB");
				if (attribute2 != null && attribute3 != null && attribute4 != null)
				{
					// Goes through the property so the HSV copy is rebuilt too.
					this.WallColorSW = new Color(float.Parse(attribute2, CultureInfo.InvariantCulture), float.Parse(attribute3, CultureInfo.InvariantCulture), float.Parse(attribute4, CultureInfo.InvariantCulture));
				}
				// Doors are read only under an existing wall on the same side.
				string attribute5 = reader.GetAttribute("DoorSW");
				if (attribute5 != null)
				{
					string attribute6 = reader.GetAttribute("DoorSWOrientation");
					// A missing or "None" orientation falls back to SW. Any other value must name
					// a Direction member, or Enum.Parse throws.
					if (attribute6 == null || attribute6 == "None")
					{
						this.m_doorSW = new Door(Database.Instance.GetEntry<GameDBDoor>(attribute5), this.m_position, Direction.SW, 0, this, null);
					}
					else
					{
						this.m_doorSW = new Door(Database.Instance.GetEntry<GameDBDoor>(attribute5), this.m_position, (Direction)Enum.Parse(typeof(Direction), attribute6), 0, this, null);
					}
					string attribute7 = reader.GetAttribute("DoorColorSWR");
					string attribute8 = reader.GetAttribute("DoorColorSWG");
					string attribute9 = reader.GetAttribute("DoorColorSWB");
					if (attribute7 != null && attribute8 != null && attribute9 != null)
					{
						this.m_doorSW.Color = new Color(float.Parse(attribute7, CultureInfo.InvariantCulture), float.Parse(attribute8, CultureInfo.InvariantCulture), float.Parse(attribute9, CultureInfo.InvariantCulture));
					}
				}
			}
			string attribute10 = reader.GetAttribute("WallSE");
			if (attribute10 != null)
			{
				this.m_wallSE = Database.Instance.GetEntry<GameDBWall>(attribute10);
				string attribute11 = reader.GetAttribute("WallColorSER");
				string attribute12 = reader.GetAttribute("WallColorSEG");
				string attribute13 = reader.GetAttribute("WallColorSEB");
				if (attribute11 != null && attribute12 != null && attribute13 != null)
				{
					this.WallColorSE = new Color(float.Parse(attribute11, CultureInfo.InvariantCulture), float.Parse(attribute12, CultureInfo.InvariantCulture), float.Parse(attribute13, CultureInfo.InvariantCulture));
				}
				string attribute14 = reader.GetAttribute("DoorSE");
				if (attribute14 != null)
				{
					string attribute15 = reader.GetAttribute("DoorSEOrientation");
					if (attribute15 == null || attribute15 == "None")
					{
						// The SE door's fallback orientation is also SW.
						this.m_doorSE = new Door(Database.Instance.GetEntry<GameDBDoor>(attribute14), this.m_position, Direction.SW, 0, this, null);
					}
					else
					{
						this.m_doorSE = new Door(Database.Instance.GetEntry<GameDBDoor>(attribute14), this.m_position, (Direction)Enum.Parse(typeof(Direction), attribute15), 0, this, null);
					}
					string attribute16 = reader.GetAttribute("DoorColorSER");
					string attribute17 = reader.GetAttribute("DoorColorSEG");
					string attribute18 = reader.GetAttribute("DoorColorSEB");
					if (attribute16 != null && attribute17 != null && attribute18 != null)
					{
						this.m_doorSE.Color = new Color(float.Parse(attribute16, CultureInfo.InvariantCulture), float.Parse(attribute17, CultureInfo.InvariantCulture), float.Parse(attribute18, CultureInfo.InvariantCulture));
					}
				}
			}
			string attribute19 = reader.GetAttribute("WallSWOpposite");
			if (attribute19 != null)
			{
				this.m_wallSWOpposite = Database.Instance.GetEntry<GameDBWall>(attribute19);
				string attribute20 = reader.GetAttribute("WallColorSWOppositeR");
				string attribute21 = reader.GetAttribute("WallColorSWOppositeG");
				string attribute22 = reader.GetAttribute("WallColorSWOppositeB");
				if (attribute20 != null && attribute21 != null && attribute22 != null)
				{
					// Opposite wall colours have no HSV copy, so they are set on the field
					// directly.
					this.m_wallColorSWOpposite = new Color(float.Parse(attribute20, CultureInfo.InvariantCulture), float.Parse(attribute21, CultureInfo.InvariantCulture), float.Parse(attribute22, CultureInfo.InvariantCulture));
				}
			}
			string attribute23 = reader.GetAttribute("WallSEOpposite");
			if (attribute23 != null)
			{
				this.m_wallSEOpposite = Database.Instance.GetEntry<GameDBWall>(attribute23);
				string attribute24 = reader.GetAttribute("WallColorSEOppositeR");
				string attribute25 = reader.GetAttribute("WallColorSEOppositeG");
				string attribute26 = reader.GetAttribute("WallColorSEOppositeB");
				if (attribute24 != null && attribute25 != null && attribute26 != null)
				{
					this.m_wallColorSEOpposite = new Color(float.Parse(attribute24, CultureInfo.InvariantCulture), float.Parse(attribute25, CultureInfo.InvariantCulture), float.Parse(attribute26, CultureInfo.InvariantCulture));
				}
			}
		}

		public GameDBWall m_wallSW;

		public Color m_wallColorSW;

		public Color m_wallColorSWHSV;

		public GameDBWall m_wallSE;

		public Color m_wallColorSE;

		public Color m_wallColorSEHSV;

		public GameDBWall m_wallSWOpposite;

		public Color m_wallColorSWOpposite;

		public GameDBWall m_wallSEOpposite;

		public Color m_wallColorSEOpposite;

		public Door m_doorSW;

		public Door m_doorSE;

		public Vector2i m_position;
	}
}
