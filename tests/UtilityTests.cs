/*
 * Tests the utility layer: DConsole level masking and redirection, the UtilityLog writers for the
 * profiler and the performance tester, VISA discovery and pattern matching, and a direct
 * sink-then-charge run on the three GPIB instruments. The DConsole test changes process-wide
 * Console.Out and DebugLevel.DebugMask and puts them back in finally. Test parallelization is off
 * for the assembly, so these tests and the other classes' tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Instruments;
using NationalInstruments.VisaNS;
using Utility;
using Xunit;

namespace Tests
{
    public class UtilityTests
    {
        [Fact]
        public void DConsolePrintsMaskedLevelsToFileThenBackToConsole()
        {
            string path = Path.GetTempFileName();
            TextWriter original = Console.Out;
            try
            {
                // With a mask of ERROR and DATA, the FLOW line is dropped.
                DebugLevel.DebugMask = DebugLevel.ERROR | DebugLevel.DATA;
                DConsole.SetStreamWriterOut(path);
                DConsole.WriteLine(DebugLevel.ERROR, "error line");
                DConsole.WriteLine(DebugLevel.FLOW, "flow line");
                DConsole.WriteLine(DebugLevel.DATA, "data line");
                // After SetConsoleOut nothing more reaches the file, and Console.Out is a
                // different writer from the one saved at start.
                DConsole.SetConsoleOut();
                DConsole.WriteLine(DebugLevel.ERROR, "after console");

                string text = File.ReadAllText(path);
                // Each written line starts with its level in brackets, padded to the same width.
                Assert.Contains("[ERROR]    error line", text);
                Assert.Contains("[DATA]     data line", text);
                Assert.DoesNotContain("flow line", text);
                Assert.DoesNotContain("after console", text);
                Assert.NotSame(original, Console.Out);
            }
            finally
            {
                // Restores the saved writer and a zero mask even when an assertion fails.
                Console.SetOut(original);
                DebugLevel.DebugMask = 0;
            }
        }

        [Fact]
        public void LogWritersReopenAfterCloseAndReplaceAnOlderLog()
        {
            string dir = Bench.NewDirectory();
            string result = Path.Combine(dir, "result.txt");
            string log = Path.Combine(dir, "log.txt");
            // A longer stale log is written first; after a run the file holds none of it, so the
            // writer replaces the whole file rather than its start.
            File.WriteAllLines(log, Enumerable.Repeat("a stale row of an older and longer run", 10));
            UtilityLog writer = new UtilityLog(dir);

            Assert.True(writer.CreateStreamWriterForBProfiler(result, false, log, false));
            writer.WriteHeaderForMeasureCapacityLogFile();
            writer.WriteLogForMeasureCapacityResult(1.5);
            writer.CloseWriterForBProfiler();
            Assert.DoesNotContain("stale", File.ReadAllText(log));

            // the next run on the same writer
            Assert.True(writer.CreateStreamWriterForBProfiler(result, false, log, false));
            writer.WriteLogForMeasureCapacityResult(2.5);
            writer.CloseWriterForBProfiler();
            Assert.Contains("002.50 mAh", File.ReadAllText(result));

            // One writer is opened and closed, then another on a new name; the second file holds
            // only the written row.
            Assert.True(writer.CreateWriterForPTester("first.txt"));
            writer.CloseWriterForPTester();
            Assert.True(writer.CreateWriterForPTester("second.txt"));
            writer.WriteBodyForPTester("row");
            writer.CloseWriterForPTester();
            Assert.Equal("row", File.ReadAllText(Path.Combine(dir, "second.txt")).Trim());
        }

        [Fact]
        public void VisaDiscoveryListsAndNamesTheBench()
        {
            var list = UtilityVisaInterface.GetVisaInterfaceList();
            // The bench's three GPIB resources come first, in ascending order.
            Assert.Equal(new[] { "GPIB0::22::INSTR", "GPIB0::23::INSTR", "GPIB0::24::INSTR" }, list.Take(3));
            Assert.Contains("SOURCEMETER", UtilityVisaInterface.GetIDN("GPIB0::24::INSTR"));
            // A resource with no instrument yields a fixed message rather than an exception.
            Assert.Equal("The IDN string is not available", UtilityVisaInterface.GetIDN("GPIB0::5::INSTR"));
        }

        [Fact]
        public void VisaPatternsUseQuestionMarkAndStar()
        {
            ResourceManager manager = ResourceManager.GetLocalManager();
            // ? matches one character and * any run of them: one match for GPIB?::24::INSTR, three
            // for G?*INSTR.
            Assert.Single(manager.FindResources("GPIB?::24::INSTR"));
            Assert.Equal(3, manager.FindResources("G?*INSTR").Length);
            // A pattern with no matching resource throws VisaException rather than returning an
            // empty list.
            Assert.Throws<VisaException>(() => manager.FindResources("ASRL?*INSTR"));
        }

        [Fact]
        public void SinkLowersAndChargeRaisesVoltageAndCharge()
        {
            Sourcemeter smu = new Sourcemeter("GPIB0::24::INSTR");
            Voltmeter voltmeter = new Voltmeter("GPIB0::23::INSTR");
            Currentmeter currentmeter = new Currentmeter("GPIB0::22::INSTR");
            smu.Open();
            voltmeter.Open();
            currentmeter.Open();
            currentmeter.Reset();
            currentmeter.SetConfigureDCRangeAndResolution(false, 0.1, 0.0000001);
            currentmeter.SetMeasurementDCIntegrationTime(false, 1);
            currentmeter.SetTriggerConfiguration("OFF", 0, 1);
            // After reset, range, integration and trigger setup, the currentmeter holds no stored
            // readings before InitiateMeasurement.
            Assert.Equal(0, currentmeter.QueryNumberOfStoredReading());
            currentmeter.InitiateMeasurement();

            double rest = voltmeter.MeasureVoltage(1);
            smu.Reset();
            // Sinks 0.05 A as negative current with a 4.2 limit; the currentmeter reads it as
            // -0.05 A.
            smu.SourceCurrent(-0.05, 4.2);
            smu.InputEnable();
            Thread.Sleep(300);
            double loaded = voltmeter.MeasureVoltage(1);
            Assert.True(currentmeter.QueryNumberOfStoredReading() > 0);
            Assert.Equal(-0.05, currentmeter.MeasureCurrent(), 6);
            Thread.Sleep(500);
            smu.InputDisable();
            double afterSink = voltmeter.MeasureVoltage(1);
            // The voltage is lowest under load, recovers once the input is off, yet stays below
            // the rest voltage.
            Assert.True(loaded < afterSink && afterSink < rest);

            // Charging at 4.3 V with a 0.05 current limit drives positive current and lifts the
            // voltage above the post-sink value.
            smu.SourceVoltage(4.3, 0.05);
            smu.OutputEnable();
            Thread.Sleep(500);
            Assert.True(smu.MeasureCurrent() > 0);
            smu.OutputDisable();
            Assert.True(voltmeter.MeasureVoltage(1) > afterSink);
            smu.Close();
            voltmeter.Close();
            currentmeter.Close();
        }
    }
}
