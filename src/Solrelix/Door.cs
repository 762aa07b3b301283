/*
 * Models a door in a wall whose opening amount moves between closed and open over time. Door wraps
 * a DoorPersistentData record that holds its saved state, and GetPersistentData returns that same
 * object; the second constructor rebuilds a door from such a record. OpenDoor starts the door
 * opening, resets a 1.5-second close timer and opens a linked neighbour door once. Update counts
 * the timer down, starts closing a fully open door when the timer runs out, and steps the open
 * amount each tick. Each change marks the parent TileWalls dirty.
 */
using System;
using UnityEngine;
using GLib;

namespace Solrelix
{
    /// <summary>
    /// Saved state of one door; Door reads and writes these fields in place through m_state.
    /// </summary>
    public class DoorPersistentData : Entity
    {
        public Vector2i m_position;

        public int m_floorIndex;

        public GameDBPointer<GameDBDoor> m_gameDBDoor;

        public DoorState m_state;

        /// <summary>
        /// Opening amount from 0 (closed) to 1 (open); Open is true only at 1.
        /// </summary>
        public float m_open = 0.0f;

        /// <summary>
        /// Seconds left before an open door starts closing; OpenDoor resets it to 1.5.
        /// </summary>
        public float m_closingTimer = 0.0f;

        public Direction m_orientation;

        public EntityIDPointer<Door> m_neighbourDoor;

        public EntityIDPointer<PrefabInstance> m_prefabParent;

        public Color m_color;
    }

    public class Door : Entity
	{
        public DoorPersistentData m_state;

        public TileWalls m_parent;

        private const float OPEN_SPEED = 5.0f;

        private const float CLOSE_SPEED = 4.0f;

        // Values of GameDBDoor.SlideDirection: the sign of the sliding offset along the wall.
        public const int SLIDE_DIRECTION_LEFT = -1, SLIDE_DIRECTION_RIGHT = 1;

        public Door(GameDBDoor doorType, Vector2i position, Direction orientation, int floorIndex, TileWalls parent, PrefabInstance prefabParent = null) : base("Door", 64U)
        {
			// For NE or NW with an inverse type, the door is stored as the inverse type facing the
			// opposite direction.
			if(doorType.InverseDoorType != null && (orientation == Direction.NE || orientation == Direction.NW))
            {
                m_state = new DoorPersistentData { m_gameDBDoor = doorType.InverseDoorType.Entry, m_position = position, m_orientation = Pathfinder.GetOppositeDirection(orientation), m_floorIndex = floorIndex };
            }
            else
            {
                m_state = new DoorPersistentData { m_gameDBDoor = doorType, m_position = position, m_orientation = orientation, m_floorIndex = floorIndex };
            }
            m_parent = parent;

            m_state.m_prefabParent = prefabParent;

            AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
        }

        /// <summary>
        /// Rebuilds a door from saved data and recomputes the cached HSV colour; m_parent is not
        /// set here.
        /// </summary>
        public Door(DoorPersistentData doorPersistentData)
        {
            m_state = doorPersistentData;
            AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
            m_colorHSV = MathUtils.ConvertRGBToHSV(m_state.m_color);
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        public Color Color
        {
            get
            {
                return m_state.m_color;
            }
            set
            {
                m_state.m_color = value;
                m_colorHSV = MathUtils.ConvertRGBToHSV(m_state.m_color);
            }
        }

        /// <summary>
        /// HSV form of m_state.m_color, recomputed by the Color setter and the loading constructor.
        /// </summary>
        public Color m_colorHSV;

        public bool Open
        {
            get
            {
                return m_state.m_open >= 1.0f;
            }
        }
  
        public override void Destroy()
        {
            base.Destroy();
            m_parent = null;
        }

        /// <summary>
        /// The character argument is ignored; the result depends only on the door type's Passable
        /// flag.
        /// </summary>
        public bool CanBeOpenedBy(Entity character)
        {
            return m_state.m_gameDBDoor.Entry.Passable;
        }

        public void OpenDoor(bool openNeighbours = true)
        {
            GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_parent.m_position.m_x, m_parent.m_position.m_y), MapScriptInterface.Instance.IsOutdoors(m_parent.m_position, m_state.m_floorIndex), m_state.m_floorIndex);
            // The opening sound plays only from Idle, so a call while the door is already opening
            // does not play it again.
            if(!Open)
            {
                if(m_state.m_state == DoorState.Idle && m_state.m_gameDBDoor.Entry.SoundEventOpen != null)
                {
                    GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBDoor.Entry.SoundEventOpen, SoundEventCategory.SFX, 2.0f * UnityEngine.Random.Range(1.0f, 1.5f));
                }
                m_state.m_state = DoorState.Opening;
                m_parent.SetDirty(true);

            }
            // Every call restarts the 1.5 s hold, even when the door is already fully open.
            m_state.m_closingTimer = 1.5f;
            // Passing false to the neighbour stops two linked doors from calling each other back
            // and forth; a neighbour pointer whose entity is gone is cleared.
            if(openNeighbours && m_state.m_neighbourDoor != null)
            {
                if (m_state.m_neighbourDoor.GetEntity() == null)
                {
                    m_state.m_neighbourDoor = null;
                }
                else
                {
                    m_state.m_neighbourDoor.GetEntity().OpenDoor(false);
                }
            }
        }

        public void Update(TileWalls parent, int updateCount, float deltaTime)
        {
            base.Update(updateCount, deltaTime);
            // The timer drops by deltaTime times updateCount; for example, 0.02 s with updateCount
            // 3 removes 0.06 s.
            m_state.m_closingTimer -= deltaTime * updateCount;
            if (m_state.m_closingTimer < 0) {

                // Closing starts only once the door is fully open; a door that is still opening
                // finishes first and closes on a later tick.
                if (Open)
                {
                    m_state.m_state = DoorState.Closing;
                    parent.SetDirty(true);
                    if (m_state.m_gameDBDoor.Entry.SoundEventClose != null)
                    {
                        GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBDoor.Entry.SoundEventClose, SoundEventCategory.SFX, 2.0f * UnityEngine.Random.Range(1.0f, 1.5f));
                    }
                }
            }
            if (m_state.m_state == DoorState.Opening)
            {
                // Advances by Unity's Time.deltaTime times updateCount times OPEN_SPEED; at
                // updateCount 1 a full open takes 0.2 s, then the value is clamped to 1 and the
                // state returns to Idle.
                m_state.m_open += Time.deltaTime * updateCount * OPEN_SPEED;
                parent.SetDirty(true);

                if (m_state.m_open > 1.0f)
                {
                    m_state.m_open = 1.0f;
                    m_state.m_state = DoorState.Idle;
                }
            }
            else if(m_state.m_state == DoorState.Closing)
            {
                // At CLOSE_SPEED 4 a full close takes 0.25 s at updateCount 1; the value is
                // clamped at 0 and the state returns to Idle.
                m_state.m_open -= Time.deltaTime * updateCount * CLOSE_SPEED;
                parent.SetDirty(true);

                if (m_state.m_open < 0.0f)
                {
                    m_state.m_open = 0.0f;
                    m_state.m_state = DoorState.Idle;
                }
            }
            // The integer multiplier is floor(1 + 0.25 × updateCount): 1 for updateCount 1 to 3,
            // and 2 for 4 to 7.
            this.GetComponent<SoundSourceComponent>().SetPitchMultiplier((int)(Mathf.Floor(1.0f + (float)updateCount * 0.25f)));
        }

        public int GetAnimationFrame()
        {
            // Maps the open amount to a frame index; subtracting 0.1 keeps a fully open door below
            // the frame count, so with 8 frames an open amount of 1 gives (int)7.9 = 7.
            return (int)(m_state.m_open * ((float)m_state.m_gameDBDoor.Entry.AnimationFrames - 0.1f));
        }

        public float GetAnimationProgress()
        {
            return m_state.m_open;
        }
    }
}
