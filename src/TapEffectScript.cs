/*
 * A recyclable tap effect. On each spawn it moves its amount text by up to 0.1 units, plays its
 * particles, and recycles itself after half a second.
 */
using UnityEngine;
using System.Collections;

public class TapEffectScript : Recyclable {
	
	public TextMesh collectAmountText;
	public TextMesh collectAmountTextShadow;
	public ParticleSystem collectPS;
	
	Vector3 offset = Vector3.zero;
	
	void Start() {
		offset.z = -0.3f;
	}

	public override void Recycle() {
		// Stopping the named coroutine keeps an effect that was recycled early from being recycled
		// again when the half-second timer ends.
		StopCoroutine("RecycleSoon");
		base.Recycle();
	}
	
	public override void Spawn() {
		base.Spawn();
		
		offset.x = Random.Range(-0.1f, 0.1f);
		offset.y = Random.Range(-0.1f, 0.1f);
		collectAmountText.transform.localPosition = offset;
		
		collectPS.Play();
		
		StartCoroutine("RecycleSoon");
	}
	
	IEnumerator RecycleSoon() {
		yield return new WaitForSeconds(0.5f);
		Recycle();
	}
	
	public void SetCollectAmount(double amount) {
		this.collectAmountText.text = "$" + GHTool.ShowDoubleInShortString(amount);
		this.collectAmountTextShadow.text = this.collectAmountText.text;
	}
}
