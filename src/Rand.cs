/*
 * Int includes max by passing max + 1 to Unity's integer Random.Range, which excludes its upper
 * bound; Float uses the float overload, which includes both ends.
 */
using UnityEngine;

public static class Rand
{
    public static bool Bool()
    {
        return Random.value > 0.5f;
    }

    public static int Int(int min, int max)
    {
        return Random.Range(min, max + 1);
    }

    public static float Float(float min, float max)
    {
        return Random.Range(min, max);
    }
}
