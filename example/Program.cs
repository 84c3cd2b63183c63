/*
 * Runs the game without the editor. Main resets the engine, hooks scene loading so each loaded
 * scene is filled with its objects, builds the main scene and runs 60 frames before reading any
 * commands. Each word, taken from the arguments or else from standard input, becomes a quit, a
 * wait or a key press. Run advances the frames and prints a line whenever a SubMenu's state
 * changes to SHOWN.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start: plays Unity's part. Builds the main scene, fills each scene the game loads with the objects its code
// looks up, and runs the frames, pressing the keys read from the arguments or from standard input.
public static class Program
{
    static readonly Dictionary<string, KeyCode> _keys = new Dictionary<string, KeyCode>
    {
        { "enter", KeyCode.Return }, { "esc", KeyCode.Escape }, { "back", KeyCode.Backspace },
        { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
    };

    /// <summary>
    /// The last state seen for each SubMenu, so that a menu is reported only on the frame its state
    /// changes, not on every frame it stays shown.
    /// </summary>
    static readonly Dictionary<SubMenu, UIState> _menus = new Dictionary<SubMenu, UIState>();

    public static void Main(string[] args)
    {
        Engine.Reset();
        Engine.rethrow = false;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine("scene loaded: " + scene.name);
            Scenes.Fill(scene.name);
        };
        MainScene.Build();
        Run(60);

        // Once any argument is given, standard input is never read.
        IEnumerator<string> words = (args.Length > 0 ? args : ReadWords()).GetEnumerator();
        while (!Application.isQuitting && words.MoveNext())
        {
            string word = words.Current;
            if (word == "quit")
                Application.Quit();
            else if (word == "wait" || word == "")
                Run(25);
            else if (_keys.TryGetValue(word, out KeyCode key))
            {
                // The key is held for exactly one frame, then released, then 15 more frames pass,
                // so a word such as "down" costs 16 frames.
                Input.SetKey(key, true);
                Run(1);
                Input.SetKey(key, false);
                Run(15);
            }
            else if (!word.StartsWith("+")) // the game's own options, read from the command line
                Console.WriteLine("unknown key: " + word);
        }
        if (!Application.isQuitting) Application.Quit();
        Console.WriteLine("quit");
    }

    static IEnumerable<string> ReadWords()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank line yields "", which Main treats like "wait" and answers with 25 frames.
            if (words.Length == 0) yield return "";
            foreach (string w in words) yield return w;
        }
    }

    static void Run(int frames)
    {
        // Stops early once the game quits, so a quit inside a wait or a key press ends the loop at
        // once.
        for (int n = 0; n < frames && !Application.isQuitting; ++n)
        {
            Engine.Frame();
            foreach (SubMenu menu in UnityEngine.Object.FindObjectsOfType<SubMenu>())
            {
                UIState state = menu.state;
                // A menu seen for the first time has no entry here, so it is recorded, and printed
                // if it is already SHOWN.
                if (_menus.TryGetValue(menu, out UIState before) && before == state) continue;
                _menus[menu] = state;
                if (state == UIState.SHOWN) Console.WriteLine("menu shown: " + menu.name);
            }
        }
    }
}
