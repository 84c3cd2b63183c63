// The Steam achievements, by their API name.
public static class Achievement
{
    public static void Unlock(string apiName)
    {
        SteamManager.UnlockAchievement(apiName);
    }

    public static void Clear()
    {
        SteamManager.ClearAchievements();
    }
}
