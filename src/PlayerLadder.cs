/*
 * Ladder whose sprite is chosen by its character number and which hides itself when the level
 * disappears. character starts at 1 and must be set before OnStart, since character 1 uses
 * sprites[0].
 */
using UnityEngine;

public class PlayerLadder : PeldariaBehaviour , ILevelListener
{
    public Sprite[] sprites;

    private SpriteRenderer _sprite;

    [System.NonSerialized]
    [HideInInspector]
    public int character = 0;

    protected override void Awake() {
        base.Awake();
        this._sprite = this.GetChildComponent<SpriteRenderer>("Sprite");
    }

    protected override void OnStart() {
        base.OnStart();
        this._sprite.sprite = this.sprites[character - 1];
    }

    /// <summary>
    /// On disable, each ILadderUser listener is told that this ladder's object is going away.
    /// </summary>
    private void OnDisable() {
        Listener.Enumerator<ILadderUser> users = new Listener.Enumerator<ILadderUser>(true, null, null);
        while (users.MoveNext()) {
            users.Current.OnLadderDisable(this.gameObject);
        }
    }

  public virtual void OnLevelWon() {
  }

    public virtual void OnLevelDisapear() {
        this.gameObject.SetActive(false);
    }
}
