/*
 * Wraps a native dataset handle from the CognitoBridge library in a disposable managed object and
 * forwards each read, write, delete and synchronize call to a native function through P/Invoke.
 * Every public member except Remove, which goes through the indexer, calls ThrowIfDisposed first,
 * so after Cleanup any further use raises ObjectDisposedException. The native handle is released
 * by either Dispose or the finalizer, and Dispose suppresses finalization so the two paths do not
 * both run. Metadata is fetched on first access and cached. Native string and pointer arrays are
 * converted through NativeUtil, and record pointers become Record objects that free their own
 * handles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Rebar.Util;

namespace Cognito
{
	/// <summary>
	/// Represents a dataset.
	/// </summary>
	public class Dataset : IDisposable
	{
		/// <summary>
		/// The HandleRef ties the pointer to this wrapper, so the garbage collector keeps the
		/// wrapper alive while a native call that uses the handle is still running.
		/// </summary>
		internal Dataset(IntPtr nativeResource)
		{
			this.handle = new HandleRef(this, nativeResource);
		}

		/// <summary>
		/// Runs only when Dispose was never called, releasing the native dataset during
		/// finalization.
		/// </summary>
		~Dataset()
		{
			Cleanup();
		}

		private void ThrowIfDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("Dataset");
			}
		}

		/// <summary>
		/// The native metadata is fetched once and the wrapper is cached, so repeated reads return
		/// the same DatasetMetadata instance; that instance frees its own handle through its own
		/// Dispose or finalizer.
		/// </summary>
		public DatasetMetadata Metadata
		{
			get
			{
				ThrowIfDisposed();

				if (this.metadata == null)
				{
					this.metadata = new DatasetMetadata(CognitoDatasetGetMetadata(handle));
				}

				return this.metadata;
			}
		}

		public void Delete()
		{
			ThrowIfDisposed();

			CognitoDatasetDelete(handle);
		}

	  /// <summary>
	  /// The native side returns one flat string array of alternating keys and values, which is
	  /// read two entries at a time; for example [a, 1, b, 2] becomes {a: 1, b: 2}. If a key
	  /// appears twice, the later value overwrites the earlier one.
	  /// </summary>
	  public Dictionary<string, string> GetAll()
	  {
      ThrowIfDisposed();

      string[] result = NativeUtil.ToStringArray(CognitoDatasetGetAll(handle));
      Dictionary<string, string> dict = new Dictionary<string, string>();
      for (int ii = 0; ii < result.Length; ii += 2)
      {
        dict[result[ii]] = result[ii + 1];
      }
      return dict;
	  }

		public Record[] GetAllRecords()
		{
			ThrowIfDisposed();

      // Each pointer is handed to a new Record, which then owns it and frees it when disposed or
      // finalized; an empty native array gives an empty result.
      IntPtr[] result = NativeUtil.ToIntPtrArray(CognitoDatasetGetAllRecords(handle));
			Record[] records = new Record[result.Length];
			for (int i = 0; i < result.Length; i++)
				records[i] = new Record(result[i]);
			return records;
		}

		public Record GetRecord(string key)
		{
			ThrowIfDisposed();

			IntPtr pRecord = CognitoDatasetGetRecord(handle, key);
			// A zero pointer from the native side means the key has no record, and null is
			// returned instead of a wrapper.
			if (pRecord != IntPtr.Zero)
				return new Record(pRecord);
			return null;
		}

		/// <summary>
		/// Key and value cross to native code as UTF-16 strings. The bool returned by the native
		/// setter is discarded, so a failed write is not reported here.
		/// </summary>
		public string this[string key]
		{
			get
			{
				ThrowIfDisposed();

				return CognitoDatasetGet(handle, key);
			}
			set
			{
				ThrowIfDisposed();

				CognitoDatasetSet(handle, key, value);
			}
		}

		/// <summary>
		/// Removal is expressed as a write of null, which reaches the native setter as a null
		/// string pointer.
		/// </summary>
		public void Remove(string key)
		{
			this[key] = null;
		}

		public long SizeInBytes
		{
			get
			{
				ThrowIfDisposed();

				return CognitoDatasetGetSizeInBytes(handle);
			}
		}

		/// <summary>
		/// Asks native code for the size of the single record stored under the key, whereas
		/// SizeInBytes covers the whole dataset.
		/// </summary>
		public long GetSizeInBytes(string key)
		{
			ThrowIfDisposed();

			return CognitoDatasetGetSizeOfRecordInBytes(handle, key);
		}

		public void Synchronize()
		{
			ThrowIfDisposed();

			// The native call's bool result is ignored.
			CognitoDatasetSynchronize(handle);
		}

		public void SynchronizeOnConnectivity()
		{
			ThrowIfDisposed();

			CognitoDatasetSynchronizeOnConnectivity(handle);
		}

		public void Dispose()
		{
			// Because of this guard, a second Dispose call throws ObjectDisposedException instead
			// of doing nothing.
			ThrowIfDisposed();
			Cleanup();
			GC.SuppressFinalize(this);
		}

		private void Cleanup()
		{
			// The disposed flag is set before the native release, and the handle is then replaced
			// with a zero pointer that has no owner, so no reference to freed native memory
			// remains.
			disposed = true;
			CognitoDatasetDealloc(handle);
			handle = new HandleRef(null, IntPtr.Zero);
		}

		private HandleRef handle;
		private DatasetMetadata metadata;
		private bool disposed = false;

		#region Native Interface

		[DllImport("CognitoBridge")]
		private static extern void CognitoDatasetDealloc(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern IntPtr CognitoDatasetGetMetadata(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern bool CognitoDatasetDelete(HandleRef handle);
    [DllImport("CognitoBridge")]
    private static extern IntPtr CognitoDatasetGetAll(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern IntPtr CognitoDatasetGetAllRecords(HandleRef handle);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		private static extern IntPtr CognitoDatasetGetRecord(HandleRef handle, [MarshalAs(UnmanagedType.LPWStr)] string key);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static extern string CognitoDatasetGet(HandleRef handle, [MarshalAs(UnmanagedType.LPWStr)] string key);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		private static extern bool CognitoDatasetSet(HandleRef handle, [MarshalAs(UnmanagedType.LPWStr)] string key, [MarshalAs(UnmanagedType.LPWStr)] string value);
		[DllImport("CognitoBridge")]
		private static extern long CognitoDatasetGetSizeInBytes(HandleRef handle);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		private static extern long CognitoDatasetGetSizeOfRecordInBytes(HandleRef handle, [MarshalAs(UnmanagedType.LPWStr)] string key);
		[DllImport("CognitoBridge")]
		private static extern bool CognitoDatasetSynchronize(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern bool CognitoDatasetSynchronizeOnConnectivity(HandleRef handle);


		#endregion
	}
}
