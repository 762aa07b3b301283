/*
 * Singleton that holds the current view mode and applies it. SwitchMode records the mode, resets
 * the map editor's object rotation counter, sets the view flags and the UI time multiplier for
 * that mode, and then dirties every wall, object and room on the current floor so they reflect the
 * new flags. Logistics mode also prepares the logistics UI, syncs the hiring shift to the time of
 * day, and raises a global event for the active department.
 */
using Solrelix;

public class ViewModeController
{
    /// <summary>
    /// The game starts in the no-walls view.
    /// </summary>
    public ViewModes m_currentMode = ViewModes.GAME_NO_WALLS;
    private static readonly ViewModeController sm_instance = new ViewModeController();

    public static ViewModeController Instance
    {
        get
        {
            return sm_instance;
        }
    }

	public void SwitchMode(ViewModes mode)
	{
		m_currentMode = mode;
        // Reset on every call, even when the mode is unchanged.
        MapEditorController.sm_instance.m_objectRotationCounter = 0;

        switch (mode)
        {
			// Sets the same values as GAME_NO_WALLS. Neither game mode touches m_transparentRooms,
			// so it keeps the value left by the previous mode.
			case ViewModes.GAME_WALLS:
            {
				SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = false;
				// The game modes set the multiplier to 1, while both building modes and logistics
				// set it to 0.
				GameTimeController.Instance.TimeMultiplierUI = 1;
				break;
            }
			case ViewModes.GAME_NO_WALLS:
			{
				SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = false;
				GameTimeController.Instance.TimeMultiplierUI = 1;
				break;
			}
			case ViewModes.BUILDING:
            {
				SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = true;
                GameTimeController.Instance.TimeMultiplierUI = 0;
				break;
            }
			case ViewModes.BUILDING_FLOORS:
            {
				SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
				// The only difference from BUILDING is that objects are shown transparent.
				SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = true;
                GameTimeController.Instance.TimeMultiplierUI = 0;
                break;
            }
            case ViewModes.LOGISTICS:
            {
				SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = true;
				SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value = false;
				SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = false;
                LogisticsUIController.Instance.m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;
                LogisticsUIController.Instance.m_characterSelectingWorkspace = (GLib.Entity)null;
                // The hiring shift is set to the current day or night shift before the day/night
                // buttons are refreshed.
                Solrelix.HiringManager.Instance.m_shift = Solrelix.DayTime.Instance.GetShift();
				LogisticsUIController.Instance.UpdateDayNightButtons();


                GameTimeController.Instance.TimeMultiplierUI = 0;
                // Hospital's active department must be set, because its department type goes into
                // the event. The event passes through GlobalEventManager to the scripts.
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS, m_department = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType() });
                break;
            }
        }
		// Runs for every mode, including any mode without a case, which keeps only the recorded
		// mode and the rotation reset.
		Solrelix.Hospital.Instance.GetCurrentFloor().DirtyAllWalls();
		Solrelix.Hospital.Instance.GetCurrentFloor().DirtyAllObjects();
		Solrelix.Hospital.Instance.GetCurrentFloor().DirtyAllRooms();
	}
}
