/*
 * Waits for START on any controller, then records that controller index in InputModule,
 * InputDisplay and the helper and opens the sibling "Control" submenu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ControlSelectMenu : AnimatedSubMenu
{
    static private ulong pressControllerStartHash = FNV.Hash("PRESS_START_ON_CONTROLLER");

    private TextMeshProUGUI text;

    protected override void Awake()
    {
        base.Awake();

        text = GetChildComponent<TextMeshProUGUI>("Text");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        text.text = Translator.GetTranslation(pressControllerStartHash);
        // -1 marks that no controller is chosen yet; autoController stays on until a START press
        // is seen.
        InputModule.instance.controller = -1;
        _helper.autoController = true;
    }

    protected override void Update()
    {
        base.Update();

        // No controller is picked while the manager is locked.
        if(!manager.locked)
        {
            int controller = InputManager.instance.AnyButtonWentDown(GameButton.START);
            if(controller >= 0)
            {
                InputModule.instance.controller = controller;
                InputDisplay.controller = controller;
                _helper.controller = controller;
                _helper.autoController = false;
                manager.EnterSubMenu(GetSibling("Control").GetComponent<SubMenu>());
            }
        }
    }
}
