/// <summary>
/// Third index of the per-tile object slots: 0 for floor objects, the edge Direction value
/// (1, 2, 4, 8) for objects placed to an edge, 9 for attached objects and 10 for the second
/// (back or right) part of an object drawn in two.
/// </summary>
public static class TileSideHelper
{
    public const int DIR_FLOOR_0 = 0;
    public const int DIR_ATTACHMENT_9 = 9;
    public const int DIR_STACKED_10 = 10;
}
