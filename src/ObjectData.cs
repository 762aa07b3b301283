/*
 * Value struct bundling a tile object with its world position, orientation, texture IDs and
 * offsets; GetScale reads the scale from the tile object's database entry rather than storing one.
 */
using UnityEngine;
using GLib;

public struct ObjectData
{
	public Solrelix.TileObject m_tileObject;
	public Vector2f m_worldPosition;
	public GLib.Direction m_orientation;
	public int m_tileSide;
	public int m_textureID;
	public int m_textureIDBack;
	public float m_zOffset;
	public float m_zoomScale;
	public bool m_highlighted;
	public float m_attachmentOffsetY;
	public Vector2f m_attachedOffset;

	public float GetScale()
	{
		return m_tileObject.m_state.m_gameDBObject.Entry.GetScale();
	}
}
