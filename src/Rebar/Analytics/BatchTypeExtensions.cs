/*
 * Converts BatchType values to numeric IDs and lowercase names, and back again.
 */
using System.Collections.Generic;

namespace Rebar.Analytics {
	public static class BatchTypeExtensions {

		private static Dictionary<string, int> idsByName;

		public static int GetID (this BatchType batchType) {
			switch (batchType) {
			case BatchType.Normal:
				return 1;
			case BatchType.Dropped:
				return 2;
			case BatchType.Error:
				return 3;
			case BatchType.NotYetSent:
				return 4;
			// Unknown has ID 5, but GetByID maps only 1 to 4 back, so 5, 0 and any other number
			// return Unknown.
			case BatchType.Unknown:
				return 5;
			default:
				return 0;
			}
		}

		public static string GetName (this BatchType batchType) {
			switch (batchType) {
			case BatchType.Normal:
				return "normal";
			case BatchType.Dropped:
				return "dropped";
			case BatchType.Error:
				return "error";
			case BatchType.NotYetSent:
				return "not_yet_sent";
			case BatchType.Unknown:
				return "unknown";
			// Values outside the named cases get an empty name here and ID 0 in GetID.
			default:
				return string.Empty;
			}
		}

		public static BatchType GetByID (int id) {
			switch (id) {
			case 1:
				return BatchType.Normal;
			case 2:
				return BatchType.Dropped;
			case 3:
				return BatchType.Error;
			case 4:
				return BatchType.NotYetSent;
			default:
				return BatchType.Unknown;
			}
		}

		public static BatchType GetByName (string name) {
			switch (name) {
			case "normal":
				return BatchType.Normal;
			case "dropped":
				return BatchType.Dropped;
			case "error":
				return BatchType.Error;
			case "not_yet_sent":
				return BatchType.NotYetSent;
			// Any other name, including "unknown" and null, returns Unknown.
			default:
				return BatchType.Unknown;
			}
		}
	}
}
