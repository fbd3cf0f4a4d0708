using System.IO;
using System.Xml.Serialization;
using Utility;
using Instruments;

namespace BatteryProfilerLibrary
{
    /// <summary>
    /// Settings of one battery profile, as BProfilerBasicConfigureControl and the caller set them.
    /// Voltages are in volts and currents in amperes, except the two millivolt and mAh fields that
    /// the control's spinners hold.
    /// </summary>
    public class BProfilerFormSettingData
    {
        public int batteryCapacity = 1000;          // mAh
        public int fullyChargedVoltage = 4200;      // mV
        public bool isRechargableBattery = true;
        public int relaxationTime = 10;             // minutes
        public int profilingCount = 1;
        public double psyOutputVoltage = 4.2;
        public double initialVbatVolt = 4.2;
        public double shuntResistorValue = 0.0;     // ohm; 0 reads the current directly
        public double measureCapacityInitialVoltage = 4.2;
        public double measureCapacityCutOffVoltage = 3.0;
        public double measureCapacityDischargeCurrent = 0.5;
        public double dischgHighCurrent = 1.0;
        public double chgHighCurrent = 0.5;
        public double refVoltageHundredPercent = 0.0;
        public double refVoltageZeroPercent = 0.0;
    }

    /// <summary>
    /// Everything a battery profiling run shares: the settings, the instruments, the work
    /// directory, the SOC tables and the latest readings.
    /// </summary>
    public class BProfilerData
    {
        public BProfilerFormSettingData formSettingData = new BProfilerFormSettingData();

        public Sourcemeter sourcemeter = null;
        public Voltmeter voltmeter = null;
        public Currentmeter currentmeter = null;
        public UtilityWorkingDirectory UtilWorkDirectory = new UtilityWorkingDirectory();

        public int NUM_SIZE_SOC = 11;
        public int IDX_LAST = 10;
        // One entry past IDX_LAST, as the step checks read idxSOC + 1.
        public int[] SOC_100 = { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110 };
        public int[] SOC_I100 = { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10, 0, -10 };

        public double[] SOCLUT_OCV = new double[11];
        public double[] dischgHighIbatVolt = new double[11];
        public double[] dischgLowIbatVolt = new double[11];
        public double[] chargeIbatVolt = new double[11];

        public double measuredSOC = 0.0;
        public double measuredBatteryCapacity = 0.0;
        public double measuredCurrent = 0.0;
        public double measuredVoltage = 0.0;
        public double eloadCurrent = 0.0;
        public double psyVoltage = 0.0;
        public double psyCurrent = 0.0;
        public bool isExistBProfileData = false;

        public void SerializeObject<T>(T obj, string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, obj);
            }
            DConsole.WriteLine(DebugLevel.DATA, "Saved " + path);
        }
    }
}
