/*
 * Wraps a native record handle and exposes its key, value, Deleted and Dirty flags, last-modified
 * time and modifier, and sync count. Every property read calls into CognitoBridge again, so the
 * values reflect the native state at the moment of the read. Instances are created by Dataset from
 * native pointers and take over freeing them, through either Dispose or the finalizer, using the
 * same disposed flag and ThrowIfDisposed guard as the other wrappers.
 */
using System;
using System.Runtime.InteropServices;

using Rebar.Util;

namespace Cognito
{
	/// <summary>
	/// Represents a record.
	/// </summary>
	public class Record : IDisposable
	{
		internal Record(IntPtr nativeResource)
		{
			// The HandleRef keeps this wrapper alive while any native call that receives the
			// handle is running.
			this.handle = new HandleRef(this, nativeResource);
		}

		~Record()
		{
			Cleanup();
		}

		private void ThrowIfDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("Record");
			}
		}

		public bool Deleted
		{
			get
			{
				ThrowIfDisposed();

				return CognitoRecordGetDeleted(handle);
			}
		}

		public bool Dirty
		{
			get
			{
				ThrowIfDisposed();

				return CognitoRecordGetDirty(handle);
			}
		}

		public DateTime LastModified
		{
			get
			{
				ThrowIfDisposed();

				// The native double of seconds is converted to a DateTime by TimeUtil.
				return TimeUtil.ConvertSecondsSince1970ToDateTime(CognitoRecordGetLastModified(handle));
			}
		}

		public string LastModifiedBy
		{
			get
			{
				ThrowIfDisposed();

				return CognitoRecordGetLastModifiedBy(handle);
			}
		}

		public long SyncCount
		{
			get
			{
				ThrowIfDisposed();

				return CognitoRecordGetSyncCount(handle);
			}
		}

		public string Value
		{
			get
			{
				ThrowIfDisposed();

				return CognitoRecordGetValue(handle);
			}
		}

		public string Key
		{
			get
			{
				ThrowIfDisposed();

				return CognitoRecordGetKey(handle);
			}
		}

		public override string ToString()
		{
			// When disposed, the flag is read directly so that a placeholder string is returned
			// and formatting does not throw.
			if (disposed)
			{
			    return "[Record: <Disposed>]";
			}
			else
			{
				// Formats seven properties, and each of them is a separate native call.
				return String.Format(
					"[Record: Key={0}, Value={1}, Deleted={2}, Dirty={3}, LastModified={4}, LastModifiedBy={5}, SyncCount={6}]",
					Key, Value, Deleted, Dirty,
					LastModified, LastModifiedBy, SyncCount);
			}
		}

		public void Dispose()
		{
			// Disposing a record twice throws ObjectDisposedException.
			ThrowIfDisposed();
			Cleanup();
			GC.SuppressFinalize(this);
		}

		private void Cleanup()
		{
			// The flag is set first, then the native record is freed, and then the handle is
			// cleared to a zero pointer with no owner.
			disposed = true;
			CognitoRecordDealloc(handle);
			handle = new HandleRef(null, IntPtr.Zero);
		}

		private HandleRef handle;
		private bool disposed = false;

		#region Native Interface

		[DllImport("CognitoBridge")]
		private static extern void CognitoRecordDealloc(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern bool CognitoRecordGetDeleted(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern bool CognitoRecordGetDirty(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern double CognitoRecordGetLastModified(HandleRef handle);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static extern string CognitoRecordGetLastModifiedBy(HandleRef handle);
		[DllImport("CognitoBridge")]
		private static extern long CognitoRecordGetSyncCount(HandleRef handle);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static extern string CognitoRecordGetValue(HandleRef handle);
		[DllImport("CognitoBridge", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static extern string CognitoRecordGetKey(HandleRef handle);

		#endregion
	}
}
