using System;

namespace LANDARA
{
    /// <summary>Programs AVR microcontrollers over the FTDI SPI interface.</summary>
    public class AVRmicroSPI : AVRmicroJTAG
    {
        #region struct

        /// <summary>Variable for serial input/output functions.(FT2232H)</summary>
        protected struct FTC_INIT_CONDITION
        {
            /// <summary>The initial state of the clock signal.</summary>
            public bool bClockPinState;
            /// <summary>The initial state of the data out signal.</summary>
            public bool bDataOutPinState;
            /// <summary>The initial state of the CS (chip select) signal.</summary>
            public bool bChipSelectPinState;
            /// <summary>Selection of CS (chip select) signal.<para>
            /// <c>0:</c> ADBUS3<para>
            /// <c>1:</c> ADBUS4/GPIOL0<para>
            /// <c>2:</c> ADBUS5/GPIOL1<para>
            /// <c>3:</c> ADBUS6/GPIOL2<para>
            /// <c>4:</c> ADBUS7/GPIOL3</para></summary>
            public uint ChipSelectPin;
        }
        /// <summary>Variable for serial input/output functions.(FT2232H)</summary>
        protected struct FTC_HIGHER_OUTPUT_PINS
        {
            /// <summary>State of higher output Pin 1.</summary>
            public bool bPin1State;
            /// <summary>Active state of higher output Pin 1.<para>
            /// <c>true:</c> when the output state is low<para>
            /// <c>false:</c> when the output state is high</para></summary>
            public bool bPin1ActiveState;
            /// <summary>State of higher output Pin 2.</summary>
            public bool bPin2State;
            /// <summary>Active state of higher output Pin 2.<para>
            /// <c>true:</c> when the output state is low<para>
            /// <c>false:</c> when the output state is high</para></summary>
            public bool bPin2ActiveState;
            /// <summary>State of higher output Pin 3.</summary>
            public bool bPin3State;
            /// <summary>Active state of higher output Pin 3.<para>
            /// <c>true:</c> when the output state is low<para>
            /// <c>false:</c> when the output state is high</para></summary>
            public bool bPin3ActiveState;
            /// <summary>State of higher output Pin 4.</summary>
            public bool bPin4State;
            /// <summary>Active state of higher output Pin 4.<para>
            /// <c>true:</c> when the output state is low<para>
            /// <c>false:</c> when the output state is high</para></summary>
            public bool bPin4ActiveState;
        }
        /// <summary>Variable for serial input/output functions.(FT2232H)</summary>
        protected struct FTC_WAIT_DATA_WRITE
        {
            /// <summary>Wait for the operation for written data is completed.<para>
            /// <c>true:</c> wait the operation for written data is completed. see <c>WaitDataWriteComplete</c> below.<para>
            /// <c>false:</c> does not wait the operation for written data is completed</para></summary>
            public bool bWaitDataWriteComplete;
            /// <summary>Wait data write completion sensor GPIO pin.<para>
            /// <c>0:</c> GPIO pin 1.<para>
            /// <c>1:</c> GPIO pin 2.<para>
            /// <c>2:</c> GPIO pin 3.<para>
            /// <c>3:</c> GPIO pin 4.</para></summary>
            public uint WaitDataWritePin;
            /// <summary>State to wait for when polling the write complete state.<para>
            /// <c>true:</c> state of writing.<para>
            /// <c>false:</c> stop from writing</para></summary>
            public bool bDataWriteCompleteState;
            /// <summary>Timeout in milliseconds to wait for write completion.</summary>
            public uint DataWriteTimeoutmSecs;
        }
        /// <summary>Variable for serial input/output functions.(FT2232H)</summary>
        protected struct FTC_CHIP_SELECT_PINS
        {
            /// <summary>State to be set chip select pin(OFF or ON) ADBUS3.<para>
            /// <c>true:</c> pin state on state<para>
            /// <c>false:</c> pin state off</para></summary>
            public bool bADBUS3ChipSelectPinState;
            /// <summary>State to be set chip select pin(OFF or ON) ADBUS4.<para>
            /// <c>true:</c> pin state on state<para>
            /// <c>false:</c> pin state off</para></summary>
            public bool bADBUS4GPIOL0PinState;
            /// <summary>State to be set chip select pin(OFF or ON) ADBUS5.<para>
            /// <c>true:</c> pin state on state<para>
            /// <c>false:</c> pin state off</para></summary>
            public bool bADBUS5GPIOL1PinState;
            /// <summary>State to be set chip select pin(OFF or ON) ADBUS6.<para>
            /// <c>true:</c> pin state on state<para>
            /// <c>false:</c> pin state off</para></summary>
            public bool bADBUS6GPIOL2PinState;
            /// <summary>State to be set chip select pin(OFF or ON) ADBUS7.<para>
            /// <c>true:</c> pin state on state<para>
            /// <c>false:</c> pin state off</para></summary>
            public bool bADBUS7GPIOL3PinState;
        }
        /// <summary>Variable for serial input/output functions.(FT2232H)</summary>
        protected struct FTC_INPUT_OUTPUT_PINS
        {
            /// <summary>GPIO1: State of digital pin 1. <para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin1State;
            /// <summary>GPIO1: Set the pin in the input or output state<para>
            /// <c>true:</c> Pin is configured for input<para>
            /// <c>false:</c> Pin is configured for output</para></summary>
            public bool bPin1ActivState;
            /// <summary>GPIO2: State of digital pin 2. <para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin2State;
            /// <summary>GPIO2: Set the pin in the input or output state<para>
            /// <c>true:</c> Pin is configured for input<para>
            /// <c>false:</c> Pin is configured for output</para></summary>
            public bool bPin2ActivState;
            /// <summary>GPIO3: State of digital pin 3. <para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin3State;
            /// <summary>GPIO3: Set the pin in the input or output state<para>
            /// <c>true:</c> Pin is configured for input<para>
            /// <c>false:</c> Pin is configured for output</para></summary>
            public bool bPin3ActivState;
            /// <summary>GPIO4: State of digital pin 4. <para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin4State;
            /// <summary>GPIO4: Set the pin in the input or output state<para>
            /// <c>true:</c> Pin is configured for input<para>
            /// <c>false:</c> Pin is configured for output</para></summary>
            public bool bPin4ActivState;
        }
        /// <summary>Variable for serial input/output functions.(FT2232H)</summary>
        private struct FTC_LOW_HIGH_PINS
        {
            /// <summary>State of lower pin 1.<para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin1LowHighState;
            /// <summary>State of lower pin 2.<para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin2LowHighState;
            /// <summary>State of lower pin 3.<para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin3LowHighState;
            /// <summary>State of lower pin 4.<para>
            /// <c>true:</c> State is high<para>
            /// <c>false:</c> State is low</para></summary>
            public bool bPin4LowHighState;
        }

        #endregion
        #region FTC_INIT_CONDITION 필드

        /// <summary>
        /// Initialize the start condition.
        /// </summary>
        protected static FTC_INIT_CONDITION StartCondition; //ftchspi.lib Initialization values
        /// <summary>
        /// initialize higher output pins.
        /// </summary>
        protected static FTC_HIGHER_OUTPUT_PINS HighInputOutputPinsData;  //ftchspi.lib Initialization values
        /// <summary>
        /// initialize waiting time.
        /// </summary>
        protected static FTC_WAIT_DATA_WRITE WaitDataWriting;  //ftchspi.lib Initialization values
        /// <summary>
        /// initialize chip select pins.
        /// </summary>
        protected static FTC_CHIP_SELECT_PINS ChipSelectsDisableStates;  //ftchspi.lib Initialization values
        /// <summary>
        /// initialize input and output pins.
        /// </summary>
        protected static FTC_INPUT_OUTPUT_PINS InputOutputPinsData; //ftchspi.lib Initialization values
        private FTC_LOW_HIGH_PINS InputOutputPinsData1; //ftchspi.lib Initialization values

        #endregion
        #region DllImport

        #region spi

        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_OpenEx", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_OpenEx(string DeviceName, uint locationID, ref IntPtr pftHandle);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_Close", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_Close(IntPtr ftHandle);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_InitDevice", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_InitDevice(IntPtr ftHandle, uint clockDivisor);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_GetClock", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_GetClock(uint clockDivisor, ref uint clockFrequencyHz);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_SetClock", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_SetClock(IntPtr ftHandle, uint clockDivisor, ref uint clockFrequencyHz);
        //SPI_ClearDeviceCmdSequence
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_ClearDeviceCmdSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_ClearDeviceCmdSequence(IntPtr ftHandle);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_AddDeviceReadCmd", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_AddDeviceReadCmd(IntPtr ftHandle, ref FTC_INIT_CONDITION pReadStartCondition, bool bClockOutControBitsMSBFirst, bool bClockOutControBitsPosEdge, uint numControlBitsToWrite, byte[] pWriteControlBuffer, uint numControlBytesToWrite, bool bClockInDataBitsMSBFirst, bool bClockInDataBitsPosEdge, uint numDataBitsToRead, ref FTC_HIGHER_OUTPUT_PINS pHighPinsReadActiveStates);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_AddDeviceWriteCmd", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_AddDeviceWriteCmd(IntPtr ftHandle, ref FTC_INIT_CONDITION pWriteStartCondition, bool bClockOutDataBitsMSBFirst, bool bClockOutDataBitsPosEdge, uint dwNumControlBitsToWrite, byte[] WriteControlBuffer, uint dwNumControlBytesToWrite, bool bWriteDataBits, uint dwNumDataBitsToWrite, byte[] WriteDataBuffer, uint dwNumDataBytesToWrite, ref FTC_WAIT_DATA_WRITE pWaitDataWriteComplete, ref FTC_HIGHER_OUTPUT_PINS pHighPinsWriteActiveStates);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_ExecuteDeviceCmdSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_ExecuteDeviceCmdSequence(IntPtr ftHandle, byte[] pReadCmdSequenceDataBuffer, out uint pnumDataBytesReturned);
        //Writedev
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_Write", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern uint SPI_Write(IntPtr ftHandle, ref FTC_INIT_CONDITION pWriteStartCondition, bool bClockOutDataBitsMSBFirst, bool bClockOutDataBitsPosEdge, uint dwNumControlBitsToWrite, byte[] WriteControlBuffer, uint dwNumControlBytesToWrite, bool bWriteDataBits, uint dwNumDataBitsToWrite, byte[] WriteDataBuffer, uint dwNumDataBytesToWrite, ref FTC_WAIT_DATA_WRITE pWaitDataWriteComplete, ref FTC_HIGHER_OUTPUT_PINS pHighPinsWriteActiveStates);
        //readdev
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_Read", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern uint SPI_Read(IntPtr ftHandle, ref FTC_INIT_CONDITION pReadStartCondition, bool bClockOutControBitsMSBFirst, bool bClockOutControBitsPosEdge, uint dwNumControlBitsToWrite, byte[] WriteControlBuffer, uint dwNumControlBytesToWrite, bool bClockInDataBitsMSBFirst, bool bClockInDataBitsPosEdge, uint dwNumDataBitsToRead, byte[] ReadDataBuffer, out uint lpdwNumDataBytesReturned, ref FTC_HIGHER_OUTPUT_PINS pHighPinsReadActiveStates);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_SetGPIOs", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern uint SPI_SetGPIOs(IntPtr ftHandle, ref FTC_CHIP_SELECT_PINS pChipSelectsDisableStates, ref FTC_INPUT_OUTPUT_PINS pInputOutputPinsData);
        [System.Runtime.InteropServices.DllImport("ftcspi.dll", EntryPoint = "SPI_GetGPIOs", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint SPI_GetGPIOs(IntPtr ftHandle, out FTC_LOW_HIGH_PINS pInputOutputPinsData);

        #endregion

        #endregion
        #region protecded 추상 메서드

        protected override uint SetClock(IntPtr Handle, uint value, ref uint FrequencyHz)
        {
            return SPI_SetClock(Handle, value, ref FrequencyHz);
        }
        protected override uint GetClock(uint divisor, ref uint FrequencyHz)
        {
            return SPI_GetClock(divisor, ref FrequencyHz);
        }

        #endregion
        #region AVR microchip 필드

        private uint numBytesReturned = 0;

        private uint ftStatus = 0;

        protected byte[] WriteControlBuffer = new byte[0x100];

        private bool page_access = true;

        #endregion

        #region 생성자
        /// <summary>
        /// Port, clock divisor and power flag go straight to the base class; the link is not opened
        /// here.
        /// </summary>
        public AVRmicroSPI(PORTS port, uint Divisor, bool Powered)
            : base(port, Divisor, Powered)
        {
        }

        #endregion

        #region protected 메서드

        protected override IntPtr OpenDevice(PORTS port)
        {
            IntPtr temp_handle = IntPtr.Zero;
            // OpenPort returns the location id of the port; zero means it could not be opened.
            uint id = (uint)port.OpenPort(1);
            if (id == 0)
                return IntPtr.Zero;

            this.ftStatus = SPI_OpenEx(port.NameDevice, id, ref temp_handle);

            if (temp_handle == IntPtr.Zero || ftStatus != 0)
                return IntPtr.Zero;

            // ftHandle is set only when initialisation succeeds; on failure the adapter is closed
            // and it is reset to zero.
            if ((this.ftStatus = SPI_InitDevice(temp_handle, this.clockDivisor)) == 0)
                this.ftHandle = temp_handle;
            else
            {
                SPI_Close(temp_handle);
                this.ftHandle = IntPtr.Zero;
            }

            return ftHandle;
        }
        protected override UInt32 CloseDevice()
        {
            return SPI_Close(this.ftHandle);

        }
        protected override void init_Device()
        {
            base.init_Device();
        }
        protected override UInt32 PoweredOn()
        {
            return base.PoweredOn();
        }
        protected override Boolean TestLink()
        {
            StartCondition.bClockPinState = false;
            StartCondition.bChipSelectPinState = false;
            StartCondition.bDataOutPinState = false;
            StartCondition.ChipSelectPin = 0;

            ChipSelectsDisableStates.bADBUS4GPIOL0PinState = false;
            this.ftStatus = SPI_SetGPIOs(this.ftHandle, ref ChipSelectsDisableStates, ref InputOutputPinsData);

            // Reads the GPIO state only to clear it; the result is not used.
            this.ftStatus = SPI_GetGPIOs(this.ftHandle, out InputOutputPinsData1); //clear gpios status

            uint IniDivisor = this.clockDivisor;

            //AVRmicro link test.
            this.WriteControlBuffer[2] = 0x00;
            this.WriteControlBuffer[3] = 0x00;
            // Up to 10 tries. After each failure programming is ended and the clock divisor is
            // raised by one (a slower SPI clock); the divisor that works is kept. If all ten fail,
            // the divisor is restored and ftStatus is set to DEVICE_MISSING.
            for (int i = 0; i < 10; i++)
            {
                this.WriteControlBuffer[0] = 0xAC;
                this.WriteControlBuffer[1] = 0x53;
                // Sends the 4-byte programming-enable command, then reads back with three control
                // bytes. The second byte echoing 0x53 means the chip is in sync.
                this.ftStatus = SPI_Write(this.ftHandle, ref StartCondition, true, false, 32, this.WriteControlBuffer, 4, false, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);
                this.ftStatus = SPI_Read(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, this.ReadDataBuffer, out this.numBytesReturned, ref HighInputOutputPinsData);
                this.ftStatus = SPI_AddDeviceReadCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, ref HighInputOutputPinsData);
                this.ftStatus = SPI_GetGPIOs(this.ftHandle, out InputOutputPinsData1); //clear gpios status
                this.ftStatus = SPI_AddDeviceWriteCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);
                this.ftStatus = SPI_GetGPIOs(this.ftHandle, out InputOutputPinsData1); //clear gpios status
                // Only the status of the last call is checked, so an error in the earlier
                // transfers of a try is missed unless the last GPIO read also fails.
                if (this.ftStatus != 0)
                {
                    this.CheckError(this, ftStatus);
                    return false;
                }
                // On success ProgBegin is called again, so callers that then call ProgBegin
                // themselves send the enable command twice.
                if (ReadDataBuffer[0] == 0x53)
                {
                    ProgBegin();
                    return true;
                }
                // ProgEnd raises chip select; the two lines after it put the start condition back
                // to chip select low on pin 0 for the next try.
                ProgEnd();
                StartCondition.bChipSelectPinState = false;
                StartCondition.ChipSelectPin = 0;
                this.clockDivisor += 0x01;
                System.Threading.Thread.Sleep(10);
            }
            // DEVICE_MISSING marks a failed link test. Callers such as Erase and Reset still return
            // 0 in that case, so check ftStatus as well.
            this.ftStatus = CONSTS.DEVICE_MISSING;
            this.clockDivisor = IniDivisor;
            return false;
        }
        public override UInt32 Erase()
        {
            if (TestLink() == false)
                return 0;

            if (ProgBegin() != 0)
                return ftStatus;

            this.WriteControlBuffer[0] = 0xAC;
            this.WriteControlBuffer[1] = 0x80;
            this.WriteControlBuffer[2] = 0x00;
            this.WriteControlBuffer[3] = 0x00;
            this.ftStatus = SPI_Write(this.ftHandle, ref StartCondition, true, false, 32, this.WriteControlBuffer, 4, false, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);

            if (this.ftStatus != 0)
            {
                this.CheckError(this, ftStatus);
                return this.ftStatus;
            }
            // Gives the chip erase time to finish before programming is ended.
            System.Threading.Thread.Sleep(32);

            return ProgEnd();
        }

        public override UInt32 Reset(int Timeout)
        {
            if (TestLink() == false)
                return 0;

            if (ProgBegin() != 0)
                return ftStatus;

            System.Threading.Thread.Sleep(Timeout);

            return ProgEnd();
        }

        protected override UInt32 ReadEEPROMDevice(ref byte[] fEEPROM)
        {

            if (ProgBegin() != 0)
                return ftStatus;

            uint size = (uint)fEEPROM.Length;

            this.ftStatus = SPI_ClearDeviceCmdSequence(this.ftHandle);
            uint page_size = 0x100;
            int loadedPage = 0;

            this.WriteControlBuffer[0] = 0xA0;

            for (uint i = 0; i < size; i++)
            {
                if (i == 0) RunStepEEPROM(this, i);
                this.WriteControlBuffer[1] = (byte)(i >> 8);
                this.WriteControlBuffer[2] = (byte)i;

                this.ftStatus = SPI_AddDeviceReadCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, ref HighInputOutputPinsData);

                if (this.ftStatus != 0)
                {
                    this.CheckError(this, ftStatus);
                    return ProgEnd();
                }
                // Batches up to 256 queued reads before executing, and always flushes on the last
                // byte so a tail shorter than a page is still read.
                if (loadedPage + 1 < page_size && i != size - 1)
                {
                    loadedPage++;
                }
                else
                {
                    // Position of the next byte inside a page. Zero means the batch ended exactly
                    // on a page boundary, so the batch began at i + 1 - page_size; otherwise this
                    // is the final partial batch, which began at i + 1 - startAdress.
                    UInt32 startAdress = (i + 1) % page_size;
                    //All read data functions.
                    this.ftStatus = SPI_ExecuteDeviceCmdSequence(this.ftHandle, this.ReadCMDBuffer, out this.numBytesReturned);
                    for (int j = 0; j <= loadedPage; j++)
                    {
                        if (startAdress == 0)
                            fEEPROM[i + 1 - page_size + j] = this.ReadCMDBuffer[j];
                        else
                            fEEPROM[i + 1 - startAdress + j] = this.ReadCMDBuffer[j];
                    }
                    if (this.ftStatus != 0)
                    {
                        this.CheckError(this, ftStatus);
                        return ProgEnd();
                    }
                    RunStepEEPROM(this, i);
                    loadedPage = 0;
                }
            }

            return ProgEnd();
        }

        protected override UInt32 ReadSignature(IntPtr ftHandle)
        {
            if (ftHandle == IntPtr.Zero)
                return this.ftStatus;

            return ftStatus = AVRmicro_ReadSignature_SPI(ftHandle);
        }

        protected override UInt32 ReadFLASHDevice(ref byte[] fFLASH, UInt32 size_page)
        {
            if (ProgBegin() != 0)
                return ftStatus;

            this.ftStatus = SPI_ClearDeviceCmdSequence(this.ftHandle);

            uint size = (uint)fFLASH.Length;

            int loadedPage = 0;

            for (uint i = 0; i < size; i++)
            {
                // Flash is word-addressed: even bytes use the low-byte read (0x20) with word
                // address i / 2, odd bytes the high-byte read (0x28) and reuse the address bytes
                // set for the even byte.
                if (i % 2 == 0)
                {
                    this.WriteControlBuffer[0] = 0x20;
                    this.WriteControlBuffer[1] = (byte)((i / 2) >> 8);
                    this.WriteControlBuffer[2] = (byte)(i / 2);
                }
                else
                {
                    this.WriteControlBuffer[0] = 0x28;
                }

                this.ftStatus = SPI_AddDeviceReadCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, ref HighInputOutputPinsData);

                // The extended-address write is queued only at these two indexes: once when the
                // first page fills, and once at 131071 + size_page. On images of 128 KiB or less
                // only the first one ever fires.
                if (i == 131071 + size_page || i == size_page - 1)
                {
                    this.WriteControlBuffer[0] = 0x4D;
                    this.WriteControlBuffer[1] = 0x00;
                    // Carries bits 16 and up of the word address (i / 2); zero for the first page,
                    // non-zero only on parts larger than 128 KiB of flash.
                    this.WriteControlBuffer[2] = ((byte)((i / 2) >> 16));

                    this.WriteDataBuffer[0] = 0;

                    this.ftStatus = SPI_AddDeviceWriteCmd(ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);
                }

                if (loadedPage + 1 < size_page)
                {
                    loadedPage++;
                }
                else
                {
                    //All read data functions.
                    this.ftStatus = SPI_ExecuteDeviceCmdSequence(ftHandle, ReadCMDBuffer, out numBytesReturned);
                    for (int j = 0; j <= loadedPage; j++)
                    {
                        // Assumes every batch is exactly size_page bytes. An image whose length is
                        // not a whole number of pages leaves its last bytes queued but never
                        // executed or copied.
                        fFLASH[i + 1 - size_page + j] = ReadCMDBuffer[j];
                    }
                    if (ftStatus != 0)
                    {
                        this.CheckError(this, ftStatus);
                        return this.ProgEnd();
                    }
                    // Progress is reported with the offset of the first byte in the batch just
                    // read.
                    RunStepFLASH(this, (i + 1 - size_page));
                    loadedPage = 0;
                }
            }
            return ProgEnd();
        }

        protected override UInt32 WriteEEPROMDevice(UInt32 size_page, byte[] fEEPROM)
        {
            UInt32 ret = 0;
            // Once page access fails it is switched off for the life of this object, and this and
            // every later call write the EEPROM byte by byte instead.
            if (this.page_access)
                this.page_access = this.WriteEEPROM_PageAccess(size_page, fEEPROM, ref ret);
            if (this.page_access == false)
                ret = this.WriteEEPROM_ByteAccess(size_page, fEEPROM);
            return ret;
        }
        private bool WriteEEPROM_PageAccess(UInt32 size_page, byte[] fEEPROM, ref uint ret)
        {
            if (ProgBegin() != 0)
            {
                ret = ftStatus;
                return false;
            }

            UInt32 size = (uint)fEEPROM.Length;
            int cntPageByte = 0;

            // A page size of zero cannot be paged, so it returns false and the caller falls back
            // to byte access.
            if (size_page != 0)
            {
                for (uint i = 0; i < size; i++)
                {
                    this.WriteControlBuffer[0] = 0xC1;
                    this.WriteControlBuffer[1] = 0x00;
                    // The offset within the page goes in the low address byte, so pages are
                    // limited to 256 bytes.
                    this.WriteControlBuffer[2] = (byte)cntPageByte;

                    this.WriteDataBuffer[0] = fEEPROM[i];

                    this.ftStatus = SPI_AddDeviceWriteCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);

                    if (cntPageByte + 1 < size_page)
                    {
                        cntPageByte++;
                    }
                    else
                    {
                        // Address of the first byte of the page just loaded: after the last byte of
                        // the first page (i = size_page - 1) it is 0, after the second page
                        // size_page, and so on.
                        uint page = i + 1 - size_page;
                        this.WriteControlBuffer[0] = 0xC2;
                        switch (size)
                        {
                            case 128: // 1 * 64(128) - AVR AT90S1200
                                this.WriteControlBuffer[1] = (byte)(page >> 8);
                                // The address goes high byte first; both switch arms give the same
                                // result.
                                this.WriteControlBuffer[2] = (byte)page;
                                break;
                            default: // 2 * 64(128) - AVR ATmega128
                                this.WriteControlBuffer[1] = (byte)(page >> 8);
                                this.WriteControlBuffer[2] = (byte)page;
                                break;
                        }
                        
                        this.WriteDataBuffer[0] = 0x00;
                        
                        this.ftStatus = SPI_AddDeviceWriteCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);
                        // The queued byte loads and the page write go out in one execute; the 4 ms
                        // sleep lets the EEPROM page write finish before it is read back.
                        this.ftStatus = SPI_ExecuteDeviceCmdSequence(this.ftHandle, this.ReadCMDBuffer, out this.numBytesReturned);
                        System.Threading.Thread.Sleep(4);

                        if (this.ftStatus != 0)
                        {
                            this.CheckError(this, ftStatus);
                            ret = ftStatus;
                            return false;
                        }

                        // ---------- EEPROM write verify ----------
                        bool flag_writeError = true;
                        UInt32 cntWriteVerify = 0;
                        // Reads the whole page back, up to 10 times with 1 ms between tries. A
                        // mismatch after all tries reports ERROR_PAGE_ACCESS, ends programming and
                        // returns false, so the caller retries everything byte by byte.
                        for (; flag_writeError && cntWriteVerify < 10; )
                        {
                            // The result status is not checked here; a failed read is seen only as
                            // a data mismatch.
                            this.TestWritePageEeprom(i + 1 - size_page, size_page);
                            for (UInt32 j = 0; j < size_page; j++)
                            {
                                if (this.ReadDataBuffer[j] != fEEPROM[(i + 1 - size_page) + j])
                                {
                                    cntWriteVerify++;
                                    flag_writeError = true;
                                    break;
                                }
                                else
                                {
                                    flag_writeError = false;
                                }
                            }
                            System.Threading.Thread.Sleep(1);
                        }
                        if (flag_writeError)
                        {
                            this.CheckError(this, CONSTS.ERROR_PAGE_ACCESS);
                            this.ProgEnd();
                            return false;
                        }

                        this.RunStepEEPROM(this, (i + 1 - size_page));
                        cntPageByte = 0;
                    }


                    // Reports progress on the last byte even when the image does not end on a page
                    // boundary; those trailing bytes are loaded but never committed by a page
                    // write.
                    if (i == size - 1)
                        this.RunStepEEPROM(this, i);
                }
            }
            else
            {
                this.ProgEnd();
                return false;
            }
            ret = ProgEnd();
            return true;
        }
        private UInt32 WriteEEPROM_ByteAccess(UInt32 size_page, byte[] fEEPROM)
        {
            if (ProgBegin() != 0)
                return ftStatus;

            uint size = (uint)fEEPROM.Length;

            for (uint i = 0; i < size; i++)
            {
                this.WriteControlBuffer[0] = 0xC0;
                this.WriteControlBuffer[1] = (byte)(i >> 8);
                this.WriteControlBuffer[2] = (byte)i;

                this.WriteDataBuffer[0] = fEEPROM[i];

                this.ftStatus = SPI_Write(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);

                if (ftStatus != 0)
                {
                    this.CheckError(this, ftStatus);
                    return ftStatus;
                }

                // ---------- EEPROM write verify ----------
                bool flag_writeError = true;
                UInt32 cntWriteVerify = 0;
                // Polls the byte just written up to 10 times, 1 ms apart. On a persistent mismatch
                // it reports ERROR_WRITE and carries on with the next address.
                for (; flag_writeError && cntWriteVerify < 10; )
                {
                    System.Threading.Thread.Sleep(1);

                    if (TestWriteByteEeprom(i) != fEEPROM[i])
                    {
                        cntWriteVerify++;
                    }
                    else
                    {
                        flag_writeError = false;
                    }

                    // Any transfer error during read-back stops the whole write without ending
                    // programming.
                    if (this.ftStatus != 0)
                    {
                        this.CheckError(this, ftStatus);
                        return ftStatus;
                    }
                }
                if (flag_writeError)
                    this.CheckError(this, CONSTS.ERROR_WRITE);
                this.RunStepEEPROM(this, i);
            }

            return ProgEnd();
        }

        protected override UInt32 WriteFLASHDevice(UInt32 size_page, byte[] fFLASH)
        {
            if (ProgBegin() != 0)
                return ftStatus;

            this.ftStatus = SPI_ClearDeviceCmdSequence(this.ftHandle);

            UInt32 size = (uint)fFLASH.Length;
            int cntPageByte = 0;

            for (UInt32 i = 0; i < size; i++)
            {
                // Even bytes load the low half of a page word and odd bytes the high half; the
                // word offset inside the page is cntPageByte / 2, e.g. byte 5 of a page goes to
                // word 2, high half.
                if (i % 2 == 0)
                {
                    this.WriteControlBuffer[0] = 0x40;
                    this.WriteControlBuffer[1] = 0;
                    this.WriteControlBuffer[2] = (byte)(cntPageByte / 2);
                }
                else
                {
                    this.WriteControlBuffer[0] = 0x48;
                }

                this.WriteDataBuffer[0] = fFLASH[i];

                this.ftStatus = SPI_AddDeviceWriteCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);

                //Paging 지원하는 flash write cmd(3byte) 
                if (i == 131071 + size_page || i == size_page - 1)
                {
                    this.WriteControlBuffer[0] = 0x4D;
                    this.WriteControlBuffer[1] = 0x00;
                    this.WriteControlBuffer[2] = ((byte)((i / 2) >> 16));

                    this.WriteDataBuffer[0] = 0;

                    this.ftStatus = SPI_AddDeviceWriteCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);
                }

                if (cntPageByte + 1 < size_page)
                {
                    cntPageByte++;
                }
                else
                {
                    uint page = (i + 1 - size_page) / size_page;
                    this.WriteControlBuffer[0] = 0x4C;

                    // The page number is split across the two address bytes according to the image
                    // size; e.g. for 8192 bytes page 9 gives 9 >> 3 = 1 and (9 << 5) truncated to
                    // 0x20.
                    switch (size)
                    {
                        case 2048: // 16 * 128 - AVR AT90S1200
                            this.WriteControlBuffer[1] = (byte)(page >> 4);
                            this.WriteControlBuffer[2] = (byte)(page << 4);
                            break;
                        case 8192: // 64 * 128 - AVR ATmega128
                            this.WriteControlBuffer[1] = (byte)(page >> 3);
                            this.WriteControlBuffer[2] = (byte)(page << 5);
                            break;
                        case 16384: // 128 * 128 - AVR ATmega128
                        case 32768: // 256 * 128 - AVR ATmega128
                            this.WriteControlBuffer[1] = (byte)(page >> 2);
                            this.WriteControlBuffer[2] = (byte)(page << 6);
                            break;
                        case 65536: // 512 * 128 - AVR ATmega128
                        case 131072: // 1024 * 128 - AVR ATmega128
                        default: // 2 * 64(128) - AVR ATmega128
                            this.WriteControlBuffer[1] = (byte)(page >> 1);
                            this.WriteControlBuffer[2] = (byte)(page << 7);
                            break;
                    }
                    
                    this.WriteDataBuffer[0] = 0x00;
                    
                    this.ftStatus = SPI_AddDeviceWriteCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);

                    // One execute sends the whole page of loads plus the page-write command as a
                    // single sequence.
                    this.ftStatus = SPI_ExecuteDeviceCmdSequence(this.ftHandle, this.ReadCMDBuffer, out this.numBytesReturned);
                    if (ftStatus != 0)
                    {
                        this.CheckError(this, ftStatus);
                        return ProgEnd();
                    }
                    // Waits for the page write to finish before the read-back.
                    System.Threading.Thread.Sleep(9);

                    // ---------- FLASH write verify ----------
                    bool flag_writeError = true;
                    UInt32 cntWriteVerify = 0;
                    // Read-back checks only the first byte of the page, up to 10 tries; a mismatch
                    // after that is reported as ERROR_WRITE but the write goes on with the next
                    // page.
                    for (; flag_writeError && cntWriteVerify < 10; )
                    {
                        // Stops on a non-zero ftStatus, which TestWriteByteFlash sets from its
                        // SPI_Read.
                        if (this.TestWriteByteFlash(i + 1 - size_page) != fFLASH[i + 1 - size_page])
                        {
                            cntWriteVerify++;
                        }
                        else
                        {
                            flag_writeError = false;
                        }

                        if (ftStatus != 0)
                        {
                            this.CheckError(this, ftStatus);
                            return ftStatus;
                        }
                        System.Threading.Thread.Sleep(1);
                    }
                    if (flag_writeError)
                        this.CheckError(this, CONSTS.ERROR_WRITE);

                    this.RunStepFLASH(this, (i + 1 - size_page));
                    cntPageByte = 0;
                }
            }
            return ProgEnd();
        }

        protected override UInt32 ProgBegin()
        {
            StartCondition.bClockPinState = false;
            StartCondition.bChipSelectPinState = false;
            StartCondition.bDataOutPinState = false;
            StartCondition.ChipSelectPin = 0;

            this.WriteControlBuffer[0] = 0xAC;
            this.WriteControlBuffer[1] = 0x53;
            this.WriteControlBuffer[2] = 0x00;
            this.WriteControlBuffer[3] = 0x00;
            // Clocks out only the first two enable bytes and reads 16 bits back; ReadDataBuffer[0]
            // must hold the 0x53 echo. DEVICE_MISSING is returned, and kept in ftStatus for the
            // callers that return it, when it does not.
            this.ftStatus = SPI_Read(this.ftHandle, ref StartCondition, true, false, 16, this.WriteControlBuffer, 2, true, false, 16, this.ReadDataBuffer, out this.numBytesReturned, ref HighInputOutputPinsData);
            if (this.ftStatus != 0)
            {
                this.CheckError(this, ftStatus);
                return ftStatus;
            }
            if (ReadDataBuffer[0] != 0x53)
                return this.ftStatus = CONSTS.DEVICE_MISSING;
            return ftStatus;
        }
        protected override UInt32 ProgEnd()
        {
            this.WriteControlBuffer[0] = 0xF0;
            this.WriteControlBuffer[1] = 0x00;
            this.WriteControlBuffer[2] = 0x00;

            // Releases chip select (pin index 1, high) to end the session. The read polls busy:
            // bit 0 set, or a transfer error, gives 0x66.
            StartCondition.bChipSelectPinState = true;
            StartCondition.ChipSelectPin = 1;

            this.ftStatus = SPI_Read(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, this.ReadDataBuffer, out this.numBytesReturned, ref HighInputOutputPinsData);

            // A busy chip is reported as 0x66 even when the transfer itself succeeded.
            if ((ReadDataBuffer[0] & 0x01) != 0 || ftStatus != 0)
                return 0x66;
            else
                return 0;
        }

        private byte TestWriteByteEeprom(UInt32 adress)
        {
            this.WriteControlBuffer[0] = 0xA0;
            this.WriteControlBuffer[1] = (byte)(adress >> 8);
            this.WriteControlBuffer[2] = (byte)adress;
            this.ftStatus = SPI_Read(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, this.ReadDataBuffer, out this.numBytesReturned, ref HighInputOutputPinsData);
            return ReadDataBuffer[0];
        }
        private UInt32 TestWritePageEeprom(UInt32 adress, uint size)
        {
            this.WriteControlBuffer[0] = 0xA0;

            for (int i = 0; i < size; i++)
            {
                this.WriteControlBuffer[1] = (byte)((adress + i) >> 8);
                this.WriteControlBuffer[2] = (byte)(adress + i);
                this.ftStatus = SPI_AddDeviceReadCmd(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, ref HighInputOutputPinsData);
            }
            // Results land in ReadDataBuffer, which the page verify compares against the source
            // bytes.
            this.ftStatus = SPI_ExecuteDeviceCmdSequence(this.ftHandle, this.ReadDataBuffer, out this.numBytesReturned);
            return this.ftStatus;
        }
        private byte TestWriteByteFlash(UInt32 adress)
        {
            this.WriteControlBuffer[0] = 0x20;
            // Takes a byte address: adress >> 1 is the word address, so bits 9 and up land in the
            // high address byte. Always reads the low byte (0x20), so it is only correct for even
            // addresses.
            this.WriteControlBuffer[1] = (byte)(adress >> 9);
            this.WriteControlBuffer[2] = (byte)(adress >> 1);
            this.ftStatus = SPI_Read(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, this.ReadDataBuffer, out this.numBytesReturned, ref HighInputOutputPinsData);
            return ReadDataBuffer[0];
        }
        private UInt32 AVRmicro_ReadSignature_SPI(IntPtr ftHandle)
        {
            if (ftHandle == IntPtr.Zero)
                return ftStatus;

            if (TestLink() == false)
                return 0;

            if (ProgBegin() != 0)
                return ftStatus;

            this.ftStatus = SPI_ClearDeviceCmdSequence(ftHandle);
            this.WriteControlBuffer[0] = 0x30;
            this.WriteControlBuffer[1] = 0x00;
            for (int i = 0; i < 3; i++)
            {
                this.WriteControlBuffer[2] = Convert.ToByte(i);
                // Only signature addresses 0 to 2 are read; the mask keeps the index in two bits.
                this.WriteControlBuffer[2] &= 0x03;
                this.ftStatus = SPI_AddDeviceReadCmd(ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, ref HighInputOutputPinsData);
            }
            // The three queued reads come back in order in ReadCMDBuffer[0..2].
            this.ftStatus = SPI_ExecuteDeviceCmdSequence(ftHandle, this.ReadCMDBuffer, out this.numBytesReturned);

            if (this.ftStatus == 0)
                this.tSignature = new UNIVERSIAL_SIGNATURE(this.ReadCMDBuffer[0], this.ReadCMDBuffer[1], this.ReadCMDBuffer[2]);
            else
                this.CheckError(this, ftStatus);
            // The returned value is the ProgEnd status, so a failed signature read can still
            // return 0 when the chip is not busy.
            return ProgEnd();
        }
        protected override bool AVR_ReadCalibrationByte(byte adres, ref int byt)
        {
            if (TestLink() == false)
                return false;

            if (ProgBegin() != 0)
                return false;
            this.WriteControlBuffer[0] = 0x38;
            this.WriteControlBuffer[1] = 0x00;
            this.WriteControlBuffer[2] = adres;
            // Only the low two bits of adres are used, so addresses 0 to 3 are reachable.
            this.WriteControlBuffer[2] &= 0x03;
            this.ftStatus = SPI_Read(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, this.ReadDataBuffer, out this.numBytesReturned, ref HighInputOutputPinsData);
            if (this.ftStatus != 0)
            {
                ProgEnd();
                return false;
            }
            else
            {
                byt = ReadDataBuffer[0];
                ProgEnd();
                return true;
            }
        }

        protected override void fOnSetFuseAndLock(object sender, MyFuseBits e)
        {
            byte val = 0;

            if ((e.Status = ProgBegin()) != 0)
                return;

            // Packs the eight fuse flags into one byte, bit j from e.bit[j]; e.g. bits 0 and 3 set
            // give 0x09.
            for (int j = 0; j < 8; j++)
                if (e.bit[j])
                    val += Convert.ToByte(1 << j);

            switch (e.Fnum)
            {
                case 3:
                    this.WriteControlBuffer[0] = 0xAC;
                    this.WriteControlBuffer[1] = 0xE0;
                    this.WriteControlBuffer[2] = 0x00;
                    // For Fnum 3 the top two bits are forced to 1 before writing.
                    this.WriteDataBuffer[0] = (byte)(val | 0xC0);
                    break;
                case 2:
                    this.WriteControlBuffer[0] = 0xAC;
                    this.WriteControlBuffer[1] = 0xA0;
                    this.WriteControlBuffer[2] = 0x00;
                    this.WriteDataBuffer[0] = val;
                    break;

                case 1:
                    this.WriteControlBuffer[0] = 0xAC;
                    this.WriteControlBuffer[1] = 0xA8;
                    this.WriteControlBuffer[2] = 0x00;
                    this.WriteDataBuffer[0] = val;
                    break;


                case 0:
                    this.WriteControlBuffer[0] = 0xAC;
                    this.WriteControlBuffer[1] = 0xA4;
                    this.WriteControlBuffer[2] = 0x00;
                    this.WriteDataBuffer[0] = val;
                    break;
                default:
                    return;
            }
            // A failed write is reported and its status given back in e; the 11 ms sleep covers the
            // fuse write time before programming ends.
            this.ftStatus = SPI_Write(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, 8, this.WriteDataBuffer, 1, ref WaitDataWriting, ref HighInputOutputPinsData);
            if (this.ftStatus != 0)
            {
                this.CheckError(this, ftStatus);
                e.Status = ftStatus;
            }
            System.Threading.Thread.Sleep(11);
            ProgEnd();
        }

        protected override void fOnReadFuseAndLock(object sender, MyFuseBits e)
        {
            if ((e.Status = ProgBegin()) != 0)
                return;

            switch (e.Fnum)
            {
                case 3:
                    this.WriteControlBuffer[0] = 0x58;
                    this.WriteControlBuffer[1] = 0x00;
                    this.WriteControlBuffer[2] = 0x00;
                    break;
                case 2:
                    this.WriteControlBuffer[0] = 0x50;
                    this.WriteControlBuffer[1] = 0x00;
                    this.WriteControlBuffer[2] = 0x00;
                    break;
                case 1:
                    this.WriteControlBuffer[0] = 0x58;
                    this.WriteControlBuffer[1] = 0x08;
                    this.WriteControlBuffer[2] = 0x00;
                    break;
                case 0:
                    this.WriteControlBuffer[0] = 0x50;
                    this.WriteControlBuffer[1] = 0x08;
                    this.WriteControlBuffer[2] = 0x00;
                    break;
                default:
                    // 6000 marks an unknown fuse number; nothing is read and programming is not
                    // ended.
                    e.Status = 6000;
                    return;
            }
            this.ftStatus = SPI_Read(this.ftHandle, ref StartCondition, true, false, 24, this.WriteControlBuffer, 3, true, false, 8, this.ReadDataBuffer, out this.numBytesReturned, ref HighInputOutputPinsData);
            if (this.ftStatus == 0)
            {
                e.bits = this.ReadDataBuffer[0];
                e.Status = 0;
            }
            else
            {
                e.Status = ftStatus;
            }
            ProgEnd();
        }

        #endregion
    }
}
