/*
 * Programs a target microcontroller over SPI with a framed command protocol, building on the SPI
 * transport, buffers and error reporting of AVRmicroSPI. A command frame (SOH, LEN, command, data,
 * SUM, ETX) is built in WriteControlBuffer and sent by V850Send. V850Status then sends a Status
 * command and reads back an STX-framed reply, whose first data byte is the chip's status.
 * ftStatus, WriteControlBuffer and StatusField are shared by all these steps, so each frame must
 * be sent before the next one is built. V850_ReadSignature_SPI shows the order: TestLink,
 * ProgBegin, then a command. V850Result turns each status into a return value.
 */
namespace LANDARA
{

    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    public class V850SPI : AVRmicroSPI
    {

        /// <summary>
        /// Passed by ref to the native SPI_SetGPIOs, so the field order must match the native
        /// structure it marshals to.
        /// </summary>
        private struct FTC_CHIP_SELECT_PINS
        {
            public bool bADBUS3ChipSelectPinState;
            public bool bADBUS4GPIOL0PinState;
            public bool bADBUS5GPIOL1PinState;
            public bool bADBUS6GPIOL2PinState;
            public bool bADBUS7GPIOL3PinState;
        }

        /// <summary>
        /// Kept across calls, so the pin states ProgBegin leaves (ADBUS3 false, GPIOL0 true) are
        /// what later SPI_SetGPIOs calls would send.
        /// </summary>
        private FTC_CHIP_SELECT_PINS ChipSelectsDisableStates = new FTC_CHIP_SELECT_PINS();
        private uint numBytesReturned = 0;
        /// <summary>
        /// Holds the last native or chip status; ReadSignature and V850_ReadSignature_SPI return it
        /// unchanged on some early exits.
        /// </summary>
        private uint ftStatus = 0;
        private const uint FT_OK = CONSTS.FTC_SUCCESS;
        /// <summary>
        /// Receives the data bytes of each Status frame; V850Status returns the first of them.
        /// </summary>
        private byte[] StatusField = new byte[6];

        [DllImport("ftcspi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint SPI_SetGPIOs(IntPtr ftHandle, ref FTC_CHIP_SELECT_PINS pChipSelectsDisableStates, ref FTC_HIGHER_OUTPUT_PINS pInputOutputPinsData);

        public V850SPI(PORTS port, uint Divisor, bool Powered)
            : base(port, Divisor, Powered)
        {
        }

        protected override void init_Device()
        {
        }

        /// <summary>
        /// True only when the chip answers the Reset command with NEC_ACK in its Status frame.
        /// </summary>
        protected override bool TestLink()
        {
            // ResetCommand only builds the frame 01 01 00 FF 03; V850Command then sends those 5
            // bytes and reads the chip's status.
            ResetCommand();
            if (V850Command(5) == CONSTS.NEC_ACK)
                return true;
            CheckError(this, CONSTS.ERROR_TEST_LINK);
            return false;
        }

        protected override uint ProgBegin()
        {
            // First raises the ADBUS3 chip-select line, then drops it and raises GPIOL0, pausing 1
            // ms before the first SPI transfer.
            ChipSelectsDisableStates.bADBUS3ChipSelectPinState = true;
            ftStatus = SPI_SetGPIOs(ftHandle, ref ChipSelectsDisableStates, ref HighInputOutputPinsData);

            ChipSelectsDisableStates.bADBUS3ChipSelectPinState = false;
            ChipSelectsDisableStates.bADBUS4GPIOL0PinState = true;
            ftStatus = SPI_SetGPIOs(ftHandle, ref ChipSelectsDisableStates, ref HighInputOutputPinsData);
            Thread.Sleep(1);

            // Two reads with no control bits, on chip-select pin 0 and then pin 1; the data they
            // return is not examined, only their status.
            StartCondition.bClockPinState = true;
            StartCondition.bChipSelectPinState = false;
            StartCondition.bDataOutPinState = false;
            StartCondition.ChipSelectPin = 0;
            WriteControlBuffer[0] = 0x00;
            WriteControlBuffer[1] = 0x00;
            WriteControlBuffer[2] = 0x00;
            WriteControlBuffer[3] = 0x00;
            ftStatus = SPI_Read(ftHandle, ref StartCondition, true, true, 0x00, WriteControlBuffer, 1, true, true, 2, ReadDataBuffer, out numBytesReturned, ref HighInputOutputPinsData);
            if (ftStatus != FT_OK)
            {
                CheckError(this, ftStatus);
                return ftStatus;
            }
            Thread.Sleep(1);

            StartCondition.ChipSelectPin = 1;
            ftStatus = SPI_Read(ftHandle, ref StartCondition, true, true, 0x00, WriteControlBuffer, 1, true, true, 2, ReadDataBuffer, out numBytesReturned, ref HighInputOutputPinsData);
            if (ftStatus != FT_OK)
            {
                CheckError(this, ftStatus);
                return ftStatus;
            }

            return ftStatus;
        }

        public override uint Erase()
        {
            // CommandFrame(0x20, 0) builds 01 01 20 DF 03 and returns 5, the byte count
            // V850Command sends.
            ftStatus = V850Command(CommandFrame(0x20, 0));	// Chip Erase
            // The chip answers NEC_BUSY until the erase is done.
            while (ftStatus == CONSTS.NEC_BUSY)
                ftStatus = V850Status();
            // A send failure returns a native status that is not NEC_BUSY, so the loop ends and
            // V850Result reports it.
            return V850Result(ftStatus);
        }
        public override uint Reset(int Timeout)
        {
            ResetCommand();
            ftStatus = V850Command(5);
            // The sleep comes after the status read, so the returned result reflects the chip's
            // answer to the reset.
            Thread.Sleep(Timeout);
            return V850Result(ftStatus);
        }

        protected override uint ReadEEPROMDevice(ref byte[] fEEPROM)
        {
            return 0;
        }

        protected override uint ReadSignature(IntPtr ftHandle)
        {
            if (ftHandle == IntPtr.Zero) return ftStatus;
            return ftStatus = V850_ReadSignature_SPI(ftHandle);
        }

        protected override uint ReadFLASHDevice(ref byte[] fFLASH, uint size_page)
        {
            return 0;
        }

        protected override uint WriteEEPROMDevice(uint size_page, byte[] fEEPROM)
        {
            return 0;
        }

        protected override uint WriteFLASHDevice(uint size_page, byte[] fFLASH)
        {
            // Programming command: start address 0, end address the last byte of the image.
            uint end = (uint)fFLASH.Length - 1;
            // Start bytes 3..5 and end bytes 6..8 are written before CommandFrame because its
            // checksum covers them; CommandFrame does not touch them. Example: a 4096-byte image
            // gives end 0x000FFF, so bytes 00 0F FF, LEN 7 and 11 bytes sent.
            WriteControlBuffer[3] = 0x00;
            WriteControlBuffer[4] = 0x00;
            WriteControlBuffer[5] = 0x00;
            WriteControlBuffer[6] = (byte)(end >> 16);
            WriteControlBuffer[7] = (byte)(end >> 8);
            WriteControlBuffer[8] = (byte)end;
            if ((ftStatus = V850Command(CommandFrame(0x40, 6))) != CONSTS.NEC_ACK)
                return V850Result(ftStatus);
            // Data frames of at most 256 bytes (LEN 0 stands for 256): STX and LEN go out as control
            // bytes, the data, SUM and ETB (ETX on the last frame) as data; each gets a Status frame.
            for (uint adress = 0; adress < fFLASH.Length; adress += 256)
            {
                // Example: a 600-byte image gives frames of 256, 256 and 88 bytes, with LEN bytes
                // 0x00, 0x00, 0x58 and ETB, ETB, ETX.
                uint num = Math.Min(256, (uint)fFLASH.Length - adress);
                // Rewritten on every pass because V850Status overwrites WriteControlBuffer with
                // the Status command.
                WriteControlBuffer[0] = 0x02;		// STX
                WriteControlBuffer[1] = (byte)num;	// Length
                Array.Copy(fFLASH, adress, WriteDataBuffer, 0, num);
                // SUM is 0 minus the data bytes minus LEN, with STX excluded. Example: data 10 20
                // with LEN 2 gives 0 − 0x30 − 2 = 0xCE.
                WriteDataBuffer[num] = (byte)(CheckSum((int)num, WriteDataBuffer, 0) - WriteControlBuffer[1]);
                WriteDataBuffer[num + 1] = (byte)(adress + num < fFLASH.Length ? 0x17 : 0x03);	// ETB, ETX
                ftStatus = SPI_Write(ftHandle, ref StartCondition, true, false, 16, WriteControlBuffer, 2, true, (num + 2) * 8, WriteDataBuffer, num + 2, ref WaitDataWriting, ref HighInputOutputPinsData);
                if (ftStatus != FT_OK)
                {
                    CheckError(this, ftStatus);
                    return ftStatus;
                }
                if ((ftStatus = V850Status()) != CONSTS.NEC_ACK)
                    return V850Result(ftStatus);
                // Reports progress with the start address of the frame just acknowledged.
                RunStepFLASH(this, adress);
            }
            return 0;
        }

        protected override uint ProgEnd()
        {
            WriteControlBuffer[0] = 0xF0;
            WriteControlBuffer[1] = 0x00;
            WriteControlBuffer[2] = 0x00;

            StartCondition.bChipSelectPinState = true;
            StartCondition.ChipSelectPin = 1;

            // Sends F0 00 00 as 24 control bits and reads 8 bits back; bit 0 of that byte set, or
            // a failed read, yields 0x66.
            ftStatus = SPI_Read(ftHandle, ref StartCondition, true, false, (0x03 * 8), WriteControlBuffer, 3, true, false, 8, ReadDataBuffer, out numBytesReturned, ref HighInputOutputPinsData);

            if (((ReadDataBuffer[0] & 0x01) == 0x01) || ftStatus != FT_OK) return (0x66);
            return 0;
        }

        private uint V850_ReadSignature_SPI(IntPtr ftHandle)
        {
            if (ftHandle == IntPtr.Zero) return ftStatus;
            if (TestLink() == false) return 0;
            if (ProgBegin() != 0) return ftStatus;
            // Silicon Signature: its data frame follows the Status frame.
            if ((ftStatus = V850Command(CommandFrame(0xC0, 0))) != CONSTS.NEC_ACK) return V850Result(ftStatus);
            byte[] signature = new byte[256];
            // Only a data frame of at least 7 bytes sets tSignature, from its first seven bytes; a
            // shorter or bad frame leaves it unchanged and still returns 0.
            if (V850Receive(signature) >= 7)
                tSignature = new UNIVERSIAL_SIGNATURE(signature[0], signature[1], signature[2], signature[3], signature[4], signature[5], signature[6]);
            return 0;
        }

        /// <summary>
        /// Subtracting each byte from 0 in byte arithmetic gives the two's complement of their sum,
        /// so the bytes plus the checksum total 0 mod 256. Example: bytes 01 20 give 0xDF.
        /// </summary>
        protected virtual byte CheckSum(int num, byte[] data, int index)
        {
            byte checksum = 0x00;
            for (int i = 0; i < num; i++)
            {
                checksum -= data[i + index];
            }

            return checksum;
        }

        /// <summary>
        /// Expects the whole frame in data, starting at STX. SUM at index LEN+2 is checked against
        /// LEN and the data bytes; ETX is not checked. A wrong start byte, a bad sum or LEN 0 all
        /// return 0.
        /// </summary>
        private uint V850CheckStatus(byte[] data, byte[] status)
        {
            int length;
            int i;

            if (data[0] != 0x02)	// STX
                return 0;
            length = data[1];
            if (data[(length + 2)] != CheckSum(length + 1, data, 1))
                return 0;
            for (i = 0; i < length; i++)
                status[i] = data[(2 + i)];
            return ((uint)length);
        }

        /// <summary>
        /// Builds 01 01 70 8F 03 in WriteControlBuffer and always returns 0.
        /// </summary>
        protected virtual uint StatusCommand()
        {
            WriteControlBuffer[0] = 0x01;		// SOH
            WriteControlBuffer[1] = 0x01;		// Length
            WriteControlBuffer[2] = 0x70;		// Status
            WriteControlBuffer[3] = CheckSum(2, WriteControlBuffer, 1);
            WriteControlBuffer[4] = 0x03;		// ETX

            return 0;
        }

        /// <summary>
        /// Builds 01 01 00 FF 03 in WriteControlBuffer and always returns 0.
        /// </summary>
        protected virtual uint ResetCommand()
        {
            WriteControlBuffer[0] = 0x01;		// SOH
            WriteControlBuffer[1] = 0x01;		// Length
            WriteControlBuffer[2] = 0x00;		// Reset
            WriteControlBuffer[3] = CheckSum(2, WriteControlBuffer, 1);
            WriteControlBuffer[4] = 0x03;		// ETX
            return 0;
        }

        /// <summary>
        /// Builds the frame of a command whose num data bytes stand in WriteControlBuffer from index
        /// 3, as StatusCommand and ResetCommand do; returns the frame's length.
        /// </summary>
        protected virtual uint CommandFrame(byte command, int num)
        {
            WriteControlBuffer[0] = 0x01;		// SOH
            WriteControlBuffer[1] = (byte)(num + 1);		// Length
            WriteControlBuffer[2] = command;
            // Example: num 6 puts LEN 7 at index 1, SUM at index 9 and ETX at index 10, and
            // returns 11.
            WriteControlBuffer[num + 3] = CheckSum(num + 2, WriteControlBuffer, 1);
            WriteControlBuffer[num + 4] = 0x03;		// ETX
            return (uint)num + 5;
        }

        private uint V850Send(uint num)
        {
            // Sends the first num bytes of WriteControlBuffer as num*8 control bits; the
            // data-write flag is false, so WriteDataBuffer is not clocked out.
            return SPI_Write(ftHandle, ref StartCondition, true, false, num * 8, WriteControlBuffer, num, false, 8, WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);
        }

        /// <summary>
        /// Sends the command frame of num bytes in WriteControlBuffer and returns the chip's answer.
        /// </summary>
        private uint V850Command(uint num)
        {
            // On a send failure the native status is returned; callers compare it with NEC_ACK, so
            // it counts as a failed command.
            if ((ftStatus = V850Send(num)) != FT_OK) return ftStatus;
            return V850Status();
        }

        /// <summary>
        /// Sends the Status command and returns the first status byte of the Status frame that
        /// comes back, or ERROR_TEST_LINK when none comes.
        /// </summary>
        private uint V850Status()
        {
            // StatusCommand overwrites WriteControlBuffer[0..4], so the caller's command frame
            // must already have been sent.
            StatusCommand();
            if ((ftStatus = V850Send(5)) != FT_OK) return ftStatus;
            // Read failure, wrong STX and bad SUM all come back from V850Receive as 0 and become
            // ERROR_TEST_LINK.
            if (V850Receive(StatusField) == 0) return CONSTS.ERROR_TEST_LINK;
            return StatusField[0];
        }

        /// <summary>
        /// Reads one frame from the chip, STX and LEN first, then the data, SUM and ETX; returns the
        /// length of its data, given to field, or 0 as V850CheckStatus does.
        /// </summary>
        private uint V850Receive(byte[] field)
        {
            // Clocks in 16 bits: STX and LEN land in ReadDataBuffer[0] and [1].
            ftStatus = SPI_Read(ftHandle, ref StartCondition, true, false, 0, WriteControlBuffer, 1, true, false, 16, ReadDataBuffer, out numBytesReturned, ref HighInputOutputPinsData);
            if (ftStatus != FT_OK) return 0;
            // Reads LEN+2 more bytes, the data plus SUM and ETX, into ReadCMDBuffer.
            ftStatus = SPI_Read(ftHandle, ref StartCondition, true, false, 0, WriteControlBuffer, 1, true, false, (uint)(ReadDataBuffer[1] + 2) * 8, ReadCMDBuffer, out numBytesReturned, ref HighInputOutputPinsData);
            if (ftStatus != FT_OK) return 0;
            // Placed after STX and LEN so the whole frame is contiguous, as V850CheckStatus
            // indexes it.
            Array.Copy(ReadCMDBuffer, 0, ReadDataBuffer, 2, ReadDataBuffer[1] + 2);
            return V850CheckStatus(ReadDataBuffer, field);
        }

        /// <summary>
        /// 0 for NEC_ACK; any other status goes to OnError and is returned.
        /// </summary>
        private uint V850Result(uint status)
        {
            if (status == CONSTS.NEC_ACK) return 0;
            CheckError(this, status);
            return status;
        }
    }
}
