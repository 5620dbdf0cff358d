/*
 * Runs a one-shot battery health check and prints a fixed list of quoted name/value pairs, either
 * to the console or to Bat_log.txt beside the executable. Main silences standard output, creates
 * the SMBus and EC access objects, loads optional thresholds from BATDIAG.ini, picks the output
 * target from the arguments, and checks that WMI 2.0 and a system battery are present.
 * DetectBatteryHealthByRuleAndReadData then reads battery registers into the shared static fields
 * and judges the pack as PF, Green, Yellow, Red or Error, using CheckBatteryThresholdMatrix for
 * the last three. SetLogConfigAndLog prints whatever those fields hold at that moment, so an early
 * exit reports their empty defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using MSIWMIACPI2;

namespace DormeTec {
    /// <summary>
    /// All state is static: the reader writes the same fields the report later prints, and nothing
    /// resets them. Main runs the sequence once and then ends the process with Environment.Exit.
    /// </summary>
    internal class Program {
        // create tool 
        private static MemoryAccess m_MemIO;

        // define log and console listening
        static bool showConsole = false;
        static string logPath = "";

        // set the threshold location
        static int ReplaceThresholdCapacity = 65;
        /// <summary>
        /// Cycle-count thresholds are compared with &gt;= and capacity thresholds, in percent of
        /// design capacity, with &lt;=. The Manufacturerdate thresholds are ages in years. These
        /// defaults hold only when BATDIAG.ini is absent; if it exists, all ten are read from its
        /// Threshold section.
        /// </summary>
        static int ReplaceThresholdCyclecount = 700;
        static int ReplaceThresholdManufacturerdate = 7;
        static int ANDReplaceThresholdCapacity = 70;
        static int ANDReplaceThresholdCyclecount = 600;
        static int WarningThresholdCapacity = 80;
        static int WarningThresholdCyclecount = 560;
        static int WarningThresholdManufacturerdate = 6;
        static int ANDWarningThresholdCapacity = 85;
        static int ANDWarningThresholdCyclecount = 500;

        // define WMI ACPI lib 2
        static WmiAcpiLib2 _wmiAcpiLib;

        // Judgement Result 
        static string JudgementResult;

        // Logger
        static readonly LogWriter logtofile = LogWriter.GlobalInstance;

        // Battery Information
        static object
            BatteryName = "",
            BatterySerialNumber = "",
            ManufacturerDate = "",
            CycleCount = "",
            FullChargeCapacity = "",
            DesignCapacity = "",
            BatteryCellThermal = "",
            BatteryFETThermal = "",
            BatteryRSOC = "",
            CellVoltage1 = "",
            CellVoltage2 = "",
            CellVoltage3 = "",
            CellVoltage4 = "",
            PackVoltage = "",
            BatteryStatus = "",
            SafetyStatus = "",
            SafetyAlert = "",
            PFStatus = "",
            PFAlert = "",
            OperationStatus = "",
            StopChargingThreshold = "",
            RunTime = "",
            LogPowerStatus ="";
        // WMI 2.0 support or not
        static bool bSupportWMI20 = false;

        /// <summary>
        /// Exit code is 1 for bad arguments, no WMI 2.0 support, no usable battery, PF and Error,
        /// and 0 for Green, Yellow and Red. Every path writes a report before exiting, so the
        /// caller always gets a JudgementResult line.
        /// </summary>
        static void Main(string[] args)
        {
            // Standard output is silenced while the hardware libraries run so their chatter cannot
            // mix into the report. It is reopened just before a report, Error included, is written.
            Console.SetOut(new StreamWriter(Stream.Null));
            // create tool 
            m_MemIO = new MemoryAccess();
            _wmiAcpiLib = new WmiAcpiLib2();

            // The ACPI library's own log also goes to a null stream, so none of its text reaches
            // the report.
            _wmiAcpiLib.RedirectLogTo(new StreamWriter(Stream.Null));
            // The flag is only acted on after the arguments are parsed, so its Error report goes
            // to the target those arguments chose.
            if (m_MemIO.bMIOSupportWMI20)
            {
                bSupportWMI20 = true;
            }


            // read thresholds
            String currentExecDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String thresholdFilePath = currentExecDir + "\\" + "BATDIAG.ini";
            // Each key is passed through Convert.ToInt32 on its own. A value it cannot parse
            // throws, and no handler in Main surrounds these lines, so the process ends before any
            // report is written.
            if (File.Exists(thresholdFilePath))
            {
                CIINIFile iniFile = new CIINIFile(thresholdFilePath);

                ReplaceThresholdCapacity = Convert.ToInt32(iniFile.Read("ReplaceThresholdCapacity", "Threshold"));
                ReplaceThresholdCyclecount = Convert.ToInt32(iniFile.Read("ReplaceThresholdCyclecount", "Threshold"));
                ReplaceThresholdManufacturerdate = Convert.ToInt32(iniFile.Read("ReplaceThresholdManufacturerdate", "Threshold"));

                ANDReplaceThresholdCapacity = Convert.ToInt32(iniFile.Read("ANDReplaceThresholdCapacity", "Threshold"));
                ANDReplaceThresholdCyclecount = Convert.ToInt32(iniFile.Read("ANDReplaceThresholdCyclecount", "Threshold"));

                WarningThresholdCapacity = Convert.ToInt32(iniFile.Read("WarningThresholdCapacity", "Threshold"));
                WarningThresholdCyclecount = Convert.ToInt32(iniFile.Read("WarningThresholdCyclecount", "Threshold"));
                WarningThresholdManufacturerdate = Convert.ToInt32(iniFile.Read("WarningThresholdManufacturerdate", "Threshold"));

                ANDWarningThresholdCapacity = Convert.ToInt32(iniFile.Read("ANDWarningThresholdCapacity", "Threshold"));
                ANDWarningThresholdCyclecount = Convert.ToInt32(iniFile.Read("ANDWarningThresholdCyclecount", "Threshold"));
            }

            // The log sits in the executable's folder and is deleted first, so the file holds only
            // this run's report.
            logPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Bat_log.txt";

            try
            {
                if (File.Exists(logPath))
                {
                    File.Delete(logPath);
                }
            }
            catch (Exception)
            {
                // A failed delete does not stop the run; showConsole is still at its false default
                // here.
                showConsole = false;
            }


            // One argument selects the log file: "-out" does so explicitly, and any other single
            // argument also leaves showConsole false. No arguments selects the console. Two or
            // more arguments produce an Error report, which goes to the log file because
            // showConsole has not been set yet.
            if (args.Length == 1)
            {
                if (args[args.Length - 1].CompareTo("-out") == 0)
                {
                    showConsole = false;
                }
            }
            else if (args.Length == 0)
            {
                showConsole = true;
            }
            else
            {
                // No battery data has been read yet, so every field in this Error report is the
                // empty default.
                SetLogConfigAndLog(showConsole, "Error", logPath);
                Environment.Exit(1);
            }

            if (!bSupportWMI20)
            {
                SetLogConfigAndLog(showConsole, "Error", logPath);
                Environment.Exit(1);
            }

            // The Windows Forms power query runs before any SMBus read, so a machine without a
            // battery never reaches the register reads.
            BatteryChargeStatus batteryChargeStatus = SystemInformation.PowerStatus.BatteryChargeStatus;
            // In both cases there is no battery to diagnose.
            if ((batteryChargeStatus == BatteryChargeStatus.NoSystemBattery) || (batteryChargeStatus == BatteryChargeStatus.Unknown))
            {
                SetLogConfigAndLog(showConsole, "Error", logPath);
                Environment.Exit(1);
            }

            // The reader fills the static battery fields as it goes, so the report shows every
            // value read before it returned.
            String result = DetectBatteryHealthByRuleAndReadData();


            // display result

            if (result == "PF")
            {
                SetLogConfigAndLog(showConsole, result, logPath);
                Environment.Exit(1);
                return;
            }
            else if (result == "Error")
            {
                SetLogConfigAndLog(showConsole, result, logPath);
                Environment.Exit(1);
                return;
            }
            else
            {
                // Green, Yellow and Red all land here and exit 0. Only PF and Error exit 1.
                SetLogConfigAndLog(showConsole, result, logPath);
                Environment.Exit(0);
                return;
            }
        }

        // decide the result should to set file log or to console
        private static void SetLogConfigAndLog(bool showConsole, String result, String logPath)
        {         
            // Reopening standard output undoes the null writer set at the start of Main. AutoFlush
            // pushes out each line as it is written, ahead of the Environment.Exit that follows.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            // The parameters shadow the static fields of the same names, so the caller's values
            // decide the target and path. Both branches print the same 25 fields in the same
            // order. File lines end with a tab; console lines do not.
            if (!showConsole)
            {
                logtofile.SetFullPath(logPath);
                // In this custom format each '/' is replaced by the current culture's date
                // separator, so the timestamp text can differ between machines.
                logtofile.WriteLine("\"AgentDateTime\",\"" + DateTime.Now.ToString("yyyy/MM/dd / HH:mm:ss") + "\"" + '\t');
                // String.Format calls ToString on the boxed value, so integers print in decimal: a
                // PFStatus of 0x102 appears as 258.
                logtofile.WriteLine(String.Format("\"BatteryName\",\"{0}\"" + '\t', BatteryName));
                logtofile.WriteLine(String.Format("\"BatterySerialNumber\",\"{0}\"" + '\t', BatterySerialNumber));
                logtofile.WriteLine("\"JudgementResult\",\"" + result + "\"" + '\t');
                logtofile.WriteLine(String.Format("\"ManufacturerDate\",\"{0}\"" + '\t', ManufacturerDate));
                logtofile.WriteLine(String.Format("\"CycleCount\",\"{0}\"" + '\t', CycleCount));
                logtofile.WriteLine(String.Format("\"FullChargeCapacity\",\"{0}\"" + '\t', FullChargeCapacity));
                logtofile.WriteLine(String.Format("\"DesignCapacity\",\"{0}\"" + '\t', DesignCapacity));
                logtofile.WriteLine(String.Format("\"BatteryCellThermal\",\"{0}\"" + '\t', BatteryCellThermal));
                logtofile.WriteLine(String.Format("\"BatteryFETThermal\",\"{0}\"" + '\t', BatteryFETThermal));
                logtofile.WriteLine(String.Format("\"BatteryRSOC\",\"{0}\"" + '\t', BatteryRSOC));
                logtofile.WriteLine(String.Format("\"CellVoltage1\",\"{0}\"" + '\t', CellVoltage1));
                logtofile.WriteLine(String.Format("\"CellVoltage2\",\"{0}\"" + '\t', CellVoltage2));
                logtofile.WriteLine(String.Format("\"CellVoltage3\",\"{0}\"" + '\t', CellVoltage3));
                logtofile.WriteLine(String.Format("\"CellVoltage4\",\"{0}\"" + '\t', CellVoltage4));
                logtofile.WriteLine(String.Format("\"PackVoltage\",\"{0}\"" + '\t', PackVoltage));
                logtofile.WriteLine(String.Format("\"BatteryStatus\",\"{0}\"" + '\t', BatteryStatus));
                logtofile.WriteLine(String.Format("\"SafetyStatus\",\"{0}\"" + '\t', SafetyStatus));
                logtofile.WriteLine(String.Format("\"SafetyAlert\",\"{0}\"" + '\t', SafetyAlert));
                logtofile.WriteLine(String.Format("\"PFStatus\",\"{0}\"" + '\t', PFStatus));
                logtofile.WriteLine(String.Format("\"PFAlert\",\"{0}\"" + '\t', PFAlert));
                logtofile.WriteLine(String.Format("\"OperationStatus\",\"{0}\"" + '\t', OperationStatus));
                logtofile.WriteLine(String.Format("\"StopChargingThreshold\",\"{0}\"" + '\t', StopChargingThreshold));
                logtofile.WriteLine(String.Format("\"RunTime\",\"{0}\"" + '\t', RunTime));
                logtofile.WriteLine(String.Format("\"PowerStatus\",\"{0}\"" + '\t', LogPowerStatus));
            }
            else
            {
                Console.WriteLine("\"AgentDateTime\",\"" + DateTime.Now.ToString("yyyy/MM/dd / HH:mm:ss") + "\"");
                Console.WriteLine(String.Format("\"BatteryName\",\"{0}\"", BatteryName));
                Console.WriteLine(String.Format("\"BatterySerialNumber\",\"{0}\"", BatterySerialNumber));
                Console.WriteLine("\"JudgementResult\",\"" + result + "\"");
                Console.WriteLine(String.Format("\"ManufacturerDate\",\"{0}\"", ManufacturerDate));
                Console.WriteLine(String.Format("\"CycleCount\",\"{0}\"", CycleCount));
                Console.WriteLine(String.Format("\"FullChargeCapacity\",\"{0}\"", FullChargeCapacity));
                Console.WriteLine(String.Format("\"DesignCapacity\",\"{0}\"", DesignCapacity));
                Console.WriteLine(String.Format("\"BatteryCellThermal\",\"{0}\"", BatteryCellThermal));
                Console.WriteLine(String.Format("\"BatteryFETThermal\",\"{0}\"", BatteryFETThermal));
                Console.WriteLine(String.Format("\"BatteryRSOC\",\"{0}\"", BatteryRSOC));
                Console.WriteLine(String.Format("\"CellVoltage1\",\"{0}\"", CellVoltage1));
                Console.WriteLine(String.Format("\"CellVoltage2\",\"{0}\"", CellVoltage2));
                Console.WriteLine(String.Format("\"CellVoltage3\",\"{0}\"", CellVoltage3));
                Console.WriteLine(String.Format("\"CellVoltage4\",\"{0}\"", CellVoltage4));
                Console.WriteLine(String.Format("\"PackVoltage\",\"{0}\"", PackVoltage));
                Console.WriteLine(String.Format("\"BatteryStatus\",\"{0}\"", BatteryStatus));
                Console.WriteLine(String.Format("\"SafetyStatus\",\"{0}\"", SafetyStatus));
                Console.WriteLine(String.Format("\"SafetyAlert\",\"{0}\"", SafetyAlert));
                Console.WriteLine(String.Format("\"PFStatus\",\"{0}\"", PFStatus));
                Console.WriteLine(String.Format("\"PFAlert\",\"{0}\"", PFAlert));
                Console.WriteLine(String.Format("\"OperationStatus\",\"{0}\"", OperationStatus));
                Console.WriteLine(String.Format("\"StopChargingThreshold\",\"{0}\"", StopChargingThreshold));
                Console.WriteLine(String.Format("\"RunTime\",\"{0}\"", RunTime));
                Console.WriteLine(String.Format("\"PowerStatus\",\"{0}\"", LogPowerStatus));
            }
            return;
        }

        /// <summary>
        /// The two PF checks run first and return at once, so a PF report carries only PFStatus and
        /// OperationStatus. Any exception in the outer try, from a read, a byte conversion or a
        /// cast, turns the whole result into Error. Fields already read keep their values for the
        /// report.
        /// </summary>
        private static String DetectBatteryHealthByRuleAndReadData()
        {
            // Any path that leaves this method without an early return or an exception replaces
            // this default with the matrix result, or with Error when the name read failed.
            String result = "Green";

            try
            {
                // check PF status is no alarm or not
                int[] byteArrayInt;
                //PFStatus
                byteArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("53");
                // Each returned int is narrowed with Convert.ToByte, which throws above 255, and
                // more than four elements overrun the array; both end in the catch as Error. After
                // the reverse on a little-endian machine, element 0 becomes the top byte:
                // {0x00,0x00,0x01,0x02} gives 0x00000102 = 258. A shorter array leaves zeros in
                // the low bytes, so {0x12,0x34} gives 0x12340000.
                byte[] bytes = new byte[4];
                for (int i = 0; i < byteArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(byteArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                PFStatus = BitConverter.ToInt32(bytes, 0);

                //Operation Status
                int[] operationArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("54");
                bytes = new byte[4];
                for (int i = 0; i < operationArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(operationArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                // OperationStatus records only element 0, and bit 0x10 of that element alone
                // decides the second PF check.
                OperationStatus = operationArrayInt[0];
                int operationSEC = operationArrayInt[0] & 0x10;

                // A nonzero value in any of the first four elements returns PF before the safety,
                // date and capacity reads, so those fields stay empty in the report. With fewer
                // than four elements this check is skipped and PFStatus keeps its decoded value.
                if (byteArrayInt.Length >= 4)
                {
                    if ((byteArrayInt[1] != 0) || (byteArrayInt[0] != 0) || (byteArrayInt[3] != 0) || (byteArrayInt[2] != 0))
                    {
                        result = "PF";
                        return result;
                    }
                    PFStatus = 0x00;
                }

                // An OperationStatus element of 0x17 has bit 0x10 set and returns PF with the same
                // early exit; 0x07 does not.
                if (operationSEC != 0)
                {
                    result = "PF";
                    return result;
                }
                //SafetyStatus
                byteArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("51");
                bytes = new byte[4];
                for (int i = 0; i < byteArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(byteArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                SafetyStatus = BitConverter.ToInt32(bytes, 0);

                //SafetyAlert
                byteArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("50");
                bytes = new byte[4];
                for (int i = 0; i < byteArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(byteArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                SafetyAlert = BitConverter.ToInt32(bytes, 0);

                //PFAlert
                byteArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("52");
                bytes = new byte[4];
                for (int i = 0; i < byteArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(byteArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                PFAlert = BitConverter.ToInt32(bytes, 0);

                //Run Time        
                byteArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("0062");
                bytes = new byte[4];
                for (int i = 0; i < byteArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(byteArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                RunTime = "NA";

                byteArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("0072");
                bytes = new byte[4];
                for (int i = 0; i < byteArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(byteArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                BatteryCellThermal = "NA";

                byteArrayInt = m_MemIO.RunSMBusCommandAndGetPFAndOperationStatus("0072");
                bytes = new byte[4];
                for (int i = 0; i < byteArrayInt.Length; i++)
                {
                    bytes[i] = Convert.ToByte(byteArrayInt[i]);
                }
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(bytes);
                }
                BatteryFETThermal = "NA";

                // The packed date word becomes a bit list, reversed so that index 0 is bit 0. Bits
                // 0–4 hold the day, bits 5–8 the month and bits 9–15 the year offset from 1980.
                // Each group is collected low bit first, then reversed back before base-2 parsing.
                // For example, raw 21103 splits into day 15, month 3 and year 41, reported as 41 +
                // 1980. A raw -1 becomes 32 ones, which PadLeft leaves unchanged, and decodes as
                // day 31, month 15, year 127.
                int[] byteArrayInt_Array = Convert.ToString(m_MemIO.RunSMBusCommandAndGetData("1b"), 2).PadLeft(16, '0')
                .Select(c => int.Parse(c.ToString())).ToArray();

                Array.Reverse(byteArrayInt_Array);

                int[] Manufacturerday_Array = new int[5];
                int[] ManufacturerMonth_Array = new int[4];
                int[] ManufacturerYear_Array = new int[7];
                String dayBits = "";
                String monthBits = "";
                String yearBits = "";

                for (int i = 0; i <= 4; i++)
                {
                    Manufacturerday_Array[i] = byteArrayInt_Array[i];
                    dayBits += Manufacturerday_Array[i];
                }

                for (int i = 0; i <= 3; i++)
                {
                    ManufacturerMonth_Array[i] = byteArrayInt_Array[i + 5];
                    monthBits += ManufacturerMonth_Array[i];
                }

                for (int i = 0; i <= 6; i++)
                {
                    ManufacturerYear_Array[i] = byteArrayInt_Array[i + 9];
                    yearBits += ManufacturerYear_Array[i];
                }

                char[] dayChars = dayBits.ToCharArray();
                Array.Reverse(dayChars);
                char[] monthChars = monthBits.ToCharArray();
                Array.Reverse(monthChars);
                char[] yearChars = yearBits.ToCharArray();
                Array.Reverse(yearChars);

                uint Manufacturerday = Convert.ToUInt32(new string(dayChars), 2);
                uint ManufacturerMonth = Convert.ToUInt32(new string(monthChars), 2);
                uint ManufacturerYear = Convert.ToUInt32(new string(yearChars), 2);

                // Parts are joined without zero padding, so single-digit months and days print as
                // one digit.
                ManufacturerDate = Convert.ToString(ManufacturerYear + 1980) + '/' + Convert.ToString(ManufacturerMonth)
                    + '/' + Convert.ToString(Manufacturerday);

                // These reads store the returned int unchanged. CycleCount and the two capacities
                // are later unboxed with an (int) cast. A -1 in CycleCount, in either capacity, or
                // in BatteryStatus makes the matrix return Error.
                CycleCount = m_MemIO.RunSMBusCommandAndGetData("17");
                FullChargeCapacity = m_MemIO.RunSMBusCommandAndGetData("10");
                DesignCapacity = m_MemIO.RunSMBusCommandAndGetData("18");
                int batteryStatusValue = m_MemIO.RunSMBusCommandAndGetData("16");
                BatteryStatus = batteryStatusValue;
                CellVoltage1 = m_MemIO.RunSMBusCommandAndGetData("3f");
                CellVoltage2 = m_MemIO.RunSMBusCommandAndGetData("3e");
                CellVoltage3 = m_MemIO.RunSMBusCommandAndGetData("3d");
                CellVoltage4 = m_MemIO.RunSMBusCommandAndGetData("3c");

                BatterySerialNumber = m_MemIO.RunSMBusCommandAndGetData("1c");

                PackVoltage = m_MemIO.RunSMBusCommandAndGetData("09");
                // This read passes 0x20 as a second argument and yields either the name or the
                // text "SMBUS error". In the error case result becomes Error, but the later reads
                // still run, so the report stays filled. The (String) cast throws into the outer
                // catch if the value is not a string. Trailing NUL characters are trimmed.
                BatteryName = m_MemIO.RunSMBusCommandAndGetData("21", 0x20);
                if (BatteryName.ToString() == "SMBUS error")
                {
                    result = "Error";
                }
                BatteryName = ((String)BatteryName).TrimEnd((Char)0);

                //Threshold for stop charging mode
                try
                {
                    // EC register 0x30, bit 0, gives the AC/DC state. The loop makes up to nine
                    // ReadEC attempts back to back and takes byte 1 of the output from the first
                    // one that succeeds. If all nine fail, i stays 0 and DC is reported. Any
                    // exception in this block is swallowed, so EC trouble never changes the
                    // judgement.
                    byte regIndex = 0x30;
                    byte[] dataIn = new byte[1];

                    int i = 0;
                    for (int retry = 1; retry < 10; ++retry)
                    {
                        byte[] dataOut;
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.ReadEC, regIndex, dataIn, out dataOut))
                        {
                            i = Convert.ToInt32(dataOut[1]);
                            break;
                        }
                    }
                    // The pause runs once after the loop, not between attempts.
                    Thread.Sleep(51);
                    i = i & 0b0000_0001;
                    if (i == 0x00)
                    {
                        LogPowerStatus = "DC";
                    }
                    else if (i == 0x01)
                    {
                        LogPowerStatus = "AC";
                    }

                    // Register 0xee, bit 1, selects the stop-charging threshold: clear reports 80
                    // and set reports 100. Nine failed attempts leave i at 0, so 80 is reported.
                    regIndex = 0xee;
                    dataIn = new byte[1];

                    i = 0x00;
                    for (int retry = 1; retry < 10; ++retry)
                    {
                        byte[] dataOut;
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.ReadEC, regIndex, dataIn, out dataOut))
                        {
                            i = Convert.ToInt32(dataOut[1]);
                            break;
                        }
                    }
                    Thread.Sleep(51);
                    i = i & 0b0000_0010;
                    if (i == 0x00)
                    {
                        StopChargingThreshold = 80;
                    }
                    else if (i == 0x02)
                    {
                        StopChargingThreshold = 100;
                    }
                }
                catch (Exception)
                {
                }

                BatteryRSOC = m_MemIO.RunSMBusCommandAndGetData("0d");

                //check battery on the safety side
                double judge_year = 0;
                try
                {
                    UInt32 uint_yearToday = Convert.ToUInt32(DateTime.Now.ToString("yyyy", new CultureInfo("en-US")));
                    // Age in years is the whole days from today's midnight (the format-and-parse
                    // round trip drops the time of day) back to the manufacture date, divided by
                    // 365.2425. For example, 2191 days gives about 5.999, still under the default
                    // warning age of 6. A month or day of 0 or out of range, such as the month 15
                    // from a raw -1, makes the DateTime constructor throw and sets age to 0. A
                    // date later than today gives a negative age, which also counts as level 0.
                    judge_year = (DateTime.ParseExact(DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US")), "yyyyMMdd", new CultureInfo("en-US")) - new DateTime(((int)ManufacturerYear + 1980), ((int)ManufacturerMonth), ((int)Manufacturerday))).TotalDays / 365.2425;
                }
                catch (Exception)
                {
                    judge_year = 0;
                }
                // This is full-charge capacity as a percent of design. For example, 4200 * 100 /
                // 6000 = 70. A design capacity of 0 yields Infinity or NaN rather than an
                // exception. A failed read (-1) of either capacity gives -1, judged Error.
                double capacityPercent = ((int)FullChargeCapacity == -1 || (int)DesignCapacity == -1) ? -1 : ((Convert.ToDouble(FullChargeCapacity) * 100) / Convert.ToDouble(DesignCapacity));

                // A failed name read stays Error; the matrix does not overrule it.
                String thresholdResult = (result == "Error") ? "Error" : CheckBatteryThresholdMatrix((int)CycleCount, capacityPercent, batteryStatusValue, judge_year);

                // OK maps to Green, and Yellow and Red pass through unchanged. Anything else,
                // including Error, becomes Error.
                if (thresholdResult == "OK")
                {
                    result = "Green";
                }
                else if (thresholdResult == "Yellow")
                {
                    result = "Yellow";
                }
                else if (thresholdResult == "Red")
                {
                    result = "Red";
                }
                else
                {
                    result = "Error";
                }

            }
            catch (Exception)
            {
                // Reaching this handler discards any earlier Green or Error default and reports
                // Error, with whatever fields were read so far.
                result = "Error";
            }
            return result;
          }

        /// <summary>
        /// The first part maps cycle count and capacity to a level: 0 = OK, 1 = Yellow, 2 = Red.
        /// </summary>
        private static String CheckBatteryThresholdMatrix(int cycleCount, double capacityPercent, int batteryStatus_int, double judge_year)
        {
            // The result is the bitwise OR of a cycle/capacity level and an age level, each 0, 1
            // or 2. The OR gives 0 for OK, 1 for Yellow, and 2 or 3 for Red, so the worse level
            // wins; Yellow from one side with Red from the other gives 1 | 2 = 3, which is still
            // Red. The OR is always between 0 and 3, so an empty string is never returned.
            String resultValue = "";

            int cycleCountLevel = 0;
            // A -1 in any of these three inputs returns Error before the age is considered. An
            // Infinity or NaN capacity passes this test. NaN fails every later comparison, so the
            // level stays 0 unless the cycle count alone reaches Replace.
            if (cycleCount == -1 || capacityPercent == -1 || batteryStatus_int == -1)
            {
                return "Error";
            }
            else if (cycleCount >= ReplaceThresholdCyclecount)
            {
                // At or above ReplaceThresholdCyclecount (700 by default) the pack is Red whatever
                // its capacity.
                cycleCountLevel = 0x02;
            }
            else if (cycleCount >= ANDReplaceThresholdCyclecount)
            {
                // With default thresholds, 600–699 cycles gives Red at 70% or less and Yellow
                // above that.
                if (capacityPercent <= ReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x02;
                }
                else if (capacityPercent <= ANDReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x02;
                }
                else if (capacityPercent <= WarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent <= ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent > ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
            }
            else if (cycleCount >= WarningThresholdCyclecount)
            {
                // With defaults, 560–599 cycles gives Red at 65% or less and Yellow otherwise. For
                // example, 580 cycles at 70% is Yellow.
                if (capacityPercent <= ReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x02;
                }
                else if (capacityPercent <= ANDReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent <= WarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent <= ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent > ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
            }
            else if (cycleCount >= ANDWarningThresholdCyclecount)
            {
                // With defaults, 500–559 cycles gives Red at 65% or less, Yellow up to 85%, and OK
                // above 85%.
                if (capacityPercent <= ReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x02;
                }
                else if (capacityPercent <= ANDReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent <= WarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent <= ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent > ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x0;
                }
            }
            else if (cycleCount < ANDWarningThresholdCyclecount)
            {
                // Any count below ANDWarningThresholdCyclecount lands here, including negatives
                // other than -1. With defaults it gives Red at 65% or less, Yellow up to 80%, and
                // OK above 80%.
                if (capacityPercent <= ReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x02;
                }
                else if (capacityPercent <= ANDReplaceThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent <= WarningThresholdCapacity)
                {
                    cycleCountLevel = 0x01;
                }
                else if (capacityPercent <= ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x0;
                }
                else if (capacityPercent > ANDWarningThresholdCapacity)
                {
                    cycleCountLevel = 0x0;
                }
            }


            int judgeYearLevel = 0;
            // With defaults, an age of 7 years or more gives level 2, an age of at least 6 gives
            // level 1, and anything younger gives 0.
            if (judge_year >= ReplaceThresholdManufacturerdate)
            {
                judgeYearLevel = 0x02;
            }
            else if (judge_year >= WarningThresholdManufacturerdate)
            {
                judgeYearLevel = 0x01;
            }
            else if (judge_year < WarningThresholdManufacturerdate)
            {
                judgeYearLevel = 0x0;
            }

            //get thresholdEvaluationMatrix
            int thresholdEvaluationMatrix = cycleCountLevel | judgeYearLevel;

            if (thresholdEvaluationMatrix == 0x0)
            {
                resultValue = "OK";
            }
            else if (thresholdEvaluationMatrix == 0x01)
            {
                resultValue = "Yellow";
            }
            else if (thresholdEvaluationMatrix >= 0x02)
            {
                resultValue = "Red";
            }
            return resultValue;
        }
    }
}
