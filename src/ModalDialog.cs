/*
 * Shows a question with yes and no buttons, or a message with no buttons, over the menus. Confirm
 * and Ask both go through Open, which stores the callbacks and an end time on unscaled time. The
 * buttons, cancel and the timeout in Update all end in Answer, which closes the dialog first and
 * only then calls the chosen callback. Closing restores the selection that was held before the
 * first open.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

// A question over every menu, on unscaled time so that it works while the game is paused.
public class ModalDialog : PeldariaBehaviour, ICancelHandler
{
    public static ModalDialog instance;

    private GameObject canvas;
    private TextMeshProUGUI text;
    private Button yesButton;
    private Button noButton;

    private UnityAction _onYes;
    private UnityAction _onNo;
    private float _endTime;
    private GameObject _previousSelected;

    public ModalDialog()
    {
        instance = this;
    }

    // An open question takes the input of every menu.
    public bool opened
    {
        get { return canvas.activeSelf; }
    }

    protected override void Awake()
    {
        base.Awake();
        canvas = GetChild("Canvas");
        text = GetChildComponent<TextMeshProUGUI>("Canvas/Text");
        yesButton = GetChildComponent<Button>("Canvas/Yes");
        noButton = GetChildComponent<Button>("Canvas/No");
        yesButton.onClick.AddListener(OnYesClicked);
        noButton.onClick.AddListener(OnNoClicked);
        canvas.SetActive(false);
    }

    // A timeout of 0 waits for an answer; when it runs out, the answer is no.
    public void Confirm(string question, UnityAction onYes, UnityAction onNo, float timeout)
    {
        Open(question, onYes, onNo, timeout);
        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
        // Selecting No first means a submit pressed right away answers no.
        EventSystem.current.SetSelectedGameObject(noButton.gameObject);
    }

    // A message with no choice: cancel or the timeout call onCancel.
    public void Ask(string question, UnityAction onCancel, float timeout)
    {
        Open(question, null, onCancel, timeout);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        // The dialog's own object is selected so that its OnCancel receives the cancel input.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    void Open(string question, UnityAction onYes, UnityAction onNo, float timeout)
    {
        // Only the first of back-to-back questions saves the selection, so a question that
        // replaces another still returns to what was selected before both.
        if (!canvas.activeSelf)
            _previousSelected = EventSystem.current.currentSelectedGameObject;
        _onYes = onYes;
        _onNo = onNo;
        // Any timeout of 0 or less gives an infinite end time, which Update never reaches; a
        // timeout of 3 opened at unscaled time 10 answers no at 13.
        _endTime = timeout > 0f ? Time.unscaledTime + timeout : float.PositiveInfinity;
        text.text = question;
        canvas.SetActive(true);
    }

    // Closes without answering.
    public void Close()
    {
        _onYes = null;
        _onNo = null;
        canvas.SetActive(false);
        EventSystem.current.SetSelectedGameObject(_previousSelected);
        _previousSelected = null;
    }

    void Answer(UnityAction action)
    {
        // Closing before the call lets the callback open another question: Open then finds the
        // canvas hidden and saves the selection just restored.
        Close();
        if (action != null)
            action();
    }

    public void OnYesClicked()
    {
        MenuSoundManager.instance.Play(MenuSound.VALIDATE);
        Answer(_onYes);
    }

    public void OnNoClicked()
    {
        MenuSoundManager.instance.Play(MenuSound.BACK);
        Answer(_onNo);
    }

    public void OnCancel(BaseEventData evt)
    {
        if (!canvas.activeSelf)
            return;
        OnNoClicked();
        evt.Use();
    }

    void Update()
    {
        if (canvas.activeSelf && Time.unscaledTime >= _endTime)
            Answer(_onNo);
    }
}
