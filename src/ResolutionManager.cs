/*
 * Builds the list of distinct screen sizes once in Initialize. It then applies the size, full
 * screen and vsync saved in the PlayerPrefs, or the current ones, and OnDestroy writes them back.
 * Initialize and Apply set the current index, which the display menu reads together with
 * resolutionStrings in the same order. When the screen lists no size, Initialize returns early and
 * _resolutions stays unset.
 */
using System.Collections.Generic;
using UnityEngine;

// The screen sizes offered by the display menu; the chosen one, full screen and vsync are kept in the PlayerPrefs.
public static class ResolutionManager
{
    private static Resol[] _resolutions;
    private static string[] _resolutionStrings;
    private static int _currentResolutionIndex;
    private static bool _enabled;

    // False where the screen lists no size: the display menu then does nothing.
    public static bool enabled
    {
        get { return _enabled; }
    }

    public static string[] resolutionStrings
    {
        get { return _resolutionStrings; }
    }

    public static int currentResolutionIndex
    {
        get { return _currentResolutionIndex; }
    }

    public static void Initialize()
    {
        Resolution[] resolutions = Screen.resolutions;
        _enabled = resolutions.Length > 0;
        if (!_enabled)
            return;

        // Each size once, whatever its refresh rates; the current one too if the screen does not list it.
        List<Resol> list = new List<Resol>();
        foreach (Resolution r in resolutions)
            Add(list, r.width, r.height);
        // The current size is added last, so it adds an entry only when the screen does not list
        // it.
        Add(list, Screen.width, Screen.height);

        _resolutions = list.ToArray();
        _resolutionStrings = new string[_resolutions.Length];
        for (int i = 0; i < _resolutions.Length; i++)
            _resolutionStrings[i] = _resolutions[i].width + " x " + _resolutions[i].height;

        // IndexOf finds the current size here, since it was just added to the list.
        _currentResolutionIndex = IndexOf(Screen.width, Screen.height);

        // Missing keys default to the current values; a saved size no longer in the list gives -1
        // and falls back to the current index.
        int saved = IndexOf(PlayerPrefs.GetInt("ScreenWidth", Screen.width), PlayerPrefs.GetInt("ScreenHeight", Screen.height));
        Apply(saved >= 0 ? saved : _currentResolutionIndex,
              PlayerPrefs.GetInt("FullScreen", Screen.fullScreen ? 1 : 0) != 0,
              PlayerPrefs.GetInt("VSync", QualitySettings.vSyncCount) != 0);
    }

    public static void OnDestroy()
    {
        if (!enabled)
            return;

        PlayerPrefs.SetInt("ScreenWidth", _resolutions[_currentResolutionIndex].width);
        PlayerPrefs.SetInt("ScreenHeight", _resolutions[_currentResolutionIndex].height);
        PlayerPrefs.SetInt("FullScreen", Screen.fullScreen ? 1 : 0);
        PlayerPrefs.SetInt("VSync", QualitySettings.vSyncCount);
        PlayerPrefs.Save();
    }

    public static void Apply(int resolutionIndex, bool fullScreen, bool vsync)
    {
        _currentResolutionIndex = resolutionIndex;
        Screen.SetResolution(_resolutions[resolutionIndex].width, _resolutions[resolutionIndex].height, fullScreen);
        // Vsync is kept as a count of 0 or 1: a saved count of 2 reads back as true and is applied
        // as 1.
        QualitySettings.vSyncCount = vsync ? 1 : 0;
    }

    private static void Add(List<Resol> list, int width, int height)
    {
        Resol r;
        r.width = width;
        r.height = height;
        // Resol is a struct, so Contains compares width and height by value: 1920 x 1080 listed at
        // 60 Hz and at 144 Hz is kept once.
        if (!list.Contains(r))
            list.Add(r);
    }

    private static int IndexOf(int width, int height)
    {
        for (int i = 0; i < _resolutions.Length; i++)
        {
            if (_resolutions[i].width == width && _resolutions[i].height == height)
                return i;
        }
        return -1;
    }
}
