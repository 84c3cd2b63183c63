/*
 * Wilts a flower when its living actor steps on an object tagged Flower that has an IFlower
 * component. Stay and exit events are ignored.
 */
using UnityEngine;

public class FlowerEaterTrait : PeldariaBehaviour, IStepListener {
	
	Actor _actor;

	protected override void Awake() {
		base.Awake();
		_actor = GetComponent<Actor>();
	}

	public void OnStepEnter(GameObject stepped) {
		if (_actor.isDead)
			return;
		if (stepped.CompareTag("Flower")) {
			IFlower flower = stepped.GetComponent<IFlower>();
			if (flower != null) {
				flower.Wilt();
			}
		}
	}

	public void OnStepStay(GameObject gameObject) {
	}

	public void OnStepExit(GameObject gameObject) {
	}

	/// <summary>
	/// Explicit interface member that gives IStepListener this component's gameObject.
	/// </summary>
	GameObject IStepListener.gameObject { get { return gameObject; } }
}
