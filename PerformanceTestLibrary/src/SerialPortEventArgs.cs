/*
 * Declares the serial error and data-received delegate signatures and an EventArgs type that
 * carries one received text line.
 */
using System.IO.Ports;
using Utility;

namespace PerformanceTestLibrary
{
    public delegate void SerialErrorReceived(object sender, SerialErrorReceivedEventArgs arg);
    public delegate void dataReceived(object sender, SerialPortEventArgs arg);

    /// <summary>
    /// One line received from the target.
    /// </summary>
    public class SerialPortEventArgs : System.EventArgs
    {
        public string ReceivedData { get; private set; }

        /// <summary>
        /// Stores the text without checks, so handlers must deal with null or empty data
        /// themselves.
        /// </summary>
        public SerialPortEventArgs(string data)
        {
            ReceivedData = data;
        }
    }
}
