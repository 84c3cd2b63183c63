/*
 * Drives the Steamworks API through static methods that mirror Unity lifecycle messages and must
 * be called by some owner. Awake checks the binaries and initializes the API. OnEnable registers
 * the warning hook and callbacks and requests the user's stats. Update pumps callbacks each frame
 * and stores pending stats, and OnDestroy shuts the API down. Achievements unlock only after this
 * app's stats have arrived, and changes are stored on the next Update. While the Steam overlay is
 * open, game time is frozen through TimeManager and audio is paused.
 */
using Steamworks;
using System;
using System.Text;
using UnityEngine;

public static class SteamManager {

    private static CGameID msGameId;
    private static SteamAPIWarningMessageHook_t msWarningMessageHook = null;

    private static Callback<GameOverlayActivated_t> msOverlayActivated = null;
    private static Callback<UserStatsReceived_t> msUserStatsReceived = null;
    private static bool msMustStoreStats = false;
    private static bool msPreviousListenerState;
    private static bool msStatsReceived = false;

    public static void Awake()
    {

        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
        }

        try
        {
            // A true result means Steam will relaunch the game itself, so this instance quits.
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(0u)))
            {
                Debug.LogError("A que coin coin !");
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        {
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);

            Application.Quit();
            return;
        }
        bool bInitOK = SteamAPI.Init();

        if (!bInitOK)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
            return;
        }
    }


    public static void OnDestroy()
    {
        SteamAPI.Shutdown();
    }

    public static void OnEnable()
    {
        // The hook is created once and kept in a static field, so the delegate stays referenced
        // while native code holds it.
        if (msWarningMessageHook == null)
        {
            msWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(msWarningMessageHook);
        }

        msGameId = new CGameID(SteamUtils.GetAppID());

        msOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);

        msUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        SteamUserStats.RequestCurrentStats();
    }

    public static void Update()
    {
        SteamAPI.RunCallbacks();

        // Storing is deferred to here, so several unlocks in one frame lead to a single StoreStats
        // call.
        if (msMustStoreStats)
        {
            SteamUserStats.StoreStats();
            msMustStoreStats = false;
        }
    }

    static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }

    static void OnGameOverlayActivated(GameOverlayActivated_t pOverlayState)
    {
        if (pOverlayState.m_bActive != 0)
        {
            TimeManager.instance.overlay = true;
            // Remembers whether audio was already paused, so closing the overlay restores that
            // state instead of always unpausing.
            msPreviousListenerState = AudioListener.pause;
            AudioListener.pause = true;
        }
        else
        {
            TimeManager.instance.overlay = false;
            AudioListener.pause = msPreviousListenerState;
        }
    }

    static void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        // Stats results for other game ids are ignored.
        if ((ulong)msGameId == pCallback.m_nGameID)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                msStatsReceived = true;
            }
        }
    }

    public static void UnlockAchievement(string pAchievement)
    {
        if (!msStatsReceived)
        {
            return;
        }

        bool bAchieved;
        // Returns early when the achievement is unknown or the query fails, so no store is
        // scheduled.
        if (!SteamUserStats.GetAchievement(pAchievement, out bAchieved))
        {
            return;
        }

        // Already unlocked achievements are left alone, which avoids a needless store.
        if (!bAchieved)
        {
            SteamUserStats.SetAchievement(pAchievement);
            msMustStoreStats = true;
        }
    }
    public static void ClearAchievements()
    {
        // Passing true resets achievements along with the stats.
        SteamUserStats.ResetAllStats(true);
    }
}
