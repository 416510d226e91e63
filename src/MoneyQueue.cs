/*
 * Finds spawned money objects in the pooled array. Both the normal and the critical-tap spawned
 * states count as spawned.
 */
using UnityEngine;

public class MoneyQueue : RecycleQueue<DroppedMoneyScript>
{
    /// <summary>
    /// Scans circularly from the last hit, so repeated calls return the same object until its state
    /// changes. Example: with 5 objects and spawnIndex 3, the order is 3, 4, 0, 1, 2. Returns null
    /// when none is spawned.
    /// </summary>
    public override DroppedMoneyScript GetSpawned()
    {
        for (int i = 0; i < this.objectCount; i++)
        {
            int index = (this.spawnIndex + i) % this.objectCount;
            if ((this.recycleArr[index].state == DroppedMoneyScript.State.Spawned) || (this.recycleArr[index].state == DroppedMoneyScript.State.SpawnedCriticalTap))
            {
                this.spawnIndex = index;
                return this.recycleArr[this.spawnIndex];
            }
        }
        return null;
    }

    public override DroppedMoneyScript GetRandomSpawned()
    {
        DroppedMoneyScript script = null;
        this.spawnIndex = Random.Range(0, this.recycleArr.Length);
        for (int i = 0; i < this.objectCount; i++)
        {
            int index = (this.spawnIndex + i) % this.objectCount;
            if ((this.recycleArr[index].state == DroppedMoneyScript.State.Spawned) || (this.recycleArr[index].state == DroppedMoneyScript.State.SpawnedCriticalTap))
            {
                this.spawnIndex = index;
                script = this.recycleArr[this.spawnIndex];
                break;
            }
        }
        return script;
    }
}
