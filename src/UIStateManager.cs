/// <summary>
/// Holds a process-wide UI state, created eagerly as Normal, and links it to the camera. Setting
/// Dialog turns camera control off and Normal turns it on, while any other state only records the
/// value. CameraController.sm_instance must exist before SetState runs.
/// </summary>
public class UIStateManager
{
    private static UIStateManager   sm_instance = new UIStateManager();
    private UIState                 m_state;

    private UIStateManager()
    {
        m_state = UIState.Normal;
    }

    public static UIStateManager    GetInstance()
    {
        return sm_instance;
    }

    public void SetState( UIState state )
    {
        m_state = state;

        switch ( m_state )
        {
          case ( UIState.Dialog ):
              CameraController.sm_instance.m_enabled = false;
              break;

          case ( UIState.Normal ):
              CameraController.sm_instance.m_enabled = true;
              break;
        }
    }

    public UIState  GetState()
    {
        return m_state;
    }
}
