/*
 * A stress test that keeps Count pairs of objects alive, one from each of two prefabs, so
 * rendering load rises or falls by setting Count.
 */
using System;
using UnityEngine;

public class DrawCallStressTest : StressTest
{
    public DrawCallStressTest(string testName, GameObject prefab1, GameObject prefab2, int maxCount)
        : base(testName, prefab1, maxCount)
    {
        this.Prefab2 = prefab2;
        this.Instantiated1 = new GameObject[maxCount];
        this.Instantiated2 = new GameObject[maxCount];
    }

    public GameObject Prefab2 { get; private set; }

    public override int Count 
    {
        get { return count; }
        set
        {
            // Requests outside 0..MaxCount are clamped. Shrinking destroys the pairs above the new
            // count, and growing instantiates only the missing pairs.
            int newCount = Mathf.Clamp(value, 0, this.MaxCount);
            for (int i = newCount; i < this.count; ++i)
            {
                UnityEngine.Object.Destroy(this.Instantiated1[i]);
                UnityEngine.Object.Destroy(this.Instantiated2[i]);
            }
            for (int i = this.count; i < newCount; ++i)
            {
                this.Instantiated1[i] = GameObject.Instantiate(this.Prefab);
                // Sorting orders interleave the prefabs: pair 3 gets 6 and 7, so no two of these
                // objects share an order.
                this.Instantiated1[i].GetComponent<Renderer>().sortingOrder = i * 2;
                this.Instantiated2[i] = GameObject.Instantiate(this.Prefab2);
                this.Instantiated2[i].GetComponent<Renderer>().sortingOrder = i * 2 + 1;
            }
            this.count = newCount;
        }
    }
    public override int MaxCount
    {
        // Both arrays are sized from the constructor's maxCount, so this returns that value.
        get { return this.Instantiated1.Length; }
    }
    private int count;

    private GameObject[] Instantiated1;
    private GameObject[] Instantiated2;
}
