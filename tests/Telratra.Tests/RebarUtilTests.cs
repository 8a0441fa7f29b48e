/*
 * Tests of shared utility code: the notification center, two text encodings for save data,
 * segmented binary streams, a JSON parser, a Java-compatible random generator, the quest
 * expression evaluator and the time helper that takes its offset from an SNTP server. Most are
 * round trips that write or encode a value, read or decode it back and compare. The time test runs
 * a one-shot SNTP responder on a loopback UDP port, points the static TimeUtil.TimeServers at it
 * and restores both the servers and the manual offset afterwards.
 */
using System.Net;
using System.Net.Sockets;
using GalsaVio.Components.SNTP;
using Rebar.Util;
using Xunit;

public class RebarUtilTests : EngineTest
{
	[Fact]
	public void NotificationReachesObserversOfItsNameUntilRemoved()
	{
		var center = NotificationCenter.DefaultCenter;
		var received = new List<Notification>();
		var sender = new object();
		// The returned receipt is what RemoveObserver takes; posts under any other name are not
		// delivered to this observer.
		var observer = center.AddObserver(n => received.Add(n), "TestNote");
		center.PostNotification("OtherNote", sender);
		center.PostNotification("TestNote", sender, new Dictionary<string, object> { { "k", 1 } });
		Assert.Single(received);
		Assert.Same(sender, received[0].Sender);
		Assert.Equal(1, received[0].UserInfo["k"]);

		center.RemoveObserver(observer);
		center.PostNotification("TestNote", sender);
		Assert.Single(received);
	}

	/// <summary>
	/// The output array is passed by ref because the encoder must grow it: the test hands in only
	/// the 5-character header, and the result holds the encoded data after it.
	/// </summary>
	public delegate void Encoder(byte[] data, int offset, int count, ref char[] output, int outputOffset);

	/// <summary>
	/// Each row pairs an encoder with its own decoder and a string containing a character outside
	/// that decoder's digits.
	/// </summary>
	public static TheoryData<Encoder, Func<string, int, byte[]>, string> Encodings = new()
	{
		// Ascii85 digits end at 'u'; Base116 digits end at 'Õ'.
		{ Ascii85.Encode, Ascii85.Decode, "##v##" },
		{ Base116.Encode, Base116.Decode, "###Ö###" },
	};

	[Theory, MemberData(nameof(Encodings))]
	public void SaveEncodingRoundTripsBehindAHeaderAndRejectsForeignCharacters(Encoder encode, Func<string, int, byte[]> decode, string bad)
	{
		// 0..255 and a short last group, behind a 5-character header as the save manager writes it.
		var data = Enumerable.Range(0, 259).Select(i => (byte)(i * 7)).ToArray();
		// The encoder starts writing at offset 5 and the decoder is told to skip the same 5
		// characters, so the header survives untouched.
		var output = "HEAD:".ToCharArray();
		encode(data, 0, data.Length, ref output, 5);
		string text = new string(output);
		Assert.StartsWith("HEAD:", text);
		Assert.Equal(data, decode(text, 5));
		Assert.Throws<FormatException>(() => decode(bad, 0));
	}

	[Fact]
	public void ExtendedStreamsRoundTripSegmentsStringsAndTimestamps()
	{
		var buffer = new MemoryStream();
		var output = new ExtendedDataOutputStream(buffer);
		output.WriteInt(-7);
		// Bytes written between BeginSegment and EndSegment are held back until WriteSegment,
		// which is what lets the segment's length be written ahead of them, as the reader expects.
		output.BeginSegment();
		output.WriteUTF("Pück Ω");
		output.WriteLong(1L << 40);
		// 1500999 ms goes out as 1500 whole seconds, so it reads back as 1500000.
		output.WriteTimestamp(new Timestamp(TimestampType.ServerTime, 1500999));
		output.EndSegment();
		output.WriteShort(output.GetSegmentLength());
		output.WriteSegment();
		output.WriteTimestamp(null);
		// 4294967295 is 2^32 - 1, the largest value an unsigned 32-bit field holds.
		output.WriteUnsignedInt(4294967295L);
		output.Flush();

		var input = new ExtendedDataInputStream(new MemoryStream(buffer.ToArray()));
		Assert.Equal(-7, input.ReadInt());
		// The length just read bounds every read until EndSegment.
		input.BeginSegment(input.ReadUnsignedShort());
		Assert.Equal("Pück Ω", input.ReadUTF());
		Assert.Equal(1L << 40, input.ReadLong());
		var stamp = input.ReadTimestamp();
		input.EndSegment();
		Assert.Equal(TimestampType.ServerTime, stamp.TimeType);
		Assert.Equal(1500000, stamp.TimestampMillis);   // whole seconds are kept
		Assert.Null(input.ReadTimestamp());
		Assert.Equal(4294967295L, input.ReadUnsignedInt());

		// A read past a segment's end is refused.
		input = new ExtendedDataInputStream(new MemoryStream(buffer.ToArray()));
		input.ReadInt();
		// Two bytes are fewer than the string written at that point, so reading it would run past
		// the segment.
		input.BeginSegment(2);
		Assert.Throws<SegmentException>(() => input.ReadUTF());
	}

	[Fact]
	public void JsonParsesNestedValuesAndWritesThemBack()
	{
		const string text = "{ \"name\": \"Ice \\\"Rink\\\"\\n\", \"level\": -2.5e1, \"ok\": true,\n \"none\": null, \"items\": [1, {\"a\": []}, \"\\u00e9\"] }";
		var obj = JSONObject.Parse(text);
		Assert.Equal("Ice \"Rink\"\n", obj.GetString("name"));
		// -2.5e1 parses to -25.
		Assert.Equal(-25, obj.GetNumber("level"));
		Assert.True(obj["ok"].Boolean);
		Assert.Equal(JSONValueType.Null, obj["none"].Type);
		Assert.Equal("é", obj["items"].Array[2].Str);
		Assert.Equal(JSONValueType.Array, obj["items"].Array[1].Obj["a"].Type);

		string written = obj.ToString();
		// Writing drops all whitespace, keeps the escapes for quotes and newlines, writes é as the
		// character itself and -25 without an exponent.
		Assert.Equal("{\"name\":\"Ice \\\"Rink\\\"\\n\",\"level\":-25,\"ok\":true,\"none\":null,\"items\":[1,{\"a\":[]},\"é\"]}", written);
		Assert.Equal(written, JSONObject.Parse(written).ToString());
		// An unclosed array makes Parse return null rather than throw.
		Assert.Null(JSONObject.Parse("{\"a\": [1, 2}"));
	}

	[Fact]
	public void JavaRandomGivesJavasSequenceForASeed()
	{
		var random = new JavaRandom(42);
		Assert.Equal(new[] { -1170105035, 234785527, -1360544799 }, new[] { random.NextInt(), random.NextInt(), random.NextInt() });
	}

	[Fact]
	public void EvaluatorEvaluatesAQuestConditionAndAmountWithItsVariables()
	{
		// As a period-over quest: counted when the player won by 3 or more, by the goal difference.
		string condition = Evaluator.ConvertInfixToRPN("Player.Won && Player.TotalScore - Opponent.TotalScore >= 3");
		string amount = Evaluator.ConvertInfixToRPN("(Player.TotalScore - Opponent.TotalScore) * 2");
		var evaluator = new Evaluator();
		var context = new EvaluatorVariables();
		context.SetVariable("Player.Won", 1);
		context.SetVariable("Player.TotalScore", 7);
		context.SetVariable("Opponent.TotalScore", 3);

		// Worked: Won is 1 and 7 - 3 = 4 is at least 3, so the value is 1; isConstant is false
		// because variables were read.
		Assert.True(evaluator.Evaluate(condition, out double value, out bool isConstant, context));
		Assert.Equal(1, value);
		Assert.False(isConstant);
		Assert.True(evaluator.Evaluate(amount, out value, out isConstant, context));
		// (7 - 3) * 2 = 8.
		Assert.Equal(8, value);
		// Operators of equal precedence group left to right.
		Assert.True(evaluator.Evaluate(Evaluator.ConvertInfixToRPN("10 - 3 - 2"), out value, out isConstant, context));
		// (10 - 3) - 2 = 5; grouping right to left would give 9.
		Assert.Equal(5, value);

		context.SetVariable("Opponent.TotalScore", 5);
		Assert.True(evaluator.Evaluate(condition, out value, out isConstant, context));
		// 7 - 5 = 2 is under 3, so the value is 0 while Evaluate still returns true: its result
		// reports that evaluation succeeded, not the condition's truth.
		Assert.Equal(0, value);
	}

	[Fact]
	public void BestGuessTimeTakesTheSntpServersOffsetAndTheManualOffset()
	{
		var serverAhead = TimeSpan.FromSeconds(3);
		var savedServers = TimeUtil.TimeServers;
		using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		server.Client.ReceiveTimeout = 10000;
		// A one-shot SNTP server on this machine: answers the first query with its clock 3 s ahead, then stops.
		Task.Run(() =>
		{
			var from = new IPEndPoint(IPAddress.Any, 0);
			byte[] query = server.Receive(ref from);
			var answer = new byte[48];
			// (4 << 3) | 4 = 36: version in bits 3 to 5, mode in the low three bits.
			answer[0] = (4 << 3) | 4;   // version 4, server mode
			answer[1] = 2;              // stratum
			// Copies the client's transmit time into the originate field so the client can pair
			// the reply with its query.
			Array.Copy(query, 40, answer, 24, 8);
			WriteNtpTime(answer, 32, DateTime.UtcNow + serverAhead);
			WriteNtpTime(answer, 40, DateTime.UtcNow + serverAhead);
			server.Send(answer, answer.Length, from);
		});
		try
		{
			// The socket was bound to port 0, so the system chose the port, read back here from
			// LocalEndPoint.
			TimeUtil.TimeServers = new[] { new RemoteSNTPServer("127.0.0.1", (ushort)((IPEndPoint)server.Client.LocalEndPoint).Port) };
			// Asked again while an earlier start's query to the default server may still be out.
			Assert.True(SpinWait.SpinUntil(() => { TimeUtil.NeedAccurateTime(); return TimeUtil.HasServerTime; }, 10000));
			Assert.Equal(serverAhead.TotalSeconds, (TimeUtil.BestGuessCurrentDateTime - DateTime.UtcNow).TotalSeconds, 0.5);

			TimeUtil.TimeOffset = TimeSpan.FromDays(1);
			// The manual offset adds to the server's: 3 s plus one day.
			Assert.Equal((serverAhead + TimeSpan.FromDays(1)).TotalSeconds, (TimeUtil.BestGuessCurrentDateTime - DateTime.UtcNow).TotalSeconds, 0.5);
		}
		finally
		{
			// Both values are static and shared by every test, so they are put back even when an
			// assert fails.
			TimeUtil.TimeOffset = TimeSpan.Zero;
			TimeUtil.TimeServers = savedServers;
			server.Close();
		}
	}

	/// <summary>
	/// Writes an NTP timestamp: 32 bits of whole seconds since 1900-01-01 UTC, then 32 bits of
	/// binary fraction, each big-endian.
	/// </summary>
	static void WriteNtpTime(byte[] packet, int offset, DateTime time)
	{
		long ticks = (time - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
		ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
		// Shifting before dividing keeps the fraction's precision, and the remainder is under
		// 10^7, so 10^7 * 2^32 still fits in 64 bits; half a second gives 2^31.
		ulong fraction = ((ulong)(ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
		for (int i = 0; i < 4; i++)
		{
			// Byte i takes the bits from 24 - 8i upward, so the most significant byte comes first.
			packet[offset + i] = (byte)(seconds >> (24 - 8 * i));
			packet[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
		}
	}
}
