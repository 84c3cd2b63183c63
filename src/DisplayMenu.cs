/*
 * Edits resolution, full screen and vsync through three selectors whose index 0 means yes. Apply
 * snapshots the current settings, applies the selection only if it differs and asks for
 * confirmation; refusing reapplies the snapshot and resyncs the selectors. Opening and applying do
 * nothing when ResolutionManager is disabled.
 */
using UnityEngine;
using TMPro;

public class DisplayMenu : AnimatedSubMenu, ITranslatable, IListener
{
    static private ulong resolutionConfirmHash = FNV.Hash("KEEP_DISPLAY_SETTINGS_CONFIRMATION");

    private Selector resolutionSelector;
    private Selector fullScreenSelector;
    private Selector vsyncSelector;

    private int _previousResolution;
    private bool _previousFullScreen;
    private bool _previousVSync;

    protected override void Awake()
    {
        base.Awake();

        resolutionSelector = GetChildComponent<Selector>("ResolutionSelector");
        fullScreenSelector = GetChildComponent<Selector>("FullScreenSelector");
        vsyncSelector = GetChildComponent<Selector>("VSyncSelector");
        if(ResolutionManager.enabled)
        {
            resolutionSelector.list = ResolutionManager.resolutionStrings;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!ResolutionManager.enabled)
        {
            return;
        }

        Translate();

        DisplayCurrentResolution();
    }

    private void DisplayCurrentResolution()
    {
        resolutionSelector.index = ResolutionManager.currentResolutionIndex;
        // Index 0 is yes in the Translate lists, so full screen shows 0 and windowed 1; any
        // nonzero vSyncCount counts as on.
        fullScreenSelector.index = Screen.fullScreen ? 0 : 1;
        vsyncSelector.index = QualitySettings.vSyncCount != 0 ? 0 : 1;
    }

    public void OnApplyButtonClicked()
    {
        if (!ResolutionManager.enabled)
        {
            return;
        }

        _previousResolution = ResolutionManager.currentResolutionIndex;
        _previousFullScreen = Screen.fullScreen;
        _previousVSync = !(QualitySettings.vSyncCount == 0);

        // Each comparison reads as (index == 0) != previous, since == and != bind equally from
        // left to right; when all three match, nothing is applied and no dialog opens.
        if(resolutionSelector.index != _previousResolution || fullScreenSelector.index == 0 != _previousFullScreen || vsyncSelector.index == 0 != _previousVSync)
        {
            ResolutionManager.Apply(resolutionSelector.index, fullScreenSelector.index == 0, vsyncSelector.index == 0);
            // No callback is given for confirming, so the applied settings simply stay.
            ModalDialog.instance.Confirm(Translator.GetTranslation(resolutionConfirmHash, "!!!BUTTON_NO!!!"), null, OnResolutionRefused, 15.5f);
        }
    }

    private void OnResolutionRefused()
    {
        // The snapshot fields are only filled once OnApplyButtonClicked has run.
        ResolutionManager.Apply(_previousResolution, _previousFullScreen, _previousVSync);
        DisplayCurrentResolution();
    }

    public override void Translate()
    {
        base.Translate();

        // Both lists are rebuilt on every Translate so their labels follow the current language.
        fullScreenSelector.list = new[] { Translator.GetTranslation(FNV.Hash("BUTTON_YES")), Translator.GetTranslation(FNV.Hash("BUTTON_NO")) };
        vsyncSelector.list = new[] { Translator.GetTranslation(FNV.Hash("BUTTON_YES")), Translator.GetTranslation(FNV.Hash("BUTTON_NO")) };
    }
}
