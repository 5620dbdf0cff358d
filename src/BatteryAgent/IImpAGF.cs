/*
 * Declares the COM interop types through which the program reaches a generic function service: an
 * IUnknown-based interface, a COM-imported class identified by its own GUID, a set of status
 * codes, and explicitly laid out function structures. Each function structure begins with the same
 * 8-byte Header at offset 0 and places its payload at offset 8. A caller fills one of these
 * structures, marshals it to unmanaged memory and hands that address to GenericFunction, then
 * reads the status from the header and the result argument.
 */
using System;
using System.Runtime.InteropServices;
//------------------------------------------------------------------------------
namespace BatteryAgent
{
    //--------------------------------------------------------------------------
    [Guid("890D3AF2-2860-4498-99A0-D802C6757BF3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IImpAGFNEx
    {
        /// <summary>
        /// Both arguments are passed by reference, so the callee can read and overwrite them; the
        /// int return value is the call's own status.
        /// </summary>
        int Identify([In, Out] ref byte byteData, [In, Out] ref int int32Result);

        /// <summary>
        /// The structure arrives as a raw pointer, so the caller must marshal the struct into
        /// memory it owns and keep that memory alive until the call returns; a second status comes
        /// back through int32Result.
        /// </summary>
        int GenericFunction([In, Out] IntPtr intptrFunctionStructure, [In, Out] ref UInt32 int32Result);
    }
    //--------------------------------------------------------------------------
    [ComImport]
    [Guid("679A116F-2811-4216-8FD8-A40A1A2C6AD9")]
    public class PeldatixGenericFunction
    {
        //----------------------------------------------------------------------
        #region Constant Value

        [Flags]
        protected enum ErrorCode : uint
        {
            /// <summary>
            /// Success is zero; the remaining codes are either small positive values or values with
            /// the top bit set, and CommandFormat sets every bit.
            /// </summary>
            Success = 0x00000000,
            FunctionIsNotSupport = 0x00000001,
            BufferSizeInsufficient = 0x00000002,
            GFN = 0x80000005,
            TimeOut = 0x80000006,
            Service = 0x80000007,
            StatusError = 0x80000008,
            ServiceNotSupport = 0x8000000A,
            CommandFormat = 0xFFFFFFFF,
        };

        #endregion Constant Value
        //----------------------------------------------------------------------
        #region Structure

        protected struct Header
        {
            /// <summary>
            /// Under default sequential layout these fields take 2+2+2+1+1 = 8 bytes, which is why
            /// every function structure starts its payload at offset 8.
            /// </summary>
            public Int16 int16MainFunction;
            public Int16 int16SubFunction;
            public Int16 int16BufferLength;
            public byte byteStatus;
            public byte byteErrorCode;
        }

        //======================================================================
        [StructLayout(LayoutKind.Explicit)]
        protected struct structFunction_11
        {
            [FieldOffset(0)]
            public Header structHeader;

            /// <summary>
            /// The six single-byte fields occupy bytes 8 to 13; no field covers bytes 14 and 15.
            /// </summary>
            [FieldOffset(8)]
            public AccessBatteryRegister structAccessBatteryRegister;

            /// <summary>
            /// Thirty-two one-byte fields span bytes 16 to 47, matching the 32-byte buffers the
            /// program allocates for block reads.
            /// </summary>
            [FieldOffset(16)]
            public AccessBatteryRegister_Block Block;

            public struct AccessBatteryRegister
            {
                /// <summary>
                /// Field order defines the byte order the callee sees, so these must not be
                /// reordered.
                /// </summary>
                public byte BatteryNumber;
                public byte AccessType;
                public byte RegisterNumber;
                public byte Data;
                public byte Result;
                public byte Length;
            }

            public struct AccessBatteryRegister_Block
            {
                public byte Data0;
                public byte Data1;
                public byte Data2;
                public byte Data3;
                public byte Data4;
                public byte Data5;
                public byte Data6;
                public byte Data7;
                public byte Data8;
                public byte Data9;
                public byte Data10;
                public byte Data11;
                public byte Data12;
                public byte Data13;
                public byte Data14;
                public byte Data15;
                public byte Data16;
                public byte Data17;
                public byte Data18;
                public byte Data19;
                public byte Data20;
                public byte Data21;
                public byte Data22;
                public byte Data23;
                public byte Data24;
                public byte Data25;
                public byte Data26;
                public byte Data27;
                public byte Data28;
                public byte Data29;
                public byte Data30;
                public byte Data31;
            }
        }

        //======================================================================
        [StructLayout(LayoutKind.Explicit)]
        protected struct structFunction_30
        {
            [FieldOffset(0)]
            public Header structHeader;

            /// <summary>
            /// One command byte followed by five data bytes, occupying bytes 8 to 13 after the
            /// header.
            /// </summary>
            [FieldOffset(8)]
            public EcExtendedCommand structEcExtendedCommand;

            public struct EcExtendedCommand
            {
                public byte byteCMcmd;
                public byte byteCMDat1;
                public byte byteCMDat2;
                public byte byteCMDat3;
                public byte byteCMDat4;
                public byte byteCMDat5;
            }
        }

        #endregion Structure
    }
    //--------------------------------------------------------------------------
}
//------------------------------------------------------------------------------
