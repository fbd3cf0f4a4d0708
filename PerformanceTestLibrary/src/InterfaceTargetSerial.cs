/*
 * Opens the port with "\n" line ends and a 500 ms read timeout, then starts a background thread
 * that reads lines. That thread raises DataReceived for each line, with any trailing carriage
 * return removed. The port field doubles as the stop signal: the thread loops only while the field
 * still holds the port it was given. Close, which clears the field before closing, and ReOpen,
 * which replaces it, therefore end the old thread. Port errors are passed on through
 * SerialportErrorReceived.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Utility;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// The target board's UART. Each received line is raised as DataReceived from a reading
    /// thread of its own, since Mono's SerialPort never raises its own DataReceived.
    /// </summary>
    public class InterfaceTargetSerial : IDisposable
    {
        private SerialPort port = null;
        private Thread readThread = null;

        public string PortName { get; set; }
        public int BaudRate { get; set; }

        public event dataReceived DataReceived;
        public event SerialErrorReceived SerialportErrorReceived;

        public InterfaceTargetSerial()
        {
            this.PortName = string.Empty;
            this.BaudRate = 115200;
        }

        public bool Open()
        {
            try
            {
                this.port = new SerialPort(this.PortName, this.BaudRate);
                this.port.NewLine = "\n";
                // The timeout makes ReadLine return at least every 500 ms, so the loop can notice
                // that the port was closed or replaced.
                this.port.ReadTimeout = 500;
                this.port.ErrorReceived += new SerialErrorReceivedEventHandler(this.Port_ErrorReceived);
                this.port.Open();
            }
            catch (Exception err)
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Serial port(" + this.PortName + ") open failed. " + err.Message);
                // A failed open leaves no port and starts no thread.
                this.port = null;
                return false;
            }

            this.readThread = new Thread(this.ReadLines);
            // A background thread does not keep the process alive after the forms close.
            this.readThread.IsBackground = true;
            this.readThread.Start(this.port);
            return true;
        }

        public bool ReOpen()
        {
            Close();
            return Open();
        }

        public void Close()
        {
            SerialPort closing = this.port;
            // The field is cleared before closing, so the reading thread treats the read error
            // that Close causes as a stop, not a failure.
            this.port = null;
            if (closing != null)
            {
                closing.Close();
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Send(string message)
        {
            // Sending while closed does nothing.
            if (this.port != null)
            {
                this.port.WriteLine(message);
            }
        }

        private void ReadLines(object state)
        {
            SerialPort reading = (SerialPort)state;
            while (this.port == reading)
            {
                string line;
                try
                {
                    line = reading.ReadLine();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception err)
                {
                    // Errors are logged only while this port is still the current one.
                    if (this.port == reading)
                    {
                        DConsole.WriteLine(DebugLevel.ERROR, "Serial port read failed. " + err.Message);
                    }
                    return;
                }
                // Handlers run on the reading thread and must marshal to a UI thread themselves.
                if (this.DataReceived != null)
                {
                    this.DataReceived(this, new SerialPortEventArgs(line.TrimEnd('\r')));
                }
            }
        }

        private void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            if (this.SerialportErrorReceived != null)
            {
                this.SerialportErrorReceived(this, e);
            }
        }
    }
}
