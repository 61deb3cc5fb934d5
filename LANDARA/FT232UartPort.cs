/*
 * Single-channel variant of UARTPort that looks for its own device description and adds byte-array
 * read and write next to the inherited string ones. Its constructor runs after the base
 * constructors and replaces their port count and device name.
 */
using System;
using FTD2XX_NET;

namespace LANDARA
{
    public class FT232UartPort : UARTPort
    {
        public FT232UartPort()
        {
            CountPorts = 1;
            myNameDevice = "FT232R USB UART ExampleUser";
        }

        public UInt32 WriteData(byte[] data, int lendata)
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

        public UInt32 ReadData(byte[] data)
        {
            if (myFtdiDevice.IsOpen)
            {
                UInt32 Bytes = 0;
                // Asks the driver for up to 65536 bytes and returns the count actually read.
                myFtdiDevice.Read(data, 65536, ref Bytes);
                return Bytes;
            }
            else
            {
                
                return 0;
            }
        }

        public override bool IsOpen(uint NumPort)
        {
            if (NumPort == 1)
                return myFtdiDevice.IsOpen;
            else
                return false;

        }

    }
}
