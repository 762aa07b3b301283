/*
 * Maps integer texture IDs and wall, pattern and door indices to UV coordinates in grid-shaped
 * texture atlases. The index methods return a cell's column and row. Rows are counted from the
 * top, so ID 0 lands in the top-left cell even though UV y grows upward. The coordinate methods
 * return quads with corners ordered top-left, top-right, bottom-left, bottom-right. Every
 * Get...Cooridnates method writes into and returns one shared static array, while the wall,
 * pattern and door methods allocate a new array on each call. Wall and pattern methods cut
 * quarter- or half-width slices out of a cell for back and front faces, and take their vertical
 * placement from GetWallTextureOffsetY or a 0.25 row pitch.
 */
using GLib;
using UnityEngine;

public class TileTextureHelper
{
    /// <summary>
    /// Each step is the reciprocal of the grid size: 0.0625 = 1/16 of the width and 0.03125 = 1/32
    /// of the height, so one cell spans one step.
    /// </summary>
    public static readonly Vector2 TEXTURE_STEP_TILES = new Vector2(0.0625f, 0.03125f); // 16 x 32 textures (iap01, iap02, etc...)

    public static readonly Vector2 TEXTURE_STEP_OBJECTS_16X16 = new Vector2(0.0625f, 0.0625f); // 16 x 16 textures (door, item, etc...)
    /// <summary>
    /// Height step 0.015625 is 1/64, giving 64 rows of 16 cells.
    /// </summary>
    public static readonly Vector2 TEXTURE_STEP_OBJECTS_16X64 = new Vector2(0.0625f, 0.015625f); // 16 x 64 textures (background decorations)
    /// <summary>
    /// 0.125 is 1/8 in both directions; also borrowed as the row height by
    /// GetObjectTextureCooridnates16x8.
    /// </summary>
    public static readonly Vector2 TEXTURE_STEP_OBJECTS_8X8 = new Vector2(0.125f, 0.125f);  // 8 x 8 textures (enemy, pickup)
    public static readonly Vector2 TEXTURE_STEP_OBJECTS_16X32 = new Vector2(0.0625f, 0.03125f);  // 16 x 32 textures (animated, pickup)
    /// <summary>
    /// 1/4 per cell; GetObjectTextureCooridnates8x3 uses only its y as a quarter-height row.
    /// </summary>
    public static readonly Vector2 TEXTURE_STEP_OBJECTS_4X4 = new Vector2(0.25f, 0.25f);  // 4 x 4 textures (hud)

    /// <summary>
    /// 1/32 wide and 1/64 tall, so IDs run 32 per row instead of 16.
    /// </summary>
    public static readonly Vector2 TEXTURE_STEP_ICONS_32X64 = new Vector2(0.03125f, 0.015625f); // 32 x 64 textures (icons)
    /// <summary>
    /// 0.0125 is 1/80, giving 80 rows of 32 icons.
    /// </summary>
    public static readonly Vector2 TEXTURE_STEP_ICONS_32X80 = new Vector2(0.03125f, 0.0125f); // 32 x 80 textures (icons)

    public const float WALL_HEIGHT_FULL = 4;
    public const float WALL_HEIGHT_CROSSECTION = 2;

    /// <summary>
    /// These are mutable statics, not constants; reassigning one at runtime shifts every wall,
    /// pattern and door coordinate computed afterward.
    /// </summary>
    public static float WALL_TEXTURE_STEP_X = 0.0625f; // 16 textures in a single column
    public static float WALL_TEXTURE_STEP_Y = 0.03125f; // 32 textures in a single row

    /// <summary>
    /// Pattern rows are a quarter of the texture tall, so a pattern index only reaches rows 3 down
    /// to 0.
    /// </summary>
    public static float WALL_PATTERN_TEXTURE_STEP_Y = 0.25f; // 4 textures in a single row

    public static float DOOR_TEXTURE_STEP_Y = 0.125f; // 8 textures in a single row

    /// <summary>
    /// Shared output buffer for all Get...Cooridnates methods: each call overwrites it and returns
    /// the same reference, so a caller holding an earlier result sees it change; copy the four
    /// values before the next call.
    /// </summary>
    private static Vector2[] sm_cachedCoordinates = new Vector2[4];

    /// <summary>
    /// Column is ID mod 16, and the row is flipped so ID 0 is the top row: ID 17 gives (1, 30). IDs
    /// 0..511 stay in range; larger IDs give negative rows, and negative IDs give negative columns
    /// because C# % keeps the sign.
    /// </summary>
    public static Vector2i GetTextureIndex(int textureID)
    {
        int idX = textureID % 16;
        int idY = 31 - textureID / 16;

        return new Vector2i(idX, idY);
    }

    /// <summary>
    /// Same flip for a 16x16 grid, valid for IDs 0..255: ID 20 gives (4, 14).
    /// </summary>
    public static Vector2i GetObjectTextureIndex(int textureID)
    {
        int idX = textureID % 16;
        int idY = 15 - textureID / 16;

        return new Vector2i(idX, idY);
    }

    /// <summary>
    /// 8 columns by 8 rows, IDs 0..63: ID 9 gives (1, 6).
    /// </summary>
    public static Vector2i GetObjectTextureIndex8x8(int textureID)
    {
        int idX = textureID % 8;
        int idY = 7 - textureID / 8;

        return new Vector2i(idX, idY);
    }

    /// <summary>
    /// 16 columns by 8 rows, IDs 0..127: ID 16 gives (0, 6).
    /// </summary>
    public static Vector2i GetObjectTextureIndex16x8(int textureID)
    {
        int idX = textureID % 16;
        int idY = 7 - textureID / 16;

        return new Vector2i(idX, idY);
    }

    /// <summary>
    /// 8 columns by 4 rows, IDs 0..31: ID 10 gives (2, 2).
    /// </summary>
    public static Vector2i GetObjectTextureIndex8x4(int textureID)
    {
        int idX = textureID % 8;
        int idY = 3 - textureID / 8;

        return new Vector2i(idX, idY);
    }

    /// <summary>
    /// Row and column use the same math as GetTextureIndex. The integer division runs before the
    /// float conversion, so the row stays whole. ID 17 gives column 1 and row 30, so x spans
    /// 0.0625..0.125 and y spans 0.9375..0.96875.
    /// </summary>
    public static Vector2[] GetTileTextureCooridnates(int textureID)
    {
        float idX = textureID % 16;
        float idY = 31 - textureID / 16;

        // Top edge is one step above the row's base; the bottom corners in [2] and [3] sit on the
        // base itself.
        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_TILES.x * idX, TEXTURE_STEP_TILES.y + TEXTURE_STEP_TILES.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_TILES.x + TEXTURE_STEP_TILES.x * idX, TEXTURE_STEP_TILES.y + TEXTURE_STEP_TILES.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_TILES.x * idX, TEXTURE_STEP_TILES.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_TILES.x + TEXTURE_STEP_TILES.x * idX, TEXTURE_STEP_TILES.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// 64 rows counted down from 63: ID 0 covers y 0.984375..1.0 and x 0..0.0625.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates16x64(int textureID)
    {
        float idX = textureID % 16;
        float idY = 63 - textureID / 16;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_OBJECTS_16X64.x * idX, TEXTURE_STEP_OBJECTS_16X64.y + TEXTURE_STEP_OBJECTS_16X64.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_16X64.x + TEXTURE_STEP_OBJECTS_16X64.x * idX, TEXTURE_STEP_OBJECTS_16X64.y + TEXTURE_STEP_OBJECTS_16X64.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_OBJECTS_16X64.x * idX, TEXTURE_STEP_OBJECTS_16X64.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x + TEXTURE_STEP_OBJECTS_16X64.x * idX, TEXTURE_STEP_OBJECTS_16X64.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// ID 0 maps to row 15 and covers x 0..0.0625, y 0.9375..1.0; IDs above 255 give negative rows.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates16x16(int textureID)
    {
        float idX = textureID % 16;
        float idY = 15 - textureID / 16;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_16X16.y + TEXTURE_STEP_OBJECTS_16X16.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x + TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_16X16.y + TEXTURE_STEP_OBJECTS_16X16.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_16X16.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x + TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_16X16.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// Divides by 32 because this atlas has 32 icons per row. ID 33 gives column 1 and row 62,
    /// covering x 0.03125..0.0625 and y 0.96875..0.984375.
    /// </summary>
    public static Vector2[] GetIconTextureCooridnates32x64(int textureID)
    {
        float idX = textureID % 32;
        float idY = 63 - textureID / 32;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_ICONS_32X64.x * idX, TEXTURE_STEP_ICONS_32X64.y + TEXTURE_STEP_ICONS_32X64.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_ICONS_32X64.x + TEXTURE_STEP_ICONS_32X64.x * idX, TEXTURE_STEP_ICONS_32X64.y + TEXTURE_STEP_ICONS_32X64.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_ICONS_32X64.x * idX, TEXTURE_STEP_ICONS_32X64.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_ICONS_32X64.x + TEXTURE_STEP_ICONS_32X64.x * idX, TEXTURE_STEP_ICONS_32X64.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// 80 rows counted down from 79: ID 0 covers y 0.9875..1.0.
    /// </summary>
    public static Vector2[] GetIconTextureCooridnates32x80(int textureID)
    {
        float idX = textureID % 32;
        float idY = 79 - textureID / 32;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_ICONS_32X80.x * idX, TEXTURE_STEP_ICONS_32X80.y + TEXTURE_STEP_ICONS_32X80.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_ICONS_32X80.x + TEXTURE_STEP_ICONS_32X80.x * idX, TEXTURE_STEP_ICONS_32X80.y + TEXTURE_STEP_ICONS_32X80.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_ICONS_32X80.x * idX, TEXTURE_STEP_ICONS_32X80.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_ICONS_32X80.x + TEXTURE_STEP_ICONS_32X80.x * idX, TEXTURE_STEP_ICONS_32X80.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// The cell is pulled inward by 1/1024 on each side horizontally and 1/512 vertically, so the
    /// quad lies strictly inside its cell. ID 0 gives x 0.0009765625..0.1240234375 and y
    /// 0.876953125..0.998046875.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates8x8(int textureID)
    {
        float idX = textureID % 8;
        float idY = 7 - textureID / 8;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x * idX + 0.0009765625f, TEXTURE_STEP_OBJECTS_8X8.y + TEXTURE_STEP_OBJECTS_8X8.y * idY - 0.001953125f);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x + TEXTURE_STEP_OBJECTS_8X8.x * idX - 0.0009765625f, TEXTURE_STEP_OBJECTS_8X8.y + TEXTURE_STEP_OBJECTS_8X8.y * idY - 0.001953125f);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x * idX + 0.0009765625f, TEXTURE_STEP_OBJECTS_8X8.y * idY + 0.001953125f);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x + TEXTURE_STEP_OBJECTS_8X8.x * idX - 0.0009765625f, TEXTURE_STEP_OBJECTS_8X8.y * idY + 0.001953125f);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// Identical math to GetTileTextureCooridnates, since both grids are 16 by 32.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates16x32(int textureID)
    {
        float idX = textureID % 16;
        float idY = 31 - textureID / 16;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_OBJECTS_16X32.x * idX, TEXTURE_STEP_OBJECTS_16X32.y + TEXTURE_STEP_OBJECTS_16X32.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_16X32.x + TEXTURE_STEP_OBJECTS_16X32.x * idX, TEXTURE_STEP_OBJECTS_16X32.y + TEXTURE_STEP_OBJECTS_16X32.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_OBJECTS_16X32.x * idX, TEXTURE_STEP_OBJECTS_16X32.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_16X32.x + TEXTURE_STEP_OBJECTS_16X32.x * idX, TEXTURE_STEP_OBJECTS_16X32.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// Width comes from the 16-column step and height from the 8-row step: ID 16 gives column 0 and
    /// row 6, y 0.75..0.875.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates16x8(int textureID)
    {
        float idX = textureID % 16;
        float idY = 7 - textureID / 16;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_8X8.y + TEXTURE_STEP_OBJECTS_8X8.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x + TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_8X8.y + TEXTURE_STEP_OBJECTS_8X8.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_8X8.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x + TEXTURE_STEP_OBJECTS_16X16.x * idX, TEXTURE_STEP_OBJECTS_8X8.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// Nine rows, counted down from 8, at a pitch of 0.109375, with x inset by 1/1024 like the 8x8
    /// method. ID 0 gives row 8, with y from 0.01661363 + 0.875 = 0.89161363 up to 0.125 + 0.875 -
    /// 0.0009886307 = 0.9990113693. ID 143 gives row 0, with y 0.01661363..0.1240113693.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates16x9(int textureID)
    {
        float idX = textureID % 16;
        float idY = 8 - textureID / 16;

        sm_cachedCoordinates[0] = new Vector2(0.0009765625f + TEXTURE_STEP_OBJECTS_16X16.x * idX, 0.125f + 0.109375f * idY - 0.0009886307f);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x + TEXTURE_STEP_OBJECTS_16X16.x * idX - 0.0009765625f, 0.125f + 0.109375f * idY - 0.0009886307f);
        sm_cachedCoordinates[2] = new Vector2(0.0009765625f + TEXTURE_STEP_OBJECTS_16X16.x * idX, 0.01661363f + 0.109375f * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_16X16.x + TEXTURE_STEP_OBJECTS_16X16.x * idX - 0.0009765625f, 0.01661363f + 0.109375f * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// Eight columns a quarter-texture tall, with rows counted down from 3: IDs 0..7 cover y
    /// 0.75..1.0, and ID 8 gives row 2, y 0.5..0.75.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates8x3(int textureID)
    {
        float idX = textureID % 8;
        float idY = 3 - textureID / 8;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_4X4.y + TEXTURE_STEP_OBJECTS_4X4.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x + TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_4X4.y + TEXTURE_STEP_OBJECTS_4X4.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_4X4.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x + TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_4X4.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// Same column and row indices as the 8x3 method, but rows are only 1/16 tall, so IDs 0..31
    /// fall in y 0..0.25. ID 0 gives row 3, covering y 0.1875..0.25.
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates8x3CrossSection(int textureID)
    {
        float idX = textureID % 8;
        float idY = 3 - textureID / 8;

        sm_cachedCoordinates[0] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_16X16.y + TEXTURE_STEP_OBJECTS_16X16.y * idY);
        sm_cachedCoordinates[1] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x + TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_16X16.y + TEXTURE_STEP_OBJECTS_16X16.y * idY);
        sm_cachedCoordinates[2] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_16X16.y * idY);
        sm_cachedCoordinates[3] = new Vector2(TEXTURE_STEP_OBJECTS_8X8.x + TEXTURE_STEP_OBJECTS_8X8.x * idX, TEXTURE_STEP_OBJECTS_16X16.y * idY);

        return sm_cachedCoordinates;
    }

    /// <summary>
    /// Picks the border piece for cell (x, y) of a rectangular selection from start to end. Each
    /// returned ID is 496..511, which is row 0 of the 16-by-32 tile grid in GetTextureIndex. The
    /// inputs are compared as given, never reordered, and the cell is not checked to lie inside the
    /// rectangle: any cell on neither edge gets the interior piece 511.
    /// </summary>
    public static int GetSelectionTextureID(int x, int y, Vector2i start, Vector2i end)
    {
        // A one-cell selection gets its own piece before any edge tests run.
        if (start == end)
            return 496;

        // A one-column selection uses only the ends and the middle: y equal to start.m_y gives
        // 497, y equal to end.m_y gives 500, and anything else gives 501.
        if (start.m_x == end.m_x)
        {
            if (y == start.m_y) return 497;
            if (y == end.m_y) return 500;
            return 501;
        }

        // A one-row selection works the same way along x: 504 at start.m_x, 498 at end.m_x, and
        // 506 between them.
        if (start.m_y == end.m_y)
        {
            if (x == start.m_x) return 504;
            if (x == end.m_x) return 498;
            return 506;
        }

        // Corners are tested before edges, because a corner cell also matches two edge tests. With
        // start (2,5) and end (4,7), cell (4,5) returns 499.
        if (x == start.m_x && y == start.m_y) return 505;
        if (x == end.m_x && y == start.m_y) return 499;
        if (x == end.m_x && y == end.m_y) return 502;
        if (x == start.m_x && y == end.m_y) return 508;

        // Edge pieces follow for cells on exactly one border line: the start column, end column,
        // start row or end row.
        if (x == start.m_x) return 509;
        if (x == end.m_x) return 503;
        if (y == start.m_y) return 507;
        if (y == end.m_y) return 510;
        return 511;
	}

    /// <summary>
    /// Returns the base row in WALL_TEXTURE_STEP_Y units. Full walls take 4 rows per shape row,
    /// counting down from 28: index 0 gives 28 and index 7 gives 0. Cross sections take 2 rows per
    /// index, counting down from 6: index 0 gives 6 and index 3 gives 0.
    /// </summary>
    public static float GetWallTextureOffsetY(bool wallCrossSection, float textureIndexY)
    {
        return wallCrossSection ? 6 - 2 * textureIndexY : (7 - textureIndexY) * 4;
    }

    /// <summary>
    /// Same column and flipped-row math as GetObjectTextureIndex16x8: index 18 gives (2, 6).
    /// </summary>
    public static Vector2i GetDoorTextureOffsets(int index)
    {
        return new Vector2i(index % 16, 7 - index / 16);
    }

    /// <summary>
    /// Rows here count upward starting at 1: indices 0..15 give row 1, and 16..31 give row 2.
    /// </summary>
    public static Vector2i GetDoorSpriteOffsets(int index)
    {
        return new Vector2i(index % 16, 1 + index / 16);
    }

    /// <summary>
    /// Front face uses the middle half of the shape's column (0.25..0.75 of the cell), and spans
    /// height rows above yOffset. Shape (2, 0), height 4, full wall gives x 0.140625..0.171875 and
    /// y 0.875..1.0.
    /// </summary>
    public static Vector2[] GetWallTextureCoordsSWFront(int shapeIndexX, int shapeIndexY, float height, bool crossSection)
    {
        Vector2[] corners = new Vector2[4];
        var yOffset = GetWallTextureOffsetY(crossSection, shapeIndexY);
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.25f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.75f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.25f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.75f), WALL_TEXTURE_STEP_Y * yOffset);
        return corners;
    }

    /// <summary>
    /// Back face takes the left quarter of the column (0..0.25); rows match the front face.
    /// </summary>
    public static Vector2[] GetWallTextureCoordsSWBack(int shapeIndexX, float shapeIndexY, float height, bool crossSection)
    {
        Vector2[] corners = new Vector2[4];
        var yOffset = GetWallTextureOffsetY(crossSection, shapeIndexY);
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * shapeIndexX, WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.25f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * shapeIndexX, WALL_TEXTURE_STEP_Y * yOffset);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.25f), WALL_TEXTURE_STEP_Y * yOffset);
        return corners;
    }

    /// <summary>
    /// Eight corners in one array: [0..3] are the back slice of column A (its left quarter), and
    /// [4..7] are the front slice of column B (its middle half). Both slices share the same yOffset
    /// and height.
    /// </summary>
    public static Vector2[] GetWallTextureCoordsSW(int shapeIndexXA, int shapeIndexXB, float shapeIndexY, float height, bool crossSection)
    {
        Vector2[] corners = new Vector2[8];
        var yOffset = GetWallTextureOffsetY(crossSection, shapeIndexY);
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * shapeIndexXA, WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXA + 0.25f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * shapeIndexXA, WALL_TEXTURE_STEP_Y * yOffset);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXA + 0.25f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[4] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 0.25f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[5] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 0.75f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[6] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 0.25f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[7] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 0.75f), WALL_TEXTURE_STEP_Y * yOffset);
        return corners;
    }

    /// <summary>
    /// Produces the same coordinates as GetWallTextureCoordsSWFront; only the back slice differs
    /// between the two directions.
    /// </summary>
    public static Vector2[] GetWallTextureCoordsSEFront(int shapeIndexX, int shapeIndexY, float height, bool crossSection)
    {
        Vector2[] corners = new Vector2[4];
        var yOffset = GetWallTextureOffsetY(crossSection, shapeIndexY);
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.25f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.75f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.25f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.75f), WALL_TEXTURE_STEP_Y * yOffset);
        return corners;
    }

    /// <summary>
    /// Back face takes the right quarter of the column (0.75..1.0) instead of the left quarter used
    /// by the SW back face.
    /// </summary>
    public static Vector2[] GetWallTextureCoordsSEBack(int shapeIndexX, float shapeIndexY, float height, bool crossSection)
    {
        Vector2[] corners = new Vector2[4];
        var yOffset = GetWallTextureOffsetY(crossSection, shapeIndexY);
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.75f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 1.00f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 0.75f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexX + 1.00f), WALL_TEXTURE_STEP_Y * yOffset);
        return corners;
    }

    /// <summary>
    /// [0..3] are the front slice of column A (its middle half), and [4..7] are the back slice of
    /// column B (its right quarter).
    /// </summary>
    public static Vector2[] GetWallTextureCoordsSE(int shapeIndexXA, int shapeIndexXB, float shapeIndexY, float height, bool crossSection)
    {
        Vector2[] corners = new Vector2[8];
        var yOffset = GetWallTextureOffsetY(crossSection, shapeIndexY);
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXA + 0.25f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXA + 0.75f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXA + 0.25f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXA + 0.75f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[4] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 0.75f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[5] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 1.00f), WALL_TEXTURE_STEP_Y * height + WALL_TEXTURE_STEP_Y * yOffset);
        corners[6] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 0.75f), WALL_TEXTURE_STEP_Y * yOffset);
        corners[7] = new Vector2(WALL_TEXTURE_STEP_X * (shapeIndexXB + 1.00f), WALL_TEXTURE_STEP_Y * yOffset);
        return corners;
    }

    /// <summary>
    /// Height is scaled by 0.25 so a height of 4 fills exactly one pattern row. Pattern 17 at
    /// height 2 gives column 1 and row 2, covering x 0.078125..0.109375 and y 0.5..0.625.
    /// </summary>
    public static Vector2[] GetWallPatternTextureCoordsSWFront(int patternIndex, float height)
    {
        Vector2[] corners = new Vector2[4];
        var wallTileHeight = height * 0.25f;
        int idX = patternIndex % 16;
        int idY = 3 - patternIndex / 16;
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        return corners;
    }

    /// <summary>
    /// Left quarter of the pattern's column, with the same vertical span as the front face.
    /// </summary>
    public static Vector2[] GetWallPatternTextureCoordsSWBack(int patternIndex, float height)
    {
        Vector2[] corners = new Vector2[4];
        float wallTileHeight = height * 0.25f;
        int idX = patternIndex % 16;
        int idY = 3 - patternIndex / 16;
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * idX, WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * idX, WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        return corners;
    }

    /// <summary>
    /// Unlike the wall version, one pattern index serves both faces: [0..3] are the left quarter
    /// and [4..7] the middle half of the same column.
    /// </summary>
    public static Vector2[] GetWallPatternTextureCoordsSW(int patternIndex, float height)
    {
        Vector2[] corners = new Vector2[8];
        var wallTileHeight = height * 0.25f;
        int idX = patternIndex % 16;
        int idY = 3 - patternIndex / 16;
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * idX, WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * idX, WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[4] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[5] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[6] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[7] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        return corners;
    }

    /// <summary>
    /// Produces the same coordinates as GetWallPatternTextureCoordsSWFront.
    /// </summary>
    public static Vector2[] GetWallPatternTextureCoordsSEFront(int patternIndex, float height)
    {
        Vector2[] corners = new Vector2[4];
        var wallTileHeight = height * 0.25f;
        int idX = patternIndex % 16;
        int idY = 3 - patternIndex / 16;
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        return corners;
    }

    /// <summary>
    /// Right quarter of the pattern's column (0.75..1.0).
    /// </summary>
    public static Vector2[] GetWallPatternTextureCoordsSEBack(int patternIndex, float height)
    {
        Vector2[] corners = new Vector2[4];
        var wallTileHeight = height * 0.25f;
        int idX = patternIndex % 16;
        int idY = 3 - patternIndex / 16;
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 1.00f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 1.00f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        return corners;
    }

    /// <summary>
    /// [0..3] are the middle half and [4..7] the right quarter of the same pattern column.
    /// </summary>
    public static Vector2[] GetWallPatternTextureCoordsSE(int patternIndex, float height)
    {
        Vector2[] corners = new Vector2[8];
        var wallTileHeight = height * 0.25f;
        int idX = patternIndex % 16;
        int idY = 3 - patternIndex / 16;
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.25f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[4] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[5] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 1.00f), WALL_PATTERN_TEXTURE_STEP_Y * wallTileHeight + WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[6] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 0.75f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        corners[7] = new Vector2(WALL_TEXTURE_STEP_X * (idX + 1.00f), WALL_PATTERN_TEXTURE_STEP_Y * idY);
        return corners;
    }

    /// <summary>
    /// Door cells are 1/16 wide and 1/8 tall, so offsets from GetDoorTextureOffsets, which use 16
    /// columns and 8 rows, fit this grid. Index 18 gives offsets (2, 6), covering x 0.125..0.1875
    /// and y 0.75..0.875. Each call returns a new array.
    /// </summary>
    public static Vector2[] GetDoorTextureCoords(int indexX, float indexY)
    {
        Vector2[] corners = new Vector2[4];
        corners[0] = new Vector2(WALL_TEXTURE_STEP_X * indexX, DOOR_TEXTURE_STEP_Y + DOOR_TEXTURE_STEP_Y * indexY);
        corners[1] = new Vector2(WALL_TEXTURE_STEP_X + WALL_TEXTURE_STEP_X * indexX, DOOR_TEXTURE_STEP_Y + DOOR_TEXTURE_STEP_Y * indexY);
        corners[2] = new Vector2(WALL_TEXTURE_STEP_X * indexX, DOOR_TEXTURE_STEP_Y * indexY);
        corners[3] = new Vector2(WALL_TEXTURE_STEP_X + WALL_TEXTURE_STEP_X * indexX, DOOR_TEXTURE_STEP_Y * indexY);
        return corners;
    }
}
