// Stand-in for the vendor's WMI ACPI library and for the machine behind it: the embedded
// controller (EC) and the smart battery on its SMBus. The battery is described by the text file
// that the environment variable STUB_BATTERY names, one KEY=VALUE a line (see README.md); without
// the variable or the file there is no controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MSIWMIACPI2
{
    public class WmiAcpiLib2
    {
        public enum Methods
        {
            ReadEC,
            MIO_ReadRAM,
            MIO_WriteRAM,
            MIO_ReadECRAM,
            MIO_WriteECRAM
        }

        private const byte BatteryAddress = 0x16;
        // EC RAM 0x04-0x23 is the SMBus data buffer.
        private const int DataBuffer = 0x04;
        private const int DataBufferLength = 32;
        // Status: bit 7 is done, the low bits the error code.
        private const byte Done = 0x80;
        private const byte NoDevice = 0x10;
        private const byte NoRegister = 0x12;
        private const byte UnknownProtocol = 0x19;

        // One controller a process: every instance shares the battery, the EC RAM and the SMBus
        // registers.
        private static Dictionary<string, string> battery;
        private static readonly byte[] ecRam = new byte[256];
        private static byte protocol;
        private static byte status;
        private static byte address;
        private static byte command;
        private static string selectedBlock = "";

        private StreamWriter log;

        public WmiAcpiLib2()
        {
            if (battery == null)
            {
                Load(Environment.GetEnvironmentVariable("STUB_BATTERY"));
            }
        }

        public int WmiMajorVersion
        {
            get { return Convert.ToInt32(Value("WmiMajorVersion")); }
        }

        public void RedirectLogTo(StreamWriter writer)
        {
            log = writer;
        }

        public bool ExecuteWmiMethod(Methods method, byte index, byte[] input, out byte[] output)
        {
            output = new byte[32];
            bool present = battery.Count > 0;
            if (present)
            {
                output[0] = 1;
                switch (method)
                {
                    case Methods.ReadEC:
                    case Methods.MIO_ReadECRAM:
                        output[1] = ecRam[index];
                        break;
                    case Methods.MIO_WriteECRAM:
                        ecRam[index] = input[0];
                        break;
                    case Methods.MIO_ReadRAM:
                        if (index == 0)
                        {
                            output[1] = protocol;
                        }
                        else if (index == 1)
                        {
                            output[1] = status;
                        }
                        else if (index == 3 || index == 4)
                        {
                            Array.Copy(ecRam, DataBuffer + (index - 3) * 16, output, 1, 16);
                        }
                        break;
                    case Methods.MIO_WriteRAM:
                        if (index == 2)
                        {
                            address = input[0];
                            command = input[1];
                        }
                        else if (index == 0)
                        {
                            RunTransaction(input[0]);
                        }
                        break;
                }
            }
            if (log != null)
            {
                log.WriteLine("{0} {1:X2} {2}", method, index, present ? BitConverter.ToString(output, 0, 2) : "no controller");
            }
            return present;
        }

        private static void Load(string path)
        {
            battery = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (path == null || !File.Exists(path))
            {
                return;
            }
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    battery[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            foreach (KeyValuePair<string, string> pair in battery.Where(p => p.Key.StartsWith("EC", StringComparison.OrdinalIgnoreCase)))
            {
                ecRam[Convert.ToByte(pair.Key.Substring(2), 16)] = Convert.ToByte(pair.Value, 16);
            }
        }

        private static string Value(string key)
        {
            string value;
            return battery.TryGetValue(key, out value) ? value : null;
        }

        // Runs the transaction that the protocol byte names at once; afterwards the protocol
        // register reads 0 and the status says done, with an error code on failure.
        private static void RunTransaction(byte protocolByte)
        {
            byte error = 0;
            string register = command.ToString("X2");
            if (address != BatteryAddress)
            {
                error = NoDevice;
            }
            else if (protocolByte == 0x09)
            {
                string word = Value(register);
                if (word == null)
                {
                    error = NoRegister;
                }
                else
                {
                    // A read word sets the first two data bytes only; the rest keep what an
                    // earlier transaction left there.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(word, 16)), 0, ecRam, DataBuffer, 2);
                }
            }
            else if (protocolByte == 0x0B)
            {
                string block = Value(command == 0x23 ? selectedBlock : register);
                if (block == null)
                {
                    error = NoRegister;
                }
                else if (command == 0x23)
                {
                    FillDataBuffer(block.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray());
                }
                else
                {
                    FillDataBuffer(Encoding.ASCII.GetBytes(block));
                }
            }
            else if (protocolByte == 0x08 && command == 0x00)
            {
                // ManufacturerAccess: the word written selects the block that register 0x23 returns.
                selectedBlock = "MAC" + (ecRam[DataBuffer] | ecRam[DataBuffer + 1] << 8).ToString("X2");
            }
            else if (protocolByte == 0x08)
            {
                error = NoRegister;
            }
            else
            {
                error = UnknownProtocol;
            }
            protocol = 0;
            status = (byte)(Done | error);
        }

        private static void FillDataBuffer(byte[] data)
        {
            Array.Clear(ecRam, DataBuffer, DataBufferLength);
            Array.Copy(data, 0, ecRam, DataBuffer, Math.Min(data.Length, DataBufferLength));
        }
    }
}
