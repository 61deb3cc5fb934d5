/*
 * Drives an AVR microcontroller over JTAG through the ftcjtag.dll library: it reads the device ID,
 * erases the chip, reads and writes flash and EEPROM, and reads and writes fuse and lock bytes.
 * Most work is queued with the JTAG_AddDevice*Cmd calls and then run in one
 * JTAG_ExecuteCmdSequence, which places the bytes read back in ReadCMDBuffer. Each programming
 * operation is wrapped by ProgBegin, which enters programming mode and checks for an answer, and
 * ProgEnd, which leaves it. The two shared staging buffers and the ftStatus field are overwritten
 * by almost every step. Completion is polled with AVRmicro_Analiz, which does an immediate
 * write-read outside the queued sequence.
 */
using System;
using System.Runtime.InteropServices;

namespace LANDARA
{
    /// <summary>
    /// DEVICES subclass that supplies the JTAG transport: it overrides opening, closing, signature
    /// reading and the flash and EEPROM transfers, and it creates four fuse and lock objects once a
    /// signature is known.
    /// </summary>
    public class AVRmicroJTAG : DEVICES
    {
        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_OpenEx(string DeviceName, uint LocationID, ref IntPtr ftHandle);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_InitDevice(IntPtr ftHandle, uint clockDivisor);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_Close(IntPtr ftHandle);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_Write(IntPtr ftHandle, bool bInstructionTestData, uint numBitsToWrite, byte[] WriteDataBuffer, uint numBytesToWrite, uint tapControllerState);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_Read(IntPtr ftHandle, bool bInstructionTestData, uint numBitsToRead, byte[] ReadDataBuffer, ref uint numBytesReturned, uint tapControllerState);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_WriteRead(IntPtr ftHandle, bool bInstructionTestData, uint numBitsToWriteRead, byte[] WriteDataBuffer, uint numBytesToWrite, byte[] ReadDataBuffer, ref uint numBytesReturned, uint tapControllerState);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_SetLoopback(IntPtr ftHandle, bool loopBackState);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_SetGPIOs(IntPtr ftHandle, bool bControlLowInputOutputPins, ref FTC_INPUT_OUTPUT_PINS pLowInputOutputPinsData, bool bControlHighInputOutputPins, ref FTC_INPUT_OUTPUT_PINS pHighInputOutputPinsData);

        /// <summary>
        /// The AddDevice* entries only queue an operation. Nothing reaches the chain until
        /// JTAG_ExecuteCmdSequence runs. Callers pass true with 4-bit instruction codes and false
        /// with data-register bit counts.
        /// </summary>
        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_AddDeviceWriteCmd(IntPtr ftHandle, bool bInstructionTestData, uint numBitsToWrite, byte[] WriteDataBuffer, uint numBytesToWrite, uint tapControllerState);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_AddDeviceReadCmd(IntPtr ftHandle, bool bInstructionTestData, uint numBitsToRead, uint tapControllerState);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_AddDeviceWriteReadCmd(IntPtr ftHandle, bool bInstructionTestData, uint numBitsToWriteRead, byte[] WriteDataBuffer, uint numBytesToWrite, uint tapControllerState);

        /// <summary>
        /// Drops any queued operations, so that a new sequence starts with only its own commands.
        /// </summary>
        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_ClearDeviceCmdSequence(IntPtr ftHandle);

        /// <summary>
        /// Runs everything queued since the last clear. Bytes from queued reads and write-reads
        /// come back in order in the given buffer.
        /// </summary>
        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_ExecuteCmdSequence(IntPtr ftHandle, byte[] ReadCMDBuffer, out uint numBytesReturned);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_GetClock(uint clockDivisor, ref uint clockFrequencyHz);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_SetClock(IntPtr ftHandle, uint clockDivisor, ref uint clockFrequencyHz);

        [DllImport("ftcjtag.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint JTAG_GenerateClockPulses(IntPtr ftHandle, uint numClockPulses);

        /// <summary>
        /// Filled by GetClock in the constructor and by SetClock when the divisor changes, and
        /// shown by clockFrequencyHz.
        /// </summary>
        private uint FrequencyHz;
        /// <summary>
        /// Works out the frequency for a divisor without needing an open handle. It is virtual, so
        /// a subclass can replace the library call.
        /// </summary>
        protected virtual uint GetClock(uint divisor, ref uint FrequencyHz)
        {
            return JTAG_GetClock(divisor, ref FrequencyHz);
        }


        /// <summary>
        /// The four fuse and lock objects stay null until init_Device runs with a known signature,
        /// so the public properties return null before that.
        /// </summary>
        private AVR_LOCK_BITS p_lock_bits = null;
        private AVR_LOW_FUSE_BYTE p_low_fuse = null;
        private AVR_HIGH_FUSE_BYTE p_high_fuse = null;
        private AVR_EXTENDED_FUSE_BYTE p_extended_fuse = null;

        /// <summary>
        /// Scratch area staged before every queued write. Most steps use only bytes 0 and 1, but a
        /// flash page write fills up to BlockSize * 2 bytes.
        /// </summary>
        protected byte[] WriteDataBuffer = new byte[65536];
        protected byte[] ReadDataBuffer = new byte[65536];
        /// <summary>
        /// Receives the bytes returned by each JTAG_ExecuteCmdSequence. It holds 131070 bytes.
        /// </summary>
        protected byte[] ReadCMDBuffer = new byte[65535 * 2];
        private uint numBytesReturned = 0;
        /// <summary>
        /// Last library status, shared and overwritten by most methods. Several helpers declare a
        /// local ftStatus that shadows this field.
        /// </summary>
        private uint ftStatus = 0;

        /// <summary>
        /// The base constructor is given the port, divisor and power flag. Next the PoweredOn hook
        /// runs (only when Powered), and then FrequencyHz is computed from clockDivisor.
        /// </summary>
        public AVRmicroJTAG(PORTS port, uint Divisor, Boolean Powered) : base(port, Divisor, Powered)
        {
            if (Powered) PoweredOn();
            GetClock(clockDivisor, ref FrequencyHz);
        }

        /// <summary>
        /// Succeeds only when ReadSignature returns 0. Erase and Reset use it as a gate and return
        /// 0 without doing anything when it fails.
        /// </summary>
        protected override Boolean TestLink()
        {
            return ReadSignature(ftHandle) == 0;
        }

        protected virtual uint SetClock(IntPtr Handle, uint value, ref uint FrequencyHz)
        {
            return JTAG_SetClock(Handle, value, ref FrequencyHz);
        }
        /// <summary>
        /// Applies a new divisor only when it differs from the current one. Divisor is updated only
        /// if the library accepts the change. Otherwise the status goes to CheckError and the old
        /// divisor stays.
        /// </summary>
        protected override void Set_clockDivisor(uint value)
        {
            if (Divisor != value)
            {
                uint ftStatus = 0;
                if ((ftStatus = SetClock(ftHandle, value, ref FrequencyHz)) == 0) Divisor = value;
                else CheckError(this,ftStatus);
            }
        }
        /// <summary>
        /// Below 10000 Hz the value is shown in kHz with its fraction, for example 9500 becomes
        /// "9.5 kГц". At or above that, it is first truncated to whole kHz and shown in MHz, for
        /// example 1234567 becomes 1234 and then "1.234 МГц". The decimal separator follows the
        /// current culture.
        /// </summary>
        public string clockFrequencyHz
        {
            get {
                if (FrequencyHz / 1000 < 10)
                    return (Convert.ToDouble(FrequencyHz) / 1000.0).ToString() + " kГц";
                else return (Convert.ToDouble(FrequencyHz / 1000) / 1000.0).ToString() + " МГц";
            }
        }

        /// <summary>
        /// If ProgBegin fails, its status is returned. After that, only the execute status is
        /// checked before polling. Unlike the write paths, the poll loop has no delay between
        /// attempts and reports nothing if the chip is still busy, and the result is ProgEnd's
        /// status.
        /// </summary>
        public override uint Erase()
        {
            if(!TestLink()) return 0;
            // Erase is issued as four command pairs under PROG_COMMANDS. After a 32 ms wait,
            // completion is polled up to 10 times with 0x33.
            byte[] Erase = { 0x80, 0x23, 0x80, 0x31, 0x80, 0x33, 0x80, 0x33 };
            ftStatus = ProgBegin();
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(Erase);
            // Pair used for completion polling through AVRmicro_Analiz.
            byte[] CMD = { 0x80, 0x33 };
            ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
            bool busy = true;
            uint i = 0;
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }
            System.Threading.Thread.Sleep(32);
            while (busy && i < 10)
            {
                if (!AVRmicro_Analiz(CMD)) i++;
                else busy = false;
            }
            ftStatus = ProgEnd();
            return ftStatus;
        }

        /// <summary>
        /// Pulses GPIO pin 1 of the low bank. The pin is first configured with its state flag true
        /// and level flag false, the method waits Timeout ms, and then the pin's state flag is set
        /// false. GPIO errors are only passed to CheckError, and the method always returns 0 once
        /// TestLink passes.
        /// </summary>
        public override uint Reset(int Timeout)
        {
            if(!TestLink()) return 0;
            FTC_INPUT_OUTPUT_PINS bInInputOutputPinsData;
            FTC_INPUT_OUTPUT_PINS bInHighInputOutputPinsData;
            bInInputOutputPinsData = new FTC_INPUT_OUTPUT_PINS();
            bInHighInputOutputPinsData = new FTC_INPUT_OUTPUT_PINS();
            bInInputOutputPinsData.bPin1InputOutputState = true;
            bInInputOutputPinsData.bPin1LowHighState = false;
            // Only the low pin bank is applied, because its control flag is true. The high bank's
            // flag is false, so its struct is passed but not used.
            ftStatus = JTAG_SetGPIOs(ftHandle, true, ref bInInputOutputPinsData,
                false, ref bInHighInputOutputPinsData);
            if (ftStatus != 0) CheckError(this, ftStatus);
            // Thread.Sleep waits forever for -1 and throws for any other negative Timeout.
            System.Threading.Thread.Sleep(Timeout);
            bInInputOutputPinsData.bPin1InputOutputState = false;
            bInInputOutputPinsData.bPin1InputOutputState = false;
            ftStatus = JTAG_SetGPIOs(ftHandle, true, ref bInInputOutputPinsData, false, ref bInHighInputOutputPinsData);
            if (ftStatus != 0) CheckError(this, ftStatus);
            return 0;
        }

        /// <summary>
        /// Handler for each fuse object's OnSetFuseAndLock. It packs e1.bit[0..7] into one byte,
        /// picks a 12-byte sequence of six pairs by e1.Fnum, writes the value into slot 2, runs the
        /// sequence under programming mode and polls for completion. An unknown Fnum sets e1.Status
        /// to 6000 and touches nothing.
        /// </summary>
        protected virtual void fOnSetFuseAndLock(object sender, MyFuseBits e1)
        {
            byte[] FuseSet = new byte[12];
            byte[] FuseTest = new byte[12];
            byte Fuse = 0x00;
            // Bit j adds 1 << j, so bits 0 and 3 set give 0x09. All eight set give 255, which
            // still fits a byte.
            for (int j = 0; j < 8; j++)
                if (e1.bit[j]) Fuse += Convert.ToByte(1 << j);

            switch (e1.Fnum)
            {
                case 3://LOCK
                    FuseSet = new byte[] { 0x20, 0x23, 0x00, 0x13, 0x00, 0x33, 0x00, 0x31, 0x00, 0x33, 0x00, 0x33 };
                    // The lock value has its top two bits forced on by OR with 0xC0. For example,
                    // 0x3C becomes 0xFC.
                    FuseSet[2] = (byte)(Fuse | (3 << 6));
                    FuseTest = new byte[] { 0x00, 0x33 };
                    break;
                case 2://HIGH
                    FuseSet = new byte[] { 0x40, 0x23, 0x00, 0x13, 0x00, 0x33, 0x00, 0x31, 0x00, 0x33, 0x00, 0x33 };
                    FuseSet[2] = Fuse;
                    FuseTest = new byte[] { 0x00, 0x33 };
                    break;
                case 1://LOW
                    FuseSet = new byte[] { 0x40, 0x23, 0x00, 0x13, 0x00, 0x37, 0x00, 0x35, 0x00, 0x37, 0x00, 0x37 };
                    FuseSet[2] = Fuse;
                    FuseTest = new byte[] { 0x00, 0x37 };
                    break;
                case 0://E
                    FuseSet = new byte[] { 0x40, 0x23, 0x00, 0x13, 0x00, 0x3B, 0x00, 0x39, 0x00, 0x3B, 0x00, 0x3B };
                    FuseSet[2] = Fuse;
                    FuseTest = new byte[] { 0x00, 0x3B };
                    break;
                default:
                    e1.Status = 6000;
                    return;
            }
            // A ProgBegin failure returns here without setting e1.Status.
            ftStatus = ProgBegin();
            if (ftStatus != 0) { CheckError(this, ftStatus); return; }
            // Clears the queue so that only this operation's commands run in the next execute.
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(FuseSet);
            ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);

            if (ftStatus != 0) { CheckError(this, ftStatus); return; }
            bool busy = true;
            int i = 0;
            // The fixed wait comes before polling. Up to 10 more polls follow, 1 ms apart, before
            // ERROR_WRITE is reported.
            System.Threading.Thread.Sleep(9);
            while (busy && i < 10)
            {
                if (!AVRmicro_Analiz(FuseTest)) { i++; System.Threading.Thread.Sleep(1); }
                else busy = false;
            }
            // If the chip still reports busy after the polls, ERROR_WRITE is reported, but ProgEnd
            // still runs so programming mode is left.
            if (busy) CheckError(this, CONSTS.ERROR_WRITE);
            ftStatus = ProgEnd();
        }

        /// <summary>
        /// Handler for OnReadFuseAndLock. For the chosen Fnum it queues two send pairs and then one
        /// write-read pair (FuseTest), and e.bits takes the first byte returned. For example, Fnum
        /// 1 sends {0x04,0x23} and {0x00,0x3E}, then write-reads {0x00,0x3F}. An unknown Fnum sets
        /// e.Status to 6000 and does nothing else.
        /// </summary>
        protected virtual void fOnReadFuseAndLock(object sender, MyFuseBits e)
        {
            byte[] FuseSet = new byte[12];
            byte[] FuseTest = new byte[12];
            switch (e.Fnum)
            {
                case 3://LOCK
                    FuseSet = new byte[] { 0x04, 0x23, 0x00, 0x36 };
                    FuseTest = new byte[] { 0x00, 0x37 };
                    break;
                case 2://HIGH
                    FuseSet = new byte[] { 0x04, 0x23, 0x00, 0x32 };
                    FuseTest = new byte[] { 0x00, 0x33 };
                    break;
                case 1://LOW
                    FuseSet = new byte[] { 0x04, 0x23, 0x00, 0x3E };
                    FuseTest = new byte[] { 0x00, 0x3F };
                    break;
                case 0://E
                    FuseSet = new byte[] { 0x04, 0x23, 0x00, 0x3A };
                    FuseTest = new byte[] { 0x00, 0x3B };
                    break;
                default:
                    e.Status = 6000;
                    return;
            }

            ftStatus = ProgBegin();
            if (ftStatus != 0) { CheckError(this, ftStatus); return; }
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(FuseSet);
            ftStatus = AVRmicro_GetData(FuseTest);
            ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
            if (ftStatus != 0) { CheckError(this, ftStatus); return; }
            // Only the queued write-reads return bytes here, so byte 0 comes from the single
            // FuseTest pair.
            e.bits = ReadCMDBuffer[0];
            ftStatus = ProgEnd();
         }

        /// <summary>
        /// Asks the port for a location ID with OpenPort(1), where 0 means no port. It then opens
        /// the adapter by name and location and initialises it with clockDivisor. Only on full
        /// success is the handle stored in the base ftHandle. If JTAG_OpenEx fails, the stored
        /// handle is left as it was.
        /// </summary>
        protected override IntPtr OpenDevice(PORTS port)
        {
            // This local shadows the inherited ftHandle until it is copied over on success.
            IntPtr ftHandle = IntPtr.Zero;
            uint Location = (uint)port.OpenPort(1);
            if (Location == 0) return IntPtr.Zero;
            ftStatus = JTAG_OpenEx(port.NameDevice, Location, ref ftHandle);
            if (ftHandle != IntPtr.Zero && ftStatus == 0)
            {
                if ((ftStatus = JTAG_InitDevice(ftHandle, clockDivisor)) == 0)
                {
                    this.ftHandle = ftHandle;
                    return ftHandle;
                }
                else
                {
                    // If device initialisation fails, the adapter is closed and the stored handle
                    // is cleared, so later helpers that check for a zero handle queue nothing.
                    JTAG_Close(ftHandle);
                    this.ftHandle = IntPtr.Zero;
                    return this.ftHandle;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The base close runs first, and a non-zero status stops here before anything on the
        /// adapter is closed. The status of the five clock pulses is overwritten, so the result is
        /// the JTAG_Close status.
        /// </summary>
        protected override uint CloseDevice()
        {
            if ((ftStatus = base.CloseDevice()) != 0) return ftStatus;
            ftStatus = JTAG_GenerateClockPulses(ftHandle, 5);
            return JTAG_Close(ftHandle);
        }
        
        /// <summary>
        /// Hook called from the constructor when Powered is set. Here it does nothing and returns
        /// 0.
        /// </summary>
        protected virtual uint PoweredOn()
        {
            return 0;
        }

        /// <summary>
        /// Runs after the base initialisation and does nothing if no signature is known. Each fuse
        /// or lock object is created once and gets both handlers once. The null checks stop
        /// repeated calls from adding handlers twice. The first constructor argument is 3, 2, 1 and
        /// 0 across the four objects.
        /// </summary>
        protected override void init_Device()
        {
            base.init_Device();
            if (mySignature == null) return;
            if (p_lock_bits == null)
            {
                p_lock_bits = new AVR_LOCK_BITS(3, mySignature.Device);
                p_lock_bits.OnReadFuseAndLock += new EventHandler<MyFuseBits>(fOnReadFuseAndLock);
                p_lock_bits.OnSetFuseAndLock += new EventHandler<MyFuseBits>(fOnSetFuseAndLock);
            }
            if (p_low_fuse == null)
            {
                p_low_fuse = new AVR_LOW_FUSE_BYTE(2, mySignature.Device);
                p_low_fuse.OnReadFuseAndLock += new EventHandler<MyFuseBits>(fOnReadFuseAndLock);
                p_low_fuse.OnSetFuseAndLock += new EventHandler<MyFuseBits>(fOnSetFuseAndLock);
            }
            if (p_high_fuse == null)
            {
                p_high_fuse = new AVR_HIGH_FUSE_BYTE(1, mySignature.Device);
                p_high_fuse.OnReadFuseAndLock += new EventHandler<MyFuseBits>(fOnReadFuseAndLock);
                p_high_fuse.OnSetFuseAndLock += new EventHandler<MyFuseBits>(fOnSetFuseAndLock);
            }
            if (p_extended_fuse == null)
            {
                p_extended_fuse = new AVR_EXTENDED_FUSE_BYTE(0, mySignature.Device);
                p_extended_fuse.OnReadFuseAndLock += new EventHandler<MyFuseBits>(fOnReadFuseAndLock);
                p_extended_fuse.OnSetFuseAndLock += new EventHandler<MyFuseBits>(fOnSetFuseAndLock);
            }
        }
       
        /// <summary>
        /// The base check runs first, and its non-zero status is returned as is. With a zero
        /// handle, the base status (zero at that point) is returned without touching the chain.
        /// Otherwise the result is that of the JTAG ID read.
        /// </summary>
        protected override uint ReadSignature(IntPtr ftHandle)
        {
            if ((ftStatus = base.ReadSignature(ftHandle)) != 0) return ftStatus;
            if (ftHandle == IntPtr.Zero) return ftStatus;  // error
            ftStatus = AVR_ReadSignature_JTAG(ftHandle);
            return ftStatus;
        }

        /// <summary>
        /// Reads flash one page at a time, counting in 16-bit words. nByteRead is a word address,
        /// and BlockSize = size_page / 2 words. For example, size_page 128 and an 8192-byte buffer
        /// give 64 words per page across 4096 words, which is 64 pages. Each page is read with one
        /// BlockSize * 16 + 8 bit data read.
        /// </summary>
        protected override uint ReadFLASHDevice(ref byte[] fFLASH, uint size_page)
        {
            if ((ftStatus = base.ReadFLASHDevice(ref fFLASH, size_page)) != 0) return ftStatus;// error
            uint nByte = (uint)fFLASH.Length;
            uint BlockSize = size_page / 2;
            ftStatus = ProgBegin();
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }// error
            byte[] DataSend = { 0x2, 0x23 };
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(DataSend);
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }// error
            for (uint nByteRead = 0; nByteRead < (nByte/2); nByteRead = nByteRead + BlockSize)
            {
                DataSend = new byte[] { (byte)(nByteRead >> 16), 0x0B };
                // The pair carrying address bits 16 and up is sent only for the first page and for
                // word addresses above 0xFFFF.
                if ((nByteRead == 0) || (nByteRead > 0xFFFF))
                    ftStatus = AVRmicro_SendData(DataSend);
                DataSend = new byte[] { (byte)(nByteRead >> 8), 0x07, (byte)(nByteRead), 0x03 };
                ftStatus = AVRmicro_SendData(DataSend);
                ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_PAGEREAD);
                // With 64 words this reads 1032 bits, which is 129 bytes. The copy below starts at
                // ReadCMDBuffer[1], so the first returned byte is skipped and bytes 1 to 128 land
                // at fFLASH[nByteRead * 2].
                ftStatus = JTAG_AddDeviceReadCmd(ftHandle, false, BlockSize * 16 + 8, CONSTS.RUN_TEST_IDLE_STATE);
                if (ftStatus != 0) CheckError(this, ftStatus);
                ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
                if (ftStatus != 0) CheckError(this, ftStatus); // error
                else
                    for (int i = 0; i < (BlockSize * 2); i++) fFLASH[nByteRead * 2 + i] = ReadCMDBuffer[i + 1];
                RunStepFLASH(this, nByteRead * 2);
                // Inside the loop nByteRead is below nByte / 2, so this is always true.
                // PROG_COMMANDS is queued ahead of the next page's address pairs.
                if (nByteRead < nByte)
                {
                    ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
                }
            }
            return ProgEnd();
        }


        /// <summary>
        /// Reads EEPROM one byte at a time, in batches of up to 256. Each byte queues five
        /// write-read pairs: address high, address low and three more. The batch is executed when
        /// 256 bytes are queued or the last byte is reached, and the read bytes are then scattered
        /// back into fEEPROM.
        /// </summary>
        protected override uint ReadEEPROMDevice(ref byte[] fEEPROM)
        {
            if ((ftStatus = base.ReadEEPROMDevice(ref fEEPROM)) != 0) return ftStatus;
            uint nByte = (uint)fEEPROM.Length;
            uint BlockSize = 256;
            int iByte = 0;
            ftStatus = ProgBegin();
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }// error
            byte[] DataSend = { 0x3, 0x23 };
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(DataSend);
            // A failure to queue the setup pair is only reported. The loop still runs.
            if (ftStatus != 0) CheckError(this, ftStatus); // error
            for (uint nByteRead = 0; nByteRead < nByte; nByteRead++)
            {
                // Progress is reported once at the start and then after each executed batch.
                if(nByteRead==0) RunStepEEPROM(this, nByteRead);
                DataSend = new byte[] { (byte)(nByteRead >>8), 0x07, (byte)nByteRead, 0x03,
                                        0x00, 0x33, 0x00, 0x32, 0x00, 0x33, };
                ftStatus = AVRmicro_GetData(DataSend);
                if (ftStatus != 0) CheckError(this, ftStatus); // error

                // iByte counts the bytes queued in the current batch, from 0 to 255. The batch is
                // flushed when it reaches 256 or at the final byte.
                if ((iByte+1 >= BlockSize) || (nByteRead == nByte - 1))
                {
                    // k is the size of a partial last batch. For example, with 600 bytes the
                    // batches end at 255 and 511. At 599, k = 600 % 256 = 88, so 88 bytes start at
                    // address 512. When k is 0, the batch was full and starts at nByteRead + 1 -
                    // 256.
                    uint k = (nByteRead + 1) % BlockSize;
                    ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
                    // Each EEPROM byte takes 10 returned bytes, two per write-read pair. Its value
                    // is byte 8 of its group, from the last pair. For example, the second byte of
                    // a batch is at ReadCMDBuffer[18].
                    for (int i = 0; i <= iByte; i++)
                        if (k == 0)
                            fEEPROM[(nByteRead + 1 - BlockSize) + i] = ReadCMDBuffer[8 + i * DataSend.Length];
                        else
                            fEEPROM[(nByteRead + 1 - k) + i] = ReadCMDBuffer[8 + i * DataSend.Length];
                    // The copy runs before the status check, and a failed execute returns here
                    // without calling ProgEnd.
                    if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }// error
                    RunStepEEPROM(this, nByteRead);
                    iByte = 0;
                }
                else iByte++;
            }
            return ProgEnd();
        }

        /// <summary>
        /// Writes EEPROM one page at a time, with size_page bytes per page. For each page it sends
        /// the high address, then for each byte sends the low address, runs the queue at once, and
        /// queues the data pair and three follow-up pairs. After that the page-write pairs run and
        /// completion is polled.
        /// </summary>
        protected override uint WriteEEPROMDevice(uint size_page, byte[] fEEPROM)
        {
            if ((ftStatus = base.WriteEEPROMDevice(size_page, fEEPROM)) != 0) return ftStatus;// error
            uint nByte = (uint)(fEEPROM.Length);
            uint BlockSize = size_page;
            ftStatus = ProgBegin();
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }// error
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            byte[] DataSend = { 0x11, 0x23 };
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(DataSend);
            for (uint nByteRead = 0; nByteRead < nByte; nByteRead += BlockSize)
            {
                DataSend = new byte[] { (byte)(nByteRead >> 8), 0x07 };
                ftStatus = AVRmicro_SendData(DataSend);
                for (uint nBlockRead = 0; nBlockRead < BlockSize; nBlockRead++)
                {
                    // Only the low 8 bits of the byte address go in this pair.
                    DataSend = new byte[] { (byte)(nByteRead + nBlockRead), 0x03 };
                    ftStatus = AVRmicro_SendData(DataSend);
                    // Running the queue here also sends the previous byte's queued data pairs, so
                    // each byte's data goes out together with the next address.
                    ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
                    // A 5 ms pause is taken once per page, after the first byte's address has gone
                    // out.
                    if (nBlockRead == 0) System.Threading.Thread.Sleep(5);
                    DataSend = new byte[] { fEEPROM[nByteRead + nBlockRead], 0x13, 0x00, 0x37, 0x00, 0x77, 0x00, 0x37 };
                    ftStatus = AVRmicro_SendData(DataSend);
                }
                // These four pairs trigger the EEPROM page write. After a 4 ms wait the completion
                // bit is polled up to 10 times, 1 ms apart, and ERROR_WRITE is reported if it
                // never clears.
                DataSend = new byte[] { 0x00, 0x33, 0x00, 0x31, 0x00, 0x33, 0x00, 0x33 };
                ftStatus = AVRmicro_SendData(DataSend);
                ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
                if (ftStatus != 0) CheckError(this, ftStatus); // error
                System.Threading.Thread.Sleep(4);
                RunStepEEPROM(this, nByteRead);
                byte[] CMD33 = new byte[] { 0x00, 0x33 };
                bool busy = true;
                int i = 0;
                while (busy && i < 10)
                {
                    if (!AVRmicro_Analiz(CMD33))
                    { i++; System.Threading.Thread.Sleep(1); }
                    else busy = false;
                }
                if (busy) CheckError(this, CONSTS.ERROR_WRITE);
            }
            // Final progress call with the last byte index.
            RunStepEEPROM(this, nByte-1);
            return ProgEnd();
        }

        /// <summary>
        /// Writes flash one page at a time in 16-bit words, with BlockSize = size_page / 2. For
        /// each page it sends the extended, high and low address pairs (every page, unlike the read
        /// path). It switches to PROG_PAGELOAD, writes the page in one data-register write, then
        /// returns to PROG_COMMANDS, triggers the page write and polls with 0x37. An odd final byte
        /// of fFLASH is outside the nByte / 2 word range and is not written.
        /// </summary>
        protected override uint WriteFLASHDevice(uint size_page, byte[] fFLASH)
        {
            if ((ftStatus = base.WriteFLASHDevice(size_page, fFLASH)) != 0) return ftStatus;
            uint nByte = (uint)fFLASH.Length;
            uint BlockSize = size_page/2;
            ftStatus = ProgBegin();
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }
            byte[] DataSend = { 0x10, 0x23 };
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(DataSend);
            for (uint nByteRead = 0; nByteRead < nByte/2; nByteRead = nByteRead + BlockSize)
            {
                DataSend = new byte[] { (byte)(nByteRead >> 16), 0x0B };
                ftStatus = AVRmicro_SendData(DataSend);
                DataSend = new byte[] { (byte)(nByteRead >> 8), 0x07, (byte)(nByteRead), 0x03 };
                ftStatus = AVRmicro_SendData(DataSend);
                // PROG_PAGELOAD opens page loading. The whole page then goes out as one BlockSize
                // * 16-bit data-register write, taken from WriteDataBuffer.
                ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_PAGELOAD);
                ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
                if (ftStatus != 0) CheckError(this, ftStatus); // error
                else
                    for (int j = 0; j < (BlockSize * 2); j++) WriteDataBuffer[j] = fFLASH[nByteRead * 2 + j];
                System.Threading.Thread.Sleep(4);
                ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, BlockSize * 16, WriteDataBuffer, BlockSize * 2, CONSTS.RUN_TEST_IDLE_STATE);
                if (ftStatus != 0) CheckError(this, ftStatus);
                ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
                // Back under PROG_COMMANDS, these pairs trigger the flash page write. Polling with
                // 0x37 then waits for it to finish.
                DataSend = new byte[] { 0x00, 0x37, 0x00, 0x35, 0x00, 0x37, 0x00, 0x37 };
                ftStatus = AVRmicro_SendData(DataSend);
                ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
                if (ftStatus != 0) CheckError(this, ftStatus); // error
                // A fixed 9 ms wait comes before up to 10 polls, 1 ms apart.
                System.Threading.Thread.Sleep(9);
                byte[] CMD37 = new byte[] { 0x00, 0x37 };
                bool busy = true;
                int i = 0;
                while (busy && i < 10)
                {
                    if (!AVRmicro_Analiz(CMD37))
                    { i++; System.Threading.Thread.Sleep(1); }
                    else busy = false;
                }
                if (busy)  CheckError(this, CONSTS.ERROR_WRITE);
                // Progress is given as a byte offset, twice the word address.
                RunStepFLASH(this, nByteRead * 2);
            }
            return ProgEnd();
        }

        #region Атрибуты

        /// <summary>
        /// These four properties return null until init_Device has run with a signature.
        /// </summary>
        public AVR_LOCK_BITS Lock_Bits { get { return p_lock_bits; } }
        public AVR_LOW_FUSE_BYTE Low_Fuse { get { return p_low_fuse; } }
        public AVR_HIGH_FUSE_BYTE High_Fuse { get { return p_high_fuse; } }
        public AVR_EXTENDED_FUSE_BYTE Extended_Fuse { get { return p_extended_fuse; } }

        #endregion
        
        #region Процедуры

        /// <summary>
        /// Clears the queue and queues four steps: the RESET instruction as a write-read, so its
        /// captured bits appear in ReadCMDBuffer[0]; the 2-bit value 0x03; the PROG_ENABLE
        /// instruction; and the 16-bit write of bytes 0x70, 0xA3. Everything runs in one execute.
        /// Each operation calls this first, and a non-zero return means none of its programming
        /// steps should run.
        /// </summary>
        protected virtual uint ProgBegin()
        {
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            WriteDataBuffer[0] = CONSTS.AVR_RESET;
            ftStatus = JTAG_AddDeviceWriteReadCmd(ftHandle, true, 4, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[0] = 0x03;//IDLE
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, 2, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[0] = CONSTS.AVR_PROG_ENABLE;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, true, 4, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            // This checks only the status of the PROG_ENABLE queue call. The two queue calls
            // before it are overwritten without a check.
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }
            WriteDataBuffer[1] = 0xA3; 
            WriteDataBuffer[0] = 0x70;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, 16, WriteDataBuffer, 2, CONSTS.RUN_TEST_IDLE_STATE);
            ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
            if (ftStatus != 0) { CheckError(this, ftStatus); return ftStatus; }
            // The first returned byte comes from the write-read of the 4-bit Reset instruction.
            // Anything other than 0x01 is treated as no link and reported as DEVICE_MISSING before
            // any programming step runs.
            if ((ReadCMDBuffer[0] != 0x01))  { CheckError(this, CONSTS.DEVICE_MISSING); return CONSTS.DEVICE_MISSING;}
            return ftStatus;
        }

        /// <summary>
        /// Mirrors ProgBegin. It queues PROG_COMMANDS with two 15-bit pairs, then PROG_ENABLE with
        /// 16 zero bits, then RESET with the 2-bit value 0, in place of ProgBegin's 0x70, 0xA3 and
        /// 0x03. Queue errors go only to CheckError, and the result is the execute status.
        /// </summary>
        protected virtual uint ProgEnd()
        {
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            WriteDataBuffer[0] = CONSTS.AVR_PROG_COMMANDS;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, true, 4, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[1] = 0x23; 
            WriteDataBuffer[0] = 0x00;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, 15, WriteDataBuffer, 2, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[1] = 0x33; 
            WriteDataBuffer[0] = 0x00;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, 15, WriteDataBuffer, 2, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[0] = CONSTS.AVR_PROG_ENABLE;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, true, 4, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[1] = 0x00;
            WriteDataBuffer[0] = 0x00;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, 16, WriteDataBuffer, 2, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[0] = CONSTS.AVR_RESET;
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, true, 4, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            WriteDataBuffer[0] = 0x00;//IDLE
            ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, 2, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            if (ftStatus != 0) { CheckError(this, ftStatus); }
            ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
            return ftStatus;
        }

        /// <summary>
        /// Splits the array into pairs and queues each as a 15-bit data write, byte [0] then byte
        /// [1]. Integer division means an odd final byte is ignored, and an empty array queues
        /// nothing and returns 0. With a zero handle nothing is queued and 0 is returned. Only the
        /// last pair's status is returned.
        /// </summary>
        private uint AVRmicro_SendData(byte[] command)
        {
            if (ftHandle == IntPtr.Zero) return 0;
            uint ftStatus = 0;
            for (uint i = 0; i < command.Length / 2; i++)
            {
                WriteDataBuffer[0] = command[i * 2];
                WriteDataBuffer[1] = command[i * 2 + 1];
                ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, false, 15, WriteDataBuffer, 2, CONSTS.RUN_TEST_IDLE_STATE);
            }
            return ftStatus;
        }

        /// <summary>
        /// Like AVRmicro_SendData, but each pair is queued as a write-read, so each one adds its
        /// returned bytes to ReadCMDBuffer when the queue runs. These offsets are what the callers
        /// index by.
        /// </summary>
        private uint AVRmicro_GetData(byte[] command)
        {
            if (ftHandle == IntPtr.Zero) return 0;
            uint ftStatus = 0;
            for (uint i = 0; i < command.Length / 2; i++)
            {
                WriteDataBuffer[0] = command[i * 2];
                WriteDataBuffer[1] = command[i * 2 + 1];
                ftStatus = JTAG_AddDeviceWriteReadCmd(ftHandle, false, 15, WriteDataBuffer, 2, CONSTS.RUN_TEST_IDLE_STATE);
            }
            return ftStatus;
        }

        /// <summary>
        /// Queues a 4-bit instruction. Unlike the data helpers, it does not check for a zero
        /// handle.
        /// </summary>
        private uint AVRmicro_SendCommand(byte command)
        {
            WriteDataBuffer[0] = command;
            uint ftStatus = JTAG_AddDeviceWriteCmd(ftHandle, true, 4, WriteDataBuffer, 1, CONSTS.RUN_TEST_IDLE_STATE);
            return ftStatus;
        }

        /// <summary>
        /// Does one immediate 15-bit write-read, outside the queued sequence, and returns true only
        /// if the call succeeded and bit 0x02 of the second returned byte is clear. For example,
        /// ReadDataBuffer[1] = 0x02 gives false and 0x00 gives true. Callers treat true as meaning
        /// the operation has finished. A zero handle gives false.
        /// </summary>
        private Boolean AVRmicro_Analiz(byte[] command)
        {
            if (ftHandle == IntPtr.Zero) return false;
            WriteDataBuffer[0] = command[0];
            WriteDataBuffer[1] = command[1];
            uint ftStatus = JTAG_WriteRead(ftHandle, false, 15, WriteDataBuffer, 2, ReadDataBuffer, ref numBytesReturned, CONSTS.RUN_TEST_IDLE_STATE);
            if ((ftStatus == 0) && ((ReadDataBuffer[1] & 0x02) == 0)) return true;
            return false;
        }

        /// <summary>
        /// Returns false for an empty device name or any name not in the list. Listed devices read
        /// the calibration byte at address 0.
        /// </summary>
        public Boolean ReadCalibratoinByte(ref int byt)
        {
            if (tSignature.Device != "")
            {
                switch (tSignature.Device)
                {
                    case "ATmega8":
                    case "ATmega162":
                    case "ATmega64":
                    case "ATtiny2313":
                        return AVR_ReadCalibrationByte(0, ref byt);
                    default:
                        break;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Puts the address into slot 0 of the read sequence. It queues one send pair and three
        /// write-read pairs, and takes ReadCMDBuffer[4], the first byte of the third write-read.
        /// The result is true only when both ProgBegin and ProgEnd return 0. A ProgBegin failure
        /// returns false without calling ProgEnd.
        /// </summary>
        protected virtual Boolean AVR_ReadCalibrationByte(byte adres, ref int byt)
        {
            byte[] bSetCALS = { 0x08, 0x23 };
            byte[] bReadCAL = { 0x00, 0x03, 0x00, 0x36, 0x00, 0x37 };
            bReadCAL[0] = adres;
            ftStatus = ProgBegin();
            if (ftStatus != 0) return false;
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_PROG_COMMANDS);
            ftStatus = AVRmicro_SendData(bSetCALS);
            ftStatus = AVRmicro_GetData(bReadCAL);
            ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
            byt = ReadCMDBuffer[4];
            ftStatus = ProgEnd();
            if (ftStatus != 0) return false;
            return true;
        }

        /// <summary>
        /// Loads the IDCODE instruction (AVR_IPCODE) and reads 32 bits into ReadDataBuffer. Unless
        /// all four bytes are 0xFF, three bytes are built from the ID bits and stored as the new
        /// tSignature. A zero handle returns the current ftStatus without doing anything.
        /// </summary>
        private uint AVR_ReadSignature_JTAG(IntPtr ftHandle)
        {
            if (ftHandle == IntPtr.Zero) return ftStatus;
            byte[] value = new byte[3];
            ftStatus = JTAG_ClearDeviceCmdSequence(ftHandle);
            ftStatus = AVRmicro_SendCommand(CONSTS.AVR_IPCODE);
            if (ftStatus != 0) return ftStatus;
            // This reads a 32-bit data register after IDCODE (AVR_IPCODE) is loaded. The result
            // lands in ReadDataBuffer, not ReadCMDBuffer, so ReadCMDBuffer is left untouched.
            ftStatus = JTAG_AddDeviceReadCmd(ftHandle, false, 32, CONSTS.RUN_TEST_IDLE_STATE);
            ftStatus = JTAG_ExecuteCmdSequence(ftHandle, ReadDataBuffer, out numBytesReturned);
            // All four bytes at 0xFF means nothing answered on the chain, so this path reports
            // DEVICE_MISSING and leaves tSignature unchanged.
            if ((ReadDataBuffer[0] != 0xFF) || (ReadDataBuffer[1] != 0xFF) || (ReadDataBuffer[2] != 0xFF) || (ReadDataBuffer[3] != 0xFF))
            {
                // value[0] is bits 1 to 8 of the 32-bit word, and t2 is bits 12 to 27. For
                // example, bytes 0x10, 0x35, 0x42, 0x07 give t1 = 0x3510, so value[0] = 0x88. They
                // give t2 = 0x03 | 0x420 | 0x7000 = 0x7423, so value[1] = 0x74 and value[2] =
                // 0x23.
                UInt16 t1 = Convert.ToUInt16((ReadDataBuffer[0] | ReadDataBuffer[1] << 8));
                UInt16 t2 = Convert.ToUInt16(((ReadDataBuffer[1] >> 4) | (ReadDataBuffer[2] << 4) | ((ReadDataBuffer[3] & 0x0F) << 12)));
                value[0] = (byte)(t1 >> 1); value[1] = (byte)(t2 >> 8); value[2] = (byte)t2;
                tSignature = new UNIVERSIAL_SIGNATURE(value[0], value[1], value[2]);
                return ftStatus;
            }
            CheckError(this, CONSTS.DEVICE_MISSING);
            return CONSTS.DEVICE_MISSING;
        }

        #endregion

        /// <summary>
        /// Passed by ref to JTAG_SetGPIOs, so the order of the fields is the layout the library
        /// reads. By default each bool in a marshalled struct becomes a 4-byte Win32 BOOL. Only pin
        /// 1's fields are set in Reset, and the others stay false.
        /// </summary>
        private struct FTC_INPUT_OUTPUT_PINS
        {
            public bool bPin1InputOutputState;
            public bool bPin1LowHighState;
            public bool bPin2InputOutputState;
            public bool bPin2LowHighState;
            public bool bPin3InputOutputState;
            public bool bPin3LowHighState;
            public bool bPin4InputOutputState;
            public bool bPin4LowHighState;
        };

    }
}
