using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneKit;
using static VersusKit;

[Collection("Engine")]
public class VersusTests
{
    // Controller 0 (keyboard) or 1 holds up or down while LADDER is pressed, until the next fixed step has read both
    static void Ladder(int controller, float direction)
    {
        KeyCode arrow = direction > 0f ? KeyCode.UpArrow : KeyCode.DownArrow;
        Input.SetKey(arrow, controller == 0);
        Input.SetAxis("Joystick1Axis2", controller == 0 ? 0f : -direction);
        Press(controller == 0 ? KeyCode.Space : KeyCode.Joystick1Button0);
        Engine.Frame();
        Input.SetKey(arrow, false);
        Input.SetAxis("Joystick1Axis2", 0f);
    }

    // Where the ladder of that character stands, or null
    static Vector2? Built(int character)
    {
        foreach (PlayerLadder ladder in Object.FindObjectsOfType<PlayerLadder>())
            if (ladder.character == character)
                return ladder.transform.position;
        return null;
    }

    // C2: LADDER + up builds a ladder on the column above, + down below; none while falling or under a block.
    [Fact]
    public void C2_LadderBuiltAboveOrBelow_RefusedInTheAirOrUnderABlock()
    {
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1, 2);
        Avatar(0).position = new Vector2(-4f, 3f);
        Ladder(0, 1f);
        Assert.Null(Built(1));

        Engine.Frames(30);
        Ladder(0, 1f);
        Assert.Equal(-3.5f, Built(1).Value.x);
        Assert.True(Built(1).Value.y > Avatar(0).position.y);

        GameObject root = BaseLevel.current.gameObject;
        GameObject[] blocks = { Block(root, 0.5f, 3f), Block(root, -0.5f, 3f) };
        Ladder(1, 1f);
        Assert.Null(Built(2));
        foreach (GameObject block in blocks)
            block.SetActive(false);
        Ladder(1, -1f);
        Assert.Equal(0.5f, Built(2).Value.x);
        Assert.True(Built(2).Value.y < Avatar(1).position.y);
    }

    static FlowerBlock Flower(float x)
    {
        foreach (FlowerBlock flower in Object.FindObjectsOfType<FlowerBlock>())
            if (flower.transform.position.x == x)
                return flower;
        return null;
    }

    // C4: in co-op the flower first claimed keeps its colour and fills that player's gauge toward the co-op cost;
    // a flower eater walking over a flower wilts it.
    [Fact]
    public void C4_CoopFlowersStayClaimed_AFlowerEaterWiltsThem()
    {
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1, 2);
        Avatar kuku = Place(0, -4f), cuicui = Place(1, 0f);
        Walk(1, 1f, () => cuicui.position.x > 3f);
        Walk(0, 1f, () => kuku.position.x > 2.5f);

        Assert.Equal(1, Flower(-2f).character);
        Assert.Equal(2, Flower(2f).character);
        Assert.Equal((1, kuku.nbFlowerForPowerCoop), (kuku.player.nbFlowerForSuperPower, kuku.player.nbRequiredFlowerForSuperPower));
        Assert.Equal(1, cuicui.player.nbFlowerForSuperPower);

        Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(BaseLevel.current.gameObject, -6f, 1.31f)).gameObject.AddComponent<FlowerEaterTrait>();
        Engine.Frames(80);
        Assert.False(Flower(-2f).isFlowered);
    }

    // C4: in versus a flower is stolen from another player, but claiming one's own again gives nothing.
    [Fact]
    public void C4_VersusFlowersAreStolenNotReclaimed()
    {
        GameManager manager = Launch();
        Play(manager, PlayMode.TIME_ATTACK, 1, 2);
        Avatar kuku = Place(0, -4f), cuicui = Place(1, 0f);
        Walk(1, 1f, () => cuicui.position.x > 3f);
        Walk(0, 1f, () => kuku.position.x > 2.5f);
        Walk(0, -1f, () => kuku.position.x < -3f);

        Assert.Equal(1, Flower(2f).character);
        Assert.Equal((2, kuku.nbFlowerForPowerTimeMatch), (kuku.player.nbFlowerForSuperPower, kuku.player.nbRequiredFlowerForSuperPower));
    }

    // C6: a power-up is picked up unless one is held, rolls on the HUD, then fires a missile that kills ahead.
    [Fact]
    public void C6_APowerUpPickedUpRollsOnTheHudThenFiresAMissile()
    {
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        Avatar kuku = Place(0, -4f);
        GameObject root = BaseLevel.current.gameObject;
        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 3f, 1.31f, 0f));
        PowerUp(root, -4f, PowerUpType.MISSILE);
        Engine.Frames(5);
        PowerUp mine = PowerUp(root, -4f, PowerUpType.MINE);
        Engine.Frames(5);
        Image slot = Hud<Image>("CoopHud/PlayerHud1/Opened/PowerUpScale/PowerUp");
        Assert.Equal(PowerUpType.MISSILE, kuku.player.powerUp);
        Assert.True(mine.gameObject.activeSelf);
        Assert.True(slot.enabled);

        Press(KeyCode.C);
        Assert.Equal(PowerUpType.MISSILE, kuku.player.powerUp);
        Engine.Frames(50);
        Assert.Same(Hud<PlayerHud>("CoopHud/PlayerHud1").powerUpSprites[0], slot.sprite);
        Press(KeyCode.C);
        Engine.Frames(40);
        Assert.True(enemy.isDead);
        Assert.Equal(PowerUpType.MINE, kuku.player.powerUp);
        Assert.False(mine.gameObject.activeSelf);
    }

    // C6: a mine is dropped onto the floor and a bomb explodes where it was dropped, each from its pool.
    [Fact]
    public void C6_AMineLiesOnTheFloor_ABombExplodesAroundIt()
    {
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        Avatar kuku = Place(0, -4f);
        GameObject root = BaseLevel.current.gameObject;
        PowerUp(root, -4f, PowerUpType.MINE);
        Engine.Frames(60);
        Press(KeyCode.C);
        Walk(0, -1f, () => kuku.position.x < -6f);
        Engine.Frames(20);
        GameObject mine = Pool.GetPool("Mine").GetOldest();
        Assert.Equal(new Vector2(-4f, 0.75f), (Vector2)mine.transform.position);

        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, -7f, 1.31f, 0f));
        PowerUp(root, kuku.position.x, PowerUpType.BOMB);
        Engine.Frames(60);
        Press(KeyCode.C);
        Walk(0, -1f, () => kuku.position.x < -10f);
        Engine.Frames(50);
        Assert.True(enemy.isDead);
        Assert.Null(Pool.GetPool("Bomb").GetOldest()); // exploded, back in its pool
    }

    // C6: of a group of power-ups one is real: the others laugh when touched, and vanish once it is taken.
    [Fact]
    public void C6_OnceTheRealPowerUpOfAGroupIsTakenTheFakesVanish()
    {
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        GameObject root = BaseLevel.current.gameObject;
        PowerUpGroup group = Node("Group", root).AddComponent<PowerUpGroup>();
        group.powerUps = new[] { PowerUp(root, 6f, PowerUpType.BOMB), PowerUp(root, 8f, PowerUpType.BOMB), PowerUp(root, 10f, PowerUpType.BOMB) };
        Engine.Frame();
        PowerUp real = System.Array.Find(group.powerUps, p => !p.fake);

        Place(0, real.transform.position.x);
        Engine.Frames(20);
        Assert.Equal(PowerUpType.BOMB, Avatar(0).player.powerUp);
        foreach (PowerUp powerUp in group.powerUps)
            Assert.False(powerUp.gameObject.activeSelf);
    }
}
