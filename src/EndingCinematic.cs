/*
 * Sends the game to the credits when the ending cinematic finishes or is skipped.
 */
using UnityEngine;

public class EndingCinematic : Cinematic
{
    protected override void Finish()
    {
        GameManager.instance.GoToCredits(false);
    }
}
