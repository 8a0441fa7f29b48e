/*
 * Supplies the persistent data path, cached after the first lookup, and writes files that can be
 * randomly damaged. A main-thread caller reads the path directly. Any other thread queues
 * SetCachedPersistentDataPath on the main thread and then waits on lockObject until the value
 * appears. WriteAllBytes passes the bytes through Corrupt when BuildInfo.CorruptData is set, which
 * deletes, inserts or overwrites one to four bytes.
 */
using System;
using UnityEngine;

namespace Rebar.Util
{
    public static class SaveUtil
    {
        public static string PersistentDataPath()
        {
            lock (lockObject)
            {
                if (cachedPersistentDataPath != null)
                {
                    return cachedPersistentDataPath;
                }

                if (ThreadingUtil.Instance.IsMainThread)
                {
                    cachedPersistentDataPath = ApplicationUtils.PersistentDataPath;
                }
                else
                {
                    ThreadingUtil.Instance.RunOnUnityMainThread(delegate ()
                    {
                        SetCachedPersistentDataPath();
                    }, 0f);
                }

                // Monitor.Wait releases lockObject, so the queued callback can take it and set the
                // value. The one-second timeout rechecks the value even if a pulse is missed. On
                // the main thread the value is already set, so the loop is skipped.
                while (cachedPersistentDataPath == null)
                {
                    System.Threading.Monitor.Wait(lockObject, 1000);
                }

                // Wakes other callers blocked in the same wait so they can return the cached
                // value.
                System.Threading.Monitor.PulseAll(lockObject);
            }

            return cachedPersistentDataPath;
        }

        private static void SetCachedPersistentDataPath()
        {
            lock (lockObject)
            {
                cachedPersistentDataPath = ApplicationUtils.PersistentDataPath;
                System.Threading.Monitor.PulseAll(lockObject);
            }
        }

        private static object lockObject = new object();
        private static string cachedPersistentDataPath = null;

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            if (BuildInfo.CorruptData)
            {
                bytes = Corrupt(bytes);
            }
            System.IO.File.WriteAllBytes(path, bytes);
        }

        private static System.Random corruptionRandom;
		/// <summary>
		/// Null or empty input comes back unchanged. Deletion and insertion return a new array of a
		/// different length, while modification changes the given array in place.
		/// </summary>
		private static byte[] Corrupt(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return data;
            }
            if (corruptionRandom == null)
            {
                corruptionRandom = new System.Random();
            }
            int index;
            switch (corruptionRandom.Next(3))
            {
                case 0:
                    // delete a few bytes
                    int bytesToRemove = corruptionRandom.Next(Math.Min(data.Length - 1, 4)) + 1;
                    // Random.Next excludes its upper bound, so the range stays inside the array.
                    // For example, with length 10, removing 3 bytes at 4 keeps bytes 0–3 and 7–9,
                    // giving 7 bytes. With length 1, the single byte is removed and an empty array
                    // results.
                    int removeStartIndex = corruptionRandom.Next(data.Length - bytesToRemove);
                    Debug.Log("Data Storage: Deleted " + bytesToRemove + " bytes in range (" + removeStartIndex + "-" + (removeStartIndex + bytesToRemove) + ")");
                    byte[] removed = new byte[data.Length - bytesToRemove];
                    Array.Copy(data, 0, removed, 0, removeStartIndex);
                    Array.Copy(data, removeStartIndex + bytesToRemove, removed, removeStartIndex, removed.Length - removeStartIndex);
                    return removed;
                case 1:
                    // insert some junk data
                    int bytesToInsert = corruptionRandom.Next(4) + 1;
                    // insertIndex is below data.Length, so the junk always goes before an existing
                    // byte and is never appended at the end.
                    int insertIndex = corruptionRandom.Next(data.Length);
                    byte[] inserted = new byte[data.Length + bytesToInsert];
                    Array.Copy(data, 0, inserted, 0, insertIndex);
                    Debug.Log("Data Storage: Inserted " + bytesToInsert + " bytes before byte " + insertIndex);
                    for (index = 0; index < bytesToInsert; ++index)
                    {
                        inserted[insertIndex + index] = (byte)corruptionRandom.Next(256);
                    }
                    Array.Copy(data, insertIndex, inserted, insertIndex + bytesToInsert, data.Length - insertIndex);
                    return inserted;
                case 2:
                    // modify some data
                    int bytesToModify = corruptionRandom.Next(Math.Min(data.Length - 1, 4)) + 1;
                    int modifyStartIndex = corruptionRandom.Next(data.Length - bytesToModify);
                    Debug.Log("Data Storage: Corrupted " + bytesToModify + " bytes in range (" + modifyStartIndex + "-" + (modifyStartIndex + bytesToModify) + ")");
                    for (index = 0; index < bytesToModify; ++index)
                    {
                        data[modifyStartIndex + index] = (byte)corruptionRandom.Next(256);
                    }
                    break;
            }
            return data;
        }
    }
}
