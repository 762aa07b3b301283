/*
 * Keeps a rectangular map's per-cell data in arrays indexed [x, y] and sized by m_size: tiles with
 * floor types, wall pairs, access rights and foundation codes. It moves that data to and from XML
 * through IXmlSerializable. The size-taking constructor and ReadXml both call CreateEmpty first,
 * which allocates every layer and fills a default banded floor layout, so any cell a file does not
 * mention keeps those defaults. WriteXml emits the map attributes followed by Tiles, Walls,
 * AccessRights and Foundations sections, and ReadXml looks for them in that same order. The
 * parameterless constructor only sets the version and leaves the arrays unallocated until ReadXml
 * runs.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using GLib;
using Ionic.Zip;

namespace Solrelix
{
    /// <summary>
    /// Holds one access-rights value per cell, indexed [x, y]; CreateEmpty allocates the array and
    /// sets every cell to PEDESTRIAN.
    /// </summary>
    public class MapLogisticsLayer
    {
        public AccessRights[,] m_accessRights;
    };

    /// <summary>
    /// Stores one foundation code per cell in m_foundations, using the byte constants below; a
    /// freshly allocated array is all zero, which is OUTDOORS.
    /// </summary>
    public class FoundationsLayer
    {
        public const byte OUTDOORS = 0;
        public const byte EDGE = 1;
        public const byte FOUNDATIONS = 2;
        public const byte LOCKED = 3;

        public byte[,] m_foundations;
        /// <summary>
        /// MapPersistentData.ReadXml sets this when it finds no Foundations section, and every cell
        /// is then left at OUTDOORS.
        /// </summary>
        public bool m_missingInMap = false;
    };

    public class MapPersistentData : IXmlSerializable
    {
        /// <summary>
        /// Each tile is constructed with its own [x, y] position.
        /// </summary>
        public Tile[,] m_tiles;
        /// <summary>
        /// Entries may be null; WriteXml skips null entries instead of writing them.
        /// </summary>
        public TileWalls[,] m_tileWalls;

        /// <summary>
        /// WriteXml stamps every save with this value, not with m_version.
        /// </summary>
        public readonly long sm_version = 201705160001L;
        /// <summary>
        /// Starts as sm_version and is replaced by the file's Version attribute when ReadXml finds
        /// one.
        /// </summary>
        public long m_version;

        /// <summary>
        /// Width is in m_x and height in m_y; CreateEmpty sizes every layer from this, so the
        /// arrays only match it after CreateEmpty has run.
        /// </summary>
        public Vector2i m_size;


        public MapLogisticsLayer m_mapLogisticsLayer;
        public FoundationsLayer m_foundationsLayer;

        public MapPersistentData()
        {
            m_version = sm_version;
        }

        public MapPersistentData(Vector2i size)
        {
            m_size = size;
            m_version = sm_version;

            CreateEmpty();
        }

        /// <summary>
        /// Allocates every layer at m_size and fills in defaults, discarding whatever the layers
        /// held before; it looks up three floor types from Database.Instance by key.
        /// </summary>
        private void CreateEmpty()
        {
            m_tiles = new Tile[m_size.m_x, m_size.m_y];

            m_tileWalls = new TileWalls[m_size.m_x, m_size.m_y];
            m_mapLogisticsLayer = new MapLogisticsLayer();
            m_foundationsLayer = new FoundationsLayer();

            m_mapLogisticsLayer.m_accessRights = new AccessRights[
                m_size.m_x,
                m_size.m_y
            ];
            m_foundationsLayer.m_foundations = new byte[
                m_size.m_x,
                m_size.m_y
            ];

            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    m_tiles[x, y] = new Tile(new Vector2i(x, y));

                    m_tileWalls[x, y] = new TileWalls(
                        new Vector2i(x, y)
                    );
                    // New, empty walls are marked dirty too, matching what ReadXml and
                    // GenerateRandomWalls do.
                    m_tileWalls[x, y].SetDirty(true);
                }
            }

            GameDBFloorType concrete = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK");
            GameDBFloorType road = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROAD");
            GameDBFloorType forest = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");

            // Floor types come in horizontal bands by y: rows 0–2 concrete, 3–8 road, 9–11
            // concrete, and 12 and up grass. For example, y = 10 fails the first two tests and
            // gets concrete. This pass builds new Tile objects in place of those from the loop
            // above.
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    m_tiles[x, y] = new Tile(new Vector2i(x, y));
                    
                    if (y < 3)
                    {
                        m_tiles[x, y].FloorType = concrete;
                    }
                    else if (y < 9)
                    {
                        m_tiles[x, y].FloorType = road;
                    }
                    else if (y < 12)
                    {
                        m_tiles[x, y].FloorType = concrete;
                    }
                    else
                    {
                        m_tiles[x, y].FloorType = forest;
                    }
                }
            }


            // Cells that are not listed in a file's AccessRights section keep this value.
            for (int i = 0; i < m_size.m_x; i++)
            {
                for (int j = 0; j < m_size.m_y; j++)
                {
                    m_mapLogisticsLayer.m_accessRights[i, j] = AccessRights.PEDESTRIAN;
                }
            }
        }

        /// <summary>
        /// Replaces every tile with a fresh one whose floor type is picked by index from the
        /// database entry list, so at least three entries must exist. Columns 0–1 and the last two
        /// columns get entry 2 (width 20: x = 0, 1, 18, 19). Elsewhere, when x and y are both above
        /// 5, a roll below 20 out of 0–99 gives entry 1 about one time in five. Everything else
        /// gets entry 0.
        /// </summary>
        public void DebugGenerateFloorTiles()
        {
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    m_tiles[x, y] = new Tile(new Vector2i(x, y));

                    if (x < 2 || x > m_size.m_x - 3)
                    {
                        m_tiles[x, y].FloorType =
                            Database.Instance.GetEntries<GameDBFloorType>()[2];
                    }
                    else if (UnityEngine.Random.Range(0, 100) < 20 && y > 5 && x > 5)
                    {
                        m_tiles[x, y].FloorType =
                            Database.Instance.GetEntries<GameDBFloorType>()[1];
                    }
                    else
                    {
                        m_tiles[x, y].FloorType =
                            Database.Instance.GetEntries<GameDBFloorType>()[0];
                    }
                }
            }
        }

        /// <summary>
        /// Adds random walls on top of the existing TileWalls, so every cell must already hold a
        /// TileWalls object. The SE and SW sides each get a wall independently with a 10-in-100
        /// chance, and a side that misses keeps its current wall.
        /// </summary>
        public void GenerateRandomWalls()
        {
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    // Uses wall entry 1 when y mod 32 is 17–31, else entry 0: y = 20 gives 1, y =
                    // 16 gives 0, and y = 40 (remainder 8) gives 0.
                    int wallIndex = ((y % 32) > 16 ? 1 : 0);
                    if (UnityEngine.Random.Range(0, 100) < 10)
                    {
                        m_tileWalls[x, y].m_wallSE
                            = Database.Instance.GetEntries<GameDBWall>()[wallIndex];
                    }
                    if (UnityEngine.Random.Range(0, 100) < 10)
                    {
                        m_tileWalls[x, y].m_wallSW
                            = Database.Instance.GetEntries<GameDBWall>()[wallIndex];
                    }
                    m_tileWalls[x, y].SetDirty(true);
                }
            }
        }

        /// <summary>
        /// No schema is supplied for this type.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // These attributes go onto the element the caller has already opened. ReadXml parses
            // them with int.Parse and long.Parse, so Width and Height must be present on load.
            writer.WriteAttributeString("Width", string.Empty + m_size.m_x);
            writer.WriteAttributeString("Height", string.Empty + m_size.m_y);
            writer.WriteAttributeString("Version", string.Empty + sm_version);

            //Save tiles
            writer.WriteStartElement("Tiles");
            // Every tile is written in x-major order, so no entry of m_tiles may be null here;
            // ReadXml takes each tile's position from its X and Y attributes, not from this order.
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    m_tiles[x, y].WriteXml(writer);
                }
            }
            writer.WriteEndElement();

            //Save walls
            writer.WriteStartElement("Walls");
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    if (m_tileWalls[x, y] != null)
                    {
                        m_tileWalls[x, y].WriteXml(writer);
                    }
                }
            }
            writer.WriteEndElement();

            // Save access rights
            writer.WriteStartElement("AccessRights");
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    // Only levels above 1 are written. On load, any cell left out keeps the
                    // PEDESTRIAN value that CreateEmpty gives it.
                    if ((int)m_mapLogisticsLayer.m_accessRights[x, y] > 1)
                    {
                        writer.WriteStartElement("TileAccessRights");
                        writer.WriteAttributeString("X", (x).ToString());
                        writer.WriteAttributeString("Y", (y).ToString());
                        writer.WriteAttributeString("AccessRightsLevel",
                            ((int)m_mapLogisticsLayer.m_accessRights[x, y]).ToString());
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();

            // Save base
            writer.WriteStartElement("Foundations");
            // Every cell is written, zeros included, so a saved Foundations section covers the
            // whole grid.
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    writer.WriteStartElement("Foundation");
                    writer.WriteAttributeString("X", (x).ToString());
                    writer.WriteAttributeString("Y", (y).ToString());
                    writer.WriteAttributeString("FoundationsType",
                        m_foundationsLayer.m_foundations[x, y].ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader readerMap)
        {
            // Depth of the map element itself, used at the end to read past everything still
            // inside it.
            int depth = readerMap.Depth;
            int width = int.Parse(readerMap.GetAttribute("Width"));
            int heigth = int.Parse(readerMap.GetAttribute("Height"));
            if (readerMap.GetAttribute("Version") != null)
            {
                m_version = long.Parse(readerMap.GetAttribute("Version"));
            }
            Debug.Log("Loading map persistent data, size: "+width+", "+heigth);
            m_size = new Vector2i(width, heigth);
            // Allocating before reading any section means cells the file omits keep the defaults
            // from CreateEmpty.
            CreateEmpty();

            //Read tiles
            if (readerMap.ReadToDescendant("Tiles"))
            {
                System.Xml.XmlReader tilesSubTree = readerMap.ReadSubtree();
                // The subtree reader starts before the Tiles element; this Read moves it onto
                // Tiles so that ReadToDescendant searches Tiles' children.
                tilesSubTree.Read();
                if (tilesSubTree.ReadToDescendant("Tile"))
                {
                    do
                    {
                        System.Xml.XmlReader tileSubTree = tilesSubTree.ReadSubtree();
                        tileSubTree.Read();
                        // Coordinates outside m_size make the array access throw, which aborts the
                        // load.
                        int x = int.Parse(tileSubTree.GetAttribute("X"));
                        int y = int.Parse(tileSubTree.GetAttribute("Y"));
                        m_tiles[x, y] = new Tile(new Vector2i(x, y));
                        m_tiles[x, y].ReadXml(tileSubTree);
                        // Loaded tiles are marked dirty so that they are refreshed; the TileWalls
                        // objects read from the file are marked dirty in the same way.
                        m_tiles[x, y].SetDirty(true);

                        // Closing the child reader moves its parent past this Tile element, ready
                        // for ReadToNextSibling.
                        tileSubTree.Close();
                    } while (tilesSubTree.ReadToNextSibling("Tile"));
                }

                tilesSubTree.Close();
            }
            // Closing the Tiles subtree left readerMap on the Tiles end tag. Sections are then
            // searched with ReadToNextSibling in written order, and a missing one leaves the
            // reader at the map's end tag, so later sections are not found either and keep their
            // defaults.
            Debug.Log("Reader at " + readerMap.Name);

            //Read Walls
            if (readerMap.ReadToNextSibling("Walls"))
            {
                System.Xml.XmlReader wallsSubTree = readerMap.ReadSubtree();
                if (wallsSubTree.ReadToDescendant("TileWalls"))
                {
                    do
                    {
                        System.Xml.XmlReader tileWallSubTree = wallsSubTree.ReadSubtree();
                        tileWallSubTree.Read();
                        int x = int.Parse(tileWallSubTree.GetAttribute("X"));
                        int y = int.Parse(tileWallSubTree.GetAttribute("Y"));
                        m_tileWalls[x, y] = new TileWalls(new Vector2i(x, y));
                        m_tileWalls[x, y].ReadXml(tileWallSubTree);
                        m_tileWalls[x, y].SetDirty(true);

                        tileWallSubTree.Close();
                    } while (wallsSubTree.ReadToNextSibling("TileWalls"));
                }

                wallsSubTree.Close();
            }
            Debug.Log("Reader at " + readerMap.Name);

            //Access rights
            if (readerMap.ReadToNextSibling("AccessRights"))
            {
                System.Xml.XmlReader AccessRightsSubtree = readerMap.ReadSubtree();
                if (AccessRightsSubtree.ReadToDescendant("TileAccessRights"))
                {
                    do
                    {
                        System.Xml.XmlReader TileAccessRightsSubTree = AccessRightsSubtree.ReadSubtree();
                        TileAccessRightsSubTree.Read();
                        int x = int.Parse(TileAccessRightsSubTree.GetAttribute("X"));
                        int y = int.Parse(TileAccessRightsSubTree.GetAttribute("Y"));
                        int accessRightsLevel = int.Parse(TileAccessRightsSubTree.GetAttribute("AccessRightsLevel"));
                        // Whatever integer the file holds is cast straight to AccessRights.
                        m_mapLogisticsLayer.m_accessRights[x, y] = (AccessRights)accessRightsLevel;
                        TileAccessRightsSubTree.Close();
                    } while (AccessRightsSubtree.ReadToNextSibling("TileAccessRights"));
                }
            }
            Debug.Log("Reader at " + readerMap.Name);

            //Read Base
            if (readerMap.ReadToNextSibling("Foundations"))
            {
                System.Xml.XmlReader foundationSubTree = readerMap.ReadSubtree();
                if (foundationSubTree.ReadToDescendant("Foundation"))
                {
                    do
                    {
                        System.Xml.XmlReader baseSubTree = foundationSubTree.ReadSubtree();
                        baseSubTree.Read();
                        int x = int.Parse(baseSubTree.GetAttribute("X"));
                        int y = int.Parse(baseSubTree.GetAttribute("Y"));
                        // byte.Parse throws on anything outside 0–255, which ends the load.
                        byte foundationItem =
                            byte.Parse(baseSubTree.GetAttribute("FoundationsType"));
                        m_foundationsLayer.m_foundations[x, y] = foundationItem;
                        baseSubTree.Close();
                    } while (foundationSubTree.ReadToNextSibling("Foundation"));
                }
            }
            else
            {
                // The flag lets callers tell a layer that defaulted to OUTDOORS apart from one
                // that was loaded from the file.
                m_foundationsLayer.m_missingInMap = true;
            }

            Debug.Log("Reader at "+readerMap.Name);

            // XmlSerializer reads on after this element, so its end tag is consumed here.
            while (readerMap.Depth > depth) readerMap.Read();
            readerMap.Read();
        }
    }
}
