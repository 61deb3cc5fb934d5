/*
 * Drives a two-channel FTDI device through one driver handle, where port 1 is only a location
 * lookup and port 2 is the channel that is opened and used for string reads and writes. OpenPort
 * must run first: it finds the device whose description equals NameDevice, and the setting
 * properties then push values to the driver, keeping a new value only when the driver accepts it.
 * These properties hide the PORTS ones with new, so code holding a PORTS reference reaches the
 * plain stored fields and makes no driver call.
 */
using System;
using FTD2XX_NET;

namespace LANDARA
{
    public class FTDI_PORT: PORTS
    {
        /// <summary>
        /// Single handle shared by every read, write, setting and close in this class and its
        /// subclasses.
        /// </summary>
        protected FTDI myFtdiDevice = new FTDI();

        public FTDI_PORT()
        {
            CountPorts=2;
            myNameDevice = "Dual RS232 A";
        }

        public new uint BaudRate
        {
            get { return myBaudRate; }
            set 
            {
                // Keeps the rate only on FT_OK, so the getter returns the last accepted rate, 9600
                // by default.
                if (myFtdiDevice.SetBaudRate(value) == FTDI.FT_STATUS.FT_OK)
                    myBaudRate = value; 
            }
        }

        public override UInt32 WriteData(string data, int lendata)
        {
            if (myFtdiDevice.IsOpen)
            {
                UInt32 numBytesWrite = 0;
                myFtdiDevice.Write(data, lendata, ref numBytesWrite);
                return numBytesWrite;
            }
            else
                return 0;
        }

        public override UInt32 ReadData(out string data)
        {
            if (myFtdiDevice.IsOpen)
            {
                UInt32 Bytes = 0;
                myFtdiDevice.Read(out data, 65536, ref Bytes);
                return Bytes;
            }
            else
            {
                data = "";
                return 0;
            }
        }


        public override bool IsOpen(uint NumPort)
        {
            // Port 1 is never opened as a handle, so it always reports true; only port 2 reflects
            // the driver state.
            if (NumPort==1)
                return true;
            else if (NumPort == 2)
                return myFtdiDevice.IsOpen;
            else
                return false;

        }

        public override IntPtr OpenPort(uint NumPort)
        {
            uint devCnt = 0, idx = 0;
            FTDI.FT_DEVICE_INFO_NODE[] devInfo;

            if (myFtdiDevice.GetNumberOfDevices(ref devCnt) == FTDI.FT_STATUS.FT_OK)
            {
                devInfo = new FTDI.FT_DEVICE_INFO_NODE[devCnt];

                if (myFtdiDevice.GetDeviceList(devInfo) != FTDI.FT_STATUS.FT_OK)
                    return IntPtr.Zero;

                for (int i = 0; i < devCnt; i++)
                {
                    if (devInfo[i].Description == NameDevice)
                    {
                        // Stored 1-based so that zero can mean no match: a match at i = 0 gives
                        // idx = 1.
                        idx = (uint)i+1;
                        break;
                    }
                }
                if (idx == 0) // не найдено устройство
                    return IntPtr.Zero;

               
            }
           
            else
                return IntPtr.Zero;
            if (NumPort == 2)
            {
                if (myFtdiDevice.OpenBySerialNumber(devInfo[idx].SerialNumber.ToString()) == FTDI.FT_STATUS.FT_OK)
                {
                    // Read timeout 2 ms and write timeout 1 ms, then the stored baud rate is
                    // applied to the new handle.
                    myFtdiDevice.SetTimeouts(2, 1);
                    myFtdiDevice.SetBaudRate(this.BaudRate);
                    // Any non-zero return means success; it is the 1-based device position cast to
                    // IntPtr.
                    return (IntPtr)idx;
                }
                else
                    return IntPtr.Zero;
            }
            else if (NumPort == 1)
            {
                // Port 1 opens nothing and returns the driver-reported location ID of the matching
                // device.
                return (IntPtr)devInfo[idx-1].LocId;
            }
            else
                return IntPtr.Zero;
        }

        public override void ClosePort(uint NumPort)
        {
            if (myFtdiDevice.IsOpen)
                myFtdiDevice.Close();
        }

        public new string[] NamePorts
        {
            get 
            {
                    // Queries the driver for the COM port name on each read and does not use
                    // myNamePorts; slot 0 stays empty and slot 1 holds the name.
                    string[] t = new string[2];               
                    string ComPort;
                    myFtdiDevice.GetCOMPort(out ComPort);
                    t[0] = "";
                    t[1] = ComPort;
                    return t;
            }
            set 
            {
                if (myNamePorts != value)
                    myNamePorts = value;
            }
        }

        public new byte Size
        {
            get { return mySize; }
            set 
            {
                // Accepts only 7 or 8, sends it with the current stop bits and parity, and keeps
                // it only on FT_OK.
                if (mySize != value)
                    if (value == 7 || value == 8)
                        if (myFtdiDevice.SetDataCharacteristics(value, this.StopBits, this.Parity) == FTDI.FT_STATUS.FT_OK)
                            mySize = value;
            }
        }

        public new byte StopBits
        {
            get { return myStopBits; }
            set {
                if (myStopBits != value)
                {
                    // Only 0 and 2 pass, the FTD2XX codes for one and two stop bits.
                    if (value == 2 || value == 0)
                        if (myFtdiDevice.SetDataCharacteristics(this.Size, value, this.Parity) == FTDI.FT_STATUS.FT_OK)
                            myStopBits = value;
                }
}
        }

        public new byte Parity
        {
            get { return myParity; }
            set 
            {
                // Any byte reaches the driver unchecked; 0 to 4 are the FTD2XX codes for none,
                // odd, even, mark and space.
                if (myParity != value)
                    if (myFtdiDevice.SetDataCharacteristics(this.Size, this.StopBits, value) == FTDI.FT_STATUS.FT_OK)
                        myParity = value;
            }
        }

        public new string ParityStr
        {
            get 
            {
                switch (myParity)
                {
                    case 2:
                        return "ЧЕТ";
                    case 1:
                        return "НЕЧЕТ";
                    case 0:
                        return "НЕТ";
                    case 3:
                        return "МАРКЕР";
                    case 4:
                        return "ПРОБЕЛ";
                    default:
                        return "НЕИЗВЕСТЕН";
                }
            }

            set
            {
                // Goes through Parity, so the driver is updated; an unknown name sets 0, which
                // this getter shows as НЕТ.
                switch (value.ToUpper())
                {
                    case "ЧЕТ":
                        Parity = 2;
                        break;
                    case "НЕЧЕТ":
                        Parity = 1;
                        break;
                    case "НЕТ":
                        Parity = 0;
                        break;
                    case "МАРКЕР":
                        Parity = 3;
                        break;
                    case "ПРОБЕЛ":
                        Parity = 4;
                        break;
                    default:
                        Parity = 0;
                        break;
                }

            }
        }

    }
}
