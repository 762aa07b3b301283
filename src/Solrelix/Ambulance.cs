/*
 * Runs ambulances as per-frame state machines, with each Ambulance keeping all of its mutable
 * state in one AmbulancePersistentData object that GetPersistentData hands out and the second
 * constructor takes back. Update adds the elapsed time to the current state's timer and then runs
 * one of two machines. A hospital ambulance parks on a reserved 3x3 block of tiles, drives out
 * through the lot and along the road, stays hidden for a random mission time, then comes back,
 * puts its patient on a stretcher with SetupPatient and parks again. An external ambulance waits
 * hidden at the top of the road, drives in, lets its paramedic bring a patient to it through
 * GoFetchPatient, then drives off. All routes are measured against AmbulanceManager's current
 * parking lot Y, road X and unloading Y.
 */
namespace Solrelix {
    using UnityEngine;
    using GLib;

    /// <summary>
    /// Holds every field that Ambulance reads or writes across frames, so one instance is an
    /// ambulance's complete state. Ambulance keeps a reference to it, and GetPersistentData returns
    /// that same instance.
    /// </summary>
    public class AmbulancePersistentData {
        /// <summary>
        /// Paramedic character owned by this ambulance. It is created hidden and is created again
        /// whenever GetEntity returns null before a departure or a fetch.
        /// </summary>
        public EntityIDPointer<Entity> m_paramedic;
        /// <summary>
        /// Patient assigned to this ambulance. A non-null value is what lets it leave PARKED and
        /// unload. SetupPatient clears it, and so does the external pickup once the paramedic is
        /// done.
        /// </summary>
        public EntityIDPointer<Entity> m_patient;
        /// <summary>
        /// Map object that draws the ambulance. Its stored position and orientation mark the
        /// parking spot, while m_position is where the object is currently forced to.
        /// </summary>
        public EntityIDPointer<CompositeObject> m_ambulanceObject;

        /// <summary>
        /// Parking tile around which the 3x3 reservation is made. An x of 0 counts as unset: the
        /// first constructor then skips reserving, and MakeCompatibleee fills it in later.
        /// </summary>
        public Vector2i m_parkingPosition;
        /// <summary>
        /// Current position, moved every update and pushed to the object with Force.
        /// </summary>
        public Vector2f m_position;
        public Direction m_orientation;
        /// <summary>
        /// Current machine state. Change it only through SwitchState so that m_timeInState
        /// restarts.
        /// </summary>
        public AmbulanceState m_state;
        /// <summary>
        /// Speed on the road legs. The clamps keep it between MIN_SPEED and MAX_SPEED.
        /// </summary>
        public float m_speed;
        /// <summary>
        /// Seconds a hospital ambulance stays out. OUT_ON_A_MISSION compares it with m_timeInState.
        /// </summary>
        public float m_missionTime;
        /// <summary>
        /// Seconds accumulated since the last SwitchState.
        /// </summary>
        public float m_timeInState;

        /// <summary>
        /// Selects UpdateExternalAmbulance instead of UpdateHospitalAmbulance.
        /// </summary>
        public bool m_external;
        /// <summary>
        /// Only SetStop writes this and only IsStopped reads it; Update does not consult it.
        /// </summary>
        public bool m_stopped;

        public int m_callCount;

        /// <summary>
        /// Both constructors read this again from the database, so a value stored with saved data
        /// is replaced on load.
        /// </summary>
        public int m_maintenanceCost;
    }

    /// <summary>
    /// An entity that animates one ambulance object. Update must be called every frame, and every
    /// value it keeps between frames lives in m_state.
    /// </summary>
    public class Ambulance : Entity {
        /// <summary>
        /// Speeds are in position units per second of timeStep, and ACCELERATION is per second. For
        /// example, starting at MIN_SPEED 4 and gaining 1.5 per second reaches MAX_SPEED 10 after 4
        /// seconds.
        /// </summary>
        private const float MIN_SPEED = 4.0F;
        private const float MAX_SPEED = 10.0F;
        private const float ACCELERATION = 1.5F;

        public AmbulancePersistentData m_state;

        /// <summary>
        /// Builds a new ambulance for a placed object. It starts at the object's position and
        /// orientation, gets a hidden paramedic at tile (3,3) on the ground floor, and reserves the
        /// tiles around the parking spot for this entity.
        /// </summary>
        public Ambulance(CompositeObject ambulanceObject, bool external)
            : base("Ambulance", 98) {
            m_state = new AmbulancePersistentData();
            m_state.m_ambulanceObject = ambulanceObject;
            m_state.m_position = new Vector2f(ambulanceObject.m_compositeObjectPersistentData.m_position);
            m_state.m_orientation = ambulanceObject.m_compositeObjectPersistentData.m_orientation;
            m_state.m_external = external;

            // The paramedic stays hidden until SetupPatient or GoFetchPatient shows it.
            Entity paramedic = LopitalEntityFactory.CreateCharacterParamedic(Hospital.Instance.GetGroundFloor(), new Vector2i(3, 3));
            paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
            Hospital.Instance.GetGroundFloor().AddCharacter(paramedic);
            m_state.m_paramedic = paramedic;

            m_state.m_maintenanceCost = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AMBULANCE_MAINENANCE_COST").Value;
            m_state.m_parkingPosition = ambulanceObject.m_compositeObjectPersistentData.m_position;
            // Reserves x-1..x+1 by y-1..y+1 with this entity as owner. For example, parking at
            // (20,8) reserves x 19 to 21 and y 7 to 9. A parking x of 0 skips the loop.
            if (m_state.m_parkingPosition.m_x > 0) {
                for (int x = m_state.m_parkingPosition.m_x - 1; x <= m_state.m_parkingPosition.m_x + 1; x++) {
                    for (int y = m_state.m_parkingPosition.m_y - 1; y <= m_state.m_parkingPosition.m_y + 1; y++) {
                        MapScriptInterface.Instance.ReserveTile(new Vector2i(x, y), this, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Restores an ambulance from saved data, reusing that object as is and refreshing only the
        /// maintenance cost. No tiles are reserved and no paramedic is made here: MakeCompatibleee
        /// handles an unset parking tile, and the state machine recreates a missing paramedic when
        /// it is needed.
        /// </summary>
        public Ambulance(AmbulancePersistentData ambulancePersistentData) {
            m_state = ambulancePersistentData;
            m_state.m_maintenanceCost = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AMBULANCE_MAINENANCE_COST").Value;
        }

        /// <summary>
        /// Only when the parking x is 0, takes the parking tile from the ambulance object's current
        /// position and reserves the same 3x3 block as the first constructor. When x is already set
        /// it changes nothing.
        /// </summary>
        public void MakeCompatibleee() {
            if (m_state.m_parkingPosition.m_x == 0) {
                m_state.m_parkingPosition = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position;
                for (int x = m_state.m_parkingPosition.m_x - 1; x <= m_state.m_parkingPosition.m_x + 1; x++) {
                    for (int y = m_state.m_parkingPosition.m_y - 1; y <= m_state.m_parkingPosition.m_y + 1; y++) {
                        MapScriptInterface.Instance.ReserveTile(new Vector2i(x, y), this, 0);
                    }
                }
            }
        }

        public override object GetPersistentData() {
            return m_state;
        }

        /// <summary>
        /// Every transition passes through here, so waits such as the 5 seconds in PARKED and the
        /// mission time count from entry into the new state.
        /// </summary>
        public void SwitchState(AmbulanceState state) {
            m_state.m_state = state;
            m_state.m_timeInState = 0.0F;
        }

        /// <summary>
        /// timeStep covers all batched updates. For example, 3 updates of 0.02 s give 0.06 s. It is
        /// added to m_timeInState before the machine runs, and a transition in this frame then
        /// resets the timer to 0.
        /// </summary>
        public override void Update(int updateCount, float deltaTime) {
            float timeStep = updateCount * deltaTime;
            m_state.m_timeInState += timeStep;

            if (!m_state.m_external) {
                UpdateHospitalAmbulance(timeStep);
            } else {
                UpdateExternalAmbulance(timeStep);
            }
        }

        /// <summary>
        /// States run PARKED, MOVING_OUT_PARKING, MOVING_OUT_TO_ROAD, MOVING_OUT_FROM_MAP,
        /// OUT_ON_A_MISSION, COMING_BACK_WITH_PATIENT, COMING_BACK_WAITING_FOR_PARAMEDIC,
        /// COMING_BACK_TO_PARK, COMING_BACK_FROM_ROAD, COMING_BACK_PARKING and then PARKED again.
        /// The outbound steps advance only while no other ambulance is unloading; the return steps
        /// do not check this. Any other state throws ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateHospitalAmbulance(float timeStep) {
            // Indices into the ambulance object's parts whose animation is forced to frame 1 on
            // unloading and back to frame 0 once the paramedic is free. Each index must exist in
            // that parts array.
            int[] parts = new int[] { 10, 13, 14, 16 };

            // Null when no ambulance is unloading; it may also be this ambulance itself, which
            // does not block it.
            Ambulance otherAmbulance = AmbulanceManager.Instance.IsAnyAmbulanceUnloading();

            switch (m_state.m_state) {
                case AmbulanceState.PARKED: {
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
                        // Departs only with a patient assigned and after more than 5 seconds
                        // parked.
                        if (m_state.m_patient != null && m_state.m_timeInState > 5.0F) {
                            if (otherAmbulance == null || otherAmbulance == this) {

                                // Lifts the object off the map so Force can move it freely;
                                // COMING_BACK_PARKING places it again with Place.
                                m_state.m_ambulanceObject.GetEntity().PickUp();
                                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);

                                // The exit direction depends on which side of the lot line the
                                // ambulance stands. Above m_currentParkingLotY in y it drives SW
                                // with y increasing; otherwise it drives NW with y decreasing.
                                m_state.m_orientation = m_state.m_position.m_y > AmbulanceManager.Instance.m_currentParkingLotY ? Direction.SW : Direction.NW;

                                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().PlayStartUseSound();
                                // Recreates the paramedic if its entity no longer exists, so the
                                // return trip has one.
                                if (m_state.m_paramedic.GetEntity() == null) {
                                    m_state.m_paramedic = LopitalEntityFactory.CreateCharacterParamedic(Hospital.Instance.GetGroundFloor(), new Vector2i(3, 3));
                                    m_state.m_paramedic.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                                    Hospital.Instance.GetGroundFloor().AddCharacter(m_state.m_paramedic.GetEntity());
                                }

                                SwitchState(AmbulanceState.MOVING_OUT_PARKING);
                            }
                        }

                        break;
                    }
                // Moves 4 units per second in y until it clears the lot, then shifts 5 left onto
                // the lot line. For example, with lot Y 10 and parking y 12, it faces SW, leaves
                // once y passes 15, and jumps to (x-5, 10).
                case AmbulanceState.MOVING_OUT_PARKING: {
                        if (otherAmbulance == null || otherAmbulance == this) {
                            if (m_state.m_orientation == Direction.SW) {
                                m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y + timeStep * 4.0F);

                                if (m_state.m_position.m_y > AmbulanceManager.Instance.m_currentParkingLotY + 5) {
                                    m_state.m_orientation = Direction.NW;
                                    m_state.m_position = new Vector2f(m_state.m_position.m_x - 5, AmbulanceManager.Instance.m_currentParkingLotY);
                                    SwitchState(AmbulanceState.MOVING_OUT_TO_ROAD);
                                }
                            } else {
                                m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * 4.0F);

                                if (m_state.m_position.m_y < AmbulanceManager.Instance.m_currentParkingLotY) {
                                    m_state.m_orientation = Direction.NW;
                                    m_state.m_position = new Vector2f(m_state.m_position.m_x - 5, AmbulanceManager.Instance.m_currentParkingLotY);
                                    SwitchState(AmbulanceState.MOVING_OUT_TO_ROAD);
                                }
                            }
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                        }
                        break;
                    }
                // Drives toward smaller x at 4 per second until it passes m_currentRoadX. It then
                // snaps to (road X, lot Y - 2), turns NE, starts at MIN_SPEED, plays the start
                // sound and siren, and heads off the map.
                case AmbulanceState.MOVING_OUT_TO_ROAD: {
                        if (otherAmbulance == null || otherAmbulance == this) {
                            m_state.m_position = new Vector2f(m_state.m_position.m_x - timeStep * 4.0F, m_state.m_position.m_y);
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                            if (m_state.m_position.m_x < AmbulanceManager.Instance.m_currentRoadX) {
                                m_state.m_orientation = Direction.NE;
                                m_state.m_position = new Vector2f(AmbulanceManager.Instance.m_currentRoadX, AmbulanceManager.Instance.m_currentParkingLotY - 2);
                                m_state.m_speed = MIN_SPEED;
                                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().PlayStartUseSound();

                                UISoundManager.sm_instance.PlaySoundEvent("SFX_AMBULANCE_SIREN_START");
                                SwitchState(AmbulanceState.MOVING_OUT_FROM_MAP);
                            }
                        }
                        break;
                    }
                case AmbulanceState.MOVING_OUT_FROM_MAP: {
                        if (otherAmbulance == null || otherAmbulance == this) {
                            // Accelerates by 1.5 per second up to 10 while y decreases. y below -5
                            // counts as off the map.
                            m_state.m_speed += ACCELERATION * timeStep;
                            m_state.m_speed = Mathf.Min(MAX_SPEED, m_state.m_speed);
                            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                            if (m_state.m_position.m_y < -5) {
                                m_state.m_orientation = Direction.NE;
                                // The row is reset to lot Y - 2 before the hidden wait;
                                // OUT_ON_A_MISSION later moves it to the top of the ground floor.
                                m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_currentParkingLotY - 2);

                                // Patients with m_fromLevel get 0.1 in-game hours, others the
                                // tweakable. The value is randomized between 80% and 125% in real
                                // seconds; for example, 2 hours gives a range from 1.6 to 2.5
                                // hours converted. m_patient is still set here because PARKED only
                                // departs with one.
                                float time = m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_fromLevel ? 0.1F : Database.Instance.GetEntry<GameDBTweakableFloat>("AMBULANCE_MISSION_TIME_HOURS").Value;
                                m_state.m_missionTime = Random.Range(DayTime.Instance.IngameTimeHoursToRealTimeSeconds(time * 0.8F), DayTime.Instance.IngameTimeHoursToRealTimeSeconds(time * 1.25F));

                                UISoundManager.sm_instance.PlaySoundEvent("AMB_DISTANT_AMBULANCE");
                                SwitchState(AmbulanceState.OUT_ON_A_MISSION);
                            }
                        }
                        break;
                    }
                case AmbulanceState.OUT_ON_A_MISSION: {
                        // After the mission time, and only while no other ambulance is unloading,
                        // it reappears at Size.m_y - 4 of the ground floor with the siren and
                        // starts the return.
                        if (m_state.m_timeInState > m_state.m_missionTime) {
                            if (otherAmbulance == null || otherAmbulance == this) {
                                m_state.m_position = new Vector2f(m_state.m_position.m_x, Hospital.Instance.GetGroundFloor().Size.m_y - 4);
                                m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_AMBULANCE_SIREN");
                                SwitchState(AmbulanceState.COMING_BACK_WITH_PATIENT);
                            }
                        }
                        // Hides the object the first time only, so Force is not repeated every
                        // frame. On the switching frame it can still be hidden, and the next state
                        // shows it again.
                        if (!m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden) {
                            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = true;
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                        }
                        break;
                    }
                case AmbulanceState.COMING_BACK_WITH_PATIENT: {
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
                        // Slows from the outbound speed toward MIN_SPEED while y decreases.
                        m_state.m_speed -= ACCELERATION * timeStep;
                        m_state.m_speed = Mathf.Max(MIN_SPEED, m_state.m_speed);
                        m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
                        m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                        // Unloads once y passes the unloading line, but only with a patient
                        // aboard.
                        if (m_state.m_position.m_y < AmbulanceManager.Instance.m_currentUnloadingY && m_state.m_patient != null) {
                            foreach (int part in parts) {
                                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[part].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                            }
                            // SetupPatient clears m_patient when a stretcher is found. When none
                            // is found it returns early and m_patient stays set, but the state
                            // still advances.
                            SetupPatient();
                            SwitchState(AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC);
                        }
                        break;
                    }
                // Waits until the paramedic reports IsFree. It then resets the parts to frame 0
                // and hides the paramedic. The paramedic entity must exist, which the departure
                // step makes sure of.
                case AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC: {
                        Entity paramedic = m_state.m_paramedic.GetEntity();
                        if (paramedic.GetComponent<BehaviorParamedic>().IsFree()) {
                            foreach (int part in parts) {
                                m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_parts[part].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                            }
                            paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                            SwitchState(AmbulanceState.COMING_BACK_TO_PARK);
                        }
                        break;
                    }
                // Continues toward smaller y at no less than MIN_SPEED. It turns into the lot only
                // while y lies strictly between lot Y - 5 and lot Y. For example, with lot Y 10
                // that window is 5 to 10, and the ambulance reenters at row 11 facing SE.
                case AmbulanceState.COMING_BACK_TO_PARK: {
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
                        m_state.m_speed -= ACCELERATION * timeStep;
                        m_state.m_speed = Mathf.Max(MIN_SPEED, m_state.m_speed);
                        m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
                        m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                        if (m_state.m_position.m_y < AmbulanceManager.Instance.m_currentParkingLotY && m_state.m_position.m_y > AmbulanceManager.Instance.m_currentParkingLotY - 5) {
                            m_state.m_orientation = Direction.SE;
                            m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_currentParkingLotY + 1);
                            SwitchState(AmbulanceState.COMING_BACK_FROM_ROAD);
                        }
                        // Past y 0 it jumps back to the top of the ground floor, so a frame step
                        // that skips the window just makes it come round again.
                        if (m_state.m_position.m_y < 0) {
                            m_state.m_position = new Vector2f(m_state.m_position.m_x, Hospital.Instance.GetGroundFloor().Size.m_y - 4);
                        }
                        break;
                    }
                // Drives toward larger x at 4 per second until it passes the parking tile's x. It
                // then takes the object's stored orientation and row lot Y for SW, or lot Y - 2
                // otherwise, and starts the final move.
                case AmbulanceState.COMING_BACK_FROM_ROAD: {
                        m_state.m_position = new Vector2f(m_state.m_position.m_x + timeStep * 4.0F, m_state.m_position.m_y);
                        m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                        if (m_state.m_position.m_x > m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_x) {
                            m_state.m_orientation = m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_orientation;
                            if (m_state.m_orientation == Direction.SW) {
                                m_state.m_position = new Vector2f(m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_x, AmbulanceManager.Instance.m_currentParkingLotY);
                            } else {
                                m_state.m_position = new Vector2f(m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_x, AmbulanceManager.Instance.m_currentParkingLotY - 2);
                            }
                            m_state.m_speed = MIN_SPEED;
                            SwitchState(AmbulanceState.COMING_BACK_PARKING);
                        }
                        break;
                    }
                // SW moves toward smaller y and other orientations toward larger y, until y passes
                // the parking tile's y. The ambulance then snaps exactly onto the stored position,
                // is placed back on the map and becomes PARKED.
                case AmbulanceState.COMING_BACK_PARKING: {
                        bool done = false;
                        if (m_state.m_orientation == Direction.SW) {
                            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * 4.0F);
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                            if (m_state.m_position.m_y < m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_y) {
                                done = true;
                            }
                        } else {
                            m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y + timeStep * 4.0F);
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                            if (m_state.m_position.m_y > m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position.m_y) {
                                done = true;
                            }
                        }
                        if (done) {
                            m_state.m_position = new Vector2f(m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_position);
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                            m_state.m_ambulanceObject.GetEntity().Place();
                            SwitchState(AmbulanceState.PARKED);
                        }
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Uses only PARKED, COMING_BACK_WITH_PATIENT, COMING_BACK_WAITING_FOR_PARAMEDIC and
        /// MOVING_OUT_FROM_MAP, in that cycle; any other state throws. Unlike the hospital machine,
        /// it never checks for another unloading ambulance.
        /// </summary>
        private void UpdateExternalAmbulance(float timeStep) {
            switch (m_state.m_state) {
                case AmbulanceState.PARKED: {
                        // While parked, the position is pinned to the road X at the top of the
                        // ground floor every frame, and the object stays hidden, so each visit
                        // starts from there.
                        m_state.m_position = new Vector2f(AmbulanceManager.Instance.m_currentRoadX, Hospital.Instance.GetGroundFloor().Size.m_y - 4);
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = true;
                        // Sets off 2 seconds after parking once a patient is assigned.
                        if (m_state.m_patient != null && m_state.m_timeInState > 2.0F) {
                            m_state.m_orientation = Direction.NE;

                            SwitchState(AmbulanceState.COMING_BACK_WITH_PATIENT);
                        }

                        break;
                    }
                case AmbulanceState.MOVING_OUT_FROM_MAP: {
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
                        m_state.m_speed += ACCELERATION * timeStep;
                        m_state.m_speed = Mathf.Min(MAX_SPEED, m_state.m_speed);
                        m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
                        m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                        if (m_state.m_position.m_y < -5) {
                            m_state.m_orientation = Direction.NE;
                            m_state.m_position = new Vector2f(m_state.m_position.m_x, AmbulanceManager.Instance.m_currentParkingLotY - 2);

                            // The integer overload of Random.Range gives a whole number from 10 to
                            // 29.
                            m_state.m_missionTime = Random.Range(10, 30);
                            m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = true;
                            m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                            SwitchState(AmbulanceState.PARKED);
                        }
                        break;
                    }
                case AmbulanceState.COMING_BACK_WITH_PATIENT: {
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
                        m_state.m_speed -= ACCELERATION * timeStep;
                        m_state.m_speed = Mathf.Max(MIN_SPEED, m_state.m_speed);
                        m_state.m_position = new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y - timeStep * m_state.m_speed);
                        m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);

                        // Stops 10 units before the unloading line and sends the paramedic,
                        // through GoFetchPatient, to bring the patient to it by stretcher.
                        if (m_state.m_position.m_y < AmbulanceManager.Instance.m_currentUnloadingY + 10 && m_state.m_patient != null) {
                            GoFetchPatient();
                            SwitchState(AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC);
                        }
                        break;
                    }
                case AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC: {
                        m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_hidden = false;
                        m_state.m_ambulanceObject.GetEntity().Force(m_state.m_position, m_state.m_orientation);
                        
                        // Waits until the patient's stretcher is idle, meaning the carry has
                        // ended.
                        if (m_state.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle()) {
                            m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
                            // A patient in AlmostDeadTransportedAway is set back to
                            // AlmostDeadIdle. Any other patient switches to Left and is marked as
                            // transported away.
                            if (m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.AlmostDeadTransportedAway) {
                                m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.AlmostDeadIdle;
                            } else {
                                m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().SwitchState(PatientState.Left);
                                m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().TranspotedAway();
                            }

                            if (m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState == PatientEventState.ACTIVE) {
                                m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.HOSPITAL_FINISHED;
                            }

                            m_state.m_paramedic.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_hidden = true;

                            // Clearing the patient lets the ambulance drive off. It also means
                            // PARKED waits for a new assignment before the next visit.
                            m_state.m_patient = null;
                            SwitchState(AmbulanceState.MOVING_OUT_FROM_MAP);
                        }
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException();

            }
        }

        /// <summary>
        /// Puts the arriving patient on a new stretcher in front of the ambulance and attaches the
        /// paramedic to it. Expects m_patient to be set. Clears m_patient once the stretcher is set up.
        /// </summary>
        public void SetupPatient() {
            Entity patientEnt = m_state.m_patient.GetEntity();
            BehaviorPatient behavior = patientEnt.GetComponent<BehaviorPatient>();

            // The target tile lies 7 units past the ambulance in y, truncated to integers. For
            // example, (20.6, 8.3) gives (20, 15).
            Vector2i targetPosition = new Vector2i((int)m_state.m_position.m_x, (int)m_state.m_position.m_y + 7);
            // The patient starts at the ambulance's own position before being put on the
            // stretcher.
            m_state.m_patient.GetEntity().GetComponent<WalkComponent>().ForceWorldPosition(m_state.m_position.m_x, m_state.m_position.m_y);

            Hospital.Instance.GetGroundFloor().AddCompositeObject(Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_STRETCHER"), targetPosition, Direction.NE, Color.black, null, false);

            // Searches from the target tile for the closest object tagged stretcher_patient. The
            // result can be a different free stretcher near the one just added.
            TileObject stretcher = MapScriptInterface.Instance.FindClosestObjectWithTag(targetPosition, 0, MapScriptInterface.Instance.GetActiveDepartment(), "stretcher_patient", AccessRights.PATIENT, null, false, true, false);
            if (stretcher == null) {
                Debug.LogWarning("No stretcher, occupied!");
                return;
            }
            // If no stretcher is found, a warning is logged and the patient stays assigned to the
            // ambulance.
            patientEnt.GetComponent<WalkComponent>().m_state.m_objectSittingOn = stretcher;

            // The lying direction comes from the stretcher's orientation, so the patient lines up
            // with it.
            patientEnt.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(stretcher.Orientation));
            patientEnt.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", true);
            patientEnt.GetComponent<WalkComponent>().m_state.m_lying = true;

            patientEnt.GetComponent<StretcherComponent>().MoveToStretcher(stretcher);

            behavior.SwitchState(PatientState.DeliveredByAmbulance);
            behavior.m_state.m_hidden = false;

            // The first part of the stretcher's composite, whose default attached position and
            // orientation place the paramedic.
            TileObject stretcherPatient = stretcher.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity();
            Entity paramedic = m_state.m_paramedic.GetEntity();

            paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = false;
            patientEnt.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic;
            paramedic.GetComponent<BehaviorParamedic>().m_state.m_currentPatient = patientEnt;
            paramedic.GetComponent<WalkComponent>().ForceWorldPosition(stretcherPatient.GetDefaultAttachedCharacterPosition().m_x, stretcherPatient.GetDefaultAttachedCharacterPosition().m_y);
            paramedic.GetComponent<WalkComponent>().Stop();
            paramedic.GetComponent<AnimModelComponent>().SetDirection(stretcherPatient.GetDefaultStretcherOrientation());
            patientEnt.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic; //Set moving char to paramedic instead of patient

            // Both stretcher parts are marked attached with the paramedic as User before being
            // picked up off the map.
            stretcherPatient.SetAttachedToCharacter(true);
            stretcherPatient.User = paramedic;

            stretcher.SetAttachedToCharacter(true);
            stretcher.User = paramedic;

            MapScriptInterface.Instance.PickUpObject(stretcher);
            MapScriptInterface.Instance.PickUpObject(stretcherPatient);

            // Runs only after the patient lies on the stretcher and the paramedic is attached.
            behavior.SetupDeliveredByAmbulance();

            m_state.m_patient = null;
        }

        /// <summary>
        /// Prepares the external pickup. It adds a stretcher 5 units past the ambulance in y, sets
        /// the paramedic at its handle, and gives the patient's StretcherComponent that tile as
        /// destination with the paramedic walking. It returns false when no stretcher_patient
        /// object is found. Otherwise it returns true, and a failed SetDestination is only logged.
        /// </summary>
        public bool GoFetchPatient() {
            Entity patientEnt = m_state.m_patient.GetEntity();
            BehaviorPatient behavior = patientEnt.GetComponent<BehaviorPatient>();

            // Recreates a missing paramedic in the same way as the hospital departure.
            if (m_state.m_paramedic.GetEntity() == null) {
                m_state.m_paramedic = LopitalEntityFactory.CreateCharacterParamedic(Hospital.Instance.GetGroundFloor(), new Vector2i(3, 3));
                m_state.m_paramedic.GetEntity().GetComponent<BehaviorParamedic>().m_state.m_hidden = true;
                Hospital.Instance.GetGroundFloor().AddCharacter(m_state.m_paramedic.GetEntity());
            }
            Entity paramedic = m_state.m_paramedic.GetEntity();

            // For example, a position of (12.9, 30.4) gives the tile (12, 35).
            Vector2i targetPosition = new Vector2i((int)m_state.m_position.m_x, (int)m_state.m_position.m_y + 5);

            Hospital.Instance.GetGroundFloor().AddCompositeObject(Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_STRETCHER"), targetPosition, Direction.NE, Color.black, null, false);

            TileObject stretcher = MapScriptInterface.Instance.FindClosestObjectWithTag(targetPosition, 0, MapScriptInterface.Instance.GetActiveDepartment(), "stretcher_patient", AccessRights.PATIENT, null, false, true, false);
            if (stretcher == null) {
                Debug.LogWarning("No stretcher, occupied!");
                return false;
            }

            TileObject stretcherPatient = stretcher.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity();

            paramedic.GetComponent<BehaviorParamedic>().m_state.m_hidden = false;
            patientEnt.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic;
            paramedic.GetComponent<BehaviorParamedic>().m_state.m_currentPatient = patientEnt;
            // Unlike SetupPatient, both stretcher halves are registered on the patient's
            // StretcherComponent here.
            patientEnt.GetComponent<StretcherComponent>().m_state.m_stretcherMovingCharacterSide = stretcherPatient;
            patientEnt.GetComponent<StretcherComponent>().m_state.m_stretcherPatientSide = stretcher;
            paramedic.GetComponent<WalkComponent>().ForceWorldPosition(stretcherPatient.GetDefaultAttachedCharacterPosition().m_x, stretcherPatient.GetDefaultAttachedCharacterPosition().m_y);
            paramedic.GetComponent<AnimModelComponent>().SetDirection(stretcherPatient.GetDefaultStretcherOrientation());

            if (!patientEnt.GetComponent<StretcherComponent>().SetDestination(new Vector2f(targetPosition), LyingState.COVERED, StretcherUse.DESTROY_STRETCHER, BedReservation.FREE_BED, paramedic, MovementType.WALKING)) {
                LogError("Can't transport to ambulance!");
            }
            patientEnt.GetComponent<StretcherComponent>().m_state.m_movingCharacter = paramedic;

            stretcherPatient.SetAttachedToCharacter(true);
            stretcherPatient.User = paramedic;

            stretcher.SetAttachedToCharacter(true);
            stretcher.User = paramedic;

            MapScriptInterface.Instance.PickUpObject(stretcher);
            MapScriptInterface.Instance.PickUpObject(stretcherPatient);

            return true;
        }

        /// <summary>
        /// Only stores the flag for IsStopped; nothing else in this class reads it.
        /// </summary>
        public void SetStop(bool stopped) {
            m_state.m_stopped = stopped;
        }

        public bool IsStopped() {
            return m_state.m_stopped;
        }
    }
}
