/*
 * Declares an access-source enum and the delegate signatures for instrument scans, current
 * updates, SOC values and test completion.
 */
namespace PerformanceTestLibrary
{
    public enum AccessType
    {
        ACCESS_FROM_PERFORMNACE_TEST=0,
        ACCESS_FROM_TPROFILER=1,
        FROM_CONFIGURATION=2,
    }
    public delegate void ScanInstrument();
    //Declare update delegate
    public delegate void updatedCurrent(object sender, UpdatedCurrentArgs arg);
    /// <summary>
    /// The SOC value arrives as a plain double, not an EventArgs object.
    /// </summary>
    public delegate void eventInvalidSOC(object sender, double value);//invalid SOC event
    //Declare completed delegate
    public delegate void completedTest(object sender, CompletedTestArgs arg);
}
