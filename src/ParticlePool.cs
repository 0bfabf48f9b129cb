/*
 * Keeps a fixed set of particles for reuse. Add queues particles, and FinishAdd freezes them into
 * an array; it must run before any other call. Update and Render then touch only active particles,
 * and Get hands out inactive ones in round-robin order, recycling an active one when none are
 * free.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticlePool<T> : IManagable where T : Particle
{
    private T[] pool;
    private List<T> temp_list;

    /// <summary>
    /// Count of inactive particles; Update raises it when a particle switches itself off, and Get
    /// lowers it.
    /// </summary>
    private int available;

    private int next = 0;
    /// <summary>
    /// Smallest value available has reached since the last Reset.
    /// </summary>
    private int lowest = 0;

    public bool report = false;

    public ParticlePool()
    {
        temp_list = new List<T>();
    }

    public void Add(T particle)
    {
        temp_list.Add(particle);
    }

    public void FinishAdd()
    {
        pool = temp_list.ToArray();
        temp_list.Clear();
        temp_list = null;

        Reset();
	}
	
    // Destroy all particles in the pool
    public void Destroy()
    {
        for (int i = 0; i < pool.Length; i++)
        {
            pool[i].Destroy();
        }
    }

    public void Update (float deltaTime)
    {
        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i].active)
            {
                pool[i].Update(deltaTime);

                if(!pool[i].active)
                    available++;
            }
        }
	}

    public void Render()
    {
        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i].active)
            {
                pool[i].Render();
            }
        }
    }

    public T Get()
    {
        T result = null;

        // With none free, the particle at next is switched off so the search takes it at once;
        // available stays at zero because the decrement is skipped.
        if (available <= 0)
            pool[next].active = false; // overwrite an active object

        int safe = 0;

        // find an available object in the pool
        while(result == null)
        {
            if (!pool[next].active)
            {
                result = pool[next];
                result.Reset();
                result.active = true;

                if (available > 0)
                    available--;
            }

            next++;
            if (next >= pool.Length)
                next = 0;

            safe++;

            if (safe > 5000)
            {
                Debug.Log("aborting particle search");
                // After 5000 steps the particle after the last one checked is returned as is,
                // without Reset or activation.
                result = pool[next];
                break;
            }
        }
            

        if (available < lowest)
            lowest = available;

        return result;
    }

    public void Reset()
    {
        for (int i = 0; i < pool.Length; i++)
        {
            pool[i].active = false;
        }

        available = pool.Length;

        next = 0;
        lowest = available;
    }
}
