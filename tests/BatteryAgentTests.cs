/*
 * Tests BatteryAgent's bit decoders and report printer in process, and its -help switch as a child
 * process under Mono. Each register value is written as an int built from bit shifts, and Bits
 * turns it into the array that the Judges methods take, so each case states exactly which bits are
 * set.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using BatteryAgent;

namespace BatteryDiag.Tests
{
    public class BatteryAgentTests
    {
        static int[] Bits(int data)
        {
            return Program.ConvertTheByteToBinaryArray(data);
        }

        [Fact]
        public void BatteryStatusJudgeDecodesTheErrorCodeAndTheAlarmBits()
        {
            // With no bits set, the leading fields are expected to read the zero error code as OK
            // and the depletion bit as clear.
            Assert.StartsWith("/OK/Battery not depleted/", Judges.BatteryStatusJudge(Bits(0)));

            // 0x3 in the low bits is the error code; bits 11, 12, 14 and 15 are alarms, and the
            // expected tail names them in that ascending bit order.
            string text = Judges.BatteryStatusJudge(Bits(0x3 | 1 << 11 | 1 << 12 | 1 << 14 | 1 << 15));
            Assert.StartsWith("/Unsupported Command/", text);
            Assert.EndsWith("/Terminate Discharge Alarm/Overtemperature Alarm/Terminate Charge Alarm/Overcharged Alarm", text);
        }

        [Fact]
        public void SafetyStatusAndSafetyAlertReadTheirOwnBits()
        {
            Assert.Equal("0", Judges.SafetyStatusJudge(Bits(0)));
            Assert.Equal("NA", Judges.SafetyAlertJudge(Bits(0)));

            // The same value goes to both judges. The status judge is expected to name bits 1 and
            // 6, and the alert judge bits 1 and 19, so each ignores the bits that only the other
            // decodes. An empty value reads "0" for a status but "NA" for an alert.
            int data = 1 << 1 | 1 << 6 | 1 << 19;
            Assert.Equal("/Cell Overvoltage/Overload During Discharge", Judges.SafetyStatusJudge(Bits(data)));
            Assert.Equal("/Cell Overvoltage/Precharge Timeout Suspend", Judges.SafetyAlertJudge(Bits(data)));
        }

        [Fact]
        public void PFStatusAndPFAlertReadTheirOwnBits()
        {
            Assert.Equal("0", Judges.PFStatusJudge(Bits(0)));
            Assert.Equal("NA", Judges.PFAlertJudge(Bits(0)));

            // Bit 23 is named only by the status judge; bit 31 is named by both.
            int data = 1 << 23 | 1 << 31;
            Assert.Equal("/PTC Failure/Open Thermistor–TS4 Failure", Judges.PFStatusJudge(Bits(data)));
            Assert.Equal("/Open Thermistor–TS4 Failure", Judges.PFAlertJudge(Bits(data)));
        }

        [Fact]
        public void OperationStatusJudgeDecodesTheSecurityModePair()
        {
            Assert.DoesNotContain("SECURITY", Judges.OperationStatusJudge(Bits(0)));
            // Bits 8 and 9 form one field: 01 is full access, 10 unsealed and 11 sealed, while 00
            // adds no security entry.
            Assert.Contains("/SECURITY mode Full Access/", Judges.OperationStatusJudge(Bits(0x100)));
            Assert.Contains("/SECURITY mode Unsealed/", Judges.OperationStatusJudge(Bits(0x200)));
            Assert.Contains("/SECURITY mode Sealed/", Judges.OperationStatusJudge(Bits(0x300)));
        }

        [Fact]
        public void ReturnBATDIAGValueReadsTheShippedThresholdsInOrder()
        {
            Assert.Equal(new[] { "65", "700", "7", "70", "600", "80", "560", "6", "85", "500" }, Program.ReturnBATDIAGValue());
        }

        [Fact]
        public void DisplayOrOutputPrintsTheTwentyFiveLabelledPairsInOrder()
        {
            string[] labels = { "AgentDateTime", "BatteryName", "BatterySerialNumber", "JudgementResult", "ManufacturerDate", "CycleCount", "FullChargeCapacity", "DesignCapacity", "BatteryCellThermal", "BatteryFETThermal", "BatteryRSOC", "CellVoltage1", "CellVoltage2", "CellVoltage3", "CellVoltage4", "PackVoltage", "BatteryStatus", "SafetyStatus", "SafetyAlert", "PFStatus", "PFAlert", "OperationStatus", "StopChargingThreshold", "RunTime", "PowerStatus" };
            // Console output is swapped for a StringWriter and restored in finally, so a throwing
            // call cannot leave later tests writing into the capture.
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                Program.DisplayOrOutput(false, false, Enumerable.Range(0, 25).Select(i => "v" + i).ToArray());
            }
            finally
            {
                Console.SetOut(console);
            }

            // Each of the 25 values must appear on its own line as "label","value", pairing v0
            // with AgentDateTime through v24 with PowerStatus.
            Assert.Equal(labels.Select((label, i) => "\"" + label + "\",\"v" + i + "\""), Run.Lines(captured.ToString()));
        }

        [Fact]
        public void HelpPrintsTheUsageLineAndNoReport()
        {
            Run run = Run.Mono(Path.Combine(Run.BuildDirectory("src", "BatteryAgent"), "BatteryAgent.exe"), "-help");

            // -help must print the usage line alone, with no report lines after it.
            Assert.Equal(new[] { "-out       Out BatteryAgent to file Bat_log.txt" }, Run.Lines(run.Output));
            Assert.Equal(0, run.ExitCode);
        }
    }
}
