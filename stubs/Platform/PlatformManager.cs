// Stand-in for the game platform's statistics service, which can't be had here: it sends nothing
// anywhere.
public class PlatformManager
{
    private static readonly PlatformManager sm_instance = new PlatformManager();

    public static PlatformManager Instance
    {
        get { return sm_instance; }
    }

    public void SetStat(GameDBStatistic statistic, int value)
    {
    }
}
