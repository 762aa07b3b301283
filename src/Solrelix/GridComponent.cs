/*
 * Holds an entity's grid position in a small serializable data object that GetPersistentData
 * returns for saving, with a getter and a setter.
 */
using System.Xml;
using System.Xml.Serialization;

using GLib;

using UnityEngine;

namespace Solrelix
{
	[XmlRootAttribute]
	public class GridComponentPersistentData
	{
		[XmlElement]
		public Vector2i m_gridPosition;
		/// <summary>
		/// XmlSerializer requires a public parameterless constructor.
		/// </summary>
		public GridComponentPersistentData()
		{
		}
	}

	public class GridComponent : GLib.Component, GridObject
	{
		GridComponentPersistentData m_state;

		public GridComponent(Entity parent) : base(parent)
		{
			m_state = new GridComponentPersistentData();
		}

		public GridComponent(Entity parent, GridComponentPersistentData state) : base(parent)
		{
			m_state = state;
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Does nothing per tick; the position changes only through SetGridPosition.
		/// </summary>
		public override void Update(float deltaTime)
		{
		}

		public Vector2i GetGridPosition()
		{
			return m_state.m_gridPosition;
		}

		public void SetGridPosition(Vector2i position)
		{
			m_state.m_gridPosition = position;
		}
	}
}
