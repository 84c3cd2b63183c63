using UnityEngine;

// The scenes the example visits, holding just the objects that the game's code looks up in them.
public static class Scenes
{
    public static void Fill(string scene)
    {
        switch (scene)
        {
            case "Game":
                Game();
                break;
            case "PressStart":
                Root<PressStart>();
                break;
            case "Title":
                Title.Build();
                break;
        }
    }

    // "Game", the shared gameplay scene: the powers' managers and the HUD, whose player HUDs go under
    // "HudCanvas/CoopHud" and "HudCanvas/VersusHud" (returned: the HUD's canvas)
    public static GameObject Game()
    {
        var gameplay = new GameObject("Gameplay");
        gameplay.AddComponent<CuicuiPower>();
        gameplay.AddComponent<SuperPowerAnimationManager>().duration = 0.1f;
        var hud = new GameObject("Hud");
        GameObject canvas = MainScene.Child("HudCanvas", hud);
        MainScene.Child("CoopHud", canvas);
        MainScene.Child("VersusHud", canvas);
        hud.AddComponent<HudManager>();
        return canvas;
    }

    // A scene's root: the object registered as "Root" with the scene's IRoot.
    public static T Root<T>() where T : Component
    {
        var go = new GameObject("Root");
        go.SetActive(false);
        go.AddComponent<Register>();
        T root = go.AddComponent<T>();
        go.SetActive(true);
        return root;
    }
}
