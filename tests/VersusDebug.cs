using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static VersusKit;
using static SceneKit;
[Collection("Engine")]
public class VersusDebugTests
{
    ITestOutputHelper o; public VersusDebugTests(ITestOutputHelper o){this.o=o;}
    [Fact]
    public void Dbg()
    {
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        Avatar kuku = Place(0, -4f);
        GameObject root = BaseLevel.current.gameObject;
        PowerUp(root, -4f, PowerUpType.MINE);
        Engine.Frames(60);
        o.WriteLine($"{kuku.player.powerUp} {kuku.canUsePowerUp}");
        Press(KeyCode.C);
        Pool p = Pool.GetPool("Mine");
        Input.SetKey(KeyCode.LeftArrow, true);
        for (int i = 0; i < 80; i++) { Engine.Frame(); var m = p.GetOldest(); o.WriteLine($"{kuku.player.powerUp} {p.GetNbAvailable()} {m?.transform.position} {m?.GetComponent<Mine>().currentState} {kuku.position} {kuku.currentState} {p.GetComponentsInChildren<Mine>(true)[0].gameObject.activeSelf}"); if (kuku.position.x < -6f) Input.SetKey(KeyCode.LeftArrow, false);  }
    }
}
