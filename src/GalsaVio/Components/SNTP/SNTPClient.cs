using System;
using System.Net.Sockets;
using System.Threading;

namespace GalsaVio.Components.SNTP
{
  /// <summary>
  /// Asks SNTP servers for the time over UDP, one after another until one answers, and reports
  /// the outcome through QueryServerCompleted.
  /// </summary>
  public class SNTPClient
  {
    public SNTPClient(params RemoteSNTPServer[] servers)
    {
      Servers = servers ?? new RemoteSNTPServer[0];
      Timeout = 5000;
      VersionNumber = VersionNumber.Version4;
    }

    public RemoteSNTPServer[] Servers { get; private set; }

    /// <summary>How long to wait for each server's answer, in milliseconds.</summary>
    public int Timeout { get; set; }

    public VersionNumber VersionNumber { get; set; }

    /// <summary>Raised on the querying thread once a server answered or all failed.</summary>
    public event EventHandler<QueryServerCompletedEventArgs> QueryServerCompleted;

    /// <summary>Runs QueryServer on a pool thread.</summary>
    public void QueryServerAsync()
    {
      ThreadPool.QueueUserWorkItem(_ => QueryServer());
    }

    public QueryServerCompletedEventArgs QueryServer()
    {
      var args = new QueryServerCompletedEventArgs();
      foreach (RemoteSNTPServer server in Servers)
      {
        try
        {
          using (var udp = new UdpClient())
          {
            udp.Client.ReceiveTimeout = Timeout;
            udp.Client.SendTimeout = Timeout;
            udp.Connect(server.GetIPEndPoint());
            DateTime originate = DateTime.UtcNow;
            byte[] query = SNTPData.NewQuery(VersionNumber, originate);
            udp.Send(query, query.Length);
            System.Net.IPEndPoint from = null;
            byte[] answer = udp.Receive(ref from);
            var data = new SNTPData(answer, originate, DateTime.UtcNow);
            if (!data.IsValidResponse)
              throw new InvalidOperationException("Invalid answer from " + server);
            args.Data = data;
            args.Succeeded = true;
            args.ErrorData = new ErrorData();
            break;
          }
        }
        catch (Exception e)
        {
          args.FailureCount++;
          args.ErrorData = new ErrorData(e);
        }
      }
      var handler = QueryServerCompleted;
      if (handler != null)
        handler(this, args);
      return args;
    }
  }
}
