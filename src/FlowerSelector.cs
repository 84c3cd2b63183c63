/*
 * On entering an animator state, shows the sprite picked by the animator's Flower integer, which
 * starts at 1, so Flower 1 uses sprites[0].
 */
using UnityEngine;

public class FlowerSelector : StateMachineBehaviour
{
    public Sprite[] sprites;

    public FlowerSelector() {
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        SpriteRenderer renderer = animator.GetComponentInChildren<SpriteRenderer>();
        int id = animator.GetInteger("Flower");
        renderer.sprite = this.sprites[id - 1];
    }
}
