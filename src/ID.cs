using System.Collections.Generic;

/// <summary>
/// Key of a database entry. Each text has one instance, so IDs compare by reference and hash by identity.
/// </summary>
public sealed class ID
{
    private static readonly Dictionary<string, ID> sm_ids = new Dictionary<string, ID>();
    public static readonly ID NoID = new ID(string.Empty);

    private readonly string m_text;

    private ID(string text)
    {
        m_text = text;
    }

    public static ID CreateID(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return NoID;
        }
        lock (sm_ids)
        {
            ID id;
            if (!sm_ids.TryGetValue(text, out id))
            {
                id = new ID(text);
                sm_ids.Add(text, id);
            }
            return id;
        }
    }

    public static bool IsNullOrNoID(ID id)
    {
        return id == null || id == NoID;
    }

    public override string ToString()
    {
        return m_text;
    }
}
