using UnityEngine;

// The scenes the example visits, holding just the objects that the game's code looks up in them.
public static class Scenes
{
    public static void Fill(string scene)
    {
        switch (scene)
        {
            case "PressStart":
                Root<PressStart>();
                break;
            case "Title":
                Title.Build();
                break;
        }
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
