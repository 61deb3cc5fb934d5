// Stand-in for FTDI's managed D2XX driver wrapper (FTD2XX_NET), which no registry serves, and for
// the adapters plugged into this machine. Only the members that the library's ports call are here.
// The attached adapters come from the setting FTDI_DEVICES: their descriptions, separated by ';',
// in the driver's order; unset or empty means nothing is plugged in. An open channel behaves as a
// loopback plug: what is written is read back, in order.
using System;
using System.Collections.Generic;
using System.Text;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
            public string SerialNumber;
            public uint LocId;
        }

        // The open channel: its place in the list and the bytes written to it, not yet read back.
        int openIndex = -1;
        readonly Queue<byte> loopback = new Queue<byte>();

        /// <summary>
        /// The adapters listed now: entry i gets serial number "FT" + (i + 1) in six digits and
        /// location 0x1000 + i + 1 (the MPSSE stand-ins in stubs/ftc derive the same location).
        /// </summary>
        static List<FT_DEVICE_INFO_NODE> Attached()
        {
            List<FT_DEVICE_INFO_NODE> list = new List<FT_DEVICE_INFO_NODE>();
            string setting = Environment.GetEnvironmentVariable("FTDI_DEVICES") ?? "";
            string[] names = setting.Split(';');
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Length == 0) continue;
                FT_DEVICE_INFO_NODE node = new FT_DEVICE_INFO_NODE();
                node.Description = names[i];
                node.SerialNumber = "FT" + (list.Count + 1).ToString("D6");
                node.LocId = (uint)(0x1000 + list.Count + 1);
                list.Add(node);
            }
            return list;
        }

        public bool IsOpen
        {
            get { return openIndex >= 0; }
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Attached().Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            List<FT_DEVICE_INFO_NODE> list = Attached();
            for (int i = 0; i < devicelist.Length && i < list.Count; i++)
                devicelist[i] = list[i];
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            List<FT_DEVICE_INFO_NODE> list = Attached();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].SerialNumber == serialnumber)
                {
                    openIndex = i;
                    loopback.Clear();
                    return FT_STATUS.FT_OK;
                }
            }
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close()
        {
            if (!IsOpen) return FT_STATUS.FT_INVALID_HANDLE;
            openIndex = -1;
            loopback.Clear();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        /// <summary>
        /// The port name of the open channel, "COM" and its place in the list counted from 1.
        /// </summary>
        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = "";
            if (!IsOpen) return FT_STATUS.FT_INVALID_HANDLE;
            ComPortName = "COM" + (openIndex + 1);
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (!IsOpen) return FT_STATUS.FT_INVALID_HANDLE;
            for (int i = 0; i < numBytesToWrite && i < dataBuffer.Length; i++)
            {
                loopback.Enqueue(dataBuffer[i]);
                numBytesWritten++;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(string dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            return Write(Encoding.Latin1.GetBytes(dataBuffer), numBytesToWrite, ref numBytesWritten);
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (!IsOpen) return FT_STATUS.FT_INVALID_HANDLE;
            while (numBytesRead < numBytesToRead && loopback.Count > 0)
                dataBuffer[numBytesRead++] = loopback.Dequeue();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            byte[] bytes = new byte[Math.Min(numBytesToRead, (uint)loopback.Count)];
            FT_STATUS status = Read(bytes, numBytesToRead, ref numBytesRead);
            dataBuffer = Encoding.Latin1.GetString(bytes, 0, (int)numBytesRead);
            return status;
        }
    }
}
