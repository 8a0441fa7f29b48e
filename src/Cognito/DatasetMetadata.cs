/*
 * Wraps a native metadata handle and exposes the name, creation and modification times, last
 * modifier, storage size and record count. Each property read is a fresh call into CognitoBridge,
 * and nothing is cached. Timestamps come back as doubles and are turned into DateTime values by
 * TimeUtil. Disposal follows the same pattern as Dataset: each property is guarded by
 * ThrowIfDisposed, and Cleanup releases the handle from either Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;

using Rebar.Util;

namespace Cognito
{
	/// <summary>
	/// Describes dataset metadata.
	/// </summary>
	public class DatasetMetadata : IDisposable
	{
		/// <summary>
		/// The HandleRef keeps this wrapper reachable for the duration of any native call that
		/// receives the handle.
		/// </summary>
		internal DatasetMetadata(IntPtr nativeResource)
		{
			this.handle = new HandleRef(this, nativeResource);
		}

		~DatasetMetadata()
		{
			Cleanup();
		}

		private void ThrowIfDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("DatasetMetadata");
			}
		}

		public string Name
		{
			get
			{
				ThrowIfDisposed();

				return CognitoDatasetMetadataGetName(handle);
			}
		}

		public DateTime CreationDate
		{
			get
			{
				ThrowIfDisposed();

				// The native value is a double of seconds, converted through TimeUtil, so
				// fractional seconds can reach the conversion.
				return TimeUtil.ConvertSecondsSince1970ToDateTime(CognitoDatasetMetadataGetCreationTimestamp(handle));
			}
		}

		public string LastModifiedBy
		{
			get
			{
				ThrowIfDisposed();

				return CognitoDatasetMetadataGetLastModifiedBy(handle);
			}
		}

		public DateTime LastModifiedDate
		{
			get
			{
				ThrowIfDisposed();

				return TimeUtil.ConvertSecondsSince1970ToDateTime(CognitoDatasetMetadataGetLastModifiedTimestamp(handle));
			}
		}

		public long StorageSize
		{
			get
			{
				ThrowIfDisposed();

				return CognitoDatasetMetadataGetStorageSize(handle);
			}
		}

		public long RecordCount
		{
			get
			{
				ThrowIfDisposed();

				return CognitoDatasetMetadataGetRecordCount(handle);
			}
		}

		public override string ToString()
		{
			// Checks the flag directly instead of calling ThrowIfDisposed, so a disposed instance
			// yields a placeholder string rather than an exception.
			if (disposed)
			{
				return "[DatasetMetadata: <Disposed>]";			
			}
			else
			{
				// Reads all six properties, and each one makes its own native call.
				return String.Format(
					"[DatasetMetadata: Name={0}, CreationDate={1}, LastModifiedBy={2}, LastModifiedDate={3}, StorageSize={4}, RecordCount={5}]",
					Name, CreationDate, LastModifiedBy, 
					LastModifiedDate, StorageSize, RecordCount);
			}
		}

		public void Dispose()
		{
			// A second Dispose call throws here instead of releasing the handle twice.
			ThrowIfDisposed();
			Cleanup();
			GC.SuppressFinalize(this);
		}

		private void Cleanup()
		{
			// Marking the object disposed before freeing the handle means any later property read
			// fails with ObjectDisposedException instead of passing a freed pointer to native
			// code.
			disposed = true;
			CognitoDatasetMetadataDealloc(handle);
			handle = new HandleRef(null, IntPtr.Zero);
		}

		private HandleRef handle;
		private bool disposed = false;

		#region Native Interface

		[DllImport("CognitoBridge")]
		private static extern void CognitoDatasetMetadataDealloc(HandleRef handle);
		/// <summary>
		/// Strings are returned as UTF-16 pointers and marshalled into managed strings.
		/// </summary>
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static extern string CognitoDatasetMetadataGetName(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern double CognitoDatasetMetadataGetCreationTimestamp(HandleRef handle);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static extern string CognitoDatasetMetadataGetLastModifiedBy(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern double CognitoDatasetMetadataGetLastModifiedTimestamp(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern long CognitoDatasetMetadataGetStorageSize(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern long CognitoDatasetMetadataGetRecordCount(HandleRef handle);

		#endregion
	}
}
