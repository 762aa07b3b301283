/*
 * Keeps one persistent instance that slices the icon texture into a 32 by 80 grid of sprites and
 * hands them out by index. Start allocates the grid, and Update waits until the streaming asset
 * manager is ready, then fills the grid once through LateInit. m_initialized tells other
 * components when GetIcon can be used.
 */
using UnityEngine;

public class IconManager : MonoBehaviour
{

    public static readonly string ICON_TEXTURE = "Textures/ui/icons.png";
    private static IconManager sm_instance = null;


    public static int ICON_PLUS = 8;
    public static int ICON_THREE_DOTS_VERTICAL = 107;
    public static int ICON_HIDDEN_SYMPTOM = 53;
    public static int ICON_NONE_WHITE = 212;
    public static int ICON_NONE = 213;
    public static int ICON_BUTTON = 1024;
    public static int ICON_BUTTON_HIDDEN = 2559;
    public static int ICON_BULLDOZE = 35;

    public static int ICON_CHECKED = 186;
    public static int ICON_UNCHECKED = 187;

    public static int ICON_WARNING_YELLOW = 169;
    public static int ICON_WARNING_RED = 170;

    public static int ICON_FOUNDATIONS_PLACE = 284;
    public static int ICON_FOUNDATIONS_REMOVE = 892;

    public static int ICON_DELETE = 37;
    public static int ICON_DELETE_WALLS = 898;
    public static int ICON_DELETE_DOORS = 899;

    public static int ICON_PALETTE_ITEM = 921;

    public static int ICON_DOCTOR = 128;
    public static int ICON_NURSE = 133;
    public static int ICON_LAB = 138;
    public static int ICON_JANITOR = 143;
    public static int ICON_WAITING = 151;
    public static int ICON_HOSPITALIZED = 148;




    public static IconManager Instance
    {
        get
        {
            return sm_instance;
        }
    }

	private const int SPRITES_X = 32;
	private const int SPRITES_Y = 80;

    private Sprite[ , ] m_iconSprites;

    public bool m_initialized;

    public void Awake()
    {
        // A second IconManager destroys its own GameObject, so Instance stays the first one.
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
        m_iconSprites = new Sprite[SPRITES_X, SPRITES_Y];
    }

    // Update is called once per frame
    public void Update()
    {
        if (StreamingAssetManager.GetInstance().IsReady() && !m_initialized)
        {
            LateInit();
            m_initialized = true;
        }
    }

    public void LateInit()
    {

		for (int x = 0; x < SPRITES_X; x++)
		{
			for (int y = 0; y < SPRITES_Y; y++)
			{
				// Each cell is 64 px with a 2 px margin, giving 60 px sprites. Texture row y goes
				// to slot 79 - y, so index row 0 is the rect at y = 79 * 64 + 2 = 5058.
				m_iconSprites[x, 79-y] = StreamingAssetManager.GetInstance().CreateSprite(ICON_TEXTURE, new Rect(x * 64 + 2 , y * 64 + 2, 60, 60));
			}
		}
	}

	public Sprite GetIcon(int index)
    {
        if (index >= SPRITES_X * SPRITES_Y)
        {
            Debug.LogWarning("Icon out of range: " + index);
            return m_iconSprites[SPRITES_X - 1, SPRITES_Y - 1];
		}
        // An index maps to column index % 32 and row index / 32, so 186 gives column 26, row 5.
        // Indices of 2560 and above log a warning and return the last cell.
        return m_iconSprites[index % SPRITES_X, index / SPRITES_X];
    }

}
