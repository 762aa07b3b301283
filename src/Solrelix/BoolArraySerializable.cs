/*
 * Stores a rectangular grid of flags, saves it to XML as a list of only the true cells, and finds
 * a large filled rectangle in it. WriteXml and ReadXml are paired: reading allocates a grid of the
 * saved width and height, all false, and sets just the listed cells. GetBiggestArea scans every
 * true cell and asks GetArea how far a rectangle can grow from it.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using GLib;
using UnityEngine;
using Solrelix;

namespace Solrelix
{
	public class BoolArraySerializable : IXmlSerializable
	{
		public int m_sizeX;
		public int m_sizeY;

		public bool[,] m_data;

		/// <summary>
		/// If either size is zero or less, no grid is allocated and a warning is logged; full sets
		/// every cell to true.
		/// </summary>
		public BoolArraySerializable(int sizeX, int sizeY, bool full)
		{
			m_sizeX = sizeX;
			m_sizeY = sizeY;
			if(sizeX > 0 && sizeY > 0)
			{
				m_data = new bool[sizeX, sizeY];

				if(full)
				{
					for(int x = 0; x < m_sizeX; x++)
					{
						for(int y = 0; y < m_sizeY; y++)
						{
							m_data[x, y] = true;
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("Zero size bool array!");
			}
		}

		/// <summary>
		/// Parameterless constructor for XmlSerializer, which then fills the fields through
		/// ReadXml.
		/// </summary>
		public BoolArraySerializable()
		{
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
		
		/// <summary>
		/// Only true cells are written, each as a V element with X and Y, so an empty grid saves as
		/// just Width, Height and an empty Values element.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Width", "" + m_sizeX);
			writer.WriteAttributeString("Height", "" + m_sizeY);
			
			writer.WriteStartElement("Values"); 

			for(int x = 0; x < m_sizeX; x++)
			{
				for(int y = 0; y < m_sizeY; y++)
				{
					if(m_data[x, y])
					{
						writer.WriteStartElement("V");
						writer.WriteAttributeString("X", x.ToString());
						writer.WriteAttributeString("Y", y.ToString());
						writer.WriteEndElement();
					}
				}
			}

			writer.WriteEndElement(); 
		}
		
		public void ReadXml(XmlReader readerMap)
		{
			int depth = readerMap.Depth;
			m_sizeX = int.Parse(readerMap.GetAttribute("Width"));
			m_sizeY = int.Parse(readerMap.GetAttribute("Height"));

			m_data = new bool[m_sizeX, m_sizeY];

			if(readerMap.ReadToDescendant("Values"))
			{
				XmlReader ValuesReader = readerMap.ReadSubtree();				
				ValuesReader.Read();
				// Each V is read through its own subtree reader. Closing that reader leaves the
				// values reader at the end of that V, so ReadToNextSibling continues from the
				// right place.
				if(ValuesReader.ReadToDescendant("V"))
				{
					do
					{ 
						XmlReader VReader = ValuesReader.ReadSubtree(); 
						VReader.Read(); 
						int x = int.Parse(VReader.GetAttribute("X"));
						int y = int.Parse(VReader.GetAttribute("Y"));

						m_data[x, y] = true;

						VReader.Close();
						VReader = null;
					} while(ValuesReader.ReadToNextSibling("V"));
				}

				ValuesReader.Close();
				ValuesReader = null;
			}
			// XmlSerializer reads on after this element, so its end tag is consumed here.
			while (readerMap.Depth > depth) readerMap.Read();
			readerMap.Read();
		}

		public int GetValueCount()
		{
			int count = 0;

			for(int x = 0; x < m_sizeX; x++)
			{
				for(int y = 0; y < m_sizeY; y++)
				{
					if(m_data[x, y])
					{
						count++;
					}
				}
			}

			return count;
		}

		/// <summary>
		/// Picks the start cell whose grown rectangle has the largest shorter side, so a 3x3 block
		/// beats a 2x8 strip. Ties keep the first cell found, scanning x then y. The end corner is
		/// exclusive: size 3x2 at (1,4) gives (1,4) to (4,6). An all-false grid gives the empty
		/// range at (0,0).
		/// </summary>
		public Range2i GetBiggestArea()
		{
			int maxAreaSizeX = 0;
			int maxAreaSizeY = 0;
			int maxAreaSize = 0;

			int maxAreaPositionX = 0;
			int maxAreaPositionY = 0;
			
			for(int x = 0; x < m_sizeX; x++)
			{
				for(int y = 0; y < m_sizeY; y++)
				{
					// GetArea checks only the cells it grows into, so a false cell starts no area.
					if(!m_data[x, y])
					{
						continue;
					}
					Vector2i area = GetArea(x, y);
					int areaSize = Math.Min(area.m_x, area.m_y);
					if(areaSize > maxAreaSize)
					{
						maxAreaSize = areaSize;
						maxAreaSizeX = area.m_x;
						maxAreaSizeY = area.m_y;
						maxAreaPositionX = x;
						maxAreaPositionY = y;
					}
				}
			}

			return new Range2i(new Vector2i(maxAreaPositionX, maxAreaPositionY), new Vector2i(maxAreaPositionX + maxAreaSizeX, maxAreaPositionY + maxAreaSizeY));
		}

		/// <summary>
		/// Grows a rectangle from (x, y), always trying the shorter side first. When the width is
		/// not more than the height it tries to add the next column, otherwise the next row, and if
		/// that side is blocked it tries the other one. A side is blocked when any new cell is
		/// false or past the grid edge, and growth stops when neither side can extend. Example: in
		/// a 3x3 all-true grid from (0,0) the size goes 1x1, 2x1, 2x2, 3x2, 3x3, and then both
		/// sides hit the edge.
		/// </summary>
		private Vector2i GetArea(int x, int y)
		{
			int sizeX = 1;
			int sizeY = 1;

			bool increased = true;
			while(increased)
			{
				increased = false;
				if(sizeX <= sizeY)
				{
					// allTrue becomes true as soon as a blocking cell is found, so false
					// afterwards means the whole new column is free.
					bool allTrue = false;
					for(int yy = y; yy < y + sizeY; yy++)
					{
						if(yy >= m_sizeY ||
						   x + sizeX >= m_sizeX ||
						   !m_data[x + sizeX, yy])
						{
							allTrue = true;
							break;
						}
					}
					
					if(!allTrue)
					{
						increased = true;
						sizeX++;
					}
					else
					{
						allTrue = false;
						for(int xx = x; xx < x + sizeX; xx++)
						{
							if(xx >= m_sizeX ||
							   y + sizeY >= m_sizeY ||
							   !m_data[xx, y + sizeY])
							{
								allTrue = true;
								break;
							}
						}
						
						if(!allTrue)
						{
							increased = true;
							sizeY++;
						}
					}
				}
				else
				{
					bool allTrue = false;
					for(int xx = x; xx < x + sizeX; xx++)
					{
						if(xx >= m_sizeX ||
						   y + sizeY >= m_sizeY ||
						   !m_data[xx, y + sizeY])
						{
							allTrue = true;
							break;
						}
					}
					
					if(!allTrue)
					{
						increased = true;
						sizeY++;
					}
					else
					{
						allTrue = false;
						for(int yy = y; yy < y + sizeY; yy++)
						{
							if(yy >= m_sizeY ||
							   x + sizeX >= m_sizeX ||
							   !m_data[x + sizeX, yy])
							{
								allTrue = true;
								break;
							}
						}
						
						if(!allTrue)
						{
							increased = true;
							sizeX++;
						}
					}
				}
				
			}

			return new Vector2i(sizeX, sizeY);
		}
	}
}
