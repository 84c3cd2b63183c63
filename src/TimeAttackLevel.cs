/*
 * Versus mode that ends after playDuration seconds. At the end it counts the flowers owned by each
 * character (1 to 4, with 0 meaning unowned) and sets each player's score to their character's
 * count. Every player tied for the highest count is marked winner. Before the end it defers to
 * VersusLevel, which keeps spawning power-ups and enemies.
 */
using UnityEngine;

public class TimeAttackLevel : VersusLevel
{
    private float _endTime;

    protected override void OnPlaying()
    {
        base.OnPlaying();
        // The timer starts when play begins, after the countdown.
        _endTime = Time.fixedTime + GameManager.instance.playDuration;
    }
    
    protected override bool IsOver()
    {
        if (Time.fixedTime >= _endTime)
        {
            MusicManager.instance.Stop(0f);
            
            // Four slots for characters 1 to 4, indexed by character minus 1; a character above 4
            // would index out of range.
            var chestCount = new int[4];
            
            for (int i = 0; i < _flowers.Length; i++)
            {
                if (_flowers[i].character != 0) 
                    chestCount[_flowers[i].character - 1]++;
            }

            // bestCount starts at 0, so if no flower is owned, every player counts as tied and
            // wins; e.g. counts 3,1,3,0 give 3, and characters 1 and 3 win.
            var bestCount = 0;
            for (int i = 0; i < chestCount.Length; i++)
            {
                if (chestCount[i] > bestCount)
                    bestCount = chestCount[i];
            }
            
            for (int i = 0; i < chestCount.Length; i++)
            {
                var enumerator = GameManager.instance.GetPlayers();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.character == i + 1)
                    {
                        enumerator.Current.score = chestCount[i];
                        if (chestCount[i] == bestCount)
                            enumerator.Current.SetWinner();
                    }
                }
            }

            return true;
        }
        
        return base.IsOver();
    }
}
