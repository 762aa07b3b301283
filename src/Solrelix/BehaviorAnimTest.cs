/*
 * Walks an entity around a fixed ring of waypoints next to its start tile while ignoring messages
 * and always reporting free and not hidden. Update refills the waypoint list whenever it is empty
 * and hands the walker the next point only while it is idle, so the loop repeats indefinitely.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix
{
	public class BehaviorAnimTest : Behavior
	{

		private Vector2i m_startPosition;

		private List<Vector2i> m_destinations;

		private const int DISTANCE = 2;

		public BehaviorAnimTest(Entity entity, Vector2i startPosition)
			: base(entity)
		{
			m_startPosition = startPosition;
			m_destinations = new List<Vector2i>();
		}

		public override void AddToHospital()
		{
		}

		public override void Update(float deltaTime)
		{
			// With DISTANCE 2 the offsets are (2,0), (4,2), (4,4), (2,6), (0,6), (-2,4), (-2,2)
			// and finally (0,0), which returns to the start.
			if (m_destinations.Count == 0)
			{
				m_destinations.Add(m_startPosition + new Vector2i(DISTANCE, 0));
				m_destinations.Add(m_startPosition + new Vector2i(2 * DISTANCE, DISTANCE));
				m_destinations.Add(m_startPosition + new Vector2i(2 * DISTANCE, 2 * DISTANCE));
				m_destinations.Add(m_startPosition + new Vector2i(DISTANCE, 3 * DISTANCE));
				m_destinations.Add(m_startPosition + new Vector2i(0, 3 * DISTANCE));
				m_destinations.Add(m_startPosition + new Vector2i(-DISTANCE, 2 * DISTANCE));
				m_destinations.Add(m_startPosition + new Vector2i(-DISTANCE, DISTANCE));
				m_destinations.Add(m_startPosition);
			}

			// Waypoints are consumed from the front, one per idle check, so each leg is finished
			// before the next one starts.
			if (!m_entity.GetComponent<WalkComponent>().IsBusy())
			{
				Vector2i destination = m_destinations[0];
				m_entity.GetComponent<WalkComponent>().SetDestination(destination, 0, MovementType.WALKING);
				m_destinations.RemoveAt(0);
			}
		}

		public override void ReceiveMessage(Message message)
		{
		}

		public override bool IsFree()
		{
			return true;
		}

		public override bool IsHidden()
		{
			return false;
		}
	}
}
