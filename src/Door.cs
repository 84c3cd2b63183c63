/*
 * Returns where a user of this door arrives: the destination object's position, lowered by half
 * the height of this door's collider.
 */
using UnityEngine;

public class Door : PeldariaBehaviour , IDoor
{
  public GameObject destination;

  private Collider2D collider;

  protected override void Awake() {
    base.Awake();
    this.collider = this.GetComponent<Collider2D>();
  }
  
  public Vector2 GetDestination() {
    Vector2 dest = this.destination.transform.position;
    dest.y -= this.collider.bounds.extents.y;
    return dest;
  }
}
