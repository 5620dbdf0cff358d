/*
 * Runs a command-line battery report: it checks the power source through GetSystemPowerStatus,
 * reads a fixed series of battery registers through PeldatixGenericFunctionEx, and rates the
 * battery Red, Yellow or Green from capacity ratio, cycle count and age against thresholds in
 * BATDIAG.ini. Main gathers every value into a 25-slot string array whose positions must match the
 * labels DisplayOrOutput adds. Each block read of register 0x23 is preceded by an
 * AccessBatteryRegister_Set call with a different second argument, and the results are stored as
 * different fields, so each Set and BlockRead pair must stay together and in order. With -out, the
 * program writes nothing itself; it relaunches itself elevated with output redirected to
 * Bat_log.txt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using BatteryAgent;

public delegate void IOWBDelegate(byte address, byte data);

namespace BatteryAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            // Arguments are lower-cased before comparison, so flags are case-insensitive;
            // unrecognised arguments are ignored.
            bool output = false;
            bool help = false;
            bool sdr = false;   
                 
            foreach (string arg in args)
            {
                if (arg.ToLower() == "-help" || arg.ToLower() == "-h" || arg.ToLower() == "/help" || arg.ToLower() == "/h")
                {
                    Console.WriteLine("-out       Out BatteryAgent to file Bat_log.txt");

                    // Any help flag suppresses the whole report, even when -out or -sdr is also
                    // given.
                    help=true;
                    
                    
                }

                // -out and -sdr can be combined, and -sdr is passed on to the relaunched process.
                if (arg.ToLower() == "-out") { output=true;}                

                if (arg.ToLower() == "-sdr") {sdr=true;}  
                
                
                
            }

            if (help==false)
            {
/*=========================================================================================================================================*/
                string[] Result = new string[25];

                DateTime AgentDate = DateTime.Now;
                string BatteryName="";
                string BatterySerialNumber="";
                string JudgementResult;
                // The default is the same 1980 base year that the packed manufacture date adds its
                // year offset to.
                DateTime ManufacturerDate=DateTime.Parse("1980/01/01");
                int CycleCount;
                int FullChargeCapacity;
                int DesignCapacity;
                string BatteryCellThermal;
                string BatteryFETThermal;
                int BatteryRSOC;
                int CellVoltage1;
                int CellVoltage2;
                int CellVoltage3;
                int CellVoltage4;
                int PackVoltage;
                string BatteryStatus;
                string SafetyStatus;
                string SafetyAlert;
                string PFStatus;
                string PFAlert;
                string OperationStatus;
                int StopChargingThreshold;
                int RunTime;
                string PowerStatus;

                PeldatixGenericFunctionEx oPeldatixGenericFunctionEx = null;

                try
                {
                    oPeldatixGenericFunctionEx = new PeldatixGenericFunctionEx();

                    int nData = 0;
                    Byte[] bTextBuff = new Byte[32];
                    // CheckDC gives 0 when no battery is reported or the API call fails, and
                    // CheckAC gives 2 when the API call fails.
                    int DCStatus = WinApiEx.CheckDC();
                    int ACStatus = WinApiEx.CheckAC();

                    // A DC result of 0 always yields Error. Otherwise AC 1 gives "AC", AC 0 with
                    // DC 1 gives "DC", and any remaining case, such as AC 2 from a failed call,
                    // gives Error.
                    if (DCStatus==0)
                    {
                        PowerStatus = "Error";
                    }
                    else if (ACStatus == 1)
                    {
                        PowerStatus = "AC";
                    } else if (ACStatus==0 && DCStatus==1)
                    {
                        PowerStatus = "DC";
                    } else
                    {
                        PowerStatus = "Error";
                    }

                    if (PowerStatus == "Error")
                    {
                        JudgementResult = "Error";
                        // Only the timestamp, the judgement and RunTime "0" are filled; no
                        // registers are read on this path.
                        Result = new string[] { AgentDate.ToString("yyyy/MM/dd HH:mm:ss"),"", "", JudgementResult, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "0", "" };
                        DisplayOrOutput(output, sdr, Result);
                    }
                    else
                    {

                        // The block results for second arguments 0x51, 0x50, 0x53 and 0x52 become
                        // SafetyStatus, SafetyAlert, PFStatus and PFAlert, in that order.
                        oPeldatixGenericFunctionEx.AccessBatteryRegister_Set(0, 0x51);

                        bTextBuff = new Byte[32];
                        oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x23, ref bTextBuff);
                        ulong registerValue = 0;
                        // Only the first eight bytes are tested; an all-zero status is reported as
                        // "0", while the two alert blocks use "NA" for the same case.
                        if (bTextBuff[7] == 0 && bTextBuff[6] == 0 && bTextBuff[5] == 0 && bTextBuff[4] == 0 && bTextBuff[3] == 0 && bTextBuff[2] == 0 && bTextBuff[1] == 0 && bTextBuff[0] == 0)
                        {
                            SafetyStatus = "0";
                        }
                        else
                        {
                            // Bytes are reversed so byte 0 becomes the least significant; the hex
                            // digits are then parsed as hex, so bytes 0x10,0x00 give "0010" and
                            // the value 16. All eight bytes are shown; -sdr decodes the low 32 bits.
                            byte[] registerBytes = new byte[] { bTextBuff[7], bTextBuff[6], bTextBuff[5], bTextBuff[4], bTextBuff[3], bTextBuff[2], bTextBuff[1], bTextBuff[0] };
                            if (sdr == false)
                            {
                                // Without -sdr, the full 64-bit value is printed in decimal, for
                                // example bytes 0x10,0x00 give 16.
                                registerValue = UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber);
                                SafetyStatus = Convert.ToString(registerValue);
                            }
                            else
                            {
                                SafetyStatus = Judges.SafetyStatusJudge(ConvertTheByteToBinaryArray((int)UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber)));
                            }
                        }

                        oPeldatixGenericFunctionEx.AccessBatteryRegister_Set(0, 0x50);
                        bTextBuff = new Byte[32];
                        oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x23, ref bTextBuff);
                        if (bTextBuff[7] == 0 && bTextBuff[6] == 0 && bTextBuff[5] == 0 && bTextBuff[4] == 0 && bTextBuff[3] == 0 && bTextBuff[2] == 0 && bTextBuff[1] == 0 && bTextBuff[0] == 0)
                        {
                            SafetyAlert = "NA";
                        }
                        else
                        {
                            byte[] registerBytes = new byte[] { bTextBuff[7], bTextBuff[6], bTextBuff[5], bTextBuff[4], bTextBuff[3], bTextBuff[2], bTextBuff[1], bTextBuff[0] };
                            if (sdr == false)
                            {
                                registerValue = UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber);
                                SafetyAlert = Convert.ToString(registerValue);
                            }
                            else
                            {
                                SafetyAlert = Judges.SafetyAlertJudge(ConvertTheByteToBinaryArray((int)UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber)));
                            }
                        }

                        oPeldatixGenericFunctionEx.AccessBatteryRegister_Set(0, 0x53);
                        bTextBuff = new Byte[32];
                        oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x23, ref bTextBuff);
                        if (bTextBuff[7] == 0 && bTextBuff[6] == 0 && bTextBuff[5] == 0 && bTextBuff[4] == 0 && bTextBuff[3] == 0 && bTextBuff[2] == 0 && bTextBuff[1] == 0 && bTextBuff[0] == 0)
                        {
                            PFStatus = "0";
                        }
                        else
                        {
                            byte[] registerBytes = new byte[] { bTextBuff[7], bTextBuff[6], bTextBuff[5], bTextBuff[4], bTextBuff[3], bTextBuff[2], bTextBuff[1], bTextBuff[0] };
                            if (sdr == false)
                            {
                                registerValue = UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber);
                                PFStatus = Convert.ToString(registerValue);
                            }
                            else 
                            {
                                PFStatus = Judges.PFStatusJudge(ConvertTheByteToBinaryArray((int)UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber)));
                            }                            
                        }

                        oPeldatixGenericFunctionEx.AccessBatteryRegister_Set(0, 0x52);
                        bTextBuff = new Byte[32];
                        oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x23, ref bTextBuff);
                        if (bTextBuff[7] == 0 && bTextBuff[6] == 0 && bTextBuff[5] == 0 && bTextBuff[4] == 0 && bTextBuff[3] == 0 && bTextBuff[2] == 0 && bTextBuff[1] == 0 && bTextBuff[0] == 0)
                        {
                            PFAlert = "NA";
                        }
                        else
                        {
                            byte[] registerBytes = new byte[] { bTextBuff[7], bTextBuff[6], bTextBuff[5], bTextBuff[4], bTextBuff[3], bTextBuff[2], bTextBuff[1], bTextBuff[0] };
                            if (sdr == false)
                            {
                                registerValue = UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber);
                                PFAlert = Convert.ToString(registerValue);
                            }
                            else
                            {
                                PFAlert = Judges.PFAlertJudge(ConvertTheByteToBinaryArray((int)UInt64.Parse(BitConverter.ToString(registerBytes).Replace("-", ""), System.Globalization.NumberStyles.HexNumber)));
                            }
                        }                        

                        nData = 0;
                        // The 16-bit status word feeds both the printed BatteryStatus and the
                        // check for the short PF report below.
                        oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x16, ref nData);
                        // Bit i of the status word lands at index i, so index 14 and index 15
                        // below test bits 14 (Terminate Charge) and 15 (Overcharged Alarm).
                        var BatteryStatusBinaryArray = ConvertTheByteToBinaryArray(nData);
                        if (sdr==false)
                        {
                            // Without -sdr, the word is printed as uppercase hex with no prefix,
                            // so 0x4080 becomes "4080".
                            BatteryStatus = nData.ToString("X");
                        }
                        else
                        {
                            BatteryStatus = Judges.BatteryStatusJudge(BatteryStatusBinaryArray);
                        }
                                                    
                        bool OCA = BatteryStatusBinaryArray[15] == 1;
                        if (BatteryStatusBinaryArray[14] == 1 || OCA)
                        { 
                            // The PF report carries only the timestamp and the five status fields;
                            // every other slot, including RunTime, is empty.
                            JudgementResult = "PF";
                            Result = new string[] { AgentDate.ToString("yyyy/MM/dd HH:mm:ss"), "", "", "PF", "", "", "", "", "", "", "", "", "", "", "", "", BatteryStatus, SafetyStatus, SafetyAlert, PFStatus, PFAlert, "", "", "", "" };
                            DisplayOrOutput(output, sdr, Result);                            
                        }                        
                        else
                        {
                            bTextBuff = new Byte[32];
                            // Zero bytes are dropped wherever they appear within the returned
                            // count, and each remaining byte becomes the char with the same code
                            // value.
                            var nCount = oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x21, ref bTextBuff);
                            for (int i = 0; i < nCount; ++i)
                            {
                                if (bTextBuff[i] != 0)
                                {
                                    BatteryName += (char)(bTextBuff[i]);
                                }
                            }

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x1C, ref nData);
                            // The serial number is the register value written in decimal.
                            BatterySerialNumber = nData.ToString();

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x1B, ref nData);
                            // Bits 15 to 9 give years since 1980, bits 8 to 5 the month and bits 4
                            // to 0 the day. For 0x4A21, (18977>>9)&0x7F = 37, month (33&0x1E0)>>5
                            // = 1 and day 33&0x1F = 1. A month or day of 0 makes DateTime.Parse
                            // throw, and the outer catch then prints the exception with no report.
                            ManufacturerDate = DateTime.Parse(String.Format("{0:0000}/{1:00}/{2:00}", 1980 + ((nData >> 9) & 0x7F), ((nData & 0x01E0) >> 5), (nData & 0x001F)));

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x17, ref nData);
                            CycleCount = nData;

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x10, ref nData);
                            FullChargeCapacity = nData;

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x18, ref nData);
                            DesignCapacity = nData;

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x08, ref nData);
                            // The value is read as tenths of a kelvin and shifted by 273 (not
                            // 273.15), so 2982 gives 298.2 − 273 = 25.2, printed at width 4 with
                            // one decimal.
                            BatteryCellThermal = string.Format("{0,4:F1}", (((double)nData / (double)10) - 273));

                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Set(0, 0x72);
                            bTextBuff = new Byte[32];
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x23, ref bTextBuff);
                            // Bytes 12 and 13 form a little-endian tenths-of-kelvin value; if
                            // both bytes are zero the reading is treated as absent and printed as
                            // NA.
                            if (bTextBuff[12] != 0 || bTextBuff[13] != 0)
                            {
                                nData = ((ushort)(bTextBuff[12] & 0x00FF));
                                nData += (ushort)((bTextBuff[13] << 8) & 0xFF00);
                                BatteryFETThermal = string.Format("{0,4:F1}",(((double)nData / (double)10) - 273));
                            }
                            else
                            { 
                                BatteryFETThermal = "NA";
                            }

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x0D, ref nData);
                            BatteryRSOC = nData;

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x3F, ref nData);
                            CellVoltage1 = nData;

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x3E, ref nData);
                            CellVoltage2 = nData;

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x3D, ref nData);
                            CellVoltage3 = nData;

                            nData = 0;
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Read(0x3C, ref nData);
                            CellVoltage4 = nData;

                            // Pack voltage is derived by summing the four cell readings rather
                            // than read from its own register.
                            PackVoltage = CellVoltage1 + CellVoltage2 + CellVoltage3 + CellVoltage4;                           

                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Set(0, 0x54);
                            bTextBuff = new Byte[32];
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x23, ref bTextBuff);
                            // Only the first two bytes are used, reversed and parsed as hex the
                            // same way as the safety registers.
                            var OperationStatusArray = new byte[] { bTextBuff[1], bTextBuff[0] };
                            // Only two bytes are used here, so the hex parse in the -sdr branch
                            // fits in Int32 (at most 0xFFFF).
                            if (sdr == false)
                            {
                                registerValue = UInt64.Parse(BitConverter.ToString(OperationStatusArray).Replace("-", ""), System.Globalization.NumberStyles.HexNumber);
                                OperationStatus = Convert.ToString(registerValue);
                            }
                            else
                            {
                                OperationStatus = Judges.OperationStatusJudge(ConvertTheByteToBinaryArray(Int32.Parse(BitConverter.ToString(OperationStatusArray).Replace("-", ""), System.Globalization.NumberStyles.HexNumber)));
                            }

                            byte cmd = 6;
                            // cmd is passed by reference, and whatever it holds after the call is
                            // reported; if the call leaves it untouched, the report shows the
                            // initial 6.
                            oPeldatixGenericFunctionEx.EC_Control_Function(0x80, ref cmd, 0x29, 0, 0, 0);
                            StopChargingThreshold = cmd;

                            oPeldatixGenericFunctionEx.AccessBatteryRegister_Set(0, 0x62);
                            bTextBuff = new Byte[32];
                            oPeldatixGenericFunctionEx.AccessBatteryRegister_BlockRead(0x23, ref bTextBuff);
                            // The first four bytes are assembled little-endian, then divided by
                            // 3600 with integer division, so 7200 gives 2 and 7199 gives 1.
                            nData = ((ushort)(bTextBuff[0] & 0x00FF));
                            nData += ((ushort)((bTextBuff[1] << 8) & 0xFF00));
                            nData += ((bTextBuff[2] << 16) & 0xFF0000);
                            nData += (int)((bTextBuff[3] << 24) & 0xFF000000);
                            RunTime = nData / 60 / 60;

                            // This is float division, so a DesignCapacity of 0 produces Infinity
                            // or NaN rather than an exception.
                            var capacityPercent = (((float)FullChargeCapacity / (float)DesignCapacity))*100;
                            // Only the year fields are subtracted, so a battery made in December
                            // counts as one year old the next January.
                            var ageYears = AgentDate.Year - ManufacturerDate.Year;
                            // Index 0 to 2 are red thresholds for capacity, cycles and age, any
                            // one of which applies. Index 3 and 4 are red capacity and cycles that
                            // must both hold. Index 5 to 9 repeat the same pattern for yellow. A
                            // key missing from the file leaves null, and the Parse calls then
                            // throw into the outer catch.
                            string[] thresholds = ReturnBATDIAGValue();
                            // For example, with a capacity threshold of 60, a battery at 55
                            // percent makes redAny true regardless of cycles or age.
                            bool redAny = (capacityPercent <= double.Parse(thresholds[0]) || CycleCount >= int.Parse(thresholds[1]) || ageYears >= int.Parse(thresholds[2]));
                            bool redBoth = (capacityPercent <= double.Parse(thresholds[3])) && (CycleCount >= int.Parse(thresholds[4]));
                            bool yellowAny = (capacityPercent <= double.Parse(thresholds[5]) || CycleCount >= int.Parse(thresholds[6]) || ageYears >= int.Parse(thresholds[7]));
                            bool yellowBoth = (capacityPercent <= double.Parse(thresholds[8])) && (CycleCount >= int.Parse(thresholds[9]));

                            // Red is tested first, so a battery meeting both red and yellow
                            // conditions is reported as Red.
                            if(redAny || redBoth)
                            {
                                JudgementResult = "Red";
                            }
                            else if(yellowAny||yellowBoth)
                            {
                                JudgementResult = "Yellow";
                            }
                            else
                            {
                                JudgementResult = "Green";
                            }

                            // The values must stay in this order, because DisplayOrOutput labels
                            // each slot by position.
                            Result = new string[] { AgentDate.ToString("yyyy/MM/dd HH:mm:ss"), BatteryName, BatterySerialNumber, JudgementResult, ManufacturerDate.ToString("yyyy/MM/dd"), CycleCount.ToString(), FullChargeCapacity.ToString(), DesignCapacity.ToString(), BatteryCellThermal, BatteryFETThermal, BatteryRSOC.ToString(), CellVoltage1.ToString(), CellVoltage2.ToString(), CellVoltage3.ToString(), CellVoltage4.ToString(), PackVoltage.ToString(), BatteryStatus, SafetyStatus, SafetyAlert, PFStatus, PFAlert, OperationStatus, StopChargingThreshold.ToString(), RunTime.ToString(), PowerStatus }; 

                            DisplayOrOutput(output, sdr, Result);                                              
                            
                        }

                    }
                    

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }//if help ==false

        }//function

        /// <summary>
        /// Rewrites each of the 25 slots in place as "Label","value", so it changes the caller's
        /// array and needs at least 25 entries. It either prints the lines or, with output set,
        /// starts an elevated copy of the program whose console output is redirected to the log. It
        /// always returns true.
        /// </summary>
        public static bool DisplayOrOutput(bool output, bool sdr, string[] Result)
        {
            Result[0] = "\"AgentDateTime\",\"" + Result[0] + "\"";
            Result[1] = "\"BatteryName\",\"" + Result[1] + "\"";
            Result[2] = "\"BatterySerialNumber\",\"" + Result[2] + "\"";
            Result[3] = "\"JudgementResult\",\"" + Result[3] + "\"";
            Result[4] = "\"ManufacturerDate\",\"" + Result[4] + "\"";
            Result[5] = "\"CycleCount\",\"" + Result[5] + "\"";
            Result[6] = "\"FullChargeCapacity\",\"" + Result[6] + "\"";
            Result[7] = "\"DesignCapacity\",\"" + Result[7] + "\"";
            Result[8] = "\"BatteryCellThermal\",\"" + Result[8] + "\"";
            Result[9] = "\"BatteryFETThermal\",\"" + Result[9] + "\"";
            Result[10] = "\"BatteryRSOC\",\"" + Result[10] + "\"";
            Result[11] = "\"CellVoltage1\",\"" + Result[11] + "\"";
            Result[12] = "\"CellVoltage2\",\"" + Result[12] + "\"";
            Result[13] = "\"CellVoltage3\",\"" + Result[13] + "\"";
            Result[14] = "\"CellVoltage4\",\"" + Result[14] + "\"";
            Result[15] = "\"PackVoltage\",\"" + Result[15] + "\"";
            Result[16] = "\"BatteryStatus\",\"" + Result[16] + "\"";
            Result[17] = "\"SafetyStatus\",\"" + Result[17] + "\"";
            Result[18] = "\"SafetyAlert\",\"" + Result[18] + "\"";
            Result[19] = "\"PFStatus\",\"" + Result[19] + "\"";
            Result[20] = "\"PFAlert\",\"" + Result[20] + "\"";
            Result[21] = "\"OperationStatus\",\"" + Result[21] + "\"";
            Result[22] = "\"StopChargingThreshold\",\"" + Result[22] + "\"";
            Result[23] = "\"RunTime\",\"" + Result[23] + "\"";
            Result[24] = "\"PowerStatus\",\"" + Result[24] + "\"";

            // In this branch the labelled lines built above are not written out; the relaunched
            // process produces the log contents itself.
            if (output)
            {
                string exeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string logFilePath = Path.Combine(exeDirectory, "Bat_log.txt");

                // The file name comes from the AppDomain friendly name joined to the assembly's
                // directory.
                string exeName = AppDomain.CurrentDomain.FriendlyName;
                string exeFilePath = Path.Combine(exeDirectory, exeName);

                if (File.Exists(logFilePath))
                {
                    if (sdr==false)
                    {
                        // cmd's "&" runs the second command after del whether or not the delete
                        // succeeded; the relaunch omits -out, so the child prints to the
                        // redirected output instead of relaunching again.
                        string command = "del \""+ logFilePath + "\" & \"" + exeFilePath + "\" > \"" + logFilePath + "\"";
                        // RunAsAdmin adds its own "/c", so the final argument line is "/c cmd.exe
                        // /c …" and an outer cmd starts an inner cmd that runs the command.
                        RunAsAdmin("cmd.exe /c " + command);
                    }
                    else
                    {
                        string command = "del \"" + logFilePath + "\" & \"" + exeFilePath + "\" -sdr > \"" + logFilePath + "\"";
                        RunAsAdmin("cmd.exe /c " + command);
                    }
                }
                else
                {
                    if(sdr == false)
                    {
                        string command = "\"" + exeFilePath + "\" > \"" + logFilePath + "\"";
                        RunAsAdmin("cmd.exe /c " + command);
                    }
                    else
                    {
                        string command = "\"" + exeFilePath + "\" -sdr > \"" + logFilePath + "\"";
                        RunAsAdmin("cmd.exe /c " + command);
                    }
                    
                }
            }
            else
            {
                foreach (var item in Result)
                {
                    Console.WriteLine(item);
                }
            }

            return true;
        }

        /// <summary>
        /// Process.Start returns without waiting, so this process can finish before the log is
        /// written. Failures to start, including a refused elevation prompt, are caught and
        /// printed.
        /// </summary>
        private static void RunAsAdmin(string command)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            psi.FileName = "cmd.exe";
            psi.Arguments = "/c " + command;
            psi.Verb = "runas"; // 以管理員權限執行

            try
            {
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Reads the whole file as plain text and takes the first match for each key anywhere in
        /// it, ignoring sections. A key with no match leaves its slot null, and a missing file
        /// leaves all ten slots null after printing a message.
        /// </summary>
        public static string[] ReturnBATDIAGValue()
        {
            string exeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string iniFilePath = Path.Combine(exeDirectory, "BATDIAG.ini");

            string[] values = new string[10];

            if (File.Exists(iniFilePath))
            {
                string iniContent = File.ReadAllText(iniFilePath);

                // The pattern captures digits only, so a value such as 60.5 is read as 60; the
                // literal "1" in the other keys keeps them from matching this pattern.
                Match match = Regex.Match(iniContent, @"ReplaceThresholdCapacity=(\d+)");
                if (match.Success)
                {
                    values[0]= match.Groups[1].Value;
                }
                Match match1 = Regex.Match(iniContent, @"ReplaceThresholdCyclecount=(\d+)");
                if (match1.Success)
                {
                    values[1] = match1.Groups[1].Value;
                }
                Match match2 = Regex.Match(iniContent, @"ReplaceThresholdManufacturerdate=(\d+)");
                if (match2.Success)
                {
                    values[2] = match2.Groups[1].Value;
                }

                Match match3 = Regex.Match(iniContent, @"Replace1ThresholdCapacity=(\d+)");
                if (match3.Success)
                {
                    values[3] = match3.Groups[1].Value;
                }
                Match match4 = Regex.Match(iniContent, @"Replace1ThresholdCyclecount=(\d+)");
                if (match4.Success)
                {
                    values[4] = match4.Groups[1].Value;
                }

                Match match5 = Regex.Match(iniContent, @"WarningThresholdCapacity=(\d+)");
                if (match5.Success)
                {
                    values[5] = match5.Groups[1].Value;
                }
                Match match6 = Regex.Match(iniContent, @"WarningThresholdCyclecount=(\d+)");
                if (match6.Success)
                {
                    values[6] = match6.Groups[1].Value;
                }
                Match match7 = Regex.Match(iniContent, @"WarningThresholdManufacturerdate=(\d+)");
                if (match7.Success)
                {
                    values[7] = match7.Groups[1].Value;
                }

                Match match8 = Regex.Match(iniContent, @"Warning1ThresholdCapacity=(\d+)");
                if (match8.Success)
                {
                    values[8] = match8.Groups[1].Value;
                }
                Match match9 = Regex.Match(iniContent, @"Warning1ThresholdCyclecount=(\d+)");
                if (match9.Success)
                {
                    values[9] = match9.Groups[1].Value;
                }
            }
            else
            {
                Console.WriteLine("Read file BATDIAG.ini fail");
            }

            return values;
        }

        /// <summary>
        /// Returns 32 ints where index i holds bit i of data. The binary string is padded to at
        /// least 8 digits, reversed, then copied into the front of the array. For example, 6
        /// becomes "00000110", giving [0,1,1,0,0,0,0,0] followed by zeros. A negative int yields
        /// all 32 two's-complement bits.
        /// </summary>
        public static int[] ConvertTheByteToBinaryArray(int data)
        {
            int[] binaryArray = new int[32];

            int[] bitArray = Convert.ToString(data, 2) // convert to binary string
                          .PadLeft(8, '0') // pad with 0's
                          .Select(c => int.Parse(c.ToString())) // convert each char to int
                          .ToArray(); // Convert IEnumerable from select to Array        
            Array.Reverse(bitArray);

            for (int i = 0; i < bitArray.Length; i++)
            {
                binaryArray[i] = bitArray[i];
            }
            for(int i=bitArray.Length; i < binaryArray.Length; i++)
            {
                binaryArray[i] = 0;
            }

            return binaryArray;
        }
    }
    /// <summary>
    /// The struct mirrors the Win32 SYSTEM_POWER_STATUS layout: four bytes followed by two 32-bit
    /// values.
    /// </summary>
    public class SystemPowerStatus
    {
        [DllImport("kernel32.dll")]
        public static extern bool GetSystemPowerStatus(out PowerStatus lpSystemPowerStatus);

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PowerStatus
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public uint BatteryLifeTime;
            public uint BatteryFullLifeTime;
        }        
    }
    /// <summary>
    /// Deriving from SystemPowerStatus lets these methods use GetSystemPowerStatus and PowerStatus
    /// without qualification.
    /// </summary>
    public class WinApiEx : SystemPowerStatus
    {
        /// <summary>
        /// ACLineStatus 1 means online and maps to 1; any other value, including 255 for unknown,
        /// maps to 0; a failed API call returns 2.
        /// </summary>
        public static int CheckAC()
        {
            int CheckAC = 2;

            if (GetSystemPowerStatus(out PowerStatus status)) 
            {
                if (status.ACLineStatus == 1)
                {
                    CheckAC = 1;
                    return CheckAC;
                }
                else
                {
                    CheckAC = 0;
                    return CheckAC;
                }
            }
            return CheckAC;
        }

        /// <summary>
        /// BatteryFlag 128 means no system battery and 255 means unknown; both give 0, as does a
        /// failed API call.
        /// </summary>
        public static int CheckDC()
        {
            int CheckDC = 0;

            if (GetSystemPowerStatus(out PowerStatus status))
            {
                if (status.BatteryFlag != 128 && status.BatteryFlag != 255)
                {
                    CheckDC = 1;
                    return CheckDC;
                }
                else
                {
                    CheckDC = 0;
                    return CheckDC;
                }
            }
            return CheckDC;
        }
    }
}
