using System.IO.Ports;
using Utility;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// Matches the port's error event so it can be forwarded unchanged.
    /// </summary>
    public delegate void SerialErrorReceived(object sender, SerialErrorReceivedEventArgs arg);
    /// <summary>
    /// Carries the received text in ReceivedData.
    /// </summary>
    public delegate void dataReceived(object sender, SerialPortEventArgs arg);
}
