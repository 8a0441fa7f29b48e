using System;

namespace GalsaVio.Components.SNTP
{
  /// <summary>
  /// A server's answer to an SNTP query (RFC 4330), with the times the query left and the answer
  /// arrived by the local clock.
  /// </summary>
  public class SNTPData
  {
    /// <summary>The length of an SNTP packet without authentication.</summary>
    public const int PacketLength = 48;

    private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private readonly byte[] data;

    /// <summary>
    /// Builds the data from a packet. originateDateTime and destinationDateTime are the local
    /// (UTC) times the query was sent and the answer received.
    /// </summary>
    internal SNTPData(byte[] packet, DateTime originateDateTime, DateTime destinationDateTime)
    {
      if (packet == null || packet.Length < PacketLength)
        throw new ArgumentException("An SNTP packet has at least " + PacketLength + " bytes.");
      data = packet;
      OriginateDateTime = originateDateTime;
      DestinationDateTime = destinationDateTime;
    }

    /// <summary>Builds a client query stamped with its transmit time.</summary>
    internal static byte[] NewQuery(VersionNumber version, DateTime transmitDateTime)
    {
      var packet = new byte[PacketLength];
      packet[0] = (byte)(((int)version << 3) | 3);  // leap indicator 0, mode 3 (client)
      WriteTimestamp(packet, 40, transmitDateTime);
      return packet;
    }

    public LeapIndicator LeapIndicator { get { return (LeapIndicator)(data[0] >> 6); } }

    /// <summary>4 for a server answer, 5 for a broadcast.</summary>
    public int Mode { get { return data[0] & 7; } }

    /// <summary>1 for a primary reference, 2-15 for secondary ones; 0 means "kiss of death".</summary>
    public int Stratum { get { return data[1]; } }

    public DateTime OriginateDateTime { get; private set; }

    public DateTime ReceiveDateTime { get { return ReadTimestamp(32); } }

    public DateTime TransmitDateTime { get { return ReadTimestamp(40); } }

    public DateTime DestinationDateTime { get; private set; }

    /// <summary>How far the local clock is behind the server's (add it to local time).</summary>
    public TimeSpan LocalClockOffset
    {
      get
      {
        return TimeSpan.FromTicks(((ReceiveDateTime - OriginateDateTime) + (TransmitDateTime - DestinationDateTime)).Ticks / 2);
      }
    }

    /// <summary>An answer from a synchronised server in server or broadcast mode.</summary>
    public bool IsValidResponse
    {
      get
      {
        return (Mode == 4 || Mode == 5) && Stratum >= 1 && Stratum <= 15 && LeapIndicator != LeapIndicator.Alarm
          && TransmitDateTime > Epoch1900;
      }
    }

    private DateTime ReadTimestamp(int offset)
    {
      ulong seconds = ((ulong)data[offset] << 24) | ((ulong)data[offset + 1] << 16) | ((ulong)data[offset + 2] << 8) | data[offset + 3];
      ulong fraction = ((ulong)data[offset + 4] << 24) | ((ulong)data[offset + 5] << 16) | ((ulong)data[offset + 6] << 8) | data[offset + 7];
      const ulong ticksPerSecond = (ulong)TimeSpan.TicksPerSecond;
      return Epoch1900.AddTicks((long)(seconds * ticksPerSecond + (fraction * ticksPerSecond >> 32)));
    }

    private static void WriteTimestamp(byte[] packet, int offset, DateTime time)
    {
      long ticks = (time.ToUniversalTime() - Epoch1900).Ticks;
      ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
      ulong fraction = ((ulong)(ticks % TimeSpan.TicksPerSecond) << 32) / (ulong)TimeSpan.TicksPerSecond;
      for (int i = 0; i < 4; i++)
      {
        packet[offset + i] = (byte)(seconds >> (24 - 8 * i));
        packet[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
      }
    }
  }
}
