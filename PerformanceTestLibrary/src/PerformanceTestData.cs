using Instruments;
using Utility;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// Settings and shared objects of one performance test run.
    /// </summary>
    public class PerformanceTestData
    {
        public bool useDongleInterface = false;
        public bool equalizeInitialSOC = false;
        public InterfaceTargetSerial targetSerial = new InterfaceTargetSerial();
        public string currentmeterPort = string.Empty;
        public double shuntResistorValue = 0.0;    // ohm; 0 reads the current directly
        public UtilityWorkingDirectory WorkDir = new UtilityWorkingDirectory();
        public Currentmeter currentmeter = null;
        // -100 is "no SOC read yet", as UpdateChartLog expects before the first value.
        public int BleDongleSOC = -100;
    }
}
