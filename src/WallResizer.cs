/*
 * Component flagged with ExecuteInEditMode, so Unity also runs it in the editor; it declares only
 * a parameterless constructor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WallResizer : MonoBehaviour
{
    public WallResizer() {
    }
}
