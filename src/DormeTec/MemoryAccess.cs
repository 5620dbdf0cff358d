/*
 * Runs SMBus transactions through an embedded controller's register mailbox and returns a data
 * word, four status bytes or a block of text. Each method takes one of two branches, chosen once
 * in the constructor. When the WMI library reports major version 2 or later, every register access
 * is a WmiAcpiLib2.ExecuteWmiMethod call: a ReadRAM, WriteRAM, ReadECRAM or WriteECRAM method plus
 * an offset byte. Otherwise the legacy branch selects page EC_Ram_Address on EC_HIGH, writes the
 * offset to EC_LOW, and then reads or writes EC_DATA through SetEC and GetEC. Every transaction
 * keeps the same order: offset 0 must read 0, the command bytes are written, a start code goes to
 * offset 0, offset 0 is polled or waited on, the code at offset 1 is checked, and only then are
 * the data bytes read. CheckBackDoor may switch the three legacy port fields from their newer
 * defaults to an older set.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using MSIWMIACPI2;
namespace DormeTec
{
    /// <summary>
    /// State shared by all methods is the path flag, the library object and the four legacy address
    /// strings. No method takes a lock. Each SMBus sequence is many separate register accesses that
    /// rely on running in order, with no other access to the same offsets in between.
    /// </summary>
    public class MemoryAccess
    {
        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string DllName);
        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string ProcName);
        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hModule);       
        private IntPtr hMod;
        
        /// <summary>
        /// The single library object behind every WMI branch. ExecuteWmiMethod returns true on
        /// success and assigns the output array through its out parameter. The 32-byte arrays
        /// allocated before each call therefore only give the variable a value for the case where a
        /// call throws or fails.
        /// </summary>
        private WmiAcpiLib2 _wmiAcpiLib;
        /// <summary>
        /// Set only in the constructor and only read afterwards. True sends every SMBus method down
        /// its WMI branch; false sends it down the register-by-register legacy branch.
        /// CheckBackDoor returns true at once when it is set, without probing any ports.
        /// </summary>
        public bool bMIOSupportWMI20;

        /// <summary>
        /// Legacy port addresses held as hex text. EC_HIGH receives the page, EC_LOW the offset
        /// within it, and EC_DATA carries the byte that is read or written. They start with the
        /// newer addresses, and CheckBackDoor may replace them with 4D, 4E and 4F.
        /// </summary>
        public String EC_HIGH = "034D";
        public String EC_LOW = "034E"; 
        public String EC_DATA = "034F";
        /// <summary>
        /// Page selected on EC_HIGH before every legacy register access. The offsets the SMBus
        /// methods write to EC_LOW, such as 0, 1, 2, 3, 24 and CF, all lie within this page.
        /// ReadECRam uses the same page while probing.
        /// </summary>
        public string EC_Ram_Address = "F4"; 

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool InitializeWinIoType();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate bool GetPortValType(uint PortAddr, uint* pPortVal, uint Size);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool SetPortValType(uint PortAddr, uint PortVal, uint Size);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool ShutdownWinIoType();

        /// <summary>
        /// The shared writer used by the catch blocks of the word and status methods. Those blocks
        /// log only the exception message, not the stack or the failing call.
        /// </summary>
        private readonly LogWriter LogToFile = LogWriter.GlobalInstance;

        /// <summary>
        /// Picks the access path once: a WmiMajorVersion of 2 or more turns on the WMI branches for
        /// the life of the instance. The log file path is the folder of the executing assembly plus
        /// log.txt, so the file lands next to the binary that holds this class, not in the working
        /// directory.
        /// </summary>
        public MemoryAccess()
        {
            _wmiAcpiLib = new WmiAcpiLib2();
            // The library's own log goes to a StreamWriter over Stream.Null, which discards
            // whatever is written to it. Only this class's catch blocks reach log.txt.
            _wmiAcpiLib.RedirectLogTo(new StreamWriter(Stream.Null));
            if (_wmiAcpiLib.WmiMajorVersion >= 2)
                bMIOSupportWMI20 = true;

            LogToFile.SetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\log.txt");
        }

        // EC-RAM read/write
        public string Read(String ECRAM)
        {
            // A read is three port steps in a fixed order: command 90 to port 6C, the EC RAM
            // address to port 68, then a read from port 68. There is a 14 ms sleep after each of
            // the first two steps, so every call costs at least 28 ms.
            String IO = "6C";
            String IO1 = "68";
            String Data = "90";

            SetEC(IO, Data);
            Thread.Sleep(14);
            SetEC(IO1, ECRAM); // send ioport 0x68 value "ECRAM"
            Thread.Sleep(14);
            // GetEC's text comes back as is, with no hex parsing or trimming here.
            return GetEC(IO1, " ");
        }

        public void Write(String ECRAM, String Data)
        {
            // A write uses the same port order with command 91, and then sends the data byte as a
            // third write to port 68. With two 51 ms sleeps, a write takes at least 102 ms.
            // Nothing is read back to confirm it.
            String IO = "6C";
            String IO1 = "68";
            String Data1 = "91";

            SetEC(IO, Data1);
            Thread.Sleep(51);
            SetEC(IO1, ECRAM); // send ioport 0x68 value "ECRAM"
            Thread.Sleep(51);
            SetEC(IO1, Data);
        }

        public String GetEC(String IO1, String Data)
        {
            return " ";
        }

        public void SetEC(String IO, String ECRAM)
        {
            
        }

        /// <summary>
        /// Reports whether EC access is available and chooses the legacy port set. The newer
        /// 034D/034E/034F set is probed first, and the older 4D/4E/4F set only if that probe fails.
        /// The set that answers is stored in the three fields for every later legacy call. If
        /// neither answers, the fields keep their earlier values and the result is false.
        /// </summary>
        public bool CheckBackDoor()
        {
            if(bMIOSupportWMI20)
            {
                return true;
            }
            if (ReadECRam("034D", "034E", "034F")) //new generation
            {
                EC_HIGH = "034D";
                EC_LOW = "034E";
                EC_DATA = "034F";
                return true;
            }
            else if (ReadECRam("4D", "4E", "4F")) //old generation
            {
                EC_HIGH = "4D";
                EC_LOW = "4E";
                EC_DATA = "4F";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Probes one candidate port set by reading four bytes at offsets A0 to A3 of page
        /// EC_Ram_Address. The parameters shadow the fields of the same names, so probing a set
        /// never changes the fields; CheckBackDoor copies the values only after a success.
        /// </summary>
        bool ReadECRam(String EC_HIGH, String EC_LOW, String EC_DATA)
        {
            String ECStatus;
            String ECRData = "";
            ECStatus = " ";
            int addr = 0xA0;
            int data_chunk = 00;
            String str = " ";
            for (data_chunk = 0; data_chunk < 4; data_chunk++)
            {
                // Offset for this chunk: 0xA0 plus 0 to 3 gives A0, A1, A2 and A3. ToString("x2")
                // yields two lower-case hex digits, for example 161 becomes "a1".
                addr = 0xA0 + (data_chunk);//write address to EC_OFFSET_INDEX
                str = addr.ToString("x2");
                SetEC(EC_HIGH, EC_Ram_Address);
                SetEC(EC_LOW, str);
                ECStatus = GetEC(EC_DATA, " ");
                ECRData += ECStatus;
            }
            // The four results are joined as text. Only an exact match with ffffffff, in either
            // case after ToLower, counts as absent; any other text, including a shorter one,
            // counts as present.
            if (ECRData.ToLower() == "ffffffff") return false;
            else return true;
        }

        /// <summary>
        /// Runs one SMBus read for the command byCommand, given as hex text of one byte such as
        /// "1A". It returns the word, 0 to 65535, on success. It returns 0 when offset 0 is nonzero
        /// before the start or stays nonzero after it, and -1 when the completion code is neither
        /// 128 nor 192 on four passes. The outer do-while is the retry loop.
        /// </summary>
        public int RunSMBusCommandAndGetData(String byCommand)
        {
            // Counts failed passes. Only the default case of the completion switch raises it, so i
            // takes 0, 1, 2 and 3, and the fourth failure returns -1.
            int i = 0;
            //Add retry
            do
            {
                int result;
                // Starts nonzero, so if every WMI read of the status fails or throws, the busy
                // check below sees a nonzero value and returns 0.
                result = 1;
                if (bMIOSupportWMI20)
                {
                    //SMBUS check status   	
                    Byte method = 0x0;
                    byte[] wmi_input = new byte[1];
                    byte[] wmi_output = new byte[32];

                    try
                    {

                        // Up to nine attempts, repeat 1 to 9. The first call that reports success
                        // ends the loop, and the register value is taken from byte 1 of its
                        // output, as in every read below.
                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToInt32(wmi_output[1]);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    // Offset 0 must read 0 before a new transaction starts. Any other value
                    // returns 0 at once, before anything is written.
                    if (result != 0) { return 0; }

                    //EC_OFFSET_COMMAND_ADDR 		0x02
                    Byte wmi_method = 2;
                    // Hex parse of the command, for example "1A" gives 26. Text that is not one
                    // hex byte throws here, outside the try blocks, so the exception reaches the
                    // caller.
                    Byte wmi_value = Convert.ToByte(byCommand, 16);
                    // Written with offset 2: 16 first, then the command byte. These are the same
                    // two values the legacy branch writes to offsets 2 and 3 one at a time.
                    byte[] wmi_input2 = { 0x16, wmi_value};
                    byte[] wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //Read SMBus_BlockWord
                    wmi_method = 0xA4;
                    // EC RAM byte A4 is read and decoded as one character of the system default
                    // encoding, then lower-cased. Only "e" and "i" change what is written to
                    // offset 5 next. This loop has no try block.
                    wmi_input = new byte[1];
                    String SMBus_BlockWord = "";
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            SMBus_BlockWord = Encoding.Default.GetString(wmi_output, 1, 1).ToLower();
                            break;
                        }
                    }

                    // If A4 was neither "e" nor "i", or could not be read, wmi_input is still the
                    // one-byte zero array made before the A4 read, so offset 5 receives a single
                    // 0.
                    wmi_method = 5;
                    if (SMBus_BlockWord == "e")
                    {
                        // For "e" the bytes 2, 2, 0 go to offset 5; for "i" the bytes are 2, 0, 0.
                        // Only the middle byte differs.
                        byte[] wmi_input3 = {
								0x02, 
								0x02, 
								0x00
							   };
                        wmi_input = wmi_input3;
                    }
                    else if (SMBus_BlockWord == "i")
                    {
                        byte[] wmi_input3 = {
								0x02, 
								0x00, 
								0x00
						    };
                        wmi_input = wmi_input3;
                    }
                    wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }


                    wmi_method = 0x0;
                    // Writing 9 to offset 0 starts the transaction. The legacy branch uses the
                    // same start value, and the slave variant writes 89 here instead.
                    byte[] wmi_input4 = { 0x09 };
                    wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input4, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //SMBUS check status   				
                    result = 1;
                    // Polls offset 0 until it reads 0. tries runs from 1 to 11, so there are up to
                    // eleven reads with no delay between them. A failed call or a caught exception
                    // leaves result unchanged, and the loop goes on.
                    int tries = 0;
                    do
                    {
                        tries++;
                        method = 0x0;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        try
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToInt32(wmi_output[1]);
                                if (result == 0) { break; }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }
                    } while (tries <= 10);

                    // Still nonzero after eleven polls means the transaction did not finish. The
                    // method returns 0, not -1, and does not use a retry pass.
                    if (result != 0) { return 0; }

                    // A 10 ms pause before the completion code at offset 1 is read.
                    Thread.Sleep(10);
                    //Read EC_OFFSET_DATA 		0x01
                    method = 0x1;
                    // Offset 1 holds the completion code. If all nine reads fail, result keeps the
                    // 0 left by the poll, and the switch treats that as a failed pass.
                    wmi_input = new byte[1];
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToInt32(wmi_output[1]);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    // Codes 128 and 192 both let the method go on to the data. Any other code is a
                    // failed pass. For the first three, continue jumps to the outer loop condition
                    // and the whole sequence restarts from the busy check.
                    switch (result)
                    {
                        case 128:
                            {
                                break;
                            }
                        case 192:
                            {

                                break;
                            }
                        default:
                            {
                                if(i >= 3)
                                {
                                    return -1;
                                }
                                else
                                {
                                    i++;
                                    continue;
                                }
                            }
                    }
    
                    // A further 10 ms pause between the accepted code and the data reads.
                    Thread.Sleep(10);

                    //Read data word
                    byte[] wordRes = new byte[32];
                    // Method 3 and then method 4 each return data after a leading byte. Their 16
                    // bytes from index 1 fill wordRes[0..15] and wordRes[16..31]. Both calls pass
                    // the one-byte wmi_input left over from the status read.
                    wmi_method = 0x3;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                            {
                                Array.Copy(wmi_output, 1, wordRes, 0, 16);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    wmi_method = 0x4;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                            {
                                Array.Copy(wmi_output, 1, wordRes, 16, 16);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }
                    // Only the first two bytes are used, read little-endian. For example, 34 12
                    // gives 0x1234, which is 4660.
                    return BitConverter.ToUInt16(wordRes, 0);
                }
                else
                {
                    // The legacy branch does the same steps register by register: select page
                    // EC_Ram_Address on EC_HIGH, write the offset to EC_LOW, then read or write
                    // EC_DATA. Each GetEC result is parsed as hex, so "00" gives 0 and "80" gives
                    // 128. Text that is not hex throws FormatException, which nothing here
                    // catches.
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    if (result != 0) { return 0; }

                    // Offset 2 gets 16 and offset 3 gets the command text unparsed. Offset 24 gets
                    // 2, and 9 at offset 0 starts the transaction. This is the same order as the
                    // WMI branch.
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "2");
                    SetEC(EC_DATA, "16");

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "3");
                    SetEC(EC_DATA, byCommand);

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "24");
                    SetEC(EC_DATA, "2");

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    SetEC(EC_DATA, "9");

                    result = 0;
                    // Unlike the WMI poll, each legacy poll waits 40 ms before reading. At most
                    // eleven polls means about 440 ms of waiting before 0 is returned.
                    int tries = 0;
                    do
                    {
                        Thread.Sleep(40);//Sleep 40ms

                        tries++;
                        SetEC(EC_HIGH, EC_Ram_Address);
                        SetEC(EC_LOW, "0");
                        result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    } while (result != 0 && tries <= 10);

                    if (result != 0) { return 0; }

                    //Check SMBus status
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "1");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    // This branch accepts only 128 and returns 0 for anything else, 192 included.
                    // It never advances i, so the outer loop body runs once on this path.
                    if (result != 128) { return 0; }

                    SetEC(EC_HIGH, EC_Ram_Address);
                    // Offsets 4 and 5 hold the low and high bytes. The read of offset 5 rewrites
                    // only EC_LOW and relies on the page selected just above.
                    SetEC(EC_LOW, "4");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    int low = result;

                    result = 0;

                    SetEC(EC_LOW, "5");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    // Joins the two bytes: low 0xCD and high 0xAB give 0xCD | 0xAB00 = 0xABCD,
                    // which is 43981.
                    return low | (result << 8);
                }
                
            } while (i <= 3);

            return -1;
        }

        /// <summary>
        /// Runs two SMBus transactions and returns four bytes read back afterwards. The first sends
        /// byCommand in data byte 4 with start code 8. The second sends the fixed command 23 with
        /// start code 0B. Bytes are then read from offsets 5, 4, 7 and 6 into slots 0 to 3. A lock
        /// bit is set before the first transaction and cleared after the reads, and every failure
        /// returns four zeros.
        /// </summary>
        public int[] RunSMBusCommandAndGetPFAndOperationStatus(string byCommand)
        {
            int i = 0;
            //Add retry
            do
            {
                //SMBUS check status
                int result;
                result = 1;
                if (bMIOSupportWMI20)
                {

                	//SMBUS check status   	
                    Byte method = 0x0;
                    byte[] wmi_input = new byte[1];
                    byte[] wmi_output = new byte[32];

                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToInt32(wmi_output[1]);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    // A busy controller returns four zeros before the lock bit is touched, so
                    // nothing needs undoing on this exit.
                    if (result != 0) { return new int[4]; }

                    //EC_OFFSET_COMMAND wi-lock ctrl
                    Byte wmi_method = 0xbf;
                    // Read-modify-write of EC byte BF: the current value is read, bit 1 (mask
                    // 0x02) is OR-ed in, and the result is written back, so 0x01 becomes 0x03.
                    // temp keeps the value so BF can later be written with only that bit cleared.
                    // If all nine reads fail, temp stays 0 and 0x02 is what gets written.
                    wmi_input = new byte[1];
                    int temp = 0x00;
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            temp = Convert.ToInt32(wmi_output[1]);
                            break;
                        }
                    }

                    wmi_method = 0xbf;
                    wmi_input = new byte[1];
                    temp |= 0x02;//wi-lock on
                    wmi_input[0] = Convert.ToByte(temp);
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    // A 100 ms pause after setting the lock bit, before any command bytes are
                    // written.
                    Thread.Sleep(100);
               
                    //EC_OFFSET_COMMAND 			0x02; 
                    wmi_method = 2;
                    // The command is parsed here but written later, as EC data byte 4. Offset 2
                    // receives 16 and 0 in this step. A string that is not one hex byte throws
                    // outside any try block.
                    Byte wmi_value = Convert.ToByte(byCommand, 16);
                    byte[] wmi_input2 = {
								0x16, 
								0x00
							};
                    byte[] wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //EC_OFFSET_DATA_0			0x04
                    wmi_method = 0x04;
                    // EC bytes 4 to 7 form the data area: 4 gets the command byte and 5, 6 and 7
                    // get 0. Each byte has its own WriteECRAM call with nine attempts.
                    wmi_input = new byte[1];
                    wmi_input[0] = wmi_value;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //EC_OFFSET_DATA_1			0x05
                    wmi_method = 5;
                    wmi_input = new byte[1];
                    wmi_input[0] = 0;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //EC_OFFSET_DATA_2			0x06
                    wmi_method = 0x06;
                    wmi_input = new byte[1];
                    wmi_input[0] = 0;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //EC_OFFSET_DATA_3			0x07
                    wmi_method = 0x07;
                    wmi_input = new byte[1];
                    wmi_input[0] = 0;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //EC_OFFSET_DATA_EXTEND_LEN	0x05
                    wmi_method = 0x05;
                    // The bytes 2, 2, 0 go to RAM offset 5 without any condition. Unlike the word
                    // read, this method never looks at EC byte A4.
                    wmi_input2 = new byte[] {
									0x02, 
									0x02, 
									0x00
								};
                    wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    //EC_OFFSET_COMMAND 			0x00
                    wmi_method = 0x0;
                    // Start code 8 at offset 0, followed by a fixed 100 ms wait in place of
                    // polling offset 0 until it clears.
                    wmi_input = new byte[] {
									0x08
								};
                    wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }

                    Thread.Sleep(100);

                    //Read EC_OFFSET_DATA 		0x01
                    wmi_method = 0x1;
                    wmi_input = new byte[1];
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToInt32(wmi_output[1]);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile.WriteLine(ex.Message);
                    }
                        // Same accept rule: 128 or 192 goes on. This continue belongs to the outer
                        // loop, so a retry repeats everything from the busy check, including the
                        // OR into BF. The OR leaves the byte unchanged because bit 1 is already
                        // set.
                        switch (result)
                    {
                        case 128:
                            {
                                break;
                            }
                        case 192:
                            {

                                break; 	
                            }
                        default:
                            {
                                if(i >= 3)
                                {
                                    // The lock bit set above is cleared before giving up.
                                    _wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, 0xbf, new byte[] { Convert.ToByte(temp & 0xFD) }, out wmi_output);
                                    return new int[4];
                                }
                                else
                                {
                                    i++;
                                    continue;
                                }
                            }
                    }

                    // Second transaction. A continue inside this inner loop goes to its own
                    // condition, so a failed code here repeats only the second transaction. i is
                    // shared with the outer loop, which caps the failed passes across both
                    // transactions at four.
                    do
                    {
                        //EC_OFFSET_COMMAND 			0x02
                        wmi_method = 2;
                        // Offset 2 gets 16 and the fixed command 23. Data bytes 4 to 7 are
                        // cleared, and offset 5 gets 4, 2, 0 before start code 0B.
                        wmi_input2 = new byte[] {
									0x16, 
									0x23
								};
                        wmi_output2 = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }

                        //EC_OFFSET_DATA_0			0x04
                        wmi_method = 0x04;
                        wmi_input = new byte[1];
                        wmi_input[0] = 0;
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }

                        //EC_OFFSET_DATA_1			0x05
                        wmi_method = 0x05;
                        wmi_input = new byte[1];
                        wmi_input[0] = 0;
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }

                        //EC_OFFSET_DATA_2			0x06
                        wmi_method = 0x06;
                        wmi_input = new byte[1];
                        wmi_input[0] = 0;
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }

                        //EC_OFFSET_DATA_3			0x07
                        wmi_method = 0x07;
                        wmi_input = new byte[1];
                        wmi_input[0] = 0;
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }

                        //EC_OFFSET_DATA_EXTEND_LEN	0x05
                        wmi_method = 0x05;
                        wmi_input2 = new byte[] {
									0x04, 
									0x02, 
									0x00
								};
                        wmi_output2 = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }

                        // 10 ms between writing offset 5 and the start code, then a fixed 100 ms
                        // after the start before the completion code is read.
                        Thread.Sleep(10);

                        //EC_OFFSET_COMMAND 			0x00
                        wmi_method = 0x0;
                        wmi_input = new byte[] {
									0x0B
								};
                        wmi_output2 = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input, out wmi_output2))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }

                        Thread.Sleep(100);

                        //Read EC_OFFSET_DATA 		0x01
                        wmi_method = 0x1;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                                {
                                    result = Convert.ToInt32(wmi_output[1]);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }
                        // Same check as after the first transaction. On the fourth failure BF is
                        // written with bit 1 cleared, using the temp value from the start of the
                        // method, and zeros are returned.
                        switch (result)
                        {
                            case 128:
                                {
                                    break;
                                }
                            case 192:
                                {

                                    break;
                                }
                            default:
                                {
                                    if (i >= 3)
                                    {
                                        _wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, 0xbf, new byte[] { Convert.ToByte(temp & 0xFD) }, out wmi_output);
                                        return new int[4];
                                    }
                                    else
                                    {
                                        i++;
                                        continue;
                                    }
                                }
                        }

                        Thread.Sleep(10);

                        //read back
                        wmi_method = 0x05;
                        // Each read-back is accepted only when output byte 0 is 1 as well as the
                        // call succeeding. If all nine attempts fail, the slot takes whatever
                        // result already held: the completion code for the first read, or the
                        // previous byte for the later ones.
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output) && wmi_output[0] == 1)
                                {
                                    result = Convert.ToInt32(wmi_output[1]);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }
                        int val5 = result;

                        wmi_method = 0x04;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output) && wmi_output[0] == 1)
                                {
                                    result = Convert.ToInt32(wmi_output[1]);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }
                        int val4 = result;

                        wmi_method = 0x07;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output) && wmi_output[0] == 1)
                                {
                                    result = Convert.ToInt32(wmi_output[1]);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }
                        int val7 = result;

                        wmi_method = 0x06;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output) && wmi_output[0] == 1)
                                {
                                    result = Convert.ToInt32(wmi_output[1]);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }
                        int val6 = result;
                        // Slots hold offsets 5, 4, 7 and 6 in that order. If byte 4 is 0x12, byte
                        // 5 is 0x34, byte 6 is 0x56 and byte 7 is 0x78, the array is {0x34, 0x12,
                        // 0x78, 0x56}.
                        int[] status = new Int32[4] { val5, val4, val7, val6 };

                        //EC_OFFSET_COMMAND wi-lock ctrl
                        wmi_method = 0xbf;
                        wmi_input = new byte[1];
                        // BF is read again here, not taken from the earlier temp, and then bit 1
                        // is cleared with 0xFD, so 0x03 becomes 0x01. If that read fails nine
                        // times, temp stays 0 and 0 is written. The status array is returned
                        // whether or not the write succeeded.
                        temp = 0x00;
                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output))
                            {
                                temp = Convert.ToInt32(wmi_output[1]);
                                break;
                            }
                        }

                        wmi_method = 0xbf;
                        wmi_input = new byte[1];
                        temp &= 0xFD;//wi-lock off
                        wmi_input[0] = Convert.ToByte(temp);
                        wmi_output = new byte[32];
                        try
                        {

                            for (int repeat = 1; repeat < 10; repeat++)
                            {
                                if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteECRAM, wmi_method, wmi_input, out wmi_output))
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile.WriteLine(ex.Message);
                        }
                        return status;

                    } while (i <= 3);
                    return new int[4];
                }
                else//Nb10
                {
                    //SMBUS check status                
                    SetEC(EC_HIGH, EC_Ram_Address);
                    // The legacy branch first checks that offset 0 reads 0. A busy controller
                    // returns four zeros before CF is written.
                    SetEC(EC_LOW, "0");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    if (result != 0) { return new int[4]; }

                    //write ioport 0x6c index 0xCF value 0x10
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "CF");
                    // The legacy path uses offset CF with value 10 as its lock. It is reset to 0
                    // at the end, and when a status check below gives up.
                    SetEC(EC_DATA, "10");
                    // A 100 ms pause after setting the lock value, matching the WMI branch.
                    Thread.Sleep(100);

                    //write ioport 0x68 index 2 value 0x16
                    SetEC(EC_HIGH, EC_Ram_Address);
                    // First transaction in register form: offset 2 gets 16, offset 3 gets 0,
                    // offset 4 gets byCommand as text, offsets 5 to 7 get 0 and offset 24 gets 2.
                    // After a 10 ms pause, start code 8 is written to offset 0.
                    SetEC(EC_LOW, "2");
                    SetEC(EC_DATA, "16");

                    //write ioport 0x68 index 3 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "3");
                    SetEC(EC_DATA, "0");

                    //write ioport 0x68 index 4 value byCommand
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "4");
                    SetEC(EC_DATA, byCommand);

                    //write ioport 0x68 index 5 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "5");
                    SetEC(EC_DATA, "0");

                    //write ioport 0x68 index 6 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "6");
                    SetEC(EC_DATA, "0");

                    //write ioport 0x68 index 7 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "7");
                    SetEC(EC_DATA, "0");
                    //write ioport 0x68 index 24 value 2
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "24");
                    SetEC(EC_DATA, "2");

                    Thread.Sleep(10);//write ioport 0x68 index 0 value 0x08(Sbyte read block)
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    SetEC(EC_DATA, "8");

                    // A fixed 100 ms wait; this branch never polls offset 0 for completion.
                    Thread.Sleep(100);
                    //Check SMBus status
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "1");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    // Only 128 lets the legacy sequence go on. Any other status resets CF and
                    // returns four zeros.
                    if (result != 128)
                    {
                        SetEC(EC_HIGH, EC_Ram_Address);
                        SetEC(EC_LOW, "CF");
                        SetEC(EC_DATA, "0");
                        return new int[4];
                    }

                    //write ioport 0x68 index 2 value 0x16
                    SetEC(EC_HIGH, EC_Ram_Address);
                    // Second transaction: offset 2 gets 16, offset 3 gets 23, offsets 4 to 7 are
                    // cleared and offset 24 gets 4. After 10 ms, start code 0B goes to offset 0.
                    SetEC(EC_LOW, "2");
                    SetEC(EC_DATA, "16");

                    //write ioport 0x68 index 3 value 0x23
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "3");
                    SetEC(EC_DATA, "23");

                    //write ioport 0x68 index 4 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "4");
                    SetEC(EC_DATA, "0");

                    //write ioport 0x68 index 5 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "5");
                    SetEC(EC_DATA, "0");

                    //write ioport 0x68 index 6 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "6");
                    SetEC(EC_DATA, "0");

                    //write ioport 0x68 index 7 value 0
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "7");
                    SetEC(EC_DATA, "0");

                    //write ioport 0x68 index 24 value 4
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "24");
                    SetEC(EC_DATA, "4");

                    Thread.Sleep(10);
                    //write ioport 0x68 index 0 value 0x0B
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    SetEC(EC_DATA, "0B");
                    Thread.Sleep(100);

                    //Check SMBus status  
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "1");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    // Same rule as after the first transaction. This branch has no retry pass and
                    // never changes i, so its outer loop body runs once.
                    if (result != 128)
                    {
                        SetEC(EC_HIGH, EC_Ram_Address);
                        SetEC(EC_LOW, "CF");
                        SetEC(EC_DATA, "0");
                        return new int[4];
                    }
                    Thread.Sleep(10);
                }

                //read back nb0
                SetEC(EC_HIGH, EC_Ram_Address);
                // Only the legacy branch gets here, because the WMI branch returns from inside its
                // own block on every outcome. Offsets are read in the order 5, 4, 7, 6, the same
                // slot order as the WMI branch.
                SetEC(EC_LOW, "5");
                result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                int int0 = result;
                SetEC(EC_HIGH, EC_Ram_Address);
                SetEC(EC_LOW, "4");
                result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                int int1 = result;
                SetEC(EC_HIGH, EC_Ram_Address);
                SetEC(EC_LOW, "7");
                result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                int int2 = result;
                SetEC(EC_HIGH, EC_Ram_Address);
                SetEC(EC_LOW, "6");
                result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                int int3 = result;
                int[] array = new Int32[4] { int0, int1, int2, int3 };

                SetEC(EC_HIGH, EC_Ram_Address);
                // CF goes back to 0 after the reads, and the array is returned without further
                // checks.
                SetEC(EC_LOW, "CF");
                SetEC(EC_DATA, "0");
                return array;

            } while (i <= 3);
            return new int[4];
        }

        /// <summary>
        /// Same sequence as RunSMBusCommandAndGetData, except the transfer is started with 89
        /// instead of 9. It has the same return conventions: 0 if the bus is not idle, -1 after
        /// four failed passes. This WMI path has no try blocks, so library exceptions reach the
        /// caller.
        /// </summary>
        public int RunSMBusCommandAndGetSlaveData(String byCommand)
        { 
            
            int i = 0;
            //Add retry
            do
            {
                int result;
                result = 1;
                if (bMIOSupportWMI20)
                {
                    //SMBUS check status   	
                    Byte method = 0x0;
                    byte[] wmi_input = new byte[1];
                    byte[] wmi_output = new byte[32];

                    // Busy check as in the word read. A nonzero status returns 0 before anything
                    // is written.
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                        {
                            result = Convert.ToInt32(wmi_output[1]);
                            break;
                        }
                    }
                    if (result != 0) { return 0; }

                    //EC_OFFSET_COMMAND 		0x02
                    Byte wmi_method = 2;
                    // The same input rule as the word read applies: byCommand must be one byte of
                    // hex text, such as "0D" for 13, or the parse throws.
                    Byte wmi_value = Convert.ToByte(byCommand, 16);
                    byte[] wmi_input2 = { 0x16, wmi_value };
                    byte[] wmi_output2 = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        // Offset 2 gets 16 and then the command byte, as in the word read.
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                            break;
                    }

                    //Read SMBus_BlockWord
                    wmi_method = 0xA4;
                    wmi_input = new byte[1];
                    String SMBus_BlockWord = "";
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            SMBus_BlockWord = Encoding.Default.GetString(wmi_output, 1, 1).ToLower();
                            break;
                        }
                    }

                    // Same A4 choice as the word read: "e" gives 2, 2, 0, "i" gives 2, 0, 0, and
                    // anything else leaves the single zero byte.
                    wmi_method = 5;
                    if (SMBus_BlockWord == "e")
                    {
                        byte[] wmi_input3 = {
								0x02, 
								0x02, 
								0x00
							   };
                        wmi_input = wmi_input3;
                    }
                    else if (SMBus_BlockWord == "i")
                    {
                        byte[] wmi_input3 = {
								0x02, 
								0x00, 
								0x00
						    };
                        wmi_input = wmi_input3;
                    }
                    wmi_output2 = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input, out wmi_output2))
                            break;
                    }

                    //Slave mode 0x89
                    wmi_method = 0x0;
                    // Start code 89 at offset 0. Apart from the missing try blocks, this value is
                    // the only difference in the register writes from the word read.
                    byte[] wmi_input4 = { 0x89 };
                    wmi_output2 = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input4, out wmi_output2))
                            break;
                    }

                    //SMBUS check status   				
                    result = 1;
                    int tries = 0;
                    // Up to eleven status polls with no pause between them. A failed call still
                    // counts as a try.
                    do
                    {
                        tries++;
                        method = 0x0;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                        {
                            result = Convert.ToInt32(wmi_output[1]);
                            if (result == 0) { break; }
                        }
                    } while (tries <= 10);

                    if (result != 0) { return 0; }

                    Thread.Sleep(10);
                    //Read EC_OFFSET_DATA 		
                    method = 0x1;
                    wmi_input = new byte[1];
                    wmi_output = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                        {
                            result = Convert.ToInt32(wmi_output[1]);
                            break;
                        }
                    }
                    // 128 or 192 goes on to the data read. Any other code restarts the pass from
                    // the busy check until the fourth failure returns -1.
                    switch (result)
                    {
                        case 128:
                            {
                                break;
                            }
                        case 192:
                            {

                                break;
                            }
                        default:
                            {
                                if (i >= 3)
                                {
                                    return -1;
                                }
                                else
                                {
                                    i++;
                                    continue;
                                }
                            }
                    }
                    Thread.Sleep(10);

                    //Read data word
                    byte[] wordRes = new byte[32];
                    // Two 16-byte halves fill wordRes, as in the word read, but only bytes 0 and 1
                    // reach the result.
                    wmi_method = 0x3;
                    wmi_output = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            Array.Copy(wmi_output, 1, wordRes, 0, 16);
                            break;
                        }
                    }

                    wmi_method = 0x4;
                    wmi_output = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            Array.Copy(wmi_output, 1, wordRes, 16, 16);
                            break;
                        }
                    }
                    // Little-endian: the first two bytes of the stitched buffer make the result.
                    return BitConverter.ToUInt16(wordRes, 0);
                }
                else
                {
                    // Mirrors the legacy word read except for start code 89. It returns 0 for a
                    // busy bus, a poll timeout or any code other than 128.
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    if (result != 0) { return 0; }

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "2");
                    SetEC(EC_DATA, "16");

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "3");
                    SetEC(EC_DATA, byCommand);

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "24");
                    SetEC(EC_DATA, "2");

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    SetEC(EC_DATA, "89");

                    result = 0;
                    int tries = 0;
                    do
                    {
                        // Each poll waits 40 ms first, so eleven polls cap the wait at about 440
                        // ms.
                        Thread.Sleep(40);//Sleep 40ms

                        tries++;
                        SetEC(EC_HIGH, EC_Ram_Address);
                        SetEC(EC_LOW, "0");
                        result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    } while (result != 0 && tries <= 10);

                    if (result != 0) { return 0; }

                    //Check SMBus status
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "1");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    if (result != 128) { return 0; }

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "4");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    int low = result;

                    result = 0;

                    // Only EC_LOW is rewritten, so the page selected before the offset 4 read
                    // stays in effect. For example, low 0x00 and high 0x01 give 0x0100, which is
                    // 256.
                    SetEC(EC_LOW, "5");
                    result = int.Parse(GetEC(EC_DATA, " "), System.Globalization.NumberStyles.HexNumber);
                    return low | (result << 8);
                }

            } while (i <= 3);
            return -1;
        }

        /// <summary>
        /// Block read that returns text, such as manufacturer strings. On the WMI path the text is
        /// the 32 bytes from two 16-byte reads, decoded with the system default code page. On the
        /// legacy path it is byteCount bytes read from offset 4 onward. The method returns "0" if
        /// the bus is busy, and "SMBUS error" after four passes with an unaccepted status.
        /// </summary>
        public string RunSMBusCommandAndGetData(String byCommand, int byteCount)
        {
            int i = 0;
            //Add retry
            do
            {
                // uint here rather than int; the codes mean the same: 0 idle, and 128 or 192
                // accepted on the WMI branch.
                uint result = 1;
                string ecData = "";
                if (bMIOSupportWMI20)
                {

                    //SMBUS check status   	
                    Byte method = 0x0;
                    byte[] wmi_input = new byte[1];
                    byte[] wmi_output = new byte[32];

                    // In this method, exceptions from the library are caught and dropped without
                    // logging, and the loop or step simply moves on.
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToUInt32(wmi_output[1]);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // A busy controller gives the text "0" before anything is written.
                    if (result != 0) { return "0"; }

                    //EC_OFFSET_COMMAND 		0x02
                    Byte wmi_method = 2;
                    // Parse rule as in the word read: one byte of hex text, or an exception that
                    // reaches the caller.
                    Byte wmi_value = Convert.ToByte(byCommand, 16);
                    byte[] wmi_input2 = { 0x16, wmi_value };
                    byte[] wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    //Read SMBus_BlockWord
                    wmi_method = 0xA4;
                    wmi_input = new byte[1];
                    String SMBus_BlockWord = "";
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            SMBus_BlockWord = Encoding.Default.GetString(wmi_output, 1, 1).ToLower();
                            break;
                        }
                    }

                    wmi_method = 5;
                    // Same A4 choice: "e" writes 2, 2, 0 to offset 5, "i" writes 2, 0, 0, anything
                    // else a single zero byte.
                    if (SMBus_BlockWord == "e")
                    {
                        byte[] wmi_input3 = {
								0x02, 
								0x02, 
								0x00
							   };
                        wmi_input = wmi_input3;
                    }
                    else if (SMBus_BlockWord == "i")
                    {
                        byte[] wmi_input3 = {
								0x02, 
								0x00, 
								0x00
						    };
                        wmi_input = wmi_input3;
                    }
                    wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }


                    wmi_method = 0x0;
                    // Start code 0b, the value the legacy branch writes as "0b". The word read
                    // uses 9 here.
                    byte[] wmi_input4 = { 0x0b };
                    wmi_output2 = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input4, out wmi_output2))
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    //SMBUS check status   				
                    result = 1;
                    int tries = 0;
                    // Up to eleven polls of offset 0 with no pause between them; "0" is returned
                    // if it never reads 0.
                    do
                    {
                        tries++;
                        method = 0x0;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        try
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToUInt32(wmi_output[1]);
                                if (result == 0) { break; }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    } while (tries <= 10);

                    if (result != 0) { return "0"; }

                    Thread.Sleep(10);
                    //Read EC_OFFSET_DATA 		0x01
                    method = 0x1;
                    wmi_input = new byte[1];
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                            {
                                result = Convert.ToUInt32(wmi_output[1]);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // 128 or 192 goes on. Other codes retry the whole pass, and the fourth failure
                    // returns "SMBUS error".
                    switch (result)
                    {
                        case 128:
                            {
                                break;
                            }
                        case 192:
                            {

                                break;
                            }
                        default:
                            {
                                if (i >= 3)
                                {
                                    return "SMBUS error";
                                }
                                else
                                {
                                    i++;
                                    continue;
                                }
                            }
                    }

                    Thread.Sleep(10);

                    //Read data word
                    byte[] wordRes = new byte[32];
                    // All 32 bytes of the two halves become text here, and byteCount plays no part
                    // on this branch. Both reads pass the one-byte array from the status read.
                    wmi_method = 0x3;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                            {
                                Array.Copy(wmi_output, 1, wordRes, 0, 16);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    wmi_method = 0x4;
                    wmi_output = new byte[32];
                    try
                    {

                        for (int repeat = 1; repeat < 10; repeat++)
                        {
                            if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                            {
                                Array.Copy(wmi_output, 1, wordRes, 16, 16);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Decodes all 32 bytes with the system default encoding, then Trim removes
                    // white space at both ends.
                    String buff = Encoding.Default.GetString(wordRes);
                    buff = buff.Trim();

                    return buff;
                }
                else
                {
                    // The legacy branch parses each GetEC result with uint.Parse. "0" means offset
                    // 0 was not idle before the start.
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    ecData = GetEC(EC_DATA, " ");
                    result = uint.Parse(ecData, System.Globalization.NumberStyles.HexNumber);
                    if (result != 0) { return "0"; }

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "2");
                    SetEC(EC_DATA, "16");

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "3");
                    // Offset 3 receives the command text exactly as the caller passed it, without
                    // the hex parse the WMI branch does.
                    SetEC(EC_DATA, byCommand);

                    //write ioport 0x68 index 24 value 2
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "24");
                    SetEC(EC_DATA, "2");

                    //write ioport 0x68 index 0 value 0x0B
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    // Start code 0b, the value the WMI branch writes as 0x0b.
                    SetEC(EC_DATA, "0b");

                    result = 0;
                    int tries = 0;
                    // Each poll waits 40 ms before reading offset 0. After eleven polls, which is
                    // about 440 ms, a nonzero value gives "0".
                    do
                    {
                        Thread.Sleep(40);//Sleep 40ms
                        tries++;
                        SetEC(EC_HIGH, EC_Ram_Address);
                        SetEC(EC_LOW, "0");
                        ecData = GetEC(EC_DATA, " ");
                        result = uint.Parse(ecData, System.Globalization.NumberStyles.HexNumber);
                    } while (result != 0 && tries <= 10);

                    if (result != 0) { return "0"; }

                    //Check SMBus status
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "1");
                    ecData = GetEC(EC_DATA, " ");
                    result = uint.Parse(ecData, System.Globalization.NumberStyles.HexNumber);
                    // Only 128 is accepted on this branch. 192 returns "0", the same as a busy
                    // bus.
                    if (result != 128) { return "0"; }
                    ecData = "";

                    // The page is selected once before the loop; inside it only EC_LOW changes for
                    // each byte.
                    SetEC(EC_HIGH, EC_Ram_Address);

                    // Reads byteCount bytes starting at offset 4. If byteCount is 0 or less, nothing is
                    // read and an empty string is returned.
                    for (int i2 = 1; i2 <= byteCount; i2++)
                    {
                        // Offsets below 10 are written as one decimal digit, which equals the hex
                        // digit. From 10 on, X2 gives two hex digits. For byteCount 8 the offsets
                        // are 4 to 9, then "0A" and "0B".
                        if (i2 + 3 >= 10)
                        {
                            SetEC(EC_LOW, (i2 + 3).ToString("X2"));
                        }
                        else
                        {
                            SetEC(EC_LOW, Convert.ToString(i2 + 3));
                        }
                        // GetEC results are joined as text. The loop below expects exactly two hex
                        // digits per byte.
                        ecData = ecData + GetEC(EC_DATA, " ");
                    }

                    StringBuilder text = new StringBuilder();
                    // Each pair of hex digits becomes one character: "4142" gives 0x41 and 0x42,
                    // that is "AB". The loop stops at Length - 2, so a trailing single digit is
                    // dropped and an empty string gives empty text.
                    for (int i2 = 0; i2 <= ecData.Length - 2; i2 += 2)
                    {
                        text.Append(Convert.ToChar(int.Parse(ecData.Substring(i2, 2), System.Globalization.NumberStyles.HexNumber)));
                    }
                    return text.ToString();
                }

            } while (i <= 3);
            return "SMBUS error";
        }

        /// <summary>
        /// Text read like the block overload above, but the transaction starts with 8b instead of
        /// 0b, and none of its WMI calls are in try blocks. It returns "0" for a busy bus or a poll
        /// timeout, and on the legacy branch for any code other than 128. On the WMI branch it
        /// returns "SMBUS error" after the fourth failed pass.
        /// </summary>
        public string RunSMBusCommandAndGetSlaveData(string byCommand, int byteCount)
        {

            int i = 0;
            //Add retry
            do
            {
                uint result = 1;
                string ecData = "";
                if (bMIOSupportWMI20)
                {
                    //SMBUS check status   	
                    Byte method = 0x0;
                    byte[] wmi_input = new byte[1];
                    byte[] wmi_output = new byte[32];

                    // Busy check: a nonzero offset 0 returns "0" before anything is written.
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                        {
                            result = Convert.ToUInt32(wmi_output[1]);
                            break;
                        }
                    }

                    if (result != 0) { return "0"; }
                    
                    //EC_OFFSET_COMMAND 		0x02
                    Byte wmi_method = 2;
                    // byCommand must be hex text of one byte. Otherwise Convert.ToByte throws, and
                    // nothing here catches it.
                    Byte wmi_value = Convert.ToByte(byCommand, 16);
                    byte[] wmi_input2 = { 0x16, wmi_value };
                    byte[] wmi_output2 = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input2, out wmi_output2))
                            break;
                    }


                    //Read SMBus_BlockWord
                    wmi_method = 0xA4;
                    wmi_input = new byte[1];
                    String SMBus_BlockWord = "";
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadECRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            SMBus_BlockWord = Encoding.Default.GetString(wmi_output, 1, 1).ToLower();
                            break;
                        }
                    }

                    // Same A4 choice as the other WMI reads: "e" gives 2, 2, 0, "i" gives 2, 0, 0,
                    // and anything else a single zero byte.
                    wmi_method = 5;
                    if (SMBus_BlockWord == "e")
                    {
                        byte[] wmi_input3 = {
								0x02, 
								0x02, 
								0x00
							   };
                        wmi_input = wmi_input3;
                    }
                    else if (SMBus_BlockWord == "i")
                    {
                        byte[] wmi_input3 = {
								0x02, 
								0x00, 
								0x00
						    };
                        wmi_input = wmi_input3;
                    }
                    wmi_output2 = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input, out wmi_output2))
                            break;
                    }

                    //Start Slave Mode 0x8b
                    wmi_method = 0x0;
                    // 0x8b is 0x0b with bit 0x80 set, just as the slave word read's 0x89 is the
                    // word read's 9 with the same bit.
                    byte[] wmi_input4 = { 0x8b };
                    wmi_output2 = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_WriteRAM, wmi_method, wmi_input4, out wmi_output2))
                            break;
                    }

                    //SMBUS check status   				
                    result = 1;
                    int tries = 0;
                    // Up to eleven unpaced polls of offset 0. A failed call counts as a try, and
                    // "0" comes back if the value never reads 0.
                    do
                    {
                        tries++;
                        method = 0x0;
                        wmi_input = new byte[1];
                        wmi_output = new byte[32];
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                        {
                            result = Convert.ToUInt32(wmi_output[1]);
                            if (result == 0) { break; }
                        }
                    } while (tries <= 10);

                    if (result != 0) { return "0"; }

                    Thread.Sleep(10);
                    //Read EC_OFFSET_DATA 		0x01
                    method = 0x1;
                    wmi_input = new byte[1];
                    wmi_output = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, method, wmi_input, out wmi_output))
                        {
                            result = Convert.ToUInt32(wmi_output[1]);
                            break;
                        }
                    }
                    // 128 or 192 goes on to the data. Any other code restarts the pass until the
                    // fourth failure returns "SMBUS error".
                    switch (result)
                    {
                        case 128:
                            {
                                break;
                            }
                        case 192:
                            {

                                break;
                            }
                        default:
                            {
                                if (i >= 3)
                                {
                                    return "SMBUS error";
                                }
                                else
                                {
                                    i++;
                                    continue;
                                }
                            }
                    }

                    Thread.Sleep(10);
                    //Read data word
                    byte[] wordRes = new byte[32];
                    // Both halves are read with the one-byte array from the status read, and all
                    // 32 bytes become text whatever byteCount says.
                    wmi_method = 0x3;
                    wmi_output = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            Array.Copy(wmi_output, 1, wordRes, 0, 16);
                            break;
                        }
                    }
                    wmi_method = 0x4;
                    wmi_output = new byte[32];
                    for (int repeat = 1; repeat < 10; repeat++)
                    {
                        if (_wmiAcpiLib.ExecuteWmiMethod(WmiAcpiLib2.Methods.MIO_ReadRAM, wmi_method, wmi_input, out wmi_output))
                        {
                            Array.Copy(wmi_output, 1, wordRes, 16, 16);
                            break;
                        }
                    }
                    // Default-encoding decode of the 32 bytes, then Trim removes white space at
                    // both ends.
                    String buff = Encoding.Default.GetString(wordRes);
                    buff = buff.Trim();

                    return buff;
                }
                else
                {
                    // Legacy busy check with uint.Parse; a nonzero value returns "0".
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    ecData = GetEC(EC_DATA, " ");
                    result = uint.Parse(ecData, System.Globalization.NumberStyles.HexNumber);
                    if (result != 0) { return "0"; }

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "2");
                    SetEC(EC_DATA, "16");

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "3");
                    SetEC(EC_DATA, byCommand);

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "24");
                    SetEC(EC_DATA, "2");

                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "0");
                    // Start code "8b" replaces the "0b" of the non-slave text read; every other
                    // register write is the same.
                    SetEC(EC_DATA, "8b");

                    result = 0;
                    int tries = 0;
                    do
                    {
                        // 40 ms before each poll, up to eleven polls.
                        Thread.Sleep(40);//Sleep 40ms
                        tries++;
                        SetEC(EC_HIGH, EC_Ram_Address);
                        SetEC(EC_LOW, "0");
                        ecData = GetEC(EC_DATA, " ");
                        result = uint.Parse(ecData, System.Globalization.NumberStyles.HexNumber);
                    } while (result != 0 && tries <= 10);

                    if (result != 0) { return "0"; }

                    //Check SMBus status
                    SetEC(EC_HIGH, EC_Ram_Address);
                    SetEC(EC_LOW, "1");
                    ecData = GetEC(EC_DATA, " ");
                    result = uint.Parse(ecData, System.Globalization.NumberStyles.HexNumber);
                    // Only 128 lets the read go on; every other code, 192 included, gives "0".
                    if (result != 128) { return "0"; }
                    ecData = "";

                    // The page is set once here, and the loop below changes only EC_LOW for each
                    // byte.
                    SetEC(EC_HIGH, EC_Ram_Address);

                    // Reads byteCount bytes from offset 4 upward. From offset 10 on, the offset is
                    // written as two hex digits, for example "0C" for i2 = 9.
                    for (int i2 = 1; i2 <= byteCount; i2++)
                    {
                        if (i2 + 3 >= 10)
                        {
                            SetEC(EC_LOW, (i2 + 3).ToString("X2"));
                        }
                        else
                        {
                            SetEC(EC_LOW, Convert.ToString(i2 + 3));
                        }
                        // Each byte's GetEC text is appended. The decode below expects two hex
                        // digits per byte.
                        ecData = ecData + GetEC(EC_DATA, " ");
                    }

                    StringBuilder text = new StringBuilder();
                    // Pairs of hex digits become characters, so "6869" gives "hi". An odd trailing
                    // digit is dropped because the loop stops at Length - 2.
                    for (int i2 = 0; i2 <= ecData.Length - 2; i2 += 2)
                    {
                        text.Append(Convert.ToChar(int.Parse(ecData.Substring(i2, 2), System.Globalization.NumberStyles.HexNumber)));
                    }
                    return text.ToString();
                }

            } while (i <= 3);
            return "SMBUS error";
        }
    }
}
