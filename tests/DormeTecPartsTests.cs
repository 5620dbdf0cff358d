/*
 * Tests MemoryAccess and CIINIFile in process, against the stub controller that reads its battery
 * from the file written by the static constructor.
 */
using System;
using System.IO;
using Xunit;
using DormeTec;

namespace BatteryDiag.Tests
{
    public class DormeTecPartsTests
    {
        static DormeTecPartsTests()
        {
            // The stub loads its battery only once per process, when the first WmiAcpiLib2 is
            // built, so STUB_BATTERY must be set here before any test creates one.
            string battery = Path.GetTempFileName();
            File.WriteAllLines(battery, new[] { "WmiMajorVersion=2", "ECA4=65", "17=01F4", "21=Pack 4S1P", "MAC53=11 22 33 44" });
            Environment.SetEnvironmentVariable("STUB_BATTERY", battery);
        }

        [Fact]
        public void MemoryAccessReadsAWordTheNameAndAStatusBlockFromTheBattery()
        {
            MemoryAccess memory = new MemoryAccess();

            Assert.True(memory.bMIOSupportWMI20);
            // 17=01F4 reads back as 500. The 0x20 read of register 21 returns the 32-byte buffer,
            // which the stub zero-fills past the name, so the trailing zeros are trimmed.
            Assert.Equal(500, memory.RunSMBusCommandAndGetData("17"));
            Assert.Equal("Pack 4S1P", memory.RunSMBusCommandAndGetData("21", 0x20).TrimEnd('\0'));
            // Block MAC53 holds 11 22 33 44, and the expected result swaps each byte pair.
            Assert.Equal(new[] { 0x22, 0x11, 0x44, 0x33 }, memory.RunSMBusCommandAndGetPFAndOperationStatus("53"));
        }

        [Fact]
        public void MemoryAccessGivesMinusOneOrZerosForWhatTheBatteryLacksAndReleasesTheLock()
        {
            MemoryAccess memory = new MemoryAccess();
            byte[] lockRegister;

            // The stub ends both of these transactions with an error, because register 18 and
            // block MAC55 are absent.
            Assert.Equal(-1, memory.RunSMBusCommandAndGetData("18"));
            Assert.Equal(new int[4], memory.RunSMBusCommandAndGetPFAndOperationStatus("55"));
            // EC byte 0xBF is read directly from the shared stub; bit 1 must be clear once the
            // calls above have returned.
            new MSIWMIACPI2.WmiAcpiLib2().ExecuteWmiMethod(MSIWMIACPI2.WmiAcpiLib2.Methods.ReadEC, 0xbf, new byte[1], out lockRegister);
            Assert.Equal(0, lockRegister[1] & 0x02);
        }

        [Fact]
        public void CIINIFileReadsAKeyOfASectionAndGivesNullForWhatIsMissing()
        {
            string ini = Path.GetTempFileName();
            // The same key under [Other] must not be picked up, and the spaces around '=' must be
            // trimmed off the value.
            File.WriteAllLines(ini, new[] { "[Other]", "ReplaceThresholdCapacity=1", "[Threshold]", "ReplaceThresholdCapacity = 60" });
            CIINIFile file = new CIINIFile(ini);

            Assert.Equal("60", file.Read("ReplaceThresholdCapacity", "Threshold"));
            Assert.Null(file.Read("WarningThresholdCapacity", "Threshold"));
            Assert.Null(file.Read("ReplaceThresholdCapacity", "Missing"));
        }
    }
}
