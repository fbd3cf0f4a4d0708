namespace Instruments
{
    /// <summary>
    /// Source-measure unit. A negative source current sinks from the battery, as a load does.
    /// </summary>
    public class Sourcemeter : VisaInterface
    {
        public Sourcemeter(string resourceName)
            : base(resourceName)
        {
        }

        public void SourceCurrent(double current, double voltageLimit)
        {
            Write(":SOUR:FUNC CURR");
            Write(":SOUR:CURR {0}", current);
            Write(":SENS:VOLT:PROT {0}", voltageLimit);
        }

        public void SourceVoltage(double voltage, double currentLimit)
        {
            Write(":SOUR:FUNC VOLT");
            Write(":SOUR:VOLT {0}", voltage);
            Write(":SENS:CURR:PROT {0}", currentLimit);
        }

        public void ChangeCurrentLevelOnISourceState(double current)
        {
            Write(":SOUR:CURR {0}", current);
        }

        public void OutputEnable()
        {
            Write(":OUTP ON");
        }

        public void OutputDisable()
        {
            Write(":OUTP OFF");
        }

        /// <summary>
        /// The sink uses the same output as the source.
        /// </summary>
        public void InputEnable()
        {
            OutputEnable();
        }

        public void InputDisable()
        {
            OutputDisable();
        }

        public void ConfigureSenseCurrent(int nplc, double range)
        {
            Write(":SENS:FUNC 'CURR'");
            Write(":SENS:CURR:NPLC {0}", nplc);
            Write(":SENS:CURR:RANG {0}", range);
        }

        public double MeasureCurrent()
        {
            return QueryDouble(":MEAS:CURR?");
        }

        /// <param name="function">VOLT or CURR</param>
        /// <param name="range">a value, or MIN, MAX</param>
        public void SetSourceRange(string function, string range)
        {
            Write(":SOUR:{0}:RANG {1}", function, range);
        }
    }
}
