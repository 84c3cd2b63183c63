/*
 * Asset that holds the prefabs, the power sound, the life count and the vulnerable and stun
 * timings for a boss fight.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Parameters/Boss/Boss Parameters", fileName = "BossParameters")]
public class BossParameters : ScriptableObject {
    public GameObject anisPrefab;
    public GameObject reglissePrefab;

    [Space]
    public AudioClip powerSound;
    public float vulnerableSoundDelay;

    [Space]
    public int nbLife;
    public float vulnerableTime;
    public float stunTime;
}
