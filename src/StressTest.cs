/*
 * Keeps a variable number of copies of one prefab alive, up to a fixed maximum, for load testing.
 */
using UnityEngine;

public class StressTest
{
    public string TestName;
    private int count;
    GameObject[] Instantiated;

    public StressTest(string testName, GameObject prefab, int maxCount)
    {
        this.TestName = testName;
        this.Prefab = prefab;
        this.Instantiated = new GameObject[maxCount];
    }

    public GameObject Prefab
    {
        get;
        private set;
    }

    public virtual int Count
    {
        get { return count; }
        set
        {
            // Example: with max 50 and count 3, setting 60 clamps to 50 and creates slots 3 to 49;
            // setting 1 then destroys slots 1 to 49.
            int clampedCount = Mathf.Clamp(value, 0, this.MaxCount);
            for (int i = clampedCount; i < this.count; i ++)
            {
                Object.Destroy(this.Instantiated[i]);
            }
            for (int i = this.count; i < clampedCount; i ++)
            {
                this.Instantiated[i] = Object.Instantiate(Prefab);
            }
            this.count = clampedCount;
        }
    }

    public virtual int MaxCount { get { return Instantiated.Length; } }
}
