/*
 * Holds one resource name and the message-based session opened on it; subclasses send commands
 * through Write and read numbers through QueryDouble. Open must come before any command or
 * InterfaceType, since those use the session without a null check. Close releases the session, and
 * a second Close does nothing.
 */
using System;
using System.Globalization;
using NationalInstruments.VisaNS;
using Utility;

namespace Instruments
{
    /// <summary>
    /// Base of the bench instrument drivers: a message-based VISA session on one resource name,
    /// over which the drivers send their SCPI commands.
    /// </summary>
    public class VisaInterface
    {
        protected string resourceName;
        protected MessageBasedSession session = null;

        public VisaInterface(string resourceName)
        {
            this.resourceName = resourceName;
        }

        public HardwareInterfaceType InterfaceType
        {
            get
            {
                return this.session.HardwareInterfaceType;
            }
        }

        public void Open()
        {
            // The cast throws if the resource opens as a session that is not message-based.
            this.session = (MessageBasedSession)ResourceManager.GetLocalManager().Open(this.resourceName);
            DConsole.WriteLine(DebugLevel.FLOW, "Opened " + this.resourceName);
        }

        public void Close()
        {
            if (this.session != null)
            {
                this.session.Dispose();
                this.session = null;
            }
        }

        public void Reset()
        {
            Write("*RST");
        }

        public void Clear()
        {
            Write("*CLS");
        }

        protected void Write(string format, params object[] args)
        {
            // Invariant culture keeps a decimal point in numbers, so 0.001 is sent as 0.001 even
            // under a comma locale.
            this.session.Write(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        protected double QueryDouble(string command)
        {
            // Trim drops the reply's trailing newline; a non-numeric reply makes Parse throw.
            return double.Parse(this.session.Query(command).Trim(), CultureInfo.InvariantCulture);
        }
    }
}
