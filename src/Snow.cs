/*
 * Drops pooled snowflakes from a random x across this object, whose x scale serves as the width,
 * at random intervals between minCooldown and maxCooldown, and only while the current level is
 * playing.
 */
using UnityEngine;

public class Snow : PeldariaBehaviour , ILevelListener
{
    public float minCooldown;

    public float maxCooldown;

    public float fallVelocity;

    private Pool _pool;

    private float _remainingCooldown;

    protected override void OnSetup() {
        base.OnSetup();

        this._pool = Pool.GetPool("SnowFlake");
    }

    protected override void OnStart() {
        base.OnStart();

        this._remainingCooldown = 0;
    }

    public virtual void OnLevelWon() {
    }

    public virtual void OnLevelDisapear() {
    }

    protected void FixedUpdate() {
        if (this._remainingCooldown > 0) {
            this._remainingCooldown = Mathf.Max(this._remainingCooldown - Time.fixedDeltaTime, 0);
        }

        // With an empty pool the cooldown stays 0, so the next fixed step tries again.
        if (this._remainingCooldown <= 0 && BaseLevel.current != null && BaseLevel.current.playing) {
            GameObject flake = this._pool.Get();
            if (flake != null) {
                Vector3 position = this.transform.position;
                // Example: an x scale of 10 spreads flakes from 5 units left to 5 units right of
                // this object.
                position.x += Random.Range(-this.transform.localScale.x / 2, this.transform.localScale.x / 2);

                Transform trans = flake.transform;
                // The flake joins this object's parent before its world position is set.
                trans.SetParent(this.transform.parent, false);
                trans.position = position;
                flake.SetActive(true);
                flake.GetComponent<SnowFlake>().fallVelocity = this.fallVelocity;

                this._remainingCooldown = Random.Range(this.minCooldown, this.maxCooldown);
            }
        }
    }
}
