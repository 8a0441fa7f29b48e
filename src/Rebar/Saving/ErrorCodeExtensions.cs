/*
 * Maps each save ErrorCode to a short English phrase that is not localized. Any code without its
 * own case, including values added to the enum later, yields "unknown error".
 */
namespace Rebar.Saving
{
	public static class ErrorCodeExtensions
	{
		/// <summary>Converts an ErrorCode to a friendly string (not localized)</summary>
		public static string ToUserFriendlyString(this ErrorCode code)
		{
			switch (code)
			{
				case ErrorCode.NoError:
					return "no error";
				case ErrorCode.NoData:
					return "no data";
				case ErrorCode.IncomprehensibleData:
					return "incomprehensible data";
				// A checksum mismatch is reported to the user as corrupt data, not by its
				// technical name.
				case ErrorCode.BadChecksum:
					return "corrupt data";
				case ErrorCode.DeserializationError:
					return "deserialization error";
				case ErrorCode.ValidationError:
					return "validation error";
				case ErrorCode.IncompatibleData:
					return "data incompatible with this version";
				case ErrorCode.ForbiddenData:
					return "bad data";
				case ErrorCode.InvalidUser:
					return "wrong user signed in";
				default:
					return "unknown error";
			}
		}
	}
}
