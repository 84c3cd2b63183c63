using UnityEngine;

// Root of the "VersusEnd" scene: each player's image with its score (time attack) and cup, the winners' victory;
// SUBMIT goes back to the title.
public class VersusEnd : PressButtonRoot
{
    private PlayerImage[] _playerImages;

    protected override void Awake()
    {
        base.Awake();

        _playerImages = new PlayerImage[GameManager.maxNbPlayer];
        for (int i = 0; i < _playerImages.Length; i++)
            _playerImages[i] = GetChildComponent<PlayerImage>("Canvas/PlayerImage" + (i + 1));
    }

    protected override void OnStart()
    {
        GameManager gm = GameManager.instance;

        int nbWinner = 0;
        var e = gm.GetPlayers();
        while (e.MoveNext())
        {
            if (e.Current.isWinner)
                nbWinner++;
        }

        // A shared victory gets half a cup.
        for (int i = 0; i < _playerImages.Length; i++)
        {
            PlayerImage image = _playerImages[i];
            image.gameObject.SetActive(gm.HasPlayer(image.playerIndex));
            if (!gm.HasPlayer(image.playerIndex))
                continue;

            Player player = gm.GetPlayer(image.playerIndex);
            if (gm.playMode == PlayMode.TIME_ATTACK)
                image.Score(player.score);

            if (!player.isWinner)
                image.Idle();
            else
            {
                image.Victory();
                if (nbWinner == 1)
                    image.FullCup();
                else
                    image.HalfCup();
            }
        }
    }
}
