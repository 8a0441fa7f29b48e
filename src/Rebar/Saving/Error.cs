using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>Describes a failed save operation, with an error code and possibly additional information</summary>
	public struct Error
	{
		/// <summary>A required user for this save operation</summary>
		public const string RequiredUserKey = "requiredUser";
		
		/// <summary>The version of the data received from the server for this save operation</summary>
		public const string RecordVersionKey = "recordVersion";
		
		/// <summary>The version of the data in some form (probably from the error)</summary>
		public const string AppVersionKey = "appVersion";
		
		/// <summary>The exception that caused the failure</summary>
		public const string ExceptionKey = "exception";

		/// <summary>The reason the save operation failed</summary>
		public readonly ErrorCode Code;
		
		/// <summary>Additional information about the save failure</summary>
		public readonly Dictionary<string, object> UserInfo;
		
		/// <summary>
		/// userInfo is kept by reference, so later changes to that dictionary show up in this
		/// error.
		/// </summary>
		public Error(ErrorCode code, Dictionary<string, object> userInfo = null)
		{
			Code = code;
			UserInfo = userInfo;
		}
		
		public Error(ErrorCode code, Exception ex)
		{
			Code = code;
			// A null exception leaves UserInfo null rather than holding an empty dictionary.
			UserInfo = ex == null ? null : new Dictionary<string, object>{{ExceptionKey, ex}};
		}
		
		/// <summary>Convenience property that accesses UserInfo.Exception for you</summary>
		public Exception Exception { get { return UserInfo.Get(ExceptionKey, (Exception)null); } }
	}
}
