/*
 * Registers its canvas with CanvasManager under the canvas's sorting order and reports enable and
 * disable so lower canvases have raycasts switched. On scene unload it reports and unregisters
 * itself, disables the canvas and sets _dead, so the later OnDisable and OnDestroy skip the
 * manager.
 */
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;

public class CanvasOperator : PeldariaBehaviour, ISceneUnloadListener
{
    Canvas canvas;
    CanvasGroup group;
    public bool _dead;

    protected override void Awake()
    {
        base.Awake();
        canvas = GetComponent<Canvas>();
        group = GetComponent<CanvasGroup>();
        CanvasManager.instance.RegisterCanvas(group, canvas.sortingOrder);
        // Every canvas uses the camera held by CanvasManager.
        canvas.worldCamera = CanvasManager.instance.camera;
        _dead = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        CanvasManager.instance.NotifyCanvasEnabled(canvas.sortingOrder);
    }
    private void OnDisable()
    {
        // Skipped after OnSceneUnload, which already notified the manager.
        if (!_dead)
        {
            CanvasManager.instance.NotifyCanvasDisabled(canvas.sortingOrder);
        }
    }

    protected override void OnDestroy()
    {
        if (!_dead)
        {
            CanvasManager.instance.UnregisterCanvas(group, canvas.sortingOrder);
        }
        base.OnDestroy();
    }

    public void OnSceneUnload()
    {
        if(gameObject.activeInHierarchy)
        {
            CanvasManager.instance.NotifyCanvasDisabled(canvas.sortingOrder);
        }
        CanvasManager.instance.UnregisterCanvas(group, canvas.sortingOrder);
        canvas.enabled = false;
        _dead = true;
    }
}
