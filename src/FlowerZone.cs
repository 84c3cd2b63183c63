/*
 * Each physics step, claims every Flower-tagged object with an IFlower component inside the
 * trigger for the index stored in character.
 */
using UnityEngine;


public class FlowerZone : MonoBehaviour {
	// Index of the claiming character.
	[System.NonSerialized]
	public	int		character;


	void OnTriggerStay2D(Collider2D col) {
		if (col.CompareTag("Flower")) {
			IFlower		flower = col.GetComponent<IFlower>();
			
			if (flower != null) {
				flower.Claim(character);
			}
		}
	}
}
