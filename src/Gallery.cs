/*
 * A paged viewer that slides between the child pages of "Pages" and, if allowZoom is set, can
 * scale the whole page container up to the gallery's height over a background that darkens. Awake
 * collects and hides the pages, and OnStart shows the first one. The input handlers only start a
 * transition from the idle NONE state. Update then advances the elapsed time and calls the
 * matching UpdateScroll, UpdateZoom or UpdateUnzoom until that step ends in NONE or ZOOMED. The
 * page-change methods and UpdateScroll share _previous and _next. The animator's LockedLeft and
 * LockedRight flags follow whether the first or last page is showing.
 */
using PeldariaLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Gallery : PeldariaBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler, IMenuElement {
    [SerializeField]
    private float scrollTime;

    [SerializeField]
    private float zoomTime;

    [SerializeField]
    private bool allowZoom;

    [SerializeField]
    private MenuHelper helper;

    /// <summary>
    /// NONE is the only state that accepts move and submit input. ZOOMED holds until OnCancel
    /// starts UNZOOM.
    /// </summary>
    enum State {
        NONE,
        NEXT,
        PREVIOUS,
        ZOOM,
        ZOOMED,
        UNZOOM
    }

    private RectTransform rectTransform;
    private Animator animator;

    private RectTransform pagesRoot;
    private RectTransform[] pages;
    private Image background;

    private int _current = 0;
    private State _state = State.NONE;
    /// <summary>
    /// During a slide, _previous is the page leaving and _next is the page entering; both are
    /// cleared when the gallery is disabled.
    /// </summary>
    private RectTransform _previous;
    private RectTransform _next;
    private float _stateElapsedTime = 0f;
    /// <summary>
    /// The container scale that the zoom animates toward, computed in Zoom.
    /// </summary>
    private float _zoomScale = 1f;
    /// <summary>
    /// The container's resting y, captured in Awake so that unzooming and ResetZoom can put it
    /// back.
    /// </summary>
    private float _originalPageY = 0f;

    protected override void Awake() {
        base.Awake();
        rectTransform = GetComponent<RectTransform>();
        animator = GetComponent<Animator>();
        background = GetChildComponent<Image>("Background");
        pagesRoot = GetChildComponent<RectTransform>("Pages");
        _originalPageY = pagesRoot.anchoredPosition.y;
        int count = pagesRoot.childCount;
        // Each child of Pages becomes one page in sibling order, and all of them start hidden
        // until one is shown.
        pages = new RectTransform[count];
        for (int i = 0; i < count; i++) {
            pages[i] = pagesRoot.GetChild(i).GetComponent<RectTransform>();
            pages[i].gameObject.SetActive(false);
        }
        _state = State.NONE;
    }

    /// <summary>
    /// Overrides sorting so that the gallery draws on the "UI" layer at order 2, whatever the
    /// parent canvas order.
    /// </summary>
    protected override void OnSetup() {
        base.OnSetup();
        Canvas canvas = GetComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingLayerName = "UI";
        canvas.sortingOrder = 2;
    }

    /// <summary>
    /// Assumes Pages has at least one child. Page 0 is placed at x 0, with no slide.
    /// </summary>
    private void ShowFirstPage() {
        _current = 0;
        pages[0].gameObject.SetActive(true);
        Vector2 anc = pages[0].anchoredPosition;
        anc.x = 0f;
        pages[0].anchoredPosition = anc;
    }

    /// <summary>
    /// Returns false on the last page, so OnMove plays no tick or sound there. Otherwise it parks
    /// the incoming page one gallery width to the right and starts the NEXT slide.
    /// </summary>
    private bool NextPage() {
        if (_current == pages.Length - 1) {
            return false;
        }

        _previous = pages[_current];
        _current++;
        _next = pages[_current];
        _next.gameObject.SetActive(true);
        Vector2 anc = _next.anchoredPosition;
        anc.x = rectTransform.rect.width;
        _next.anchoredPosition = anc;
        _state = State.NEXT;
        _stateElapsedTime = 0f;

        return true;
    }

    /// <summary>
    /// Mirror of NextPage: this stops at page 0 and parks the incoming page one width to the left.
    /// </summary>
    private bool PreviousPage() {
        if (_current == 0) {
            return false;
        }

        _previous = pages[_current];
        _current--;
        _next = pages[_current];
        _next.gameObject.SetActive(true);
        Vector2 anc = _next.anchoredPosition;
        anc.x = -rectTransform.rect.width;
        _next.anchoredPosition = anc;
        _state = State.PREVIOUS;
        _stateElapsedTime = 0f;

        return true;
    }

    /// <summary>
    /// Once scrollTime is reached, the outgoing page is hidden and the incoming one snaps to x 0. A
    /// scrollTime of zero or less ends the slide on the first frame, before any division. Example:
    /// width 800, scrollTime 0.5, elapsed 0.25 gives left 400. For NEXT, the old page moves to -400
    /// and the new one to 400.
    /// </summary>
    private void UpdateScroll() {
        if (_stateElapsedTime >= scrollTime) {
            _previous.gameObject.SetActive(false);
            _previous = null;
            Vector2 anc = _next.anchoredPosition;
            anc.x = 0f;
            _next.anchoredPosition = anc;

            _state = State.NONE;
        } else {
            float left = Mathf.Lerp(rectTransform.rect.width, 0f, _stateElapsedTime / scrollTime);
            Vector2 anc = _previous.anchoredPosition;
            anc.x = (rectTransform.rect.width - left) * (_state == State.NEXT ? -1f : 1f);
            _previous.anchoredPosition = anc;
            anc = _next.anchoredPosition;
            anc.x = left * (_state == State.PREVIOUS ? -1f : 1f);
            _next.anchoredPosition = anc;
        }
    }

    /// <summary>
    /// Runs every idle frame from Update, so the arrow locks always match _current after a slide
    /// finishes.
    /// </summary>
    private void UpdateButtonLock() {
        animator.SetBool("LockedLeft", _current == 0);
        animator.SetBool("LockedRight", _current == pages.Length - 1);
    }

    /// <summary>
    /// The scale is chosen so that the container's height fills the gallery. For example, a gallery
    /// 1080 high and pages 720 high gives 1.5.
    /// </summary>
    private bool Zoom() {
        if (!allowZoom) {
            return false;
        }

        _zoomScale = rectTransform.rect.height / pagesRoot.rect.height;
        _state = State.ZOOM;
        _stateElapsedTime = 0f;
        background.enabled = true;
        background.color = new Color(0f, 0f, 0f, 0f);
        // Moving the container to the last sibling draws it above the background that fades in
        // behind it.
        pagesRoot.SetAsLastSibling();

        return true;
    }

    private void Unzoom() {
        _state = State.UNZOOM;
        _stateElapsedTime = 0f;
    }

    /// <summary>
    /// Puts the container back at its resting size and position, behind its siblings, with the
    /// background hidden.
    /// </summary>
    private void ResetZoom() {
        pagesRoot.localScale = new Vector3(1f, 1f, 1f);
        pagesRoot.anchoredPosition = new Vector2(0f, _originalPageY);
        pagesRoot.SetAsFirstSibling();
        background.enabled = false;
    }

    /// <summary>
    /// Over zoomTime, this scales from 1 to _zoomScale, moves y from the resting value to 0 and
    /// raises the background alpha from 0 to 1. It then settles in ZOOMED.
    /// </summary>
    private void UpdateZoom() {
        if (_stateElapsedTime >= zoomTime) {
            pagesRoot.localScale = new Vector3(_zoomScale, _zoomScale, 1f);
            pagesRoot.anchoredPosition = Vector2.zero;
            background.color = new Color(0f, 0f, 0f, 1f);
            _state = State.ZOOMED;
        } else {
            float ratio = Mathf.Clamp01(_stateElapsedTime / zoomTime);
            float scale = Mathf.Lerp(1f, _zoomScale, ratio);
            float height = Mathf.Lerp(_originalPageY, 0f, ratio);
            pagesRoot.localScale = new Vector3(scale, scale, 1f);
            pagesRoot.anchoredPosition = new Vector2(0f, height);
            background.color = new Color(0f, 0f, 0f, ratio);
        }
    }

    /// <summary>
    /// The reverse of UpdateZoom. At the end it restores the same values as ResetZoom and returns
    /// to NONE.
    /// </summary>
    private void UpdateUnzoom() {
        if (_stateElapsedTime >= zoomTime) {
            pagesRoot.localScale = new Vector3(1f, 1f, 1f);
            pagesRoot.anchoredPosition = new Vector2(0f, _originalPageY);
            pagesRoot.SetAsFirstSibling();
            background.enabled = false;
            _state = State.NONE;
        } else {
            float ratio = Mathf.Clamp01(_stateElapsedTime / zoomTime);
            float scale = Mathf.Lerp(_zoomScale, 1f, ratio);
            float height = Mathf.Lerp(0f, _originalPageY, ratio);
            pagesRoot.localScale = new Vector3(scale, scale, 1f);
            pagesRoot.anchoredPosition = new Vector2(0f, height);
            background.color = new Color(0f, 0f, 0f, 1f - ratio);
        }
    }

    protected override void OnStart() {
        ResetZoom();
        ShowFirstPage();
        UpdateButtonLock();

        helper.showValidate = false;
        helper.showBack = true;
        helper.showZoom = allowZoom;
    }

    /// <summary>
    /// Hides every page and drops any slide in progress, so nothing is left half-moved when the
    /// gallery is shown again.
    /// </summary>
    protected void OnDisable() {
        for (int i = 0; i < pages.Length; i++) {
            pages[i].gameObject.SetActive(false);
        }
        _state = State.NONE;
        _previous = null;
        _next = null;
    }

    protected void Update() {
        if (_state != State.NONE) {
            // Unscaled time keeps the transitions moving even when Time.timeScale is zero.
            _stateElapsedTime += Time.unscaledDeltaTime;
            if (_state == State.NEXT || _state == State.PREVIOUS) {
                UpdateScroll();
            } else if (_state == State.ZOOM) {
                UpdateZoom();
            } else if (_state == State.UNZOOM) {
                UpdateUnzoom();
            }
        } else {
            UpdateButtonLock();
        }
    }

    /// <summary>
    /// The move event is consumed even when ignored, so navigation never leaves the gallery.
    /// </summary>
    public void OnMove(AxisEventData eventData) {
        if (_state == State.NONE) {
            if (eventData.moveDir == MoveDirection.Right && NextPage()) {
                animator.Play("TickRight");
                MenuSoundManager.instance.Play(MenuSound.MOVE);
            } else if (eventData.moveDir == MoveDirection.Left && PreviousPage()) {
                animator.Play("TickLeft");
                MenuSoundManager.instance.Play(MenuSound.MOVE);
            }
        }
        eventData.Use();
    }

    public void OnSubmit(BaseEventData eventData) {
        if (_state == State.NONE && Zoom()) {
        }

        eventData.Use();
    }

    /// <summary>
    /// The event is left unused only when the gallery is idle, so a cancel from the unzoomed view
    /// reaches the surrounding menu. A cancel while zoomed starts the unzoom and is consumed.
    /// </summary>
    public void OnCancel(BaseEventData eventData) {
        if (_state == State.ZOOMED) {
            Unzoom();
        }

        if (_state != State.NONE) {
            eventData.Use();
        }
    }

    public void Normal() {
        animator.Play("Normal");
    }

    public void Appear() {
        animator.Play("Appear");
    }

    public void Disappear() {
        animator.Play("Disappear");
    }

    /// <summary>
    /// Explicit interface member that exposes the component's own GameObject.
    /// </summary>
    GameObject IMenuElement.gameObject {
        get {
            return gameObject;
        }
    }
}
