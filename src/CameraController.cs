/*
 * Moves the main orthographic camera over an isometric hospital map using keyboard axes,
 * middle-mouse dragging and developer keypad drift, and each frame clamps its position to the
 * current floor's tile bounds. Positions are converted between screen-space isometric coordinates
 * and world tiles through IsometricUtils. Each floor is stacked FLOOR_HEIGHT higher in y, so the
 * floor offset is removed before a conversion and added back afterwards. Keyboard or drag movement
 * switches off character following on the panel. After clamping, Update passes the position, a
 * zoom ratio and an indoor/outdoor ratio to the GLib listener.
 */
using GLib;
using Solrelix;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Width in pixels of the screen-edge band that UpdateMouseScrolling reacts to.
    /// </summary>
    public const int SCROLL_AREA = 32;

    /// <summary>
    /// Cursor position from the previous frame. UpdateDragging moves the camera by the difference
    /// and refreshes this every frame, even with the button up, so a drag starts without a jump.
    /// </summary>
    private Vector2 m_lastMouseCoords;
    /// <summary>
    /// Constant drift in isometric units per second. Only the developer keypad keys change it, and
    /// it is applied after bounds clamping.
    /// </summary>
    private Vector2 m_velocity;

    public const float SCROLL_SPEED_KEYBOARD = 50.0f;
    public const float SCROLL_SPEED_MOUSE = 0.0025f;

    public static CameraController sm_instance;
    /// <summary>
    /// Orthographic size limits. A smaller size shows less of the map, so m_minViewSize is the
    /// closest zoom.
    /// </summary>
    private float m_minViewSize = 8;
    private float m_maxViewSize = 52;

    public bool m_enabled = true;



    public GameObject m_characterPanel;

    public void Awake()
    {
        // A second instance destroys its own GameObject and returns, so the first one keeps
        // sm_instance.
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Only the kept instance reaches this point and holds sm_instance.
        sm_instance = this;
    }

    public void Update()
    {
        // When disabled, there is no movement, clamping or listener update this frame.
        if (!m_enabled)
        {
            return;
        }

        float inputV = Input.GetAxis("Vertical");
        float inputH = Input.GetAxis("Horizontal");

        Camera.main.transform.Translate(new Vector3(0, inputV * SCROLL_SPEED_KEYBOARD * Time.deltaTime, 0));
        Camera.main.transform.Translate(new Vector3(inputH * SCROLL_SPEED_KEYBOARD * Time.deltaTime, 0, 0));

        // Any keyboard axis input ends character following, so the panel does not pull the camera
        // back.
        if (Math.Abs(inputV) > 0 || Math.Abs(inputH) > 0)//Key keydowm
        {
            m_characterPanel.GetComponent<CharacterPanelController>().m_follow = false;
            m_characterPanel.GetComponent<CharacterPanelController>().UpdateFollowButton();
        }

        UpdateDragging();

        Vector3 screenpoint = Camera.main.transform.position;
        if (Hospital.Instance.GetCurrentFloor() != null)
        {
            // Removing the floor's screen offset makes the tile conversion relative to the floor.
            // On floor index 2, y drops by 2 * FLOOR_HEIGHT here and is raised again after
            // clamping.
            float floorOffset = Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT;
            Vector3 worldPosition = IsometricUtils.IsometricToWorld(new Vector3(screenpoint.x, screenpoint.y - floorOffset, 0));

            //Fix camera bounds
            if (worldPosition.x < 0)
            {
                worldPosition.x = 0;
            }

            if (worldPosition.y < 0)
            {
                worldPosition.y = 0;
            }

            // Clamps to the last tile index. A floor with Size.m_x of 40 keeps x within 0 to 39.
            if (worldPosition.x > Hospital.Instance.GetCurrentFloor().Size.m_x - 1)
            {
                worldPosition.x = Hospital.Instance.GetCurrentFloor().Size.m_x - 1;
            }

            if (worldPosition.y > Hospital.Instance.GetCurrentFloor().Size.m_y - 1)
            {
                worldPosition.y = Hospital.Instance.GetCurrentFloor().Size.m_y - 1;
            }

            Vector3 isoCameraPos = IsometricUtils.WorldToIsometric(worldPosition);
            isoCameraPos.y += floorOffset;

            // Velocity is added after clamping, so drift can carry the camera past the edge for
            // one frame before the next Update pulls it back.
            UpdateVelocityControls();

            isoCameraPos.x += m_velocity.x * Time.deltaTime;
            isoCameraPos.y += m_velocity.y * Time.deltaTime;

            Camera.main.transform.position = new Vector3(isoCameraPos.x, isoCameraPos.y, screenpoint.z);

            //Outdoor Indoor Ratio
            float ioRatio = Hospital.Instance.GetCurrentFloor().GetIndoorOutdoorRatio(new Vector2i((int)worldPosition.x, (int)worldPosition.y));

            //Zoom Ratio
            float maxRange = m_maxViewSize - m_minViewSize;
            // Maps the size linearly between the limits: a size of 30 gives (30 - 8) / 44 = 0.5.
            float zoomRatio = (Camera.main.orthographicSize - m_minViewSize) / maxRange;

            // The listener receives the clamped, floor-offset position rather than the raw
            // position from this frame's input.
            GLib.Listener.Instance.Update(new Vector3(isoCameraPos.x, isoCameraPos.y, screenpoint.z), Camera.main.orthographicSize, zoomRatio, ioRatio, Hospital.Instance.m_currentFloorIndex);
        }
    }

    private void UpdateVelocityControls()
    {
        // In developer builds only, each keypad press adds a diagonal step of (±1, ±0.5), and
        // repeated presses stack. Keypad5 stops the drift.
        if (DebugControllerEngine.DEVELOPER_BUILD)
        {
            if (Input.GetKeyDown(KeyCode.Keypad9))
            {
                m_velocity.x += 1;
                m_velocity.y += 0.5f;
            }

            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                m_velocity.x -= 1;
                m_velocity.y -= 0.5f;
            }

            if (Input.GetKeyDown(KeyCode.Keypad7))
            {
                m_velocity.x -= 1;
                m_velocity.y += 0.5f;
            }

            if (Input.GetKeyDown(KeyCode.Keypad3))
            {
                m_velocity.x += 1;
                m_velocity.y -= 0.5f;
            }

            if (Input.GetKeyDown(KeyCode.Keypad5))
            {
                m_velocity = Vector2.zero;
            }
        }
    }

    /*
    Returns the lower left corner of the camera in world position
    */
    public Vector2f GetWorldPosition(bool compensateFloorOffset = false)
    {
        Vector3 isoCameraPos = Camera.main.transform.position;

        // Pass true to get a position relative to the current floor instead of the ground floor.
        if (compensateFloorOffset)
        {
            isoCameraPos -= new Vector3(0, Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT, 0);
        }

        Vector3 worldPosition = IsometricUtils.IsometricToWorld(new Vector3(isoCameraPos.x, isoCameraPos.y, 0));
        return new Vector2f(worldPosition.x, worldPosition.y);
    }

    /// <summary>
    /// Edge scroll speed scales with orthographicSize, so the camera covers the same share of the
    /// view at any zoom.
    /// </summary>
    private void UpdateMouseScrolling()
    {
        float mouseX = Input.mousePosition.x;
        float mouseY = Input.mousePosition.y;

        if (mouseX < SCROLL_AREA)
        {
            Camera.main.transform.Translate(Vector3.left * SCROLL_SPEED_MOUSE * Time.deltaTime * Camera.main.orthographicSize);
        }

        if (mouseX >= Screen.width - SCROLL_AREA)
        {
            Camera.main.transform.Translate(Vector3.right * SCROLL_SPEED_MOUSE * Time.deltaTime * Camera.main.orthographicSize);
        }

        if (mouseY < SCROLL_AREA)
        {
            Camera.main.transform.Translate(Vector3.down * SCROLL_SPEED_MOUSE * Time.deltaTime * Camera.main.orthographicSize);
        }

        if (mouseY >= Screen.height - SCROLL_AREA)
        {
            Camera.main.transform.Translate(Vector3.up * SCROLL_SPEED_MOUSE * Time.deltaTime * Camera.main.orthographicSize);
        }
    }

    private void UpdateDragging()
    {
        Vector2 mouseCoords = (Vector2)Input.mousePosition;

        // Middle-button drag moves the camera by the previous cursor position minus the current
        // one, so the map follows the cursor. It is scaled by orthographicSize, so wider views
        // move further per pixel.
        if (Input.GetMouseButton(2))
        {
            m_characterPanel.GetComponent<CharacterPanelController>().m_follow = false;
            m_characterPanel.GetComponent<CharacterPanelController>().UpdateFollowButton();
            Camera.main.transform.Translate((Vector3)(SCROLL_SPEED_MOUSE * (m_lastMouseCoords - mouseCoords) * Camera.main.orthographicSize));

            //force workspaces to upodate when dragging the camera
            if (LogisticsUIController.Instance != null)
            {
                LogisticsUIController.Instance.UpdateWorkspacePanels(false);
            }
        }

        m_lastMouseCoords = mouseCoords;
    }

    /// <summary>
    /// Resets the drag baseline to the current cursor, so a held drag does not jump by any distance
    /// the cursor moved in between.
    /// </summary>
    public void InterruptDragging()
    {
        Vector2 mouseCoords = (Vector2)Input.mousePosition;
        m_lastMouseCoords = mouseCoords;
    }

    /// <summary>
    /// Places the camera over a tile on the given floor. It adds the floor's y offset the same way
    /// Update does and sets z to -10 instead of keeping the current z.
    /// </summary>
    public void ForceTo(Vector2i worldPosition, int floorIndex)
    {
        Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, 0));
        isometricPosition.z = -10;
        isometricPosition.y += floorIndex * IsometricUtils.FLOOR_HEIGHT;
        Camera.main.transform.position = isometricPosition;
    }

    /// <summary>
    /// Same as the integer overload, for fractional world positions.
    /// </summary>
    public void ForceTo(Vector2f worldPosition, int floorIndex)
    {
        Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, 0));
        isometricPosition.z = -10;
        isometricPosition.y += floorIndex * IsometricUtils.FLOOR_HEIGHT;
        Camera.main.transform.position = isometricPosition;
    }

    public void ZoomIn()
    {
        // Holding either Control key allows zooming in below m_minViewSize, down to a floor of 2.
        if (Camera.main.orthographicSize > m_minViewSize || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            Camera.main.orthographicSize -= 2;
            Camera.main.orthographicSize = Math.Max(Camera.main.orthographicSize, 2);

            // Above 16, the size snaps down to a multiple of 4. For example, 24 steps to 22 and
            // becomes 20, while 18 steps to 16 and stays there.
            if (Camera.main.orthographicSize > 16)
            {
                Camera.main.orthographicSize = ((int)(Camera.main.orthographicSize / 4)) * 4;
            }

            // The editor and workspace panels are refreshed only when a map editor instance
            // exists.
            if (MapEditorController.sm_instance != null)
            {
                MapEditorController.sm_instance.OnZoomChange();
                LogisticsUIController.Instance.UpdateWorkspacePanels(false);
            }
        }
    }

    public void ZoomOut()
    {
        if (Camera.main.orthographicSize < m_maxViewSize)
        {
            Camera.main.orthographicSize += 2;

            // Above 16, the step grows to 4 and the size snaps down to a multiple of 4. So 16 goes
            // to 18 and then 20, 20 goes to 24, and 48 reaches the 52 limit.
            if (Camera.main.orthographicSize > 16)
            {
                Camera.main.orthographicSize += 2;
                Camera.main.orthographicSize = ((int)(Camera.main.orthographicSize / 4)) * 4;
            }

            if (MapEditorController.sm_instance != null)
            {
                MapEditorController.sm_instance.OnZoomChange();
                LogisticsUIController.Instance.UpdateWorkspacePanels(false);
            }
        }
    }

    /// <summary>
    /// Returns the size as a fraction of m_maxViewSize, not of the min-max range, so a size of 26
    /// returns 0.5.
    /// </summary>
    public float GetZoomLevel()
    {
        return (Camera.main.orthographicSize / m_maxViewSize);
    }

    /// <summary>
    /// The inverse of GetZoomLevel, with clamping. An input of 0.5 gives 26, while 0.1 gives 5.2
    /// and is raised to 8.
    /// </summary>
    public void SetZoomSafe(float zoom)
    {
        float camZoom = zoom * m_maxViewSize;
        float clampedZoom = Math.Max(m_minViewSize, Math.Min(camZoom, m_maxViewSize));
        Camera.main.orthographicSize = clampedZoom;
    }

    /// <summary>
    /// Sets the smallest allowed view size, which is the closest zoom.
    /// </summary>
    public void SetMaxZoom()
    {
        Camera.main.orthographicSize = m_minViewSize;
    }
}
