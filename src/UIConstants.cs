/// <summary>
/// The mouse button that selects and edits on the map: the left one, as in the other map clicks.
/// </summary>
public static class UIConstants
{
    public const int EDIT_BUTTON = 0;
}
