using UnityEngine;

// The story progress (0: new game, 1: tutorial done, 2..6: worlds done), kept in the PlayerPrefs.
public static class SaveManager
{
    private const string saveKey = "Save";

    private static int _save;
    private static bool _initialized;
    private static bool _saveRequested;

    public static int Save
    {
        get { return _save; }
        set { _save = value; }
    }

    public static bool IsInitialized
    {
        get { return _initialized; }
    }

    public static void _Initialize()
    {
        _save = PlayerPrefs.GetInt(saveKey, 0);
        _saveRequested = false;
        _initialized = true;
    }

    public static void _Deinitialize()
    {
        Update();
        _initialized = false;
    }

    // The save is written on the next Update.
    public static void RequestSave()
    {
        _saveRequested = true;
    }

    public static void Update()
    {
        if (!_saveRequested)
            return;

        PlayerPrefs.SetInt(saveKey, _save);
        PlayerPrefs.Save();
        _saveRequested = false;
    }
}
