/*
 * Sets the sprite's sorting order to 0 when the parent's floored x is even and to 1 otherwise.
 */
using UnityEngine;

public class BlockLayer : MonoBehaviour
{
	private void Awake()
	{
		SpriteRenderer renderer = GetComponent<SpriteRenderer>();
		renderer.sortingOrder = ((int)(Mathf.Floor(transform.parent.position.x)) % 2) == 0 ? 0 : 1;
	}
}
