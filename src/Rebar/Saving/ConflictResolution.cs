using System;

namespace Rebar.Saving
{
	/// <summary>Represents how a conflict can be resolved in this app's opinion</summary>
	public struct ConflictResolution
	{
		/// <summary>How to resolve the conflict</summary>
		public ConflictResolutionType Type;
		
		/// <summary>Data to replace the current data with; only used with ConflictResolutionType.NewData</summary>
		public string NewData;
		
		/// <summary>Meaning the app doesn't know how to resolve the conflict and needs to cancel the save operation</summary>
		public static ConflictResolution CancelResolution
		{
			get
			{
				// Each access builds a fresh value. NewData is null for every type except NewData,
				// so read it only for that type.
				ConflictResolution res = new ConflictResolution();
				res.Type = ConflictResolutionType.Cancel;
				res.NewData = null;
				return res;
			}
		}
		
		/// <summary>Meaning the app is cool keeping the current data and ignoring the remote data</summary>
		public static ConflictResolution LocalResolution
		{
			get
			{
				ConflictResolution res = new ConflictResolution();
				res.Type = ConflictResolutionType.Local;
				res.NewData = null;
				
				return res;
			}
		}
		
		/// <summary>Meaning the app wants to go with the remote data and ignore the current data</summary>
		public static ConflictResolution RemoteResolution
		{
			get
			{
				ConflictResolution res = new ConflictResolution();
				res.Type = ConflictResolutionType.Remote;
				res.NewData = null;
				return res;
			}
		}
		
		/// <summary>Meaning the app has new data to use to resolve the conflict</summary>
		public static ConflictResolution ResolutionWithValue(string value)
		{
			// value is stored as given, so a null value still yields a NewData resolution.
			return new ConflictResolution(){Type = ConflictResolutionType.NewData, NewData = value};
		}
	}
}
