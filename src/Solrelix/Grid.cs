/*
 * Indexes GridObjects by integer cell so nearby objects can be found without scanning them all.
 * Each object sits in one per-cell list, and m_objectPositions remembers which cell that is, so
 * moves and removals can find the old list even after the object's own position has changed. After
 * an object moves, UpdateGridObject must be called to refile it. m_objectCounts is a separate
 * snapshot that changes only when Update runs, so GetObjectCount can lag behind the lists.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
	public class Grid
	{
		/// <summary>
		/// One list per cell, indexed [x, y]; every cell's list is created in the constructor and
		/// is never replaced.
		/// </summary>
		public List<GridObject>[,] m_objects;
		public Dictionary<GridObject, Vector2i> m_objectPositions;
		/// <summary>
		/// Refreshed only by Update; Reset and the add, remove and move methods leave it unchanged.
		/// </summary>
		public int[,] m_objectCounts;
		public readonly Vector2i m_size;

		public Grid(Vector2i size)
		{
			m_size = size;
			m_objects = new List<GridObject>[m_size.m_x, m_size.m_y];
			m_objectCounts = new int[m_size.m_x, m_size.m_y];
			m_objectPositions = new Dictionary<GridObject, Vector2i>();

			for (int i = 0; i < m_size.m_x; ++i)
			{
				for (int j = 0; j < m_size.m_y; ++j)
				{
					m_objects[i, j] = new List<GridObject>();
					m_objectCounts[i, j] = 0;
				}
			}
		}

		/// <summary>
		/// Empties the lists and the position map but keeps m_objectCounts until the next Update.
		/// </summary>
		public void Reset()
		{
			m_objectPositions.Clear();
			for (int i = 0; i < m_size.m_x; ++i)
			{
				for (int j = 0; j < m_size.m_y; ++j)
				{
					m_objects[i, j].Clear();
				}
			}
		}

		public void Update()
		{
			for (int i = 0; i < m_size.m_x; ++i)
			{
				for (int j = 0; j < m_size.m_y; ++j)
				{
					m_objectCounts[i, j] = m_objects[i, j].Count;
				}
			}
		}

		/// <summary>
		/// The object's current position must lie inside m_size, or the array index throws.
		/// </summary>
		public void AddGridObject(GridObject gridObject)
		{
			Vector2i currentPosition = gridObject.GetGridPosition();
			m_objectPositions[gridObject] = currentPosition;
			m_objects[currentPosition.m_x, currentPosition.m_y].Add(gridObject);
		}

		public void RemoveGridObject(GridObject gridObject)
		{
			// Uses the cell the object was last filed under, which may differ from its current
			// position if it moved since its last UpdateGridObject.
			Vector2i currentPosition;
			if (!m_objectPositions.TryGetValue(gridObject, out currentPosition))
			{
				currentPosition = gridObject.GetGridPosition();
			}
			m_objectPositions.Remove(gridObject);
			m_objects[currentPosition.m_x, currentPosition.m_y].Remove(gridObject);
		}

		public void UpdateGridObject(GridObject gridObject)
		{
			// An unknown object is filed at its current position, so the comparison below finds no
			// move.
			if (!m_objectPositions.ContainsKey(gridObject))
			{
				Debug.LogWarning("Object missing in grid!");
				AddGridObject(gridObject);
			}

			Vector2i currentPosition = gridObject.GetGridPosition();
			Vector2i lastPosition = m_objectPositions[gridObject];

			// For example, an object filed at (2,3) that now reports (2,4) leaves the (2,3) list,
			// joins the (2,4) list and is re-recorded there.
			if (currentPosition != lastPosition)
			{
				m_objects[lastPosition.m_x, lastPosition.m_y].Remove(gridObject);
				m_objects[currentPosition.m_x, currentPosition.m_y].Add(gridObject);
				m_objectPositions[gridObject] = currentPosition;
			}
		}

		/// <summary>
		/// The square is clamped to the grid: position (1,5), range 2 on a 10x10 grid scans x 0..3
		/// and y 3..7.
		/// </summary>
		public List<GridObject> GetGridObjects(System.Type type, Vector2i position, int range)
		{
			Vector2i lowerPosition = new Vector2i(System.Math.Max(0, position.m_x - range), System.Math.Max(0, position.m_y - range));
			Vector2i upperPosition = new Vector2i(System.Math.Min(m_size.m_x - 1, position.m_x + range), System.Math.Min(m_size.m_y - 1, position.m_y + range));
			List<GridObject> result = new List<GridObject>();

			for (int i = lowerPosition.m_x; i <= upperPosition.m_x; ++i)
			{
				for (int j = lowerPosition.m_y; j <= upperPosition.m_y; ++j)
				{
					foreach(GridObject gridObject in m_objects[i, j])
					{
						// The match is on the exact runtime type, so instances of subclasses of
						// type are not returned.
						if (gridObject.GetType() == type)
						{
							result.Add(gridObject);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Looks in one cell only, with the same exact-type match as the ranged overload.
		/// </summary>
		public List<GridObject> GetGridObjects(System.Type type, Vector2i position)
		{
			List<GridObject> result = new List<GridObject>();
			List<GridObject> list = m_objects[position.m_x, position.m_y];

			foreach(GridObject gridObject in list)
			{
				if (gridObject.GetType() == type)
				{
					result.Add(gridObject);
				}
			}

			return result;
		}

		public int GetObjectCount(Vector2i position)
		{
			return m_objectCounts[position.m_x, position.m_y];
		}
	}
}
