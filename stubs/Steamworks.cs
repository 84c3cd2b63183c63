// Stand-in for the rest of the Steamworks.NET wrapper (namespace Steamworks), written from the game's calls: a running
// Steam client with an empty user. Init succeeds, callbacks are queued and delivered by RunCallbacks, and the user's
// achievements are kept in memory for the run. (AudioPlayback_Status, CallbackMsg_t and ControllerDigitalActionData_t
// stand in src/Steamworks/.)
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    // A game's 64-bit id; for a plain Steam application, its app id.
    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }

        public static explicit operator ulong(CGameID id) { return id.m_GameID; }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    interface ICallback
    {
        Type type { get; }
        void Dispatch(object param);
    }

    // Calls func with each callback of type T that RunCallbacks delivers, until SteamAPI.Shutdown.
    public sealed class Callback<T> : ICallback where T : struct
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate _func;

        Callback(DispatchDelegate func) { _func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            SteamAPI.Register(callback);
            return callback;
        }

        Type ICallback.type { get { return typeof(T); } }

        void ICallback.Dispatch(object param) { _func((T)param); }
    }

    public static class SteamAPI
    {
        static readonly List<ICallback> _callbacks = new List<ICallback>();
        static readonly Queue<object> _queue = new Queue<object>();

        internal static bool initialized { get; private set; }
        internal static uint appId { get; private set; }

        // Steam starts a game with its app id in the environment variable SteamAppId; the game must restart through Steam
        // when it asks for another app than the one running. App id 0 never asks.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return unOwnAppID.m_AppId != 0 && unOwnAppID.m_AppId != RunningAppId();
        }

        public static bool Init()
        {
            appId = RunningAppId();
            initialized = true;
            return true;
        }

        // Ends the session: queued callbacks are dropped and registered ones forgotten; the achievements stay for the run.
        public static void Shutdown()
        {
            initialized = false;
            SteamUserStats.statsReceived = false;
            _queue.Clear();
            _callbacks.Clear();
        }

        // For Engine.Reset: a new run, with an empty user again.
        internal static void Reset()
        {
            Shutdown();
            SteamUserStats.Clear();
        }

        // Delivers the callbacks queued before this call to the registered handlers of their type.
        public static void RunCallbacks()
        {
            if (!initialized) return;
            for (int n = _queue.Count; n > 0; --n)
            {
                object param = _queue.Dequeue();
                if (param is UserStatsReceived_t stats && stats.m_eResult == EResult.k_EResultOK) SteamUserStats.statsReceived = true;
                foreach (ICallback callback in _callbacks.ToArray())
                    if (callback.type == param.GetType()) callback.Dispatch(param);
            }
        }

        internal static void Register(ICallback callback) { _callbacks.Add(callback); }

        internal static void Queue(object param) { _queue.Enqueue(param); }

        // False, with a warning through the hook, when the API is used before Init.
        internal static bool Check(string call)
        {
            if (!initialized) SteamClient.Warn(1, call + " called before SteamAPI.Init().");
            return initialized;
        }

        static uint RunningAppId()
        {
            uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out uint id);
            return id;
        }
    }

    public static class SteamClient
    {
        static SteamAPIWarningMessageHook_t _hook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { _hook = pFunction; }

        // Severity 0 is a message, 1 a warning.
        internal static void Warn(int severity, string text)
        {
            if (_hook != null) _hook(severity, new StringBuilder(text));
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            SteamAPI.Check("SteamUtils.GetAppID");
            return new AppId_t(SteamAPI.appId);
        }

        // Host side: the user opens (true) or closes (false) the Steam overlay; the game hears it on the next RunCallbacks.
        public static void SetOverlayActive(bool active)
        {
            SteamAPI.Queue(new GameOverlayActivated_t { m_bActive = active ? (byte)1 : (byte)0 });
        }
    }

    // The user's achievements: usable once the stats asked by RequestCurrentStats have arrived.
    public static class SteamUserStats
    {
        // The achievements of the game (their API names).
        static readonly HashSet<string> _defined = new HashSet<string>
        {
            "ACH_5050", "ACH_DEFI", "ACH_ENCORE", "ACH_GHOSTH", "ACH_LCODE", "ACH_LOSTLIFE", "ACH_PARFAIT",
            "ACH_PEACE", "ACH_SPRALINE", "ACH_SVANILLE", "ACH_VANILLESPELL", "ACH_VERSUS", "ACH_WHITERABBIT",
        };
        static readonly HashSet<string> _achieved = new HashSet<string>();

        internal static bool statsReceived { get; set; }

        // Queues a UserStatsReceived_t for the running game.
        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.Check("SteamUserStats.RequestCurrentStats")) return false;
            SteamAPI.Queue(new UserStatsReceived_t { m_nGameID = (ulong)new CGameID(new AppId_t(SteamAPI.appId)), m_eResult = EResult.k_EResultOK });
            return true;
        }

        // False for an unknown name or before the stats arrived.
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!Ready(pchName)) return false;
            pbAchieved = _achieved.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!Ready(pchName)) return false;
            _achieved.Add(pchName);
            return true;
        }

        // Sends the changes to the server (which keeps them for the run).
        public static bool StoreStats()
        {
            return Ready(null);
        }

        // Steam takes a reset from an initialised client, before the stats arrived too.
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamAPI.Check("SteamUserStats.ResetAllStats")) return false;
            if (bAchievementsToo) Clear();
            return true;
        }

        internal static void Clear()
        {
            _achieved.Clear();
        }

        static bool Ready(string name)
        {
            return SteamAPI.Check("SteamUserStats") && statsReceived && (name == null || _defined.Contains(name));
        }
    }

    // The callback structures must be packed on 8 bytes, as the native library lays them out.
    public static class Packsize
    {
        public static bool Test()
        {
            return Marshal.SizeOf<UserStatsReceived_t>() == 16;
        }
    }

    // The stand-in has no native binaries, so none can be of the wrong version.
    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }
}
