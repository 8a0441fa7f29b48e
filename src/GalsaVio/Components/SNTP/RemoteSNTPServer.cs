using System;
using System.Net;
using System.ComponentModel;

namespace GalsaVio.Components.SNTP
{
  /// <summary>
  /// This class holds information about a remote SNTP server.
  /// </summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class RemoteSNTPServer
  {
    /// <summary>
    /// Standard NTP/SNTP UDP port.
    /// </summary>
    public const int DefaultPort = 123;

    #region Constructors

    /// <summary>
    /// Creates a new instance of the RemoteSNTPServer class with the specified host name or address and port.
    /// </summary>
    /// <param name="hostNameOrAddress">The hostname or address of the server.</param>
    /// <param name="port">The port the server uses.</param>
    public RemoteSNTPServer(string hostNameOrAddress, ushort port)
    {
      this.HostNameOrAddress = hostNameOrAddress;
      this.Port = port;
    }

    /// <summary>
    /// Creates a new instance of the RemoteSNTPServer class with the specified 
    /// host name or address and using the DefaultPort constants for the port.
    /// </summary>
    /// <param name="hostNameOrAddress">The hostname or address of the server.</param>
    public RemoteSNTPServer(string hostNameOrAddress) : this(hostNameOrAddress, RemoteSNTPServer.DefaultPort) { }

    #endregion Constructors

    #region Private Members
    private string _HostNameOrAddress;
    #endregion Private Members

    #region Properties

    /// <summary>
    /// Gets or sets the host name or address of the server.
    /// </summary>
    public string HostNameOrAddress
    {
      get
      {
        return this._HostNameOrAddress;
      }
      set
      {
        // Trims surrounding whitespace; a null value throws here.
        this._HostNameOrAddress = value.Trim();
      }
    }

    /// <summary>
    /// Gets or sets the port number that this server uses.
    /// </summary>
    [NotifyParentProperty(true), Description("The port number that this server uses."), DefaultValue(DefaultPort)]
    public ushort Port { get; set; }

    #endregion Properties

    #region Helper Methods : GetIPEndPoint

    /// <summary>
    /// Returns the endpoint to use to gather data from this server.
    /// </summary>
    /// <returns>The endpoint to use to gather data from this server.</returns>
    public IPEndPoint GetIPEndPoint()
    {
      // Resolves DNS on every call and uses the first address returned, which may be IPv4 or IPv6.
      return new IPEndPoint(Dns.GetHostAddresses(this.HostNameOrAddress)[0], this.Port);
    }

    #endregion Helper Methods : GetIPEndPoint

    #region ToString()

    /// <summary>
    /// Returns a string representation of this server in the form "hostname:port".
    /// </summary>
    /// <returns>A string representation of this server in the form "hostname:port".</returns>
    public override string ToString()
    {
      return string.Format("{0}:{1}", this.HostNameOrAddress, this.Port);
    }

    #endregion ToString()
  }
}
