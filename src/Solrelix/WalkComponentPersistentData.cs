/*
 * Holds the walk state that WalkComponent returns from GetPersistentData, marked for
 * XmlSerializer: the target, positions, route progress, seat references, timers and up to two
 * elevator midpoints. WalkMidpoint pairs a position with the floor the character should be on
 * after reaching it.
 */
using GLib;
using System.Xml.Serialization;
using UnityEngine;

namespace Solrelix
{
    public class WalkMidpoint
    {
        public Vector2f m_destination;
        public int m_destinationFloor;
    }

    [XmlRoot]
    public class WalkComponentPersistentData
    {
        public WalkState m_walkState;

        public Vector2f m_destination;
        public int m_destinationFloor;

        public Vector2f m_nextPosition;

        public Vector2f m_currentVelocity;
        public Vector2f m_currentPosition;
        public Vector3 m_worldPosition;                                                 // position in world coordinates, Z coordinate specifies also obstacle.r_height

        public int m_routeIndex;
        public EntityIDPointer<TileObject> m_objectSittingOn;
        public EntityIDPointer<TileObject> m_objectToSitOn;

        /// <summary>
        /// Counted down in MultiUpdate. While it is positive, walking runs at the slow speed.
        /// </summary>
        public float m_slowTime;
        public float m_timeInState;

        /// <summary>
        /// Read only by WalkComponent's restoring constructor, which copies it into
        /// m_walkMidpoint1.
        /// </summary>
        public WalkMidpoint m_walkMidpoint;
        public WalkMidpoint m_walkMidpoint1;
        public WalkMidpoint m_walkMidpoint2;

        public MovementType m_movementType;

        public bool m_lying = false;

        public float m_speedMultiplier = 1.0f; // belongs to the mental people but since it's the same for walking...
    }
}
