/*
 * Describes one app install: app version, device type, OS version, screen and device sizes, and a
 * server-assigned instance ID kept behind its own lock. Read and Write move these fields through
 * the extended data streams in one fixed order. Check folds them into a number that stays the same
 * across runs and is stored beside them. Equals, EqualsExceptForAppInstanceID and Matches decide
 * whether two records describe the same install, and EncodeVersion and DecodeVersion convert
 * between dotted version text and a four-byte packed number.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rebar.Util;

namespace Rebar.Analytics {
	public class AppInstance {
		// ID we get from or send to the server
		private ulong appInstanceID;
		/// <summary>
		/// Guards only appInstanceID; the other properties are read and written without it.
		/// </summary>
		private object appInstanceIDLock = new object();

		/// <summary>
		/// Leaves every field at zero or null; Read is what fills such an instance, as
		/// AppInstanceManager's loader does.
		/// </summary>
		public AppInstance() {
		}

		public AppInstance(long version, string versionName, string deviceType, long osVersion, string osVersionName,
			int screenWidth, int screenHeight, int deviceWidth, int deviceHeight) {
			this.Version = version;
			this.VersionName = versionName;
			this.DeviceType = deviceType;
			this.OsVersion = osVersion;
			this.OsVersionName = osVersionName;
			this.ScreenWidth = screenWidth;
			this.ScreenHeight = screenHeight;
			this.DeviceWidth = deviceWidth;
			this.DeviceHeight = deviceHeight;
		}

		public long Version { get; private set; }
		public string VersionName { get; private set; }
		public string DeviceType { get; private set; }
		public long OsVersion { get; private set; }
		public string OsVersionName { get; private set; }
		public int ScreenWidth { get; private set; }
		public int ScreenHeight { get; private set; }
		public int DeviceWidth { get; private set; }
		public int DeviceHeight { get; private set; }

		public ulong GetAppInstanceID() {
			lock (appInstanceIDLock) {
				return appInstanceID;
			}
		}

		public void SetAppInstanceID(ulong newID) {
			lock (appInstanceIDLock) {
				appInstanceID = newID;
			}
		}

		/// <summary>
		/// VersionName and OsVersionName are left out of the comparison.
		/// </summary>
		public override bool Equals(System.Object o) {
			if (!(o is AppInstance))
				return false;

			if (this == o)
				return true;

			AppInstance other = (AppInstance)o;
			return
			ObjectUtil.IsEqual(this.Version, other.Version) &&
			ObjectUtil.IsEqual(this.DeviceType, other.DeviceType) &&
			ObjectUtil.IsEqual(this.OsVersion, other.OsVersion) &&
			ObjectUtil.IsEqual(this.ScreenWidth, other.ScreenWidth) &&
			ObjectUtil.IsEqual(this.ScreenHeight, other.ScreenHeight) &&
			ObjectUtil.IsEqual(this.DeviceWidth, other.DeviceWidth) &&
			ObjectUtil.IsEqual(this.DeviceHeight, other.DeviceHeight) &&
			this.appInstanceID == other.appInstanceID;
		}

		public bool EqualsExceptForAppInstanceID(AppInstance other) {
			return
			ObjectUtil.IsEqual(this.Version, other.Version) &&
			ObjectUtil.IsEqual(this.DeviceType, other.DeviceType) &&
			ObjectUtil.IsEqual(this.OsVersion, other.OsVersion) &&
			ObjectUtil.IsEqual(this.ScreenWidth, other.ScreenWidth) &&
			ObjectUtil.IsEqual(this.ScreenHeight, other.ScreenHeight) &&
			ObjectUtil.IsEqual(this.DeviceWidth, other.DeviceWidth) &&
			ObjectUtil.IsEqual(this.DeviceHeight, other.DeviceHeight);
		}

		/// <summary>
		/// Two records match when both carry the same nonzero server ID; otherwise, including when
		/// the two IDs differ, the device and version fields alone decide, so IDs 7 and 0 with
		/// equal fields still match.
		/// </summary>
		public bool Matches(AppInstance other) {
			lock (appInstanceIDLock) {
				// Case where we have a server set ID, and it matches
				if (appInstanceID == other.appInstanceID && appInstanceID != 0)
					return true;
			}

			// Case where our app instance ID has not been set (most common),
			// so we need to compare the rest of the data to see if we line up
			return EqualsExceptForAppInstanceID (other);
		}

		public override int GetHashCode() {
			return
			(Version == 0 ? 0 : Version.GetHashCode()) +
			(DeviceType == null ? 0 : DeviceType.GetHashCode()) +
			(OsVersion == 0 ? 0 : OsVersion.GetHashCode()) +
			(ScreenWidth == 0 ? 0 : ScreenWidth.GetHashCode()) +
			(ScreenHeight == 0 ? 0 : ScreenHeight.GetHashCode()) +
			(DeviceWidth == 0 ? 0 : DeviceWidth.GetHashCode()) +
			(DeviceHeight == 0 ? 0 : DeviceHeight.GetHashCode()) +
			(int)(GetAppInstanceID () % 97);
		}

		/// <summary>
		/// Reads fields in the order Write emits them and always expects the trailing unsigned long
		/// ID, so the data must have been written with includeAppInstanceID set; the display names
		/// are rebuilt from the packed numbers, not read.
		/// </summary>
		public Object Read(ExtendedDataInputStream input) {

			Version = input.ReadUnsignedInt();
			VersionName = DecodeVersion(Version);
			DeviceType = input.ReadUTF();
			OsVersion = input.ReadUnsignedInt();
			OsVersionName = DecodeVersion(OsVersion);
			ScreenWidth = input.ReadUnsignedShort();
			ScreenHeight = input.ReadUnsignedShort();
			DeviceWidth = input.ReadUnsignedShort();
			DeviceHeight = input.ReadUnsignedShort();


			SetAppInstanceID(input.ReadUnsignedLong());

			return null;
		}

		/// <summary>
		/// Sizes are narrowed to 16 bits by the short cast and come back through Read as unsigned
		/// shorts.
		/// </summary>
		public Object Write(ExtendedDataOutputStream output, bool includeAppInstanceID) {
			output.WriteUnsignedInt(Version);
			output.WriteUTF(DeviceType);
			output.WriteUnsignedInt(OsVersion);
			output.WriteShort((short)ScreenWidth);
			output.WriteShort((short)ScreenHeight);
			output.WriteShort((short)DeviceWidth);
			output.WriteShort((short)DeviceHeight);

			if (includeAppInstanceID)
				output.WriteUnsignedLong(GetAppInstanceID());

			return null;
		}

		/// <summary>
		/// Each field goes through its own divisor or modulus, and the result is stored in a file
		/// next to the record; AppInstanceManager rejects a saved record whose stored value
		/// differs.
		/// </summary>
		public long Check(Object checkInfo) {
			return
			(Version == 0 ? 0 : Version / 2) +
			// a string hash that is the same in every run, as the check is kept in a file
			(DeviceType == null ? 0 : DeviceType.Aggregate(0, (h, c) => 31 * h + c)) +
			(OsVersion == 0 ? 0 : OsVersion % 17) +
			(ScreenWidth == 0 ? 0 : ScreenWidth / 7) +
			(ScreenHeight == 0 ? 0 : ScreenHeight / 5) +
			(DeviceWidth == 0 ? 0 : DeviceWidth / 3) +
			(DeviceHeight == 0 ? 0 : DeviceHeight % 11) +
			(int)(GetAppInstanceID () % 97);
		}

		#region Version Encoding
		/// <summary>
		/// Returns 0 for null or for text with no digits, and 0 with a logged warning when parsing
		/// fails.
		/// </summary>
		public static long EncodeVersion (string fullVersionString)
		{
			try  {
				if (fullVersionString == null)
					return 0;

				// Sometimes there's garbage at the end of the version name, so just take what's valid.
				Match m = Regex.Match (fullVersionString, @"(([0-9])+\.){0,3}([0-9])+");
				String validVersion = null;
				if (m.Success) {
					int start = m.Index;
					int len = m.Length;
					validVersion = fullVersionString.Substring (start, len);
				}
				if (validVersion == null)
					return 0;

				long value = 0;
				int idx = 0;
				// Each part fills one byte from the top: "1.2.3" gives 1<<24 | 2<<16 | 3<<8 =
				// 0x01020300, and missing trailing parts stay zero.
				for (int i = 0; i < 4; i++) {
					int nextIdx = idx;
					while (nextIdx < validVersion.Length && validVersion [nextIdx] != '.') {
						if (!char.IsDigit (validVersion [nextIdx]))
							throw new Exception ("Invalid character");
						nextIdx++;
					}
					if (idx == nextIdx)
						throw new Exception ("Bad dot formatting");

					long part = int.Parse (validVersion.Substring (idx, nextIdx - idx));
					value |= (part << (3 - i) * 8);

					idx = nextIdx + 1;
					if (idx >= validVersion.Length)
						break;
				}

				if (idx < validVersion.Length)
					throw new Exception ("Version too long");

				return value;
			} catch (Exception ex) {
				AnalyticsLog.W ("Invalid version number " + fullVersionString, false, ex);
				return 0;
			}
		}

		/// <summary>
		/// Uses only the low 32 bits, reading bytes from lowest to highest and prepending each; low
		/// zero bytes are skipped until a nonzero one appears, so 0x01020300 gives "1.2.3" and
		/// "1.2.0" decodes as "1.2", while the top byte is always written, so 0 gives "0".
		/// </summary>
		public static String DecodeVersion (long codedVersion) {
			StringBuilder s = new StringBuilder ();
			bool putDot = false;
			int bytes = 4;
			for (int i = 0; i < bytes; i++) {
				// Shift unsigned
				long val = ((uint)codedVersion >> (i*8)) & 0xFF;
				if (val != 0 || i == bytes-1 || putDot) {
					if (putDot)
						s.Insert (0, '.');
					s.Insert (0, val.ToString ());
					putDot = true;
				}
			}
			return s.ToString ();
		}

		#endregion
	}
}
