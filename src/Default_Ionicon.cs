namespace Ionicon
{
    /// <summary>
    /// Cells of the IconManager atlas (index = row * 32 + column) shown by the character panels.
    /// The warning and circled-checkmark cells are the ones IconManager and the patient table use.
    /// </summary>
    public enum Default_Ionicon
    {
        Warning_Low = 168,
        Warning_Medium = 169,
        Warning_High = 170,
        Sent_Home = 171,
        Error_Sent_Home = 172,
        Error_Sent_Away = 173,
        Thumbs_Up = 174,
        Checkmark_Circled = 186,
        Checkmark_Circled_Outline = 187,
        Checkmark_Round = 188,
        Close_Round = 189,
    }
}
