/*
 * Starts preloading the first level during the intro, then moves to that level when the cinematic
 * finishes or is skipped.
 */
using UnityEngine;

public class IntroCinematic : Cinematic
{
    public override void Kick()
    {
        base.Kick();

        GameManager.instance.PreloadFirstLevel();
    }

    protected override void Finish()
    {
        GameManager.instance.GoToFirstLevel();
    }
}
