// Stand-in for Unity's UnityEngine.UI, written from the game's calls: the UI components hold what is set on them
// (colour, sprite, fill, text) and draw nothing; Selectable and Button move and submit through the EventSystem's selection.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        Sprite _sprite;
        float _fillAmount = 1f;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }

        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }

        // The rectangle takes the size of the sprite, in pixels.
        public void SetNativeSize()
        {
            if (_sprite == null || rectTransform == null) return;
            rectTransform.sizeDelta = _sprite.rect.size;
        }
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }

    public struct Navigation
    {
        [System.Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    // A UI element that can be selected; a move goes to the explicit target, or in automatic navigation
    // to the nearest interactable Selectable in that direction.
    public class Selectable : MonoBehaviour, IMoveHandler
    {
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        public virtual bool IsInteractable() { return isActiveAndEnabled; }

        public Selectable FindSelectableOnLeft() { return Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }

        public Selectable FindSelectableOnRight() { return Find(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }

        public Selectable FindSelectableOnUp() { return Find(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }

        public Selectable FindSelectableOnDown() { return Find(navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((navigation.mode & axis) == 0) return null;
            return FindSelectable(transform.rotation * dir);
        }

        // The interactable Selectable that lies most in the direction and nearest.
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in Engine.Live<Selectable>())
            {
                if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 to = s.transform.position - from;
                float along = Vector3.Dot(dir, to);
                if (along <= 0f) continue;
                float score = along / to.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.isActiveAndEnabled) eventData.selectedObject = next.gameObject;
        }
    }

    // A Selectable whose submit calls onClick.
    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsInteractable()) onClick.Invoke();
        }
    }
}
