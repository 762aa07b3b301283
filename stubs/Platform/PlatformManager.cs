// Stand-in for the game platform's statistics service, which can't be had here: it keeps the
// last value set for each statistic, by database ID, and sends nothing anywhere.
using System.Collections.Generic;

public class PlatformManager
{
    private static readonly PlatformManager sm_instance = new PlatformManager();

    public readonly Dictionary<string, int> m_stats = new Dictionary<string, int>();

    public static PlatformManager Instance
    {
        get { return sm_instance; }
    }

    public void SetStat(GameDBStatistic statistic, int value)
    {
        m_stats[statistic.DatabaseID.ToString()] = value;
    }
}
