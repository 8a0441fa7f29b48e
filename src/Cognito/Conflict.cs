/*
 * Pairs the local and remote Record for one conflicting entry and gives a handler factory methods
 * that build the matching ConflictResolution. It owns both records and disposes them either in
 * Dispose or in the finalizer. Dispose must be called at most once, because Cleanup nulls both
 * properties and a second call would dereference null.
 */
using System;
using Rebar.Saving;

namespace Cognito
{
	public class Conflict : IDisposable
	{
		internal Conflict(Record local, Record remote)
		{
			LocalRecord = local;
			RemoteRecord = remote;
		}

		public Record LocalRecord { get; private set; }
		public Record RemoteRecord { get; private set; }
		
		public ConflictResolution ResolveWithLocalRecord()
		{
			return ConflictResolution.LocalResolution;
		}

		public ConflictResolution ResolveWithRemoteRecord()
		{
			return ConflictResolution.RemoteResolution;
		}

		public ConflictResolution ResolveWithValue(string value)
		{
			return ConflictResolution.ResolutionWithValue(value);
		}

		~Conflict()
		{
			Cleanup();
		}

		public void Dispose()
		{
			Cleanup();
			GC.SuppressFinalize(this);
		}

		private void Cleanup()
		{
			LocalRecord.Dispose();
			LocalRecord = null;
			RemoteRecord.Dispose();
			RemoteRecord = null;
		}

	}
}
