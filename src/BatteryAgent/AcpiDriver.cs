using System;
using System.Runtime.InteropServices;

namespace BatteryAgent
{
    internal class Judges
    {        
        /// <summary>
        /// Turns a bit array into slash-separated text, where each element is one bit of the
        /// register and its index is the bit position. Every element is expected to be 0 or 1; any
        /// other value matches no branch. Data must hold at least 16 elements, or an
        /// IndexOutOfRangeException is thrown. Bits 10 and 13 are never read.
        /// </summary>
        public static string BatteryStatusJudge(int[] Data)
        {
            // Every match appends "/" and then the text, so a non-empty result always starts with
            // "/", for example "/OK/Battery not depleted".
            string Res = "";

            // Data[0] to Data[3] are packed into a 4-bit code with Data[0] as the lowest bit, then
            // written in hex. For example, Data = {1,1,0,0,...} gives 1 + 2 = 3, which is "3" and
            // reads as "Unsupported Command". Codes 9 to f match no branch and add no text.
            string ErrorCode = Convert.ToString(Data[3] << 3 | Data[2] << 2 | Data[1] << 1 | Data[0], 16);
            if (ErrorCode == "0")
            { Res = Res + "" + "/" + "OK"; }//OK;

            if (ErrorCode == "1")
            { Res = Res + "" + "/" + "Busy"; }//Busy;   

            if (ErrorCode == "2")
            { Res = Res + "" + "/" + "Reserved Command"; }//Reserved Command;
            else if (ErrorCode == "3")
            { Res = Res + "" + "/" + "Unsupported Command"; }//Unsupported Command;
            else if (ErrorCode == "4")
            { Res = Res + "" + "/" + "AccessDenied"; }//AccessDenied;
            else if (ErrorCode == "5")
            { Res = Res + "" + "/" + "Overflow/Underflow"; }//Overflow/Underflow;          
            else if (ErrorCode == "6")
            { Res = Res + "" + "/" + "BadSize"; }//BadSize; 
            else if (ErrorCode == "7")
            { Res = Res + "" + "/" + "UnknownError"; }//UnknownError;
            else if (ErrorCode == "8")
            { Res = Res + "" + "/" + "Incomplete"; }//Incomplete;


            //Previous
            if (Data[4] == 0)
            { Res = Res + "" + "/" + "Battery not depleted"; }//Battery not depleted;
            // Bits 4 to 9 each add one of two texts, so a valid 0/1 array always produces text
            // here. This means the "0" fallback at the end only applies to arrays with values
            // outside 0 and 1.
            if (Data[4] == 1)
            { Res = Res + "" + "/" + "Battery fully depleted"; }//Battery fully depleted;


            //Current
            if (Data[5] == 0)
            { Res = Res + "" + "/" + "Battery not fully charged"; }//Battery not fully charged;
            if (Data[5] == 1)
            { Res = Res + "" + "/" + "Battery fully charged when GaugingStatus()[FC] = 1"; }//Battery fully charged when GaugingStatus()[FC] = 1;


            if (Data[6] == 0)
            { Res = Res + "" + "/" + "Battery is in CHARGE mode."; }//Battery is in CHARGE mode.;
            if (Data[6] == 1)
            { Res = Res + "" + "/" + "Battery is in DISCHARGE or RELAX mode."; }//Battery is in DISCHARGE or RELAX mode.;

            if (Data[7] == 0)
            { Res = Res + "" + "/" + "Initialization is in progress."; }//Initialization is in progress.;
            if (Data[7] == 1)
            { Res = Res + "" + "/" + "Gauge initialization is complete."; }//Gauge initialization is complete.;

            //AlarmType
            if (Data[8] == 0)
            { Res = Res + "" + "/" + "AverageTimeToEmpty() ≥ RemainingTimeAlarm()"; }//AverageTimeToEmpty() ≥ RemainingTimeAlarm();
            if (Data[8] == 1)
            { Res = Res + "" + "/" + "AverageTimeToEmpty() < RemainingTimeAlarm() or"; }//AverageTimeToEmpty() < RemainingTimeAlarm() or;

            if (Data[9] == 0)
            { Res = Res + "" + "/" + "RemainingCapacity() ≥ RemainingCapacityAlarm()"; }//RemainingCapacity() ≥ RemainingCapacityAlarm();
            if (Data[9] == 1)
            { Res = Res + "" + "/" + "RemainingCapacity() < RemainingCapacityAlarm() when in DISCHARGE or RELAX mode"; }//RemainingCapacity() < RemainingCapacityAlarm() when in DISCHARGE or RELAX mode;

            if (Data[11] == 1)
            { Res = Res + "" + "/" + "Terminate Discharge Alarm"; }//Terminate Discharge Alarm;
            if (Data[12] == 1)
            { Res = Res + "" + "/" + "Overtemperature Alarm"; }//Overtemperature Alarm;
            if (Data[14] == 1)
            { Res = Res + "" + "/" + "Terminate Charge Alarm"; }//Terminate Charge Alarm;
            if (Data[15] == 1)
            { Res = Res + "" + "/" + "Overcharged Alarm"; }//Overcharged Alarm;

            // An empty result is reported as "0" here and in the status judges. The two alert
            // judges report "NA" instead.
            if (Res == "")
            { Res = "0"; }

            return Res;
        }

        /// <summary>
        /// Data must hold at least 30 elements. Bits 15, 17, 19 and 21 are never read, so setting
        /// them adds nothing.
        /// </summary>
        public static string SafetyStatusJudge(int[] Data)
        {
            string Res = "";

            if (Data[0] == 1)
            { Res = Res + "" + "/" + "Cell Undervoltage"; }//Cell Undervoltage;
            if (Data[1] == 1)
            { Res = Res + "" + "/" + "Cell Overvoltage"; }//Cell Overvoltage;
            if (Data[2] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Charge 1"; }//Overcurrent During Charge 1;
            if (Data[3] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Charge 2"; }//Overcurrent During Charge 2;
            if (Data[4] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Discharge 1"; }//Overcurrent During Discharge 1;
            if (Data[5] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Discharge 2"; }//Overcurrent During Discharge 2;
            if (Data[6] == 1)
            { Res = Res + "" + "/" + "Overload During Discharge"; }//Overload During Discharge;
            if (Data[7] == 1)
            { Res = Res + "" + "/" + "Overload During Discharge Latch"; }//Overload During Discharge Latch;
            if (Data[8] == 1)
            { Res = Res + "" + "/" + "Short-circuit During Charge"; }//Short-circuit During Charge;
            if (Data[9] == 1)
            { Res = Res + "" + "/" + "Short-circuit During Charge Latch"; }//Short-circuit During Charge Latch;
            if (Data[10] == 1)
            { Res = Res + "" + "/" + "Short-circuit During Discharge"; }//Short-circuit During Discharge;
            if (Data[11] == 1)
            { Res = Res + "" + "/" + "Short-circuit During Discharge Latch"; }//Short-circuit During Discharge Latch;
            if (Data[12] == 1)
            { Res = Res + "" + "/" + "Overtemperature During Charge"; }//Overtemperature During Charge;
            if (Data[13] == 1)
            { Res = Res + "" + "/" + "Overtemperature During Discharge"; }//Overtemperature During Discharge;
            if (Data[14] == 1)
            { Res = Res + "" + "/" + "Cell Undervoltage Compensated"; }//Cell Undervoltage Compensated;
            if (Data[16] == 1)
            { Res = Res + "" + "/" + "Overtemperature FET"; }//Overtemperature FET;
            if (Data[18] == 1)
            { Res = Res + "" + "/" + "Precharge Timeout"; }//Precharge Timeout;
            if (Data[20] == 1)
            { Res = Res + "" + "/" + "Charge Timeout"; }//Charge Timeout;
            if (Data[22] == 1)
            { Res = Res + "" + "/" + "Overcharge"; }//Overcharge;
            if (Data[23] == 1)
            { Res = Res + "" + "/" + "Overcharging Current"; }//Overcharging Current;
            if (Data[24] == 1)
            { Res = Res + "" + "/" + "Overcharging Voltage"; }//Overcharging Voltage;
            if (Data[25] == 1)
            { Res = Res + "" + "/" + "Over-Precharge Current"; }//Over-Precharge Current;
            if (Data[26] == 1)
            { Res = Res + "" + "/" + "Undertemperature During Charge"; }//Undertemperature During Charge;
            if (Data[27] == 1)
            { Res = Res + "" + "/" + "Undertemperature During Discharge"; }//Undertemperature During Discharge;
            if (Data[28] == 1)
            { Res = Res + "" + "/" + "Cell Overvoltage Latch"; }//Cell Overvoltage Latch;
            if (Data[29] == 1)
            { Res = Res + "" + "/" + "Overcurrent in Discharge"; }//Overcurrent in Discharge;

            if (Res == "")
            { Res = "0"; }

            return Res;
        }

        /// <summary>
        /// This uses the same bit layout as SafetyStatusJudge, but it also reads bits 19 and 21 and
        /// skips bits 6, 8 and 10. Data must hold at least 30 elements.
        /// </summary>
        public static string SafetyAlertJudge(int[] Data)
        {
            string Res = "";

            if (Data[0] == 1)
            { Res = Res + "" + "/" + "Cell Undervoltage"; }//Cell Undervoltage;
            if (Data[1] == 1)
            { Res = Res + "" + "/" + "Cell Overvoltage"; }//Cell Overvoltage;
            if (Data[2] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Charge 1"; }//Overcurrent During Charge 1;
            if (Data[3] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Charge 2"; }//Overcurrent During Charge 2;
            if (Data[4] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Discharge 1"; }//Overcurrent During Discharge 1;
            if (Data[5] == 1)
            { Res = Res + "" + "/" + "Overcurrent During Discharge 2"; }//Overcurrent During Discharge 2;
            if (Data[7] == 1)
            { Res = Res + "" + "/" + "Overload During Discharge Latch"; }//Overload During Discharge Latch;
            if (Data[9] == 1)
            { Res = Res + "" + "/" + "Short-circuit During Charge Latch"; }//Short-circuit During Charge Latch;
            if (Data[11] == 1)
            { Res = Res + "" + "/" + "Short-circuit During Discharge Latch"; }//Short-circuit During Discharge Latch;
            if (Data[12] == 1)
            { Res = Res + "" + "/" + "Overtemperature During Charge"; }//Overtemperature During Charge;
            if (Data[13] == 1)
            { Res = Res + "" + "/" + "Overtemperature During Discharge"; }//Overtemperature During Discharge;
            if (Data[14] == 1)
            { Res = Res + "" + "/" + "Cell Undervoltage Compensated"; }//Cell Undervoltage Compensated;
            if (Data[16] == 1)
            { Res = Res + "" + "/" + "Overtemperature FET"; }//Overtemperature FET;
            if (Data[18] == 1)
            { Res = Res + "" + "/" + "Precharge Timeout"; }//Precharge Timeout;
            if (Data[19] == 1)
            { Res = Res + "" + "/" + "Precharge Timeout Suspend"; }//Precharge Timeout Suspend;
            if (Data[20] == 1)
            { Res = Res + "" + "/" + "Charge Timeout"; }//Charge Timeout;
            if (Data[21] == 1)
            { Res = Res + "" + "/" + "Charge Timeout Suspend"; }//Charge Timeout Suspend;
            if (Data[22] == 1)
            { Res = Res + "" + "/" + "Overcharge"; }//Overcharge;
            if (Data[23] == 1)
            { Res = Res + "" + "/" + "Overcharging Current"; }//Overcharging Current;
            if (Data[24] == 1)
            { Res = Res + "" + "/" + "Overcharging Voltage"; }//Overcharging Voltage;
            if (Data[25] == 1)
            { Res = Res + "" + "/" + "Over-Precharge Current"; }//Over-Precharge Current;
            if (Data[26] == 1)
            { Res = Res + "" + "/" + "Undertemperature During Charge"; }//Undertemperature During Charge;
            if (Data[27] == 1)
            { Res = Res + "" + "/" + "Undertemperature During Discharge"; }//Undertemperature During Discharge;
            if (Data[28] == 1)
            { Res = Res + "" + "/" + "Cell Overvoltage Latch"; }//Cell Overvoltage Latch;
            if (Data[29] == 1)
            { Res = Res + "" + "/" + "Overcurrent in Discharge"; }//Overcurrent in Discharge;

            // "NA" rather than "0" marks an empty alert result, so callers can tell the alert text
            // apart from the status text.
            if (Res == "")
            { Res = "NA"; }

            return Res;
        }

        /// <summary>
        /// Data must hold 32 elements, covering bits 0 to 31. Bits 25 and 27 are never read.
        /// </summary>
        public static string PFStatusJudge(int[] Data)
        {
            string Res = "";

            if (Data[0] == 1)
            { Res = Res + "" + "/" + "Safety Cell Undervoltage Failure"; }//Safety Cell Undervoltage Failure;
            if (Data[1] == 1)
            { Res = Res + "" + "/" + "Safety Cell Overvoltage Failure"; }//Safety Cell Overvoltage Failure;
            if (Data[2] == 1)
            { Res = Res + "" + "/" + "Safety Overcurrent in Charge"; }//Safety Overcurrent in Charge;
            if (Data[3] == 1)
            { Res = Res + "" + "/" + "Safety Overcurrent in Discharge"; }//Safety Overcurrent in Discharge;
            if (Data[4] == 1)
            { Res = Res + "" + "/" + "Safety Overtemperature Cell Failure"; }//Safety Overtemperature Cell Failure;
            if (Data[5] == 1)
            { Res = Res + "" + "/" + "Cell Overvoltage Latch"; }//Cell Overvoltage Latch;
            if (Data[6] == 1)
            { Res = Res + "" + "/" + "Safety Overtemperature FET Failure"; }//Safety Overtemperature FET Failure;
            if (Data[7] == 1)
            { Res = Res + "" + "/" + "QMax Imbalance Failure"; }//QMax Imbalance Failure;
            if (Data[8] == 1)
            { Res = Res + "" + "/" + "Cell Balancing Failure"; }//Cell Balancing Failure;
            if (Data[9] == 1)
            { Res = Res + "" + "/" + "Impedance Failure"; }//Impedance Failure;
            if (Data[10] == 1)
            { Res = Res + "" + "/" + "Capacity Degradation Failure"; }//Capacity Degradation Failure;

            if (Data[11] == 1)
            { Res = Res + "" + "/" + "Voltage Imbalance While Pack At Rest Failure"; }//Voltage Imbalance While Pack At Rest Failure;
            if (Data[12] == 1)
            { Res = Res + "" + "/" + "Voltage Imbalance While Pack Is Active Failure"; }//Voltage Imbalance While Pack Is Active Failure;
            if (Data[13] == 1)
            { Res = Res + "" + "/" + "Overload in Discharge"; }//Overload in Discharge;
            if (Data[14] == 1)
            { Res = Res + "" + "/" + "Short Circuit in Charge"; }//Short Circuit in Charge;
            if (Data[15] == 1)
            { Res = Res + "" + "/" + "Short Circuit in Discharge"; }//Short Circuit in Discharge;
            if (Data[16] == 1)
            { Res = Res + "" + "/" + "Charge FET Failure"; }//Charge FET Failure;
            if (Data[17] == 1)
            { Res = Res + "" + "/" + "Discharge FET Failure"; }//Discharge FET Failure;
            if (Data[18] == 1)
            { Res = Res + "" + "/" + "Overcurrent in Discharge"; }//Overcurrent in Discharge;
            if (Data[19] == 1)
            { Res = Res + "" + "/" + "Chemical Fuse Failure"; }//Chemical Fuse Failure;
            if (Data[20] == 1)
            { Res = Res + "" + "/" + "AFE Register Failure"; }//AFE Register Failure;

            if (Data[21] == 1)
            { Res = Res + "" + "/" + "AFE Communication Failure"; }//AFE Communication Failure;
            if (Data[22] == 1)
            { Res = Res + "" + "/" + "Second Level Protector Failure"; }//Second Level Protector Failure;
            if (Data[23] == 1)
            { Res = Res + "" + "/" + "PTC Failure"; }//PTC Failure;
            if (Data[24] == 1)
            { Res = Res + "" + "/" + "Instruction Flash Checksum Failure"; }//Instruction Flash Checksum Failure;
            if (Data[26] == 1)
            { Res = Res + "" + "/" + "Data Flash Wearout Failure"; }//Data Flash Wearout Failure;
            if (Data[28] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS1 Failure"; }//Open Thermistor–TS1 Failure;
            if (Data[29] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS2 Failure"; }//Open Thermistor–TS2 Failure;
            if (Data[30] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS3 Failure"; }//Open Thermistor–TS3 Failure;
            if (Data[31] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS4 Failure"; }//Open Thermistor–TS4 Failure;

            if (Res == "")
            { Res = "0"; }

            return Res;
        }
        
        /// <summary>
        /// Bits 23 to 27 are not read here, unlike PFStatusJudge. Data must still hold 32 elements
        /// because bits 28 to 31 are read.
        /// </summary>
        public static string PFAlertJudge(int[] Data)
        {
            string Res = "";

            if (Data[0] == 1)
            { Res = Res + "" + "/" + "Safety Cell Undervoltage Failure"; }//Safety Cell Undervoltage Failure;
            if (Data[1] == 1)
            { Res = Res + "" + "/" + "Safety Cell Overvoltage Failure"; }//Safety Cell Overvoltage Failure;
            if (Data[2] == 1)
            { Res = Res + "" + "/" + "Safety Overcurrent in Charge"; }//Safety Overcurrent in Charge;
            if (Data[3] == 1)
            { Res = Res + "" + "/" + "Safety Overcurrent in Discharge"; }//Safety Overcurrent in Discharge;
            if (Data[4] == 1)
            { Res = Res + "" + "/" + "Safety Overtemperature Cell Failure"; }//Safety Overtemperature Cell Failure;
            if (Data[5] == 1)
            { Res = Res + "" + "/" + "Cell Overvoltage Latch"; }//Cell Overvoltage Latch;
            if (Data[6] == 1)
            { Res = Res + "" + "/" + "Safety Overtemperature FET Failure"; }//Safety Overtemperature FET Failure;
            if (Data[7] == 1)
            { Res = Res + "" + "/" + "QMax Imbalance Failure"; }//QMax Imbalance Failure;
            if (Data[8] == 1)
            { Res = Res + "" + "/" + "Cell Balancing Failure"; }//Cell Balancing Failure;
            if (Data[9] == 1)
            { Res = Res + "" + "/" + "Impedance Failure"; }//Impedance Failure;
            if (Data[10] == 1)
            { Res = Res + "" + "/" + "Capacity Degradation Failure"; }//Capacity Degradation Failure;
            if (Data[11] == 1)
            { Res = Res + "" + "/" + "Voltage Imbalance While Pack Is At Rest Failure"; }//Voltage Imbalance While Pack Is At Rest Failure;
            if (Data[12] == 1)
            { Res = Res + "" + "/" + "Voltage Imbalance While Pack Is Active Failure"; }//Voltage Imbalance While Pack Is Active Failure;
            if (Data[13] == 1)
            { Res = Res + "" + "/" + "Overload in Discharge"; }//Overload in Discharge;
            if (Data[14] == 1)
            { Res = Res + "" + "/" + "Short Circuit in Charge"; }//Short Circuit in Charge;
            if (Data[15] == 1)
            { Res = Res + "" + "/" + "Short Circuit in Discharge"; }//Short Circuit in Discharge;
            if (Data[16] == 1)
            { Res = Res + "" + "/" + "Charge FET Failure"; }//Charge FET Failure;
            if (Data[17] == 1)
            { Res = Res + "" + "/" + "Discharge FET Failure"; }//Discharge FET Failure;
            if (Data[18] == 1)
            { Res = Res + "" + "/" + "Overcurrent in Discharge"; }//Overcurrent in Discharge;
            if (Data[19] == 1)
            { Res = Res + "" + "/" + "Chemical Fuse Failure"; }//Chemical Fuse Failure;
            if (Data[20] == 1)
            { Res = Res + "" + "/" + "AFE Register Failure"; }//AFE Register Failure;
            if (Data[21] == 1)
            { Res = Res + "" + "/" + "AFE Communication Failure"; }//AFE Communication Failure;
            if (Data[22] == 1)
            { Res = Res + "" + "/" + "Second Level Protector Failure"; }//Second Level Protector Failure;
            if (Data[28] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS1 Failure"; }//Open Thermistor–TS1 Failure;
            if (Data[29] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS2 Failure"; }//Open Thermistor–TS2 Failure;
            if (Data[30] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS3 Failure"; }//Open Thermistor–TS3 Failure;
            if (Data[31] == 1)
            { Res = Res + "" + "/" + "Open Thermistor–TS4 Failure"; }//Open Thermistor–TS4 Failure;

            if (Res == "")
            { Res = "NA"; }

            return Res;
        }
        
        /// <summary>
        /// Data must hold 32 elements. Some texts contain "\r\n", so a result can span several
        /// lines.
        /// </summary>
        public static string OperationStatusJudge(int[] Data)
        {
            string Res = "";

            if (Data[0] == 1)
            { Res = Res + "" + "/" + "System present low"; }//System present low;
            if (Data[1] == 1)
            { Res = Res + "" + "/" + "DSG FET status"; }//DSG FET status;
            if (Data[2] == 1)
            { Res = Res + "" + "/" + "CHG FET status"; }//CHG FET status;
            if (Data[3] == 1)
            { Res = Res + "" + "/" + "Precharge FET status"; }//Precharge FET status;
            if (Data[4] == 1)
            { Res = Res + "" + "/" + "Accumulated Charge Threshold\r\n"; }//Accumulated Charge Threshold\r\n;
            if (Data[5] == 1)
            { Res = Res + "" + "/" + "Fuse status"; }//Fuse status;
            if (Data[6] == 1)
            { Res = Res + "" + "/" + "Emergency FET Shutdown"; }//Emergency FET Shutdown;
            if (Data[7] == 1)
            { Res = Res + "" + "/" + "Battery Trip Point Interrupt"; }//Battery Trip Point Interrupt;
            // Bits 8 and 9 form one two-bit field and are decoded together. The value 0/0 adds no
            // security text.
            if ((Data[8] == 1) && (Data[9] == 0))
            { Res = Res + "" + "/" + "SECURITY mode Full Access"; }//SECURITY mode Full Access;
            if ((Data[8] == 0) && (Data[9] == 1))
            { Res = Res + "" + "/" + "SECURITY mode Unsealed"; }//SECURITY mode Unsealed;
            if ((Data[8] == 1) && (Data[9] == 1))
            { Res = Res + "" + "/" + "SECURITY mode Sealed"; }//SECURITY mode Sealed;
            if (Data[10] == 1)
            { Res = Res + "" + "/" + "Shutdown triggered via low battery stack voltage"; }//Shutdown triggered via low battery stack voltage;
            if (Data[11] == 1)
            { Res = Res + "" + "/" + "SAFETY status. This is the ORd value of all the Safety Status bits."; }//SAFETY status. This is the ORd value of all the Safety Status bits.
            if (Data[12] == 1)
            { Res = Res + "" + "/" + "PERMANENT FAILURE mode status"; }//PERMANENT FAILURE mode status;
            if (Data[13] == 1)
            { Res = Res + "" + "/" + "Discharging disabled"; }//Discharging disabled;
            if (Data[14] == 1)
            { Res = Res + "" + "/" + "Charging disabled"; }//Charging disabled
            if (Data[15] == 1)
            { Res = Res + "" + "/" + "SLEEP mode conditions met"; }//SLEEP mode conditions met;
            if (Data[16] == 1)
            { Res = Res + "" + "/" + "Shutdown triggered via command"; }//Shutdown triggered via command;
            if (Data[17] == 1)
            { Res = Res + "" + "/" + "LED Display"; }//LED Display;
            if (Data[18] == 1)
            { Res = Res + "" + "/" + "Authentication in progress"; }//Authentication in progress;
            // Bits 19, 20, 21 and 25 add text for both 0 and 1, so any 0/1 array gives a non-empty
            // result and never falls back to "0".
            if (Data[19] == 0)
            { Res = Res + "" + "/" + "Clear when the calibration is completed."; }
            else if (Data[19] == 1)
            { Res = Res + "" + "/" + "The gauge receives the MAC AutoCCOffset() and starts the CC Auto Offset calibration."; }//The gauge receives the MAC AutoCCOffset() and starts the CC Auto Offset calibration.;

            if (Data[20] == 0)
            { Res = Res + "" + "/" + "When the raw CC and ADC data for calibration is not available."; }//When the raw CC and ADC data for calibration is not available.;
            else if (Data[20] == 1)
            { Res = Res + "" + "/" + "Active when either the MAC OutputCCADCCal() or OutputShortedCCADCCal() is sent and\r\nthe raw CC and ADC data for calibration is available."; }//Active when either the MAC OutputCCADCCal() or OutputShortedCCADCCal() is sent and\r\nthe raw CC and ADC data for calibration is available.;

            if (Data[21] == 0)
            { Res = Res + "" + "/" + "When the raw shorted CC data for calibration is not available."; }//When the raw shorted CC data for calibration is not available.;
            else if (Data[21] == 1)
            { Res = Res + "" + "/" + "Active when MAC OutputShortedCCADCCal() is sent and the raw shorted CC data for\r\ncalibration is available.\r\n"; }//Active when MAC OutputShortedCCADCCal() is sent and the raw shorted CC data for\r\ncalibration is available.\r\n

            if (Data[22] == 1)
            { Res = Res + "" + "/" + "400-kHz SMBus mode"; }//400-kHz SMBus mode;
            if (Data[23] == 1)
            { Res = Res + "" + "/" + "SLEEP mode triggered via command"; }//SLEEP mode triggered via command;
            if (Data[24] == 1)
            { Res = Res + "" + "/" + "Initialization after full reset"; }//Initialization after full reset;

            if (Data[25] == 0)
            { Res = Res + "" + "/" + "When the bus is high or communication is detected for the case of [IN_SYSTEM_SLEEP] = 1."; }//When the bus is high or communication is detected for the case of [IN_SYSTEM_SLEEP] = 1.;
            else if (Data[25] == 1)
            { Res = Res + "" + "/" + "Auto CC calibration starts"; }//Auto CC calibration starts;

            if (Data[26] == 1)
            { Res = Res + "" + "/" + "ADC measurement in SLEEP mode"; }//ADC measurement in SLEEP mode;
            if (Data[27] == 1)
            { Res = Res + "" + "/" + "CC measurement in SLEEP mode"; }//CC measurement in SLEEP mode;
            if (Data[28] == 1)
            { Res = Res + "" + "/" + "Cell balancing status"; }//Cell balancing status;
            if (Data[29] == 1)
            { Res = Res + "" + "/" + "System disconnec"; }//System disconnec
            if (Data[30] == 1)
            { Res = Res + "" + "/" + "Power saving shutdown"; }//Power saving shutdown;
            if (Data[31] == 1)
            { Res = Res + "" + "/" + ": IO-based shutdown"; }//: IO-based shutdown;

            if (Res == "")
            { Res = "0"; }

            return Res;
        }
    }

    /// <summary>
    /// Wraps the generic function interface so that each call builds a request struct, marshals it
    /// into unmanaged memory, runs it, and reads the same buffer back.
    /// </summary>
    public class PeldatixGenericFunctionEx : PeldatixGenericFunction
    {
        /// <summary>
        /// Identify is called once when the object is constructed, before any GenericFunction call.
        /// The API version and buffer size it reports are not kept.
        /// </summary>
        public PeldatixGenericFunctionEx()
        {
            byte APIVersion = 0;
            int intBufSize = 0;
            ((IImpAGFNEx)this).Identify(ref APIVersion, ref intBufSize);
        }

        /// <summary>
        /// Reads one register of battery 0 (AccessType 0). The result packs the status and the
        /// value into one int.
        /// </summary>
        public void AccessBatteryRegister_Read(byte RegisterNumber, ref int Res)
        {
            PeldatixGenericFunction.structFunction_11 codedData = new PeldatixGenericFunction.structFunction_11();
            codedData.structHeader = new Header();
            codedData.structHeader.int16MainFunction = 17;
            codedData.structHeader.int16SubFunction = 2;
            // The length field holds the marshaled size of the whole request, header included, and
            // not the managed size.
            codedData.structHeader.int16BufferLength = (short)Marshal.SizeOf<structFunction_11>(codedData);
            codedData.structAccessBatteryRegister.BatteryNumber = 0;
            codedData.structAccessBatteryRegister.AccessType = 0;
            codedData.structAccessBatteryRegister.RegisterNumber = RegisterNumber;
            uint BufSize = 0;
            // The request goes through unmanaged memory because GenericFunction takes a raw
            // pointer and writes its results into that same buffer.
            IntPtr ptrCodedData = Marshal.AllocHGlobal(Marshal.SizeOf<structFunction_11>(codedData));
            Marshal.StructureToPtr(codedData, ptrCodedData, true);
            ((IImpAGFNEx)this).GenericFunction(ptrCodedData, ref BufSize);
            // The struct must be read back before the memory is freed, because the answer fields
            // only exist in the unmanaged buffer.
            codedData = (structFunction_11)Marshal.PtrToStructure(ptrCodedData, typeof(structFunction_11));
            Marshal.FreeHGlobal(ptrCodedData);
            // The low byte holds the register data and the next byte holds the Result code. For
            // example, Data 0x5A with Result 0x01 gives 0x015A, which is 346.
            Res = (codedData.structAccessBatteryRegister.Data & 0xFF);
            Res += (ushort)((codedData.structAccessBatteryRegister.Result << 8) & 0xFF00);
        }

        /// <summary>
        /// Writes one data byte to a register of battery 0 (AccessType 1). The struct read back
        /// afterwards is not passed on to the caller.
        /// </summary>
        public void AccessBatteryRegister_Set(byte RegisterNumber, byte data)
        {
            PeldatixGenericFunction.structFunction_11 codedData = new PeldatixGenericFunction.structFunction_11();
            codedData.structHeader = new Header();
            codedData.structHeader.int16MainFunction = 17;
            codedData.structHeader.int16SubFunction = 2;
            codedData.structHeader.int16BufferLength = (short)Marshal.SizeOf<structFunction_11>(codedData);
            codedData.structAccessBatteryRegister.BatteryNumber = 0;
            codedData.structAccessBatteryRegister.AccessType = 1;
            codedData.structAccessBatteryRegister.RegisterNumber = RegisterNumber;
            codedData.structAccessBatteryRegister.Data = data;
            uint BufSize = 0;
            IntPtr ptrCodedData = Marshal.AllocHGlobal(Marshal.SizeOf<structFunction_11>(codedData));
            Marshal.StructureToPtr(codedData, ptrCodedData, true);
            ((IImpAGFNEx)this).GenericFunction(ptrCodedData, ref BufSize);
            codedData = (structFunction_11)Marshal.PtrToStructure(ptrCodedData, typeof(structFunction_11));
            Marshal.FreeHGlobal(ptrCodedData);
        }

        /// <summary>
        /// Block-reads a register of battery 0 (AccessType 2) and returns the byte count reported
        /// in Length. BlockData must already hold at least that many bytes; otherwise the copy
        /// throws.
        /// </summary>
        public byte AccessBatteryRegister_BlockRead(byte RegisterNumber, ref byte[] BlockData)
        {
            PeldatixGenericFunction.structFunction_11 codedData = new PeldatixGenericFunction.structFunction_11();
            codedData.structHeader = new Header();
            codedData.structHeader.int16MainFunction = 17;
            codedData.structHeader.int16SubFunction = 2;
            codedData.structHeader.int16BufferLength = (short)Marshal.SizeOf<structFunction_11>(codedData);
            codedData.structAccessBatteryRegister.BatteryNumber = 0;
            codedData.structAccessBatteryRegister.AccessType = 2;
            codedData.structAccessBatteryRegister.RegisterNumber = RegisterNumber;
            uint BufSize = 0;
            IntPtr ptrCodedData = Marshal.AllocHGlobal(Marshal.SizeOf<structFunction_11>(codedData));
            Marshal.StructureToPtr(codedData, ptrCodedData, true);
            ((IImpAGFNEx)this).GenericFunction(ptrCodedData, ref BufSize);
            codedData = (structFunction_11)Marshal.PtrToStructure(ptrCodedData, typeof(structFunction_11));
            Marshal.FreeHGlobal(ptrCodedData);

            // Flattens the public instance fields of Block into bytes, one byte per field.
            byte[] bytes = GetClassVariables(codedData.Block); // 提供的 object 結構轉換為byte[]            
            // Only the first Length bytes are copied. Any bytes of BlockData past that point keep
            // their old values.
            for (int i = 0; i < (codedData.structAccessBatteryRegister.Length); i++)
            {
                BlockData[i] = bytes[i];
            }
            return codedData.structAccessBatteryRegister.Length;
        }

        /// <summary>
        /// Sends controller command com with five data bytes. Only dat1 is passed by ref because
        /// the controller's reply is read back from that field alone.
        /// </summary>
        public void EC_Control_Function(byte com, ref byte dat1, byte dat2, byte dat3, byte dat4, byte dat5)
        {
            PeldatixGenericFunction.structFunction_30 codedData = new PeldatixGenericFunction.structFunction_30();
            codedData.structHeader = new Header();
            codedData.structHeader.int16MainFunction = 48;
            codedData.structHeader.int16SubFunction = 1;
            codedData.structHeader.int16BufferLength = (short)Marshal.SizeOf<structFunction_30>(codedData);
            codedData.structEcExtendedCommand.byteCMcmd = com;
            codedData.structEcExtendedCommand.byteCMDat1 = dat1;
            codedData.structEcExtendedCommand.byteCMDat2 = dat2;
            codedData.structEcExtendedCommand.byteCMDat3 = dat3;
            codedData.structEcExtendedCommand.byteCMDat4 = dat4;
            codedData.structEcExtendedCommand.byteCMDat5 = dat5;
            uint BufSize = 0;
            IntPtr ptrCodedData = Marshal.AllocHGlobal(Marshal.SizeOf<structFunction_30>(codedData));
            Marshal.StructureToPtr(codedData, ptrCodedData, true);

            ((IImpAGFNEx)this).GenericFunction(ptrCodedData, ref BufSize);
            codedData = (structFunction_30)Marshal.PtrToStructure(ptrCodedData, typeof(structFunction_30));
            Marshal.FreeHGlobal(ptrCodedData);
            // dat1 is overwritten with the reply, even when the controller leaves the field
            // unchanged.
            dat1 = codedData.structEcExtendedCommand.byteCMDat1;
        }

        /// <summary>
        /// Every public field must hold a boxed byte, because the (byte) unboxing cast throws
        /// InvalidCastException for any other type.
        /// </summary>
        private static byte[] GetClassVariables(object obj)
        {
            var fields = obj.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            using (var stream = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.BinaryWriter(stream))
                {
                    foreach (var field in fields)
                    {
                        object value = field.GetValue(obj);
                        writer.Write((byte)value);
                    }
                }
                // ToArray is called after the writer has been disposed. This works because
                // MemoryStream.ToArray still returns the data after the stream is closed.
                return stream.ToArray();
            }
        }

    }
}
