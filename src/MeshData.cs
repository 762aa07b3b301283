/*
 * Groups a Unity Mesh with its vertex, texture-coordinate, lightmap, color and index arrays and a
 * capacity value.
 */
using UnityEngine;


public class MeshData
{
	public int m_capacity;

	public Mesh m_mesh;
	public Vector3[] m_vertices;
	public Vector2[] m_texCoords;
	public Vector2[] m_texCoordsPattern;
	public Vector2[] m_texCoordsLightmap;
	public int[] m_indices;
	public Color[] m_vertexColors;
}
