/*
 * Block that a character flowers by claiming it with its id, which the animator shows through its
 * Flower value and Changed trigger; id 0 means unflowered, and wilting or a kill resets it to 0.
 */
using UnityEngine;

public class FlowerBlock : PeldariaBehaviour , IFlower
{
  private Animator animator;

  private Sound sound;

  private int _flowerId;

  public bool isFlowered { get { return this._flowerId > 0; } }
  public int character { get { return this._flowerId; } }

  protected override void Awake() {
    base.Awake();
    this.animator = this.GetComponent<Animator>();
    this.sound = this.GetChildComponent<Sound>("Sound");
  }

  protected override void OnStart() {
    base.OnStart();
    this._flowerId = 0;
  }

  public bool Claim(int id) {
    // Rejects a claim by the current owner, and in coop any claim on a block that is already
    // flowered; in other modes a different id takes the block over.
    if (this._flowerId == id || (this._flowerId > 0 && GameManager.instance.playMode == PlayMode.COOP)) {
      return false;
    }

    if (this.sound != null) {
      this.sound.Play(0);
    }

    this._flowerId = id;
    this.animator.SetInteger("Flower", this._flowerId);
    this.animator.SetTrigger("Changed");

    return true;
  }

  public void Wilt() {
    this._flowerId = 0;
    this.animator.SetInteger("Flower", this._flowerId);
    this.animator.SetTrigger("Changed");
  }

  public void OnKill() {
    this.Wilt();
  }
}
