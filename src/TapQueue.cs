/*
 * Recycle queue that pools TapEffectScript instances and adds nothing of its own.
 */
using UnityEngine;

public class TapQueue : RecycleQueue<TapEffectScript> {
}
