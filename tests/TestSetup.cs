using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Every test drives the one Unity stand-in and the game's singletons: they run one at a time.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}

static class TestSetup
{
    // The tests keep their PlayerPrefs in a folder of their own.
    [ModuleInitializer]
    internal static void Init()
    {
        string dir = Path.Combine(Path.GetTempPath(), "peldaria-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("PELDARIA_PREFS_DIR", dir);
        UnityEngine.PlayerPrefs.DeleteAll();
    }
}
