namespace Instruments
{
    /// <summary>
    /// DMM in series with the battery. With a shunt it reads the DC volts across the shunt and the
    /// callers divide by its resistance; else it reads DC current. Once initiated it keeps taking
    /// readings, and MeasureCurrent returns the latest one.
    /// </summary>
    public class Currentmeter : VisaInterface
    {
        public Currentmeter(string resourceName)
            : base(resourceName)
        {
        }

        public void SetConfigureDCRangeAndResolution(bool useShunt, double range, double resolution)
        {
            Write("CONF:{0}:DC {1},{2}", useShunt ? "VOLT" : "CURR", range, resolution);
        }

        public void SetMeasurementDCIntegrationTime(bool useShunt, double nplc)
        {
            Write("{0}:DC:NPLC {1}", useShunt ? "VOLT" : "CURR", nplc);
        }

        /// <param name="autoDelay">ON or OFF</param>
        /// <param name="delay">trigger delay in seconds</param>
        /// <param name="sampleCount">readings a trigger</param>
        public void SetTriggerConfiguration(string autoDelay, int delay, int sampleCount)
        {
            Write("TRIG:SOUR IMM");
            Write("TRIG:DEL:AUTO {0}", autoDelay);
            Write("TRIG:DEL {0}", delay);
            Write("SAMP:COUN {0}", sampleCount);
            Write("TRIG:COUN INF");
        }

        public void InitiateMeasurement()
        {
            Write("INIT");
        }

        public ushort QueryNumberOfStoredReading()
        {
            return (ushort)QueryDouble("DATA:POIN?");
        }

        public double MeasureCurrent()
        {
            return QueryDouble("DATA:LAST?");
        }

        public void SetSystemRemote()
        {
            Write("SYST:REM");
        }

        public void SetSystemLocal()
        {
            Write("SYST:LOC");
        }
    }
}
