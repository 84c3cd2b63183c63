using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// The title reached as a player reaches it, and the keys pressed in its menus.
static class TitleKit
{
    // The main scene (the example's), then PressStart and START on the keyboard: GameManager loads the title.
    public static Title Boot()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Title t = null;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "Title")
                t = Title.Build();
            else
                Scenes.Fill(scene.name);
        };
        MainScene.Build();
        Engine.Frames(100);
        Press(KeyCode.Return);
        Until(() => t != null && t.main.state == UIState.SHOWN);
        return t;
    }

    // A key pressed for one frame, then released for one.
    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Frame();
        Input.SetKey(key, false);
        Engine.Frame();
    }

    public static void Until(Func<bool> done, int frames = 1000)
    {
        for (int i = 0; i < frames && !done(); i++)
            Engine.Frame();
        if (!done())
            throw new TimeoutException("not reached in " + frames + " frames");
    }

    public static void Select(GameObject go)
    {
        EventSystem.current.SetSelectedGameObject(go);
    }

    // The button selected and submitted, until the menu it opens is shown.
    public static void Open(Title t, string button, SubMenu menu)
    {
        Select(t.Find(button));
        Press(KeyCode.Return);
        Until(() => menu.state == UIState.SHOWN);
    }

    public static GameObject Find(this Title t, string path)
    {
        return t.root.transform.Find(path).gameObject;
    }
}
