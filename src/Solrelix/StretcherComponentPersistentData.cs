/*
 * Serializable state of a stretcher move: its current state and time in it, the character moved,
 * the destination position and floor, the stretcher's starting position, orientation and floor,
 * its use, the bed reservation and target bed, and the target lying state.
 */
using GLib;
using System.Xml.Serialization;

namespace Solrelix {
    [XmlRoot]
    public class StretcherComponentPersistentData
    {
        public StretcherComponentState m_stretcherState;
        public EntityIDPointer<Entity> m_movingCharacter;
        public Vector2f m_destination;
        public int m_destinationFloor;

        public Vector2f m_originalStretcherPosition;
        public Direction m_originalStretcherOrientation;
        public int m_originalStretcherFloor;

        public StretcherUse m_stretcherUse;

        public BedReservation m_bedReservation;
        public EntityIDPointer<TileObject> m_destinationBed;
        public LyingState m_destinationlyingState;
        public MovementType m_movementType;
        public EntityIDPointer<TileObject> m_stretcherPatientSide;
        public EntityIDPointer<TileObject> m_stretcherMovingCharacterSide;

        public float m_timeInState;

        public int m_floorIndex;
    }
}
