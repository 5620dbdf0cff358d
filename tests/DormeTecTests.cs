/*
 * Runs each battery variant through the built program in its own folder and checks the verdict,
 * the report fields and the exit code. Pack derives variants from Healthy, the DormeTec helper
 * lays out the folder and starts the process, and Report turns the printed "label","value" lines
 * into a dictionary keyed by label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BatteryDiag.Tests
{
    // Runs DormeTec through PowerHost, as the README starts it, on battery files written here.
    public class DormeTecTests
    {
        static readonly DateTime Made = DateTime.Today.AddYears(-2);

        /// <summary>
        /// Keys are SMBus register numbers in hex, EC addresses with an EC prefix, and MAC blocks.
        /// For example, 10=1324 is 4900 and 18=1388 is 5000, the FullChargeCapacity and
        /// DesignCapacity asserted below. 3C to 3F hold 3700 to 3703 and are reported as cells 4
        /// down to 1.
        /// </summary>
        static readonly string[] Healthy =
        {
            "WmiMajorVersion=2", "ChargeStatus=1", "EC30=01", "ECEE=02", "ECA4=65",
            "09=3A98", "0D=0050", "10=1324", "16=00C0", "17=0064", "18=1388", "1B=" + DateWord(Made), "1C=1234",
            "3C=0E74", "3D=0E75", "3E=0E76", "3F=0E77", "21=BP-4S1P",
            "MAC50=00 00 00 00", "MAC51=00 00 00 00", "MAC52=00 00 00 00", "MAC53=00 00 00 00",
            "MAC54=06 03 00 00", "MAC62=10 0E 00 00", "MAC72=52 0B 54 0B 00 00 00 00 00 00 00 00 A6 0B"
        };

        static string DateWord(DateTime date)
        {
            // Packs a date into an SMBus date word: years since 1980 in bits 9-15, the month in
            // bits 5-8 and the day in bits 0-4. A year offset of 10, month 1 and day 1 give
            // 0x1421.
            return ((date.Year - 1980) << 9 | date.Month << 5 | date.Day).ToString("X4");
        }

        // The healthy pack with each KEY=VALUE change in place of its key; "KEY=" removes the key.
        static string[] Pack(params string[] changes)
        {
            // A key is the text before the first '='. Pack("17=") drops the cycle count and adds
            // nothing back, while Pack("17=02BC") replaces it.
            string[] keys = changes.Select(change => change.Split('=')[0]).ToArray();
            return Healthy.Where(line => !keys.Contains(line.Split('=')[0])).Concat(changes.Where(change => !change.EndsWith("="))).ToArray();
        }

        static Run DormeTec(string[] battery, string args, out string folder, string[] batdiag = null)
        {
            // Each run gets a fresh folder, so one test's Bat_log.txt or BATDIAG.ini never reaches
            // another test.
            folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "DormeTec.exe", "MSIWMIACPI2.dll" })
            {
                File.Copy(Path.Combine(Run.BuildDirectory("src", "DormeTec"), file), Path.Combine(folder, file));
            }
            File.WriteAllLines(Path.Combine(folder, "battery.ini"), battery);
            if (batdiag != null)
            {
                File.WriteAllLines(Path.Combine(folder, "BATDIAG.ini"), batdiag);
            }
            // MONO_IOMAP=all makes Mono match file names regardless of case. STUB_BATTERY points
            // the stubs at this run's battery file.
            Dictionary<string, string> environment = new Dictionary<string, string> { { "MONO_IOMAP", "all" }, { "STUB_BATTERY", Path.Combine(folder, "battery.ini") } };
            return Run.Mono(Path.Combine(Run.BuildDirectory("stubs", "PowerHost"), "PowerHost.exe"), "\"" + Path.Combine(folder, "DormeTec.exe") + "\" " + args, environment);
        }

        static Run DormeTec(string[] battery)
        {
            string folder;
            return DormeTec(battery, "", out folder);
        }

        static Dictionary<string, string> Report(string text)
        {
            // Trailing tabs are trimmed, and each line is split at the "," between quoted fields;
            // ToDictionary throws if a label repeats.
            return Run.Lines(text).Select(line => line.TrimEnd('\t').Split(new[] { "\",\"" }, StringSplitOptions.None))
                .ToDictionary(pair => pair[0].Trim('"'), pair => pair[1].Trim('"'));
        }

        [Fact]
        public void AHealthyPackIsReportedGreenWithTheBatteryValues()
        {
            Run run = DormeTec(Healthy);
            Dictionary<string, string> report = Report(run.Output);

            Assert.Equal(25, report.Count);
            Assert.Equal("Green", report["JudgementResult"]);
            Assert.Equal("BP-4S1P", report["BatteryName"]);
            Assert.Equal("4660", report["BatterySerialNumber"]);
            Assert.Equal(Made.Year + "/" + Made.Month + "/" + Made.Day, report["ManufacturerDate"]);
            Assert.Equal("100", report["CycleCount"]);
            Assert.Equal("4900", report["FullChargeCapacity"]);
            Assert.Equal("5000", report["DesignCapacity"]);
            Assert.Equal(new[] { "3703", "3702", "3701", "3700" }, new[] { report["CellVoltage1"], report["CellVoltage2"], report["CellVoltage3"], report["CellVoltage4"] });
            Assert.Equal("15000", report["PackVoltage"]);
            Assert.Equal("0", report["PFStatus"]);
            Assert.Equal("3", report["OperationStatus"]);
            Assert.Equal("100", report["StopChargingThreshold"]);
            Assert.Equal("AC", report["PowerStatus"]);
            Assert.Equal(0, run.ExitCode);
        }

        [Theory]
        [InlineData("Yellow", "0064", "0F3C", -2)]
        [InlineData("Red", "02BC", "1324", -2)]
        [InlineData("Red", "0064", "1324", -7)]
        public void TheThresholdMatrixGivesYellowAndRed(string verdict, string cycleCount, string fullChargeCapacity, int years)
        {
            // 0x0F3C is 3900, which is 78% of the 5000 design capacity, and 0x02BC is 700 cycles.
            // The extra ten days push the age past the whole number of years.
            Run run = DormeTec(Pack("17=" + cycleCount, "10=" + fullChargeCapacity, "1B=" + DateWord(DateTime.Today.AddYears(years).AddDays(-10))));

            Assert.Equal(verdict, Report(run.Output)["JudgementResult"]);
            Assert.Equal(0, run.ExitCode);
        }

        [Theory]
        [InlineData("-out", "Green", 0)]
        [InlineData("-out -out", "Error", 1)]
        public void WithArgumentsTheReportGoesToBatLogBesideTheProgram(string args, string verdict, int exitCode)
        {
            string folder;
            Run run = DormeTec(Healthy, args, out folder);

            Assert.Equal("", run.Output);
            // With -out nothing reaches the console, and the report is read from Bat_log.txt; a
            // repeated -out is expected to give Error and exit code 1.
            Assert.Equal(verdict, Report(File.ReadAllText(Path.Combine(folder, "Bat_log.txt")))["JudgementResult"]);
            Assert.Equal(exitCode, run.ExitCode);
        }

        [Fact]
        public void ABatdiagIniBesideTheProgramChangesTheVerdict()
        {
            string folder;
            string[] thresholds =
            {
                "[Threshold]", "ReplaceThresholdCapacity=65", "ReplaceThresholdCyclecount=700", "ReplaceThresholdManufacturerdate=7",
                "ANDReplaceThresholdCapacity=70", "ANDReplaceThresholdCyclecount=600", "WarningThresholdCapacity=99",
                "WarningThresholdCyclecount=560", "WarningThresholdManufacturerdate=6", "ANDWarningThresholdCapacity=99", "ANDWarningThresholdCyclecount=500"
            };
            // Both warning capacities are set to 99, above the healthy pack's 98% (4900 of 5000),
            // so the verdict is expected to drop to Yellow.
            Run run = DormeTec(Healthy, "", out folder, thresholds);

            Assert.Equal("Yellow", Report(run.Output)["JudgementResult"]);
        }

        /// <summary>
        /// MAC53 gains a bit in its third byte, and MAC54 gains 0x10 in its second. ChargeStatus
        /// 128 makes PowerHost report no battery, and "17=", "10=" and "21=" remove those
        /// registers.
        /// </summary>
        [Theory]
        [InlineData("MAC53=00 00 01 00", "PF")]
        [InlineData("MAC54=06 13 00 00", "PF")]
        [InlineData("WmiMajorVersion=1", "Error")]
        [InlineData("ChargeStatus=128", "Error")]
        [InlineData("17=", "Error")]
        [InlineData("10=", "Error")]
        [InlineData("21=", "Error")]
        public void APermanentFailureOrAnErrorIsReportedOnTheConsoleWithExitCodeOne(string change, string verdict)
        {
            Run run = DormeTec(Pack(change));

            Assert.Equal(verdict, Report(run.Output)["JudgementResult"]);
            Assert.Equal(1, run.ExitCode);
        }
    }
}
