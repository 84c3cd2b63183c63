// Namespaces that the game's files import (Gallery.cs, HowToPlayMenu.cs, InGameMenu.cs, KillNotifier.cs) and that hold nothing they use.
namespace PeldariaLib { }
namespace UTools { }
