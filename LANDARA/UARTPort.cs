/*
 * Single-channel form of FTDI_PORT: port 1 is the channel opened through the shared driver handle,
 * and port 2 always reports closed and never opens. It keeps the base constructor's device name
 * and port count of 2 unless a subclass changes them.
 */
using System;
using FTD2XX_NET;
namespace LANDARA
{
    public class UARTPort : FTDI_PORT
    {
        public UARTPort() { }

        public override bool IsOpen(uint NumPort)
        {
            if (NumPort == 2)
                return false;

            if (NumPort == 1)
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
                        idx = (uint)i + 1;
                        break;
                    }
                }
                if (idx == 0) // не найдено устройство
                    return IntPtr.Zero;
            }

            else
                return IntPtr.Zero;
            if (NumPort == 1)
            {
                // idx is 1-based, so idx - 1 picks the matching entry; a match at i = 0 opens
                // devInfo[0].
                if (myFtdiDevice.OpenBySerialNumber(devInfo[idx - 1].SerialNumber.ToString()) == FTDI.FT_STATUS.FT_OK)
                {
                    // Same 2 ms read and 1 ms write timeouts and baud rate as the base class
                    // applies to its port 2.
                    myFtdiDevice.SetTimeouts(2, 1);
                    myFtdiDevice.SetBaudRate(this.BaudRate);
                    return (IntPtr)idx;
                }
                else
                    return IntPtr.Zero;
            }
            else if (NumPort == 2)
            {
                return IntPtr.Zero;
            }
            else
                return IntPtr.Zero;
        }
    }
}
