using UnityEngine;

[AutoInitialized]
public static class Layers
{
    // Physics layers: floors on "Floor", blocks on "Wall", ladders and doors on "Ladder",
    // hit colliders on "Body", flowers and mines on "Stepable"
    public static readonly int Body = LayerMask.GetMask("Body");
    public static readonly int Ground = LayerMask.GetMask("Floor", "Wall");
    public static readonly int Stepable = LayerMask.GetMask("Stepable");
    public static readonly int Terrain = LayerMask.GetMask("Floor", "Wall", "Ladder");
    public static readonly int Wall = LayerMask.GetMask("Wall");

    public static readonly string[] WallTags = { "Block" };
    public static readonly string[] PlayerTags = { "Player" };
    public static readonly string[] LadderAndDoorCheckTags = { "Ladder", "Door", "Block" };
    public static readonly string[] FloorTags = { "Floor", "Block" };

    public static bool IsTag(GameObject go, string[] tags)
    {
        for (int i = 0; i < tags.Length; ++i)
        {
            if (go.CompareTag(tags[i]))
                return true;
        }
        return false;
    }
}
