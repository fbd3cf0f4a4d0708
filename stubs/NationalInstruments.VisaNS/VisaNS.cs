// Stand-in for NI's VISA .NET API (NationalInstruments.VisaNS), which no package registry serves,
// and for the bench instruments behind it, which this machine lacks. It keeps only the members
// that the project calls, and answers the SCPI commands of the project's Instruments drivers with
// a plain simulated bench: one battery with a source-meter, a load and two DMMs on it.
// Settings come from environment variables (README lists them):
//   VISA_SIM_BATTERY_MAH   battery capacity in mAh (default 10)
//   VISA_SIM_BATTERY_SOC   start state of charge in percent (default 100)
//   VISA_SIM_BATTERY_OHM   internal resistance in ohm (default 0.1)
//   VISA_SIM_WIRE_OHM      wiring between the source-meter and the battery in ohm (default 5)
//   VISA_SIM_LOAD_A        current that the device under test draws from the battery, in A (default 0)
//   VISA_SIM_SHUNT_OHM     shunt that the current DMM reads across in volt mode (default 0.1)
//   VISA_SIM_CURRENTMETER, VISA_SIM_VOLTMETER, VISA_SIM_SMU   resource names
//     (defaults GPIB0::22::INSTR, GPIB0::23::INSTR, GPIB0::24::INSTR); a name that is not a
//     GPIB resource, such as the serial port /dev/ttyS0, puts that instrument on a serial line
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace NationalInstruments.VisaNS
{
    public enum HardwareInterfaceType
    {
        Gpib = 1,
        Serial = 4
    }

    public class VisaException : Exception
    {
        public VisaException(string message)
            : base(message)
        {
        }
    }

    public class ResourceManager
    {
        private static readonly ResourceManager localManager = new ResourceManager();

        public static ResourceManager GetLocalManager()
        {
            return localManager;
        }

        /// <summary>
        /// VISA patterns: '?' is any one character, '*' repeats the character before it.
        /// </summary>
        public string[] FindResources(string pattern)
        {
            string regex = "^";
            foreach (char c in pattern)
            {
                regex += (c == '?') ? "." : (c == '*') ? "*" : Regex.Escape(c.ToString());
            }
            string[] found = Bench.Instance.ResourceNames.Where(n => Regex.IsMatch(n, regex + "$", RegexOptions.IgnoreCase)).ToArray();
            if (found.Length == 0)
            {
                throw new VisaException("VI_ERROR_RSRC_NFOUND: no resource matches " + pattern);
            }
            return found;
        }

        public Session Open(string resourceName)
        {
            if (resourceName == null || !Bench.Instance.ResourceNames.Contains(resourceName, StringComparer.OrdinalIgnoreCase))
            {
                throw new VisaException("VI_ERROR_RSRC_NFOUND: " + resourceName);
            }
            return new MessageBasedSession(resourceName.ToUpperInvariant());
        }
    }

    public class Session : IDisposable
    {
        public string ResourceName { get; private set; }
        public HardwareInterfaceType HardwareInterfaceType { get; private set; }
        protected bool disposed = false;

        protected Session(string resourceName)
        {
            ResourceName = resourceName;
            // VISA opens a serial port by its port name as well as by ASRL.
            HardwareInterfaceType = resourceName.StartsWith("GPIB") ? HardwareInterfaceType.Gpib : HardwareInterfaceType.Serial;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class MessageBasedSession : Session
    {
        private readonly Queue<string> replies = new Queue<string>();

        internal MessageBasedSession(string resourceName)
            : base(resourceName)
        {
        }

        public void Write(string command)
        {
            if (disposed)
            {
                throw new VisaException("VI_ERROR_INV_OBJECT: session closed");
            }
            foreach (string part in command.Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string reply = Bench.Instance.Execute(ResourceName, part.Trim());
                if (reply != null)
                {
                    replies.Enqueue(reply);
                }
            }
        }

        public string ReadString()
        {
            if (replies.Count == 0)
            {
                throw new VisaException("VI_ERROR_TMO: no reply");
            }
            return replies.Dequeue() + "\n";
        }

        public string Query(string command)
        {
            Write(command);
            return ReadString();
        }
    }

    /// <summary>
    /// The simulated bench. Currents are positive into the battery.
    /// </summary>
    internal class Bench
    {
        public static readonly Bench Instance = new Bench();

        private const double EMPTY_VOLT = 3.0;
        private const double FULL_VOLT = 4.2;

        private readonly object sync = new object();
        private readonly string smuName, voltmeterName, currentmeterName;
        private readonly double capacityCoulomb, batteryOhm, wireOhm, loadCurrent, shuntOhm;
        private double charge;
        private DateTime lastUpdate = DateTime.Now;

        // source-meter
        private bool smuOutput = false;
        private bool smuVoltageMode = false;
        private double smuLevel = 0.0;
        private double smuLimit = 0.0;

        // the DMMs, by resource name
        private class MeterState
        {
            public bool readsVolt = true;
            public double integrationTime = 0.2;
            public DateTime? initiated = null;
        }
        private readonly Dictionary<string, MeterState> meters = new Dictionary<string, MeterState>();

        private Bench()
        {
            smuName = Setting("VISA_SIM_SMU", "GPIB0::24::INSTR");
            voltmeterName = Setting("VISA_SIM_VOLTMETER", "GPIB0::23::INSTR");
            currentmeterName = Setting("VISA_SIM_CURRENTMETER", "GPIB0::22::INSTR");
            capacityCoulomb = Number("VISA_SIM_BATTERY_MAH", 10) * 3.6;
            charge = capacityCoulomb * Number("VISA_SIM_BATTERY_SOC", 100) / 100.0;
            batteryOhm = Number("VISA_SIM_BATTERY_OHM", 0.1);
            wireOhm = Number("VISA_SIM_WIRE_OHM", 5.0);
            loadCurrent = Number("VISA_SIM_LOAD_A", 0.0);
            shuntOhm = Number("VISA_SIM_SHUNT_OHM", 0.1);
        }

        public string[] ResourceNames
        {
            get { return new[] { voltmeterName, currentmeterName, smuName }.OrderBy(n => n, StringComparer.Ordinal).ToArray(); }
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value.ToUpperInvariant();
        }

        private static double Number(string name, double fallback)
        {
            return double.Parse(Setting(name, fallback.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        private static string Format(double value)
        {
            return value.ToString("E8", CultureInfo.InvariantCulture);
        }

        private double OpenCircuitVoltage
        {
            get { return EMPTY_VOLT + (FULL_VOLT - EMPTY_VOLT) * charge / capacityCoulomb; }
        }

        /// <summary>
        /// Current that the source-meter drives into its terminals. It senses at its own terminals,
        /// so the wiring lies between it and the battery.
        /// </summary>
        private double SmuCurrent()
        {
            if (!smuOutput)
            {
                return 0.0;
            }
            if (!smuVoltageMode)
            {
                // A plain bench: the voltage limit of the current source is not reached.
                return smuLevel;
            }
            double toVoltage = (smuLevel - OpenCircuitVoltage - loadCurrent * batteryOhm) / (batteryOhm + wireOhm);
            return Math.Max(-Math.Abs(smuLimit), Math.Min(Math.Abs(smuLimit), toVoltage));
        }

        private double BatteryCurrent
        {
            get { return SmuCurrent() - loadCurrent; }
        }

        private double BatteryVoltage
        {
            get { return OpenCircuitVoltage + BatteryCurrent * batteryOhm; }
        }

        /// <summary>
        /// Moves the charge on to now, in steps short enough for the voltage-limited currents.
        /// </summary>
        private void Advance()
        {
            DateTime now = DateTime.Now;
            double seconds = (now - lastUpdate).TotalSeconds;
            lastUpdate = now;
            while (seconds > 0)
            {
                double step = Math.Min(seconds, 0.05);
                charge += BatteryCurrent * step;
                seconds -= step;
            }
        }

        public string Execute(string resource, string command)
        {
            lock (sync)
            {
                Advance();
                string cmd = command.ToUpperInvariant().TrimStart(':');
                string[] words = cmd.Split(new[] { ' ' }, 2);
                string arg = (words.Length > 1) ? words[1].Trim() : string.Empty;
                if (cmd == "*IDN?")
                {
                    string model = (resource == smuName) ? "SOURCEMETER" : (resource == voltmeterName) ? "VOLTMETER DMM" : "CURRENTMETER DMM";
                    return "SIMULATED BENCH," + model + ",SIM0001,1.0";
                }
                if (cmd == "*RST")
                {
                    Reset(resource);
                    return null;
                }
                if (resource == smuName)
                {
                    return SourcemeterCommand(words[0], arg);
                }
                if (!meters.ContainsKey(resource))
                {
                    meters[resource] = new MeterState();
                }
                return MeterCommand(resource == currentmeterName, meters[resource], words[0], arg);
            }
        }

        private void Reset(string resource)
        {
            if (resource == smuName)
            {
                smuOutput = false;
                smuVoltageMode = false;
                smuLevel = 0.0;
                smuLimit = 0.0;
            }
            else
            {
                meters[resource] = new MeterState();
            }
        }

        private string SourcemeterCommand(string header, string arg)
        {
            switch (header)
            {
                case "SOUR:FUNC":
                    smuVoltageMode = arg.StartsWith("VOLT");
                    break;
                case "SOUR:CURR":
                case "SOUR:VOLT":
                    smuLevel = Parse(arg);
                    break;
                case "SENS:VOLT:PROT":
                case "SENS:CURR:PROT":
                    smuLimit = Parse(arg);
                    break;
                case "OUTP":
                    smuOutput = (arg == "ON" || arg == "1");
                    break;
                case "MEAS:CURR?":
                    return Format(SmuCurrent());
            }
            return null;
        }

        /// <summary>
        /// The current DMM is in series with the battery, across the shunt in volt mode; the
        /// voltage DMM is across the battery.
        /// </summary>
        private string MeterCommand(bool isCurrentmeter, MeterState meter, string header, string arg)
        {
            switch (header)
            {
                case "CONF:VOLT:DC":
                    meter.readsVolt = true;
                    break;
                case "CONF:CURR:DC":
                    meter.readsVolt = false;
                    break;
                case "VOLT:DC:APER":
                    meter.integrationTime = Parse(arg);
                    break;
                case "VOLT:DC:NPLC":
                case "CURR:DC:NPLC":
                    meter.integrationTime = Parse(arg) / 50.0;
                    break;
                case "INIT":
                    meter.initiated = DateTime.Now;
                    break;
                case "DATA:POIN?":
                    int count = (meter.initiated == null) ? 0 : (int)((DateTime.Now - meter.initiated.Value).TotalSeconds / Math.Max(meter.integrationTime, 0.001));
                    return Math.Min(count, 1000).ToString(CultureInfo.InvariantCulture);
                case "DATA:LAST?":
                case "READ?":
                    if (!isCurrentmeter)
                    {
                        return Format(meter.readsVolt ? BatteryVoltage : 0.0);
                    }
                    return Format(meter.readsVolt ? BatteryCurrent * shuntOhm : BatteryCurrent);
            }
            return null;
        }

        private static double Parse(string arg)
        {
            if (arg == "MIN" || arg == "OFF")
            {
                return 0.0;
            }
            return double.Parse(arg, CultureInfo.InvariantCulture);
        }
    }
}
