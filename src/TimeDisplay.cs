using UnityEngine;
using TMPro;

// Root of the "TimeDisplay" scene, after the ending's credits: the time spent in each world, the deaths,
// the continues and the cheat; SUBMIT goes back to the title.
public class TimeDisplay : PressButtonRoot
{
    private TextMeshProUGUI[] _times;
    private TextMeshProUGUI _deaths;
    private TextMeshProUGUI _continues;
    private GameObject _cheat;

    protected override void Awake()
    {
        base.Awake();

        _times = new TextMeshProUGUI[6];
        _times[0] = GetChildComponent<TextMeshProUGUI>("Canvas/Swamp");
        _times[1] = GetChildComponent<TextMeshProUGUI>("Canvas/Castle");
        _times[2] = GetChildComponent<TextMeshProUGUI>("Canvas/Pyramid");
        _times[3] = GetChildComponent<TextMeshProUGUI>("Canvas/Ice");
        _times[4] = GetChildComponent<TextMeshProUGUI>("Canvas/Forest");
        _times[5] = GetChildComponent<TextMeshProUGUI>("Canvas/Boss");
        _deaths = GetChildComponent<TextMeshProUGUI>("Canvas/Deaths");
        _continues = GetChildComponent<TextMeshProUGUI>("Canvas/Continues");
        _cheat = GetChild("Canvas/Cheat");
    }

    protected override void OnStart()
    {
        GameManager gm = GameManager.instance;

        _times[0].text = TimeText(gm.swampTime);
        _times[1].text = TimeText(gm.castleTime);
        _times[2].text = TimeText(gm.pyramidTime);
        _times[3].text = TimeText(gm.iceTime);
        _times[4].text = TimeText(gm.forestTime);
        _times[5].text = TimeText(gm.bossTime);
        _deaths.text = gm.nbDeath.ToString();
        _continues.text = gm.nbContinue.ToString();
        _cheat.SetActive(gm.hasCheat);
    }

    // Minutes and seconds; a world not played in this run (negative time) shows dashes.
    static string TimeText(float time)
    {
        if (time < 0)
            return "--:--";

        int seconds = (int)time;
        return (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
    }
}
