using UnityEngine;
using UnityEngine.UI;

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
            case "Credits":
                Credits();
                break;
        }
    }

    // "Credits": one slide, then the scrolling names, the logo and the thanks; skipped by holding SUBMIT
    public static Credits Credits()
    {
        var go = new GameObject("Root");
        go.SetActive(false);
        go.AddComponent<Register>();
        Credits credits = go.AddComponent<Credits>();
        GameObject canvas = Title.Node("Canvas", go, true);
        MainScene.Child("SkipButton", canvas).AddComponent<Image>().gameObject.SetActive(false);
        Canvas slide = MainScene.Child("Slide", canvas).AddComponent<Canvas>();
        slide.gameObject.AddComponent<CanvasGroup>();
        credits.slides = new[] { slide };
        credits.others = Title.Node("Others", canvas, true).GetComponent<RectTransform>();
        credits.logo = MainScene.Child("Logo", canvas).AddComponent<Image>();
        credits.thankyou = MainScene.Child("ThankYou", canvas).AddComponent<Canvas>();
        credits.thankyou.gameObject.AddComponent<CanvasGroup>();
        credits.slideTime = 1f;
        credits.fadeTime = 0.25f;
        credits.logoTime = credits.thankyouTime = 0.5f;
        credits.scrollSpeed = 200f;
        go.SetActive(true);
        return credits;
    }

    // "Game", the shared gameplay scene: the powers' managers, the pause menu and the HUD, whose player HUDs go
    // under "HudCanvas/CoopHud" and "HudCanvas/VersusHud" (returned: the HUD's canvas)
    public static GameObject Game()
    {
        var pause = new GameObject("InGameMenu");
        pause.SetActive(false);
        pause.AddComponent<Animator>();
        GameObject menuCanvas = MainScene.Child("MenuCanvas", pause);
        MainScene.Child("Neko", menuCanvas).AddComponent<AudioSource>();
        Title.Node("Header", menuCanvas).AddComponent<MenuHeader>();
        Title.Helper(menuCanvas);
        GameObject pauseMenu = Title.Node("PauseMenu", menuCanvas, true);
        pauseMenu.SetActive(false);
        InGameMenu menu = pause.AddComponent<InGameMenu>();
        menu.cheatAnimationTime = 0.5f;
        pauseMenu.AddComponent<SubMenu>().first = Title.Button(pauseMenu, "ReturnToGame", menu.OnReturnToGameClicked).gameObject;
        Title.Button(pauseMenu, "ReturnToTitle", menu.OnReturnToTitleClicked);
        pause.SetActive(true);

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
