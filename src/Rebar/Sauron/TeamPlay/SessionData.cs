using System;
using System.Security.Cryptography;

namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Keys that bind a score submission to its tournament, clan, player and exact points, so the
	/// server can tell a score that was altered on the way.
	/// </summary>
	public static class SessionData
	{
		/// <summary>
		/// The first four bytes (big-endian) of the SHA-1 of the five values, each written as 8
		/// big-endian bytes. The tournament key is the secret seed the server sent with the
		/// tournament.
		/// </summary>
		public static int CalculateScoreKey(long sessionKey, long tournamentKey, ulong clanID, ulong playerID, ulong points)
		{
			byte[] data = new byte[40];
			ulong[] values = { (ulong)sessionKey, (ulong)tournamentKey, clanID, playerID, points };
			for (int i = 0; i < values.Length; i++) {
				for (int b = 0; b < 8; b++) {
					data[i * 8 + b] = (byte)(values[i] >> (56 - 8 * b));
				}
			}
			using (SHA1 sha1 = SHA1.Create()) {
				byte[] hash = sha1.ComputeHash(data);
				return (hash[0] << 24) | (hash[1] << 16) | (hash[2] << 8) | hash[3];
			}
		}
	}
}
