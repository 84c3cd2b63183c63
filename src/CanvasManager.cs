/*
 * Keeps one CanvasGroup per sorting-order slot, five slots, so that enabling a canvas stops
 * raycasts on every lower slot and disabling one gives raycasts back to the nearest active lower
 * slot.
 */
using UnityEngine;

public class CanvasManager : MonoBehaviour
{
    public static CanvasManager instance;

    private const uint _nbCanvas = 5;
    public Camera camera;

    private struct CanvasInfo
    {
        public CanvasGroup canvasGroup;
        public bool canvasWasInteractable;
    }

    private CanvasInfo[] _canvases;

    /// <summary>
    /// The singleton is set when Unity creates the component object, not in Awake.
    /// </summary>
    public CanvasManager()
    {
        instance = this;
        _canvases = new CanvasInfo[_nbCanvas];
    }

    /// <summary>
    /// index is the canvas sortingOrder and must be 0 to 4 or the array access throws;
    /// blocksRaycasts as read here is what NotifyCanvasDisabled restores.
    /// </summary>
    public void RegisterCanvas(CanvasGroup canvasGroup, int index)
    {
        _canvases[index].canvasGroup = canvasGroup;
        _canvases[index].canvasWasInteractable = _canvases[index].canvasGroup.blocksRaycasts;
    }
    public void UnregisterCanvas(CanvasGroup canvasGroup, int index)
    {
        _canvases[index].canvasGroup = null;
    }

    public void NotifyCanvasEnabled(int index)
    {
        for (int i = index - 1; i >= 0; --i)
        {
            if (_canvases[i].canvasGroup != null)
            {
                _canvases[i].canvasGroup.blocksRaycasts = false;
            }
        }
    }
    /// <summary>
    /// Only the first active registered slot below is restored. Example: slots 1 and 3 active,
    /// disabling 4 restores 3 only and slot 1 stays blocked.
    /// </summary>
    public void NotifyCanvasDisabled(int index)
    {
        for (int i = index - 1; i >= 0; --i)
        {
            if (_canvases[i].canvasGroup != null && _canvases[i].canvasGroup.gameObject.activeInHierarchy)
            {
                _canvases[i].canvasGroup.blocksRaycasts = _canvases[i].canvasWasInteractable;
                break;
            }
        }
    }
}
