/*
 * Wraps a Unity GameObject that has a MeshFilter and MeshRenderer, together with the CPU-side
 * buffers of its quad mesh. Reserve allocates buffers for a given number of quads, callers write
 * into the MeshData arrays, and UpdateMesh copies them back into the mesh. Pattern UVs (uv3) and
 * vertex colours are allocated and uploaded only when requested at construction. PortraitIconData
 * and RoomData group such objects for a room's marker, icons and portrait slots. RoomData creates
 * portrait slots on demand and destroys its objects together.
 */
using System.Collections.Generic;
using UnityEngine;
using GLib;
using Solrelix;

//stores a set of vertex, index and uv-buffers that can be used to construct a mesh
//together with a gameobject and a mesh
public class RendererObject {
	public GameObject m_gameObject;
	public MeshData m_meshData;

	/// <summary>
	/// Both flags are fixed at construction and decide whether Reserve and UpdateMesh handle uv3
	/// and colors.
	/// </summary>
	private readonly bool m_twoTextures;
	private readonly bool m_vertexColors;

	public RendererObject( string name, string materialID, string textureID, int capacity, GameObject hierarchyParent=null ) : 
		this( name, materialID, textureID, capacity, false, false, hierarchyParent )
	{
		
	}

	/// <summary>
	/// Loads the material from Resources and the texture from the streaming asset manager; a null
	/// textureID leaves the material with no main texture.
	/// </summary>
	public RendererObject( string name, string materialID, string textureID, int capacity,
	                         bool twoTextures, bool vertexColors, GameObject hierarchyParent=null, Texture2D lightmapTexture=null) : 
		this( name,
		     Resources.Load( materialID, typeof(Material) ) as Material,
		     textureID != null ? StreamingAssetManager.GetInstance().GetTexture(textureID) : null,
		     capacity, twoTextures, vertexColors, hierarchyParent, lightmapTexture) 
	{
		
		
	}

    public bool m_colorsDirty = true;

	//capacity is the max number of quads it can store
	public RendererObject( string name, Material material, Texture texture, int capacity, bool twoTextures, bool vertexColors, GameObject hierarchyParent=null, Texture2D lightmapTexture=null) {
		m_twoTextures = twoTextures;
		m_vertexColors = vertexColors;


		m_gameObject = new GameObject(name);
		m_meshData = new MeshData ();
		m_meshData.m_mesh = new Mesh();
		m_gameObject.AddComponent<MeshFilter> ().mesh = m_meshData.m_mesh;
		m_gameObject.AddComponent<MeshRenderer> ();
		m_gameObject.GetComponent<Renderer> ().material = material;
		m_gameObject.GetComponent<Renderer> ().material.mainTexture = texture;
		// The lightmap is bound to the shader property _LightMapTex and may be null.
		m_gameObject.GetComponent<Renderer> ().material.SetTexture("_LightMapTex", lightmapTexture);
		// Reserve must run after the flags are set, since it reads them.
		Reserve (capacity);
		if( hierarchyParent != null ) {
			m_gameObject.transform.SetParent(hierarchyParent.transform);
		}
	}
	

	
	//reserves more memory for the quad buffers
	//use quite sparingly, since each reallocation will take time and may cause a lag spike
	public void Reserve( int capacity ) {
		// Each quad uses 4 vertices and 6 indices, so a capacity of 100 allocates 400 vertices,
		// UVs and colours and 600 indices.
		m_meshData.m_capacity = capacity;
		m_meshData.m_mesh.vertices = new Vector3[ 4 * capacity ];
		m_meshData.m_mesh.triangles = new int[ 6 * capacity ];
		m_meshData.m_mesh.uv = new Vector2[ 4 * capacity ];
		m_meshData.m_mesh.uv2 = new Vector2[ 4 * capacity ];
		if (m_twoTextures) {
			m_meshData.m_mesh.uv3 = new Vector2[ 4 * capacity ];
		}
		if (m_vertexColors) {
			m_meshData.m_mesh.colors = new Color[ 4 * capacity ];
		}
		// Unity's mesh array getters return copies, so writes to these MeshData arrays reach the
		// mesh only through UpdateMesh.
		m_meshData.m_vertices = m_meshData.m_mesh.vertices;
		m_meshData.m_indices = m_meshData.m_mesh.triangles;
		m_meshData.m_texCoords = m_meshData.m_mesh.uv;
		m_meshData.m_texCoordsLightmap = m_meshData.m_mesh.uv2;
		m_meshData.m_texCoordsPattern = m_meshData.m_mesh.uv3;
		m_meshData.m_vertexColors = m_meshData.m_mesh.colors;
	}


	//updates the mesh to match the current state of the vertex, index and uv-buffers
	public void UpdateMesh() {
		m_meshData.m_mesh.vertices = m_meshData.m_vertices;
		m_meshData.m_mesh.triangles = m_meshData.m_indices;
		m_meshData.m_mesh.uv = m_meshData.m_texCoords;
		m_meshData.m_mesh.uv2 = m_meshData.m_texCoordsLightmap;
		if (m_twoTextures) {
			m_meshData.m_mesh.uv3 = m_meshData.m_texCoordsPattern;
		}
		if (m_vertexColors) {
			m_meshData.m_mesh.colors = m_meshData.m_vertexColors;
		}
		m_meshData.m_mesh.RecalculateBounds();
	}

	public void Destroy() {
        if (m_gameObject != null) {
            GameObjectManager.DestroyGameObject( m_gameObject );
		}
	}

}


public class PortraitIconData {
    public RendererObject m_rendererObject;
    public int m_slotIndex;
    public PortraitIconData() {

    }
}

public class RoomData {
	public RendererObject m_roomMarker;
	public GameObject m_validationText;

    public RendererObject m_roomIcon;
    public RendererObject m_roomIconEmployees;
    public RendererObject m_roomIconEquipment;

    public List<PortraitIconData> m_portraits;
    public Vector3 m_textPosition;

    public Vector2 m_textSize;

  
	public RoomData(  ) {
        m_portraits = new List<PortraitIconData>();
    }

	public void Destroy() {
		if (m_roomMarker != null) {
			m_roomMarker.Destroy();
		}
		if( m_validationText != null ) {
			GameObjectManager.DestroyGameObject(m_validationText);
		}

		m_roomMarker = null;
		m_validationText = null;
        // These three are destroyed without a null check, so all must have been assigned before
        // Destroy is called.
        m_roomIcon.Destroy();
        m_roomIconEmployees.Destroy();
        m_roomIconEquipment.Destroy();
        foreach (PortraitIconData data in m_portraits) {
            data.m_rendererObject.Destroy();
        }
    }

    /// <summary>
    /// Returns an existing slot, or creates one only when index equals the current count; e.g. with
    /// 2 slots index 2 appends, while index 3 logs an error and returns null.
    /// </summary>
    public PortraitIconData GetPortrait(int index, GameObject parent) {

        if (m_portraits.Count > index)
            return m_portraits[index];
        if (m_portraits.Count == index) {
            PortraitIconData data = new PortraitIconData();
            // A capacity of 1 reserves room for a single quad.
            data.m_rendererObject = new RendererObject("PortraitIcon","Materials/skewed_font", MapRenderer.TILE_TEXTURE, 1, parent);


            m_portraits.Add(data);
            return m_portraits[index];
        }
        else {
            Debug.LogError("Wrong access to portrait slot!");
            return null;
        }
    }
}
