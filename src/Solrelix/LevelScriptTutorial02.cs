/*
 * Runs the second building tutorial as a linear state machine whose current step is a string held
 * in m_stateData.m_state. Activate covers most of the UI, leaves only one insurance company,
 * pauses and enters the first waiting state. From then on, each step method shows a text box and
 * arrows and calls SwitchState to name what it now waits for. Steps advance from three sources:
 * TUTORIAL_CLICKED_NEXT routed through SelectNextStep, other global events matched against the
 * state in OnGlobalEvent, and polling in ScriptUpdate during objective stages. The shared
 * m_stateData.m_objectives list is filled for the room-plan, room-equipment and hiring stages and
 * emptied when each is complete, and the closing steps record the level as finished and load the
 * title screen.
 */
using UnityEngine;
using GLib;
using UnityEngine.SceneManagement;

namespace Solrelix
{
    /// <summary>
    /// Everything here reads and writes the inherited m_stateData, so the step methods pass nothing
    /// to each other and communicate only through the state string and the objectives list.
    /// </summary>
    public class LevelScriptTutorial02 : GlobalScript
    {
        /// <summary>
        /// Each constant is one value of m_stateData.m_state, compared with string ==, which
        /// compares by content. Adding a step needs three things: a constant, a method that
        /// switches into it, and a branch in SelectNextStep, OnGlobalEvent or ScriptUpdate that
        /// leaves it.
        /// </summary>
        private const string STATE_IDLE = "IDLE";
        private const string STATE_WAITING_INTRODUCTION = "WAITING_INTRODUCTION";
        private const string STATE_WAITING_HELLO = "WAITING_HELLO";

        private const string STATE_WAITING_BUILDING_MODE = "WAITING_BUILDING_MODE";
        private const string STATE_WAITING_CATEGORIES = "WAITING_CATEGORIES";
        private const string STATE_WAITING_FOUNDATIONS = "WAITING_FOUNDATIONS";
        private const string STATE_WAITING_SUB_CATEGORIES = "WAITING_SUB_CATEGORIES";

        private const string STATE_WAITING_LOGISTICS = "WAITING_LOGISTICS";
        private const string STATE_WAITING_LOGISTICS_ROOMS = "WAITING_LOGISTICS_ROOMS";

        private const string STATE_WAITING_BUILD_WALLS = "WAITING_BUILD_WALLS";
        private const string STATE_WAITING_BUILD_WALLS_INFO = "WAITING_BUILD_WALLS_INFO";
        private const string STATE_WAITING_BUILD_WALLS_ADDITIONAL_INFO = "WAITING_BUILD_WALLS_ADDITIONAL_INFO";

        private const string STATE_WAITING_FLOOR_INFO = "WAITING_FLOOR_INFO";
        private const string STATE_WAITING_SELECT_ROOM = "WAITING_SELECT_ROOM";

        private const string STATE_CHECK_ROOM_EQUIPMENT_INFO = "CHECK_ROOM_EQUIPMENT_INFO";
        private const string STATE_CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO = "CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO";
        private const string STATE_CHECK_ROOM_EQUIPMENT_OBJECTIVE = "CHECK_ROOM_EQUIPMENT_OBJECTIVE";
        private const string STATE_WAITING_OPTIONAL_EQUIPMENT = "WAITING_OPTIONAL_EQUIPMENT";
        private const string STATE_WAITING_INGAME_TUTORIAL = "WAITING_INGAME_TUTORIAL";
        private const string STATE_WAITING_INGAME_TUTORIAL_HIRING = "WAITING_INGAME_TUTORIAL_HIRING";
        private const string STATE_WAITING_HIRE_DOCTOR = "WAITING_HIRE_DOCTOR";
        private const string STATE_WAITING_SELECT_RADIOLOGY = "WAITING_SELECT_RADIOLOGY";
        private const string STATE_WAITING_BUILD_RADIOLOGY = "WAITING_BUILD_RADIOLOGY";
        private const string STATE_WAITING_OBJECTIVES_TASK = "WAITING_OBJECTIVES_TASK";

        private const string STATE_WAITING_PREFABS_CATEGORY = "WAITING_PREFABS_CATEGORY";
        private const string STATE_WAITING_PPREFABS_CATEGORY_SELECTED = "WAITING_PPREFABS_CATEGORY_SELECTED";
        private const string STATE_WAITING_PREFABS_PLACED = "WAITING_PREFABS_PLACED";
        private const string STATE_WAITING_TUTORIAL_FINISHED = "WAITING_TUTORIAL_FINISHED";

        /// <summary>
        /// Sets up what later steps take down piece by piece. BlockLogisitcsMode stays until
        /// Logistics hides it. The department, emergency and radiology selection covers stay until
        /// NewDepartment. The game-mode panel stays hidden until BuildingMode shows it again.
        /// </summary>
        public override void Activate()
        {
            // Set current level
            m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;

            // Show information box
            TutorialController.Instance.ShowTextBox("TUTORIAL_BUILDING_INTRODUCTION", 384, true, string.Empty);
            // m_currentLevel is assigned first because SpawnNewPatients reads PatientCount and
            // MedicalConditions from it.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockLogisitcsMode);
            TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.Schedules);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHMdepartment);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverInsurance);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverMainPanelCategories);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartment);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectRadiology);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectICU);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectGS);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartmentRest);

            // Remove Insurance Companies from tutorial
            InsuranceManager.Instance.HideAllInsuranceCompanies();
            // SpawnNewPatients gives this same company to every patient it creates, which is why
            // it is the one company made visible again after all are hidden.
            InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_BUILDING"));

            // Pause game
            TutorialController.Instance.SetPaused(true);

            // Wait for information box input
            SwitchState(STATE_WAITING_INTRODUCTION);

        }

        /// <summary>
        /// Only the equipment objective stage and the doctor hiring stage depend on polling; every
        /// other step advances from an event. m_timeInState grows by each deltaTime passed in,
        /// whatever the state.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // Wait till all objectives are fullfilled --> check every state update
            if (m_stateData.m_state == STATE_CHECK_ROOM_EQUIPMENT_OBJECTIVE)
            {
                UpdateStateCheckRoomEquipment();
            }

            else if (m_stateData.m_state == STATE_WAITING_HIRE_DOCTOR)
            {
                UpdateStateHiringDoctor();
            }
        }

        /// <summary>
        /// Handles the text boxes' next button. Each branch matches the one state that waits for
        /// that click and calls the step that follows; states that wait for game events have no
        /// branch, so a click in them does nothing. Every step that shows its box with true as
        /// third argument has its state listed here. The foundations state is listed too, even
        /// though its box uses false, and it advances only at 400 or more foundations, like the
        /// GAME_MODE_FOUNDATIONS_BUILT handler. With 399, the click matches no branch and the state
        /// stays put.
        /// </summary>
        private void SelectNextStep()
        {
            if (m_stateData.m_state == STATE_WAITING_INTRODUCTION)
            {
                Hello();
            }

            else if (m_stateData.m_state == STATE_WAITING_HELLO)
            {
                BuildingMode();
            }

            else if (m_stateData.m_state == STATE_WAITING_FOUNDATIONS && MapScriptInterface.Instance.CountFoundations() >= 400)
            {
                Categories();
            }

            else if (m_stateData.m_state == STATE_WAITING_CATEGORIES) 
            {
                SubCategories();
            }

            else if (m_stateData.m_state == STATE_WAITING_SUB_CATEGORIES)
            {
                Logistics();
            }

            else if (m_stateData.m_state == STATE_WAITING_BUILD_WALLS_INFO)
            {
                BuildWallsAdditionalInfo();
            }

            else if (m_stateData.m_state == STATE_WAITING_BUILD_WALLS_ADDITIONAL_INFO)
            {
                FloorInfo();
            }

            else if (m_stateData.m_state == STATE_WAITING_FLOOR_INFO)
            {
                SelectRoom();
            }

            else if (m_stateData.m_state == STATE_CHECK_ROOM_EQUIPMENT_INFO)
            {
                EquipmentAdditionalInfo();
            }

            else if (m_stateData.m_state == STATE_CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO)
            {
                EquipmentObjective();
            }

            else if (m_stateData.m_state == STATE_WAITING_OPTIONAL_EQUIPMENT)
            {
                InGameTutorial();
            }

            else if (m_stateData.m_state == STATE_WAITING_PREFABS_PLACED)
            {
                Finished();
            }

            else if (m_stateData.m_state == STATE_WAITING_TUTORIAL_FINISHED)
            {
                EndTutorial();
            }
        }

        /// <summary>
        /// Reached only from a next click in WAITING_INTRODUCTION; the next click after it leads to
        /// BuildingMode.
        /// </summary>
        private void Hello()
        {
            // Unpause and paused again to construct UI elements
            TutorialController.Instance.SetPaused(false);
            // Show information box
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HELLO", 384, true, string.Empty);
            // Many steps below repeat this unpause, show, pause sequence; steps that skip the
            // final SetPaused(true) leave the game running while their box is up.
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_HELLO);
        }

        /// <summary>
        /// Reveals the game-mode panel hidden by Activate and points an arrow in the objective
        /// color at the building mode button. The next step comes from the
        /// GAME_MODE_SWITCHED_BUILDING event, not from a click.
        /// </summary>
        private void BuildingMode()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.StandardUIGameModePanel);
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowBuildingMode, arrowColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowBuildingMode);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILDING_MODE", 27, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_BUILDING_MODE);
        }

        /// <summary>
        /// Reached when the player enters building mode. It removes that arrow and waits for the
        /// foundation count to reach 400, which is checked on each GAME_MODE_FOUNDATIONS_BUILT
        /// event and on a next click.
        /// </summary>
        private void Foundations()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowBuildingMode);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_FOUNDATIONS", 284, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_FOUNDATIONS);
        }

        /// <summary>
        /// Information step; its next click moves on to SubCategories, whose next click in turn
        /// leads to Logistics.
        /// </summary>
        private void Categories()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CATEGORIES", 384, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_CATEGORIES);
        }

        private void SubCategories()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SUB_CATEGORIES", 384, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_SUB_CATEGORIES);
        }
		
        /// <summary>
        /// Switches the game-mode panel, lifts the logistics block put up in Activate and points at
        /// logistics mode. GAME_MODE_SWITCHED_LOGISTICS in WAITING_LOGISTICS then starts the
        /// room-plan stage.
        /// </summary>
        private void Logistics()
        {
            TutorialController.Instance.SetPaused(false);

            // Switch game mode panel to station mode
            GameModePanelController.Instance.OnButtonGameClicked();
            
            // HireDoctor hides this element again later, so both hides must stay in step if the
            // block is moved.
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockLogisitcsMode);
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowLogisticsMode, arrowColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowLogisticsMode);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_LOGISTICS", 29, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_LOGISTICS);
        }

        /// <summary>
        /// Narrows the management UI with covers, points at the mandatory rooms and registers one
        /// place-room objective for each of three room types. The game is not paused again, and
        /// each GAME_MODE_ROOM_PLAN_PLACED event in the resulting state goes to CheckFloorPlan.
        /// </summary>
        private void LogisticsRooms()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowLogisticsMode);
            // HireDoctor later removes the staff and hiring covers; the clinic management,
            // hospitalization management and room-control covers are never hidden by this script.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicManagement);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicManagementHiring);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHospitalizationManagement);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicStaff);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRooms);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockRoomControl);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_LOGISTICS_ROOMS", 384, false, string.Empty);

            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE");
            // The list is empty at this point, so the completeness check in CheckFloorPlan covers
            // exactly these three objectives.
            m_stateData.m_objectives.Add(new ObjectivePlaceRoom(roomType));

            GameDBRoomType roomType2 = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WC");
            m_stateData.m_objectives.Add(new ObjectivePlaceRoom(roomType2));

            GameDBRoomType roomType3 = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
            m_stateData.m_objectives.Add(new ObjectivePlaceRoom(roomType3));

            SwitchState(STATE_WAITING_LOGISTICS_ROOMS);
        }

        /// <summary>
        /// Hands the database ID carried by the room-plan event to ObjectiveRoomsCheck, then asks
        /// whether every objective in the list is complete. Once they are, it starts the walls
        /// step, removes the mandatory-rooms arrow and empties the list. Emptying the list means
        /// EquipmentObjective later starts from a list that holds only its own three objectives.
        /// </summary>
        private void CheckFloorPlan(string roomTypeName)
        {
            ObjectiveRoomsCheck(roomTypeName);

            // Loop through objectives to check if they are complete
            if (ObjectivesComplete())
            {
                Debug.Log("EventScriptTest complete!");
                BuildWalls();
                TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRooms);
                m_stateData.m_objectives.Clear();
            }
        }

        /// <summary>
        /// Tints both the walls arrow and the construction tools arrow with the objective color
        /// before showing them; GAME_MODE_WALLS_BUILT then moves on to BuildWallsInfo.
        /// </summary>
        private void BuildWalls()
        {
            TutorialController.Instance.SetPaused(false);

            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowWalls, color);
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowConstructionTools, color);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowWalls);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowConstructionTools);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILD_WALLS", 42, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_BUILD_WALLS);
        }

        /// <summary>
        /// Removes both wall arrows and starts a run of three boxes (walls info, additional walls
        /// info, floor info), each advanced by a next click through SelectNextStep.
        /// </summary>
        private void BuildWallsInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowWalls);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowConstructionTools);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WALLS_INFO", 42, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_BUILD_WALLS_INFO);
        }

        private void BuildWallsAdditionalInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WALLS_ADDITIONAL_INFO", 42, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_BUILD_WALLS_ADDITIONAL_INFO);
        }

        /// <summary>
        /// Unlike its neighbours, it unpauses without pausing again, so the game runs while the
        /// floor text is shown; the next click leads to SelectRoom.
        /// </summary>
        private void FloorInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_FLOOR_INFO", 286, true, string.Empty);

            SwitchState(STATE_WAITING_FLOOR_INFO);
        }

        /// <summary>
        /// Before asking the player to pick a room, drops whatever the map editor is in the middle
        /// of. An object or composite move is cancelled on the current floor. A character being
        /// placed is discarded by clearing the hired character and switching game mode. Any prefab
        /// held by the floor renderer is released, controls are reset and both bottom panel
        /// highlights get -1. GAME_MODE_ROOM_SELECTED then starts EquipmentInfo.
        /// </summary>
        private void SelectRoom()
        {
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
            {
                MapEditorController.sm_instance.m_objectMover.CancelMoveObject(Hospital.Instance.GetCurrentFloor());
            }
            else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter)
            {
                HiringManager.Instance.HiredCharacter = null;
                GameModePanelController.Instance.OnButtonGameClicked();
            }
            // The floor renderer and the building panel are checked for null because either may be
            // absent when this runs.
            if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
            {
                MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
            }
            MapEditorUIController.Instance.ResetControls();
            if (BuildingPanelController.Instance != null)
            {
                BuildingPanelController.Instance.SetBottomWallPanelHighlight(-1);
                BuildingPanelController.Instance.SetBottomFoundationsPanelHighlight(-1);
            }

            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SELECT_ROOM", 384, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_SELECT_ROOM);
        }

        /// <summary>
        /// Opens the equipment stage: two boxes advanced by next clicks, then EquipmentObjective.
        /// None of these three steps pauses the game again.
        /// </summary>
        private void EquipmentInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EQUIPMENT_INFO", 275, true, string.Empty);

            SwitchState(STATE_CHECK_ROOM_EQUIPMENT_INFO);
        }

        private void EquipmentAdditionalInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EQUIPMENT_ADDITIONAL_INFO", 275, true, string.Empty);

            SwitchState(STATE_CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO);
        }

        /// <summary>
        /// Registers one equip-room objective for each of the three room types placed earlier and
        /// reveals the events and objectives panel. From here, every ScriptUpdate calls
        /// UpdateStateCheckRoomEquipment until all three are complete.
        /// </summary>
        private void EquipmentObjective()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EQUIPMENT_OBJECTIVE", 275, false, string.Empty);

            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE");
            m_stateData.m_objectives.Add(new ObjectiveEquipRoom(roomType));

            GameDBRoomType roomType2 = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WC");
            m_stateData.m_objectives.Add(new ObjectiveEquipRoom(roomType2));

            GameDBRoomType roomType3 = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
            m_stateData.m_objectives.Add(new ObjectiveEquipRoom(roomType3));

            TutorialController.Instance.ShowUIElement(TutorialUIElements.EventsAndObjectives);

            SwitchState(STATE_CHECK_ROOM_EQUIPMENT_OBJECTIVE);
        }

        // Checks if Objectives are complete, therefore it doesn't need to be included in each case of OnGlobalEvent()
        private void UpdateStateCheckRoomEquipment()
        {
            if (ObjectivesComplete())
            {
                TutorialController.Instance.SetPaused(false);
                
                TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_OPTIONAL_EQUIPMENT", 275, true, string.Empty);
                
                TutorialController.Instance.SetPaused(true);
                
                // Emptying the list here means the hiring stage's completeness check covers only
                // the single objective HireDoctor adds.
                m_stateData.m_objectives.Clear();
                SwitchState(STATE_WAITING_OPTIONAL_EQUIPMENT);
            }
        }
        
        /// <summary>
        /// Reached by a next click on the optional equipment box; points at the in-game tutorial
        /// button and waits for GAME_MODE_INGAME_TUTORIAL_CLICKED.
        /// </summary>
        private void InGameTutorial()
        {
            TutorialController.Instance.SetPaused(false);
            
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowIngameTutorial, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowIngameTutorial);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_INGAME_TUTORIAL", 273, false, string.Empty);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_INGAME_TUTORIAL);
        }

        /// <summary>
        /// Swaps the previous arrow for one on the hiring entry and waits for
        /// GAME_MODE_INGAME_TUTORIAL_HIRING_CLICKED.
        /// </summary>
        private void InGameTutorialHiring()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowIngameTutorial);
            
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowIngameTutorialHiring, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowIngameTutorialHiring);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_INGAME_TUTORIAL_HIRING", 92, false, string.Empty);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_INGAME_TUTORIAL_HIRING);
        }

        /// <summary>
        /// Removes the arrow, the logistics block and the staff and hiring covers, forces the view
        /// to floor 0 and registers one hire-doctor objective. The game keeps running, and
        /// UpdateStateHiringDoctor polls that objective from ScriptUpdate.
        /// </summary>
        private void HireDoctor()
        {
            TutorialController.Instance.SetPaused(false);
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowIngameTutorialHiring);
            // Switch to hospital overview
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockLogisitcsMode);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverClinicStaff);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverClinicManagementHiring);
            MapEditorController.sm_instance.ForceFloor(0);

            m_stateData.m_objectives.Add(new ObjectiveHireEmployee(LopitalTypes.CharacterDoctor));
            SwitchState(STATE_WAITING_HIRE_DOCTOR);
        }

        /// <summary>
        /// Polled on every ScriptUpdate in WAITING_HIRE_DOCTOR; the list is emptied before
        /// NewDepartment runs so the hiring objective does not carry into later steps.
        /// </summary>
        private void UpdateStateHiringDoctor()
        {
            if (ObjectivesComplete())
            {
                m_stateData.m_objectives.Clear();
                NewDepartment();
            }
        }

        /// <summary>
        /// Looks up the radiology department on the map through its database entry and unlocks it.
        /// The result of GetDepartmentOfType is used without a check, so the map must contain that
        /// department. It then uncovers the department, emergency and radiology selectors, points
        /// at the department switcher and removes the hiring card cover before switching game mode.
        /// </summary>
        private void NewDepartment()
        {
            TutorialController.Instance.SetPaused(false);
            
            // Unlock new department
            GameDBDepartment radiology = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
            Department dpt = MapScriptInterface.Instance.GetDepartmentOfType(radiology);
            dpt.Unlock();
            
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSwitchDepartment, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSwitchDepartment);
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectRadiology);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SELECT_RADIOLOGY", 416, false, string.Empty);
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHiringCard);
            
            // Back to client mode
            GameModePanelController.Instance.OnButtonGameClicked();
            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_SELECT_RADIOLOGY);
        }

        /// <summary>
        /// Either order of player actions leads here through OnGlobalEvent. One is a logistics
        /// switch event that carries the radiology department; the other is a department switch to
        /// radiology while the view is already in logistics. The mandatory-rooms arrow returns, and
        /// FUNCTIONAL_CLINIC_AT_DEPARTMENT for radiology moves on to TreatPatients.
        /// </summary>
        private void BuildRadiology()
        {
            TutorialController.Instance.SetPaused(false);
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSwitchDepartment);
            
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRooms);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILD_RADIOLOGY", 416, false, string.Empty);
            
            SwitchState(STATE_WAITING_BUILD_RADIOLOGY);
        }

        /// <summary>
        /// Spawns the level's patients with visit times starting now rather than an hour later,
        /// then waits for PATIENTS_TREATED. These patients come on top of any spawned at day-shift
        /// starts.
        /// </summary>
        private void TreatPatients()
        {
            TutorialController.Instance.SetPaused(false);
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHiringCard);

            // Set client mode or else the game gets stuck 
            GameModePanelController.Instance.OnButtonGameClicked();
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRooms);
                
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_PATIENTS", 384, false, string.Empty);
            
            
            SpawnNewPatients(true);
            SwitchState(STATE_WAITING_OBJECTIVES_TASK);
        }

        /// <summary>
        /// Shows two arrows in different colors: the objective color on the prefab category button
        /// and the info color on the placement target. The placement arrow stays up until
        /// PrefabPlaced.
        /// </summary>
        private void PrefabCategory()
        {
            TutorialController.Instance.SetPaused(false);
            
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPrefabs, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPrefabs);

            Color color2 = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPrefabsPlace, color2);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPrefabsPlace);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PREFABS_CATEGORY", 265, false, string.Empty);
            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_PREFABS_CATEGORY);
        }

        /// <summary>
        /// Waits for GAME_MODE_PREFAB_PLACED, which OnGlobalEvent matches against
        /// STATE_WAITING_PPREFABS_CATEGORY_SELECTED exactly as that constant is spelled.
        /// </summary>
        private void PrefabCategorySelected()
        {
            TutorialController.Instance.SetPaused(false);
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPrefabs);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PREFAB_CATEGORY_SELECTED", 265, false, string.Empty);
			
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_PPREFABS_CATEGORY_SELECTED);
        }

        /// <summary>
        /// Switches game mode back, removes the placement arrow and shows a box whose next click
        /// leads to Finished.
        /// </summary>
        private void PrefabPlaced()
        {
            TutorialController.Instance.SetPaused(false);
            
            GameModePanelController.Instance.OnButtonGameClicked();
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPrefabsPlace);
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PREFAB_PLACED", 265, true, string.Empty);
            
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_PREFABS_PLACED);
        }

        /// <summary>
        /// Awards the level achievement and records the campaign level as finished as soon as the
        /// final box appears, before the player clicks next. Leaving before the title screen
        /// therefore still keeps that progress.
        /// </summary>
        private void Finished()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TUTORIAL_2_FINISHED", 384, true, string.Empty);
            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_2"));
            PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_02"));
            SwitchState(STATE_WAITING_TUTORIAL_FINISHED);
        }

        /// <summary>
        /// Last step, reached from the next click in WAITING_TUTORIAL_FINISHED; LoadScene with only
        /// a name replaces the currently loaded scenes.
        /// </summary>
        private void EndTutorial()
        {
            // Destroy pause menu
            InGameMenuController.Instance.Destroy();
            
            SceneManager.LoadScene("title_screen");
        }

        /// <summary>
        /// Reports idle only while the state string equals STATE_IDLE; every step state counts as
        /// busy.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Each case advances only when the current state is the one waiting for that event, so
        /// events belonging to earlier or later steps are ignored. The logistics switch case reacts
        /// to two states, but its two ifs cannot both fire on one event, because LogisticsRooms has
        /// already left WAITING_LOGISTICS before the radiology check runs.
        /// </summary>
        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch (globalEvent.m_eventType)
            {
                case GlobalEventType.GAME_MODE_SWITCHED_BUILDING:
                    if (m_stateData.m_state == STATE_WAITING_BUILDING_MODE)
                    {
                        Foundations();
                    }
                    break;
                case GlobalEventType.GAME_MODE_FOUNDATIONS_BUILT:
                    if (m_stateData.m_state == STATE_WAITING_FOUNDATIONS && MapScriptInterface.Instance.CountFoundations() >= 400)
                    {
                        Categories();
                    }
                    break;
                case GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS:
                    if (m_stateData.m_state == STATE_WAITING_LOGISTICS)
                    {
                        LogisticsRooms();
                    }
                    if(m_stateData.m_state == STATE_WAITING_SELECT_RADIOLOGY && globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
                    {
                        BuildRadiology();
                    }
                    break;
                case GlobalEventType.GAME_MODE_DEPARTMENT_SWITCHED:
                    // The view-mode check makes a department switch count only while already in
                    // logistics; a switch made in another view waits for the logistics switch case
                    // instead.
                    if(m_stateData.m_state == STATE_WAITING_SELECT_RADIOLOGY && globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") && ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
                    {
                        BuildRadiology();
                    }
                    break;
                // The event's m_databaseID is passed on as the room type name that CheckFloorPlan
                // hands to ObjectiveRoomsCheck.
                case GlobalEventType.GAME_MODE_ROOM_PLAN_PLACED:
                    if (m_stateData.m_state == STATE_WAITING_LOGISTICS_ROOMS)
                    {
                        CheckFloorPlan(globalEvent.m_databaseID);
                    }
                    break;
                case GlobalEventType.GAME_MODE_WALLS_BUILT:
                    if (m_stateData.m_state == STATE_WAITING_BUILD_WALLS)
                    {
                        BuildWallsInfo();
                    }
                    break;

                case GlobalEventType.GAME_MODE_ROOM_SELECTED:
                    if (m_stateData.m_state == STATE_WAITING_SELECT_ROOM)
                    {
                        EquipmentInfo();
                    }
                    break;

                case GlobalEventType.GAME_MODE_PREFAB_CATEGORY_SELECTED:
                    if (m_stateData.m_state == STATE_WAITING_PREFABS_CATEGORY)
                    {
                        PrefabCategorySelected();
                    }
                    break;

                case GlobalEventType.GAME_MODE_PREFAB_PLACED:
                    if (m_stateData.m_state == STATE_WAITING_PPREFABS_CATEGORY_SELECTED)
                    {
                        PrefabPlaced();
                    }
                    break;

                case GlobalEventType.GAME_MODE_INGAME_TUTORIAL_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_INGAME_TUTORIAL)
                    {
                        InGameTutorialHiring();
                    }
                    break;

                case GlobalEventType.GAME_MODE_INGAME_TUTORIAL_HIRING_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_INGAME_TUTORIAL_HIRING)
                    {
                        HireDoctor();
                    }
                    break;

                case GlobalEventType.FUNCTIONAL_CLINIC_AT_DEPARTMENT:
                    if(m_stateData.m_state == STATE_WAITING_BUILD_RADIOLOGY && globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
                    {
                        TreatPatients();
                    }
                    break;
                case GlobalEventType.PATIENTS_TREATED:
                    if(m_stateData.m_state == STATE_WAITING_OBJECTIVES_TASK)
                    {
                        PrefabCategory();
                    }
                    break;

                // Next clicks are not filtered by state here; SelectNextStep decides what, if
                // anything, happens.
                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                    SelectNextStep();
                    break;
            }
        }

        /// <summary>
        /// Every day shift adds a batch of patients with visit times an hour ahead, whatever
        /// tutorial step is active; other shifts spawn nothing.
        /// </summary>
        public override void OnShiftStart(Shift shift)
        {
            if (shift == Shift.DAY)
            {
                SpawnNewPatients(false);
            }
        }

        /// <summary>
        /// Creates PatientCount patients from the current level on the ground floor at random spawn
        /// points, giving patient i the i-th medical condition, so MedicalConditions needs at least
        /// PatientCount entries. Visit time is the current day hour plus (i + r) * 0.016, where r
        /// is 0, 1 or 2 (Unity's integer Random.Range excludes its maximum); the delayed form adds
        /// one hour. Example: at hour 10.0 with i = 2 and r = 1, the result is 10.048 immediately
        /// or 11.048 delayed.
        /// </summary>
        private void SpawnNewPatients(bool immediately = false) {
            Floor groundFloor = Hospital.Instance.GetGroundFloor();

            // Spawn defined amount of patients
            for (int i = 0; i < m_stateData.m_currentLevel.Entry.PatientCount; ++i)
            {
                // Get a random position to spawn at
                Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();

                Entity newPatient = LopitalEntityFactory.CreateCharacterPatient(groundFloor, spawnPosition, m_stateData.m_currentLevel.Entry.MedicalConditions[i].Entry, PatientMobility.MOBILE, -1);

                // Set visit time
                float visitTime = 0.0f;
                if (immediately)
                {
                    visitTime = DayTime.Instance.GetDayTimeHours() + (i+Random.Range(0,3))*0.016f;
                }
                else
                {
                    visitTime = DayTime.Instance.GetDayTimeHours() + 1 + (i+Random.Range(0,3))*0.016f;    
                }
                newPatient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = visitTime;

                // Set fromLevel to get credited if all patients of this script finished their successfull session
                newPatient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_BUILDING");
                // Together with the campaign insurance company set just above, this flag marks the
                // patient as spawned by this level script.
                newPatient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;

                groundFloor.AddCharacter(newPatient);
                // m_characters keeps every patient this script spawns, across all calls, alongside
                // the floor's own list.
                m_stateData.m_characters.Add(newPatient);
            }
        }
    } // class LevelScriptTutorial02
} // namespace Lopital
