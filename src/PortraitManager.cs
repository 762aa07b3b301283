/*
 * Keeps one PortraitSlot per Entity and ticks every stored slot each frame, so each one can finish
 * its two-step render. Creating a slot for an entity that already has one destroys the old slot
 * first. Removing one slot, or calling Destroy for all of them, frees their cameras, textures and
 * geometry.
 */
using UnityEngine;
using GLib;
using Solrelix;
using System.Collections.Generic;


public class PortraitManager : MonoBehaviour
{
	public static readonly int PORTRAIT_SLOT_CARD = 0;
	public static readonly int PORTRAIT_SLOT_HIRING = 1;

	public GameObject m_cameraPrefab;
	public GameObject m_portraitPanelPrefab;

	static PortraitManager sm_instance;

	public Dictionary<Entity, PortraitSlot> m_portraitSlots;

	public static PortraitManager Instance
	{
		get
		{
			return sm_instance;
		}
	}

	// Use this for initialization
	public void Awake()
	{
		// The first instance becomes Instance; any later instance destroys its own GameObject.
		if(sm_instance == null)
		{
			sm_instance = this;
		}
		else
		{
			if(sm_instance != this)
			{
				Destroy(gameObject);
			}
		}
		m_portraitSlots = new Dictionary<Entity, PortraitSlot>();
	}
	
	// Update is called once per frame
	public void Update()
	{
		foreach(PortraitSlot slot in m_portraitSlots.Values)
		{
			slot.Update();
		}
	}

	/// <summary>
	/// Destroys every slot and then empties the map. This is a plain method, separate from Unity's
	/// static Destroy.
	/// </summary>
	public void Destroy()
	{
		foreach(PortraitSlot slot in m_portraitSlots.Values)
		{
			slot.Destroy();
		}
		m_portraitSlots.Clear();
	}

	public void CreatePortraitSlot(Entity character)
	{
		PortraitSlot oldSlot = GetSlot(character);
		if(oldSlot != null)
		{
			oldSlot.Destroy();
		}
		// Every portrait renders at 128 by 160 pixels under this object.
		m_portraitSlots[character] = new PortraitSlot(m_cameraPrefab, gameObject, new Vector2i(128, 160), character);
	}

	public void DestroyPortraitGeometry(Entity character)
	{
		PortraitSlot slot = GetSlot(character);
		if(slot != null)
		{
			slot.Destroy();
			m_portraitSlots.Remove(character);
		}
		else
		{
			Debug.LogWarning("Portrait slot already destroyed");
		}
	}

	public PortraitSlot GetSlot(Entity character)
	{
		if(m_portraitSlots.ContainsKey(character))
			return m_portraitSlots[character];
		return null;
	}
}
