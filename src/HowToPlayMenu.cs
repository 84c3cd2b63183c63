/*
 * Keeps the controller shown by InputDisplay current: it starts with the helper's controller on
 * enable, then follows whichever controller last gave input.
 */
using PeldariaLib;
using UnityEngine;

public class HowToPlayMenu : FadingSubMenu {
    protected override void OnEnable() {
        base.OnEnable();
        InputDisplay.controller = _helper.controller;
    }

    protected override void Update() {
        base.Update();

        int controller = InputManager.instance.AnyAnyButtonOrAxisChanged();
        if (controller >= 0) {
            InputDisplay.controller = controller;
        }
    }
}
