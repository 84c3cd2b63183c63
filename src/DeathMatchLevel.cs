/*
 * Versus mode that ends once fewer than two players are alive, and marks the survivor, if any, as
 * winner. Until then it defers to VersusLevel.IsOver, which keeps spawning power-ups and enemies.
 */
using UnityEngine;

public class DeathMatchLevel : VersusLevel
{
    protected override bool IsOver()
    {
        // Count alivers
        int aliveCount = 0;
        var enumerator = GameManager.instance.GetPlayers();
        while (enumerator.MoveNext())
        {
            if (!enumerator.Current.isDead)
                aliveCount++;
        }
        
        // One last mohican :) (or zero)
        if (aliveCount < 2)
        {
            // Everyone is winner
            enumerator = GameManager.instance.GetPlayers();
            // With zero players alive, the loop marks nobody.
            while (enumerator.MoveNext())
            {
                if (!enumerator.Current.isDead)
                    enumerator.Current.SetWinner();
            }
            
            return true;
        }

        // The base call is what keeps the spawning going each step.
        return base.IsOver();
    }
}
