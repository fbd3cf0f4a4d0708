/*
 * Configures a DMM for DC volts and averages repeated READ? queries.
 */
namespace Instruments
{
    /// <summary>
    /// DMM reading the battery's DC voltage.
    /// </summary>
    public class Voltmeter : VisaInterface
    {
        public Voltmeter(string resourceName)
            : base(resourceName)
        {
        }

        public void SetConfigureVoltDCRangeAndResolution(double range, double resolution)
        {
            Write("CONF:VOLT:DC {0},{1}", range, resolution);
        }

        public void SetMeasurementVoltDCRange(double range)
        {
            Write("VOLT:DC:RANG {0}", range);
        }

        public void SetMeasurementVoltDCIntegrationTime(double time)
        {
            Write("VOLT:DC:APER {0}", time);
        }

        /// <summary>
        /// The mean of count readings.
        /// </summary>
        public double MeasureVoltage(int count)
        {
            double sum = 0.0;
            for (int i = 0; i < count; i++)
            {
                sum += QueryDouble("READ?");
            }
            // Each reading is a separate query, so the call waits on count readings. Readings 4.0,
            // 4.1 and 4.2 give 4.1, and a count of 0 gives NaN from 0/0.
            return sum / count;
        }
    }
}
