/*
 * Shows or hides every marker sprite together from one static flag. Setting markersShown raises
 * markersShownChanged, and each Marker enables its SpriteRenderer to match. A Marker applies the
 * current value in Awake before subscribing to the event. ExecuteInEditMode makes this run in the
 * editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class Marker : MonoBehaviour
{
    public delegate void MarkersShownChanged();
    public static event MarkersShownChanged markersShownChanged;

    static bool _markersShown = false;
    public static bool markersShown
    {
        get { return _markersShown; }
        set {
            _markersShown = value;
            if (markersShownChanged != null)
                markersShownChanged();
        }
    }

    SpriteRenderer sprite;

    void Awake()
    {
        sprite = GetComponent<SpriteRenderer>();
        OnShowMarkerChanged();
        markersShownChanged += OnShowMarkerChanged;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static event from calling into a destroyed Marker.
        markersShownChanged -= OnShowMarkerChanged;
    }

    void OnShowMarkerChanged()
    {
        sprite.enabled = _markersShown;
    }
}
