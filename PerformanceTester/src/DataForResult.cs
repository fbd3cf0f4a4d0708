/*
 * Parses one split result row (fields 1 to 5) into numeric readings and derives an average current
 * and a capacity from the running total and the elapsed time passed in.
 */
using System;
namespace PerformanceTester
{
    class DataForResult
    {
        private string[] items;
        public long elapsedTime = 0;
        public double current = 0;
        public double gaugeSOC = 0;
        public double targetSOC = 0;
        public double totalCurrent = 0;
        public int measuredVoltage = 0;
        public double averageCurrent = 0;
        public double capacity = 0;
        public bool isUpdate=false;
        public DataForResult(string[] items, long elapsed,int count,bool update)
        {
            this.items = items;
            // Any parse or index failure stops at that field: elapsedTime keeps its value, later
            // fields stay 0, and isUpdate stays false because it is set last.
            try
            {
                this.elapsedTime = elapsed;
                this.current = Double.Parse(this.items[1]);
                this.gaugeSOC = Double.Parse(this.items[2]);
                this.targetSOC = Double.Parse(this.items[3]);
                this.totalCurrent = Double.Parse(this.items[4]);
                this.measuredVoltage = Int32.Parse(this.items[5]);

                // This is double division, so an elapsed time of 0 yields Infinity or NaN rather
                // than an exception; for example, 50 / 0 gives Infinity.
                this.averageCurrent = (this.totalCurrent / this.elapsedTime);
                this.capacity = this.totalCurrent / 3600.0;
                this.isUpdate = update;
            }
            catch
            { }
        }

    }
}
