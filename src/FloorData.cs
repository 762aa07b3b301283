/*
 * Wraps a floor and builds an initialised map renderer for it when constructed.
 */
using UnityEngine;
using Solrelix;

public class FloorData
{
	public MapRenderer m_mapRenderer;
	public Floor m_floor;
	public FloorData( Solrelix.Floor floor )
	{
		m_floor = floor;
		m_mapRenderer = new MapRenderer( floor, null );
		m_mapRenderer.Init();
	}
}
