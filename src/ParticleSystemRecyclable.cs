using UnityEngine;

/// <summary>
/// Pooled particle effect: plays when spawned and goes back to the pool after lifeTime seconds.
/// </summary>
public class ParticleSystemRecyclable : Recyclable {

	public ParticleSystem particles;
	public float lifeTime = 1f;

	public override void Spawn() {
		base.Spawn();
		particles.Play();
		Invoke("Recycle", lifeTime);
	}

	public override void Recycle() {
		// An early recycle cancels the timed one, so the pool is told only once.
		CancelInvoke("Recycle");
		base.Recycle();
	}
}
