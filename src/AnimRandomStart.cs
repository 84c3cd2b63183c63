/*
 * Jumps the Animator into its "Start" state at a random normalized time.
 */
using UnityEngine;

public class AnimRandomStart : PeldariaBehaviour
{

    protected override void OnStart()
    {
        Animator anim = GetComponent<Animator>();
        anim.Play("Start", -1, UnityEngine.Random.value);
    }
}
