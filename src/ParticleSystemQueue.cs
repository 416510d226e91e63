using UnityEngine;

/// <summary>
/// Pool of particle effects, typed for ParticleSystemRecyclable.
/// </summary>
public class ParticleSystemQueue : RecycleQueue<ParticleSystemRecyclable> {
}
