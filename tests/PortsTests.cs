using System;
using Xunit;

namespace LANDARA.Tests
{
    public class PortsTests
    {
        const string Three = "FT232R USB UART ExampleUser;Dual RS232 A;Dual RS232 B";

        static uint LocationOf(int place)
        {
            uint count = 0;
            var driver = new FTD2XX_NET.FTDI();
            driver.GetNumberOfDevices(ref count);
            var list = new FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[count];
            driver.GetDeviceList(list);
            return list[place].LocId;
        }

        [Fact]
        public void OpenPortFindsEachAdaptersChannel()
        {
            Plug.Set("FTDI_DEVICES", Three);
            var port = new FTDI_PORT();
            // OpenPort returns the channel's location as the handle, so channel 1 is the Dual
            // RS232 A entry.
            Assert.Equal((IntPtr)LocationOf(1), port.OpenPort(1));
            Assert.False(port.IsOpen(2));
            Assert.NotEqual(IntPtr.Zero, port.OpenPort(2));
            Assert.True(port.IsOpen(2));
            Assert.Equal("COM3", port.NamePorts[1]);
            port.ClosePort(2);
            Assert.False(port.IsOpen(2));

            var uart = new UARTPort();
            Assert.NotEqual(IntPtr.Zero, uart.OpenPort(1));
            Assert.True(uart.IsOpen(1));
            // With this list, UARTPort answers zero for index 2.
            Assert.Equal(IntPtr.Zero, uart.OpenPort(2));
            var ft232 = new FT232UartPort();
            // FT232UartPort answers 1 rather than a location.
            Assert.Equal((IntPtr)1, ft232.OpenPort(1));
            Assert.True(ft232.IsOpen(1));
        }

        [Fact]
        public void NothingAttachedOpensNothing()
        {
            Plug.Set("FTDI_DEVICES", null);
            // An unset FTDI_DEVICES means an empty list, so every kind of port answers
            // IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, new FTDI_PORT().OpenPort(1));
            Assert.Equal(IntPtr.Zero, new FTDI_PORT().OpenPort(2));
            Assert.Equal(IntPtr.Zero, new UARTPort().OpenPort(1));
            Assert.Equal(IntPtr.Zero, new FT232UartPort().OpenPort(1));
            // A lone B half is not enough for FTDI_PORT to open channel 1.
            Plug.Set("FTDI_DEVICES", "Dual RS232 B");
            Assert.Equal(IntPtr.Zero, new FTDI_PORT().OpenPort(1));
        }

        [Fact]
        public void SerialLineSettingsReachTheOpenDeviceOnly()
        {
            Plug.Set("FTDI_DEVICES", Three);
            var port = new FTDI_PORT();
            port.BaudRate = 19200;
            port.Size = 8;
            // Before any open the settings are not kept: the baud rate reads its 9600 default and
            // the size reads 0.
            Assert.Equal(9600u, port.BaudRate);
            Assert.Equal(0, port.Size);

            port.OpenPort(2);
            port.BaudRate = 115200;
            port.Size = 8;
            // Size 6 and stop bits 1 are expected to be refused, so the earlier 8 and 2 remain.
            port.Size = 6;
            port.StopBits = 2;
            port.StopBits = 1;
            // Parity is given as text, which reads back upper-cased and maps to Parity 1, while an
            // unknown text falls back to НЕТ.
            port.ParityStr = "нечет";
            Assert.Equal(115200u, port.BaudRate);
            Assert.Equal(8, port.Size);
            Assert.Equal(2, port.StopBits);
            Assert.Equal(1, port.Parity);
            Assert.Equal("НЕЧЕТ", port.ParityStr);
            port.ParityStr = "?";
            Assert.Equal("НЕТ", port.ParityStr);

            port.ClosePort(2);
            // After closing, a parity setting is not kept and reads 0.
            port.Parity = 3;
            Assert.Equal(0, port.Parity);
        }

        [Fact]
        public void WrittenDataIsReadBack()
        {
            Plug.Set("FTDI_DEVICES", Three);
            var port = new FTDI_PORT();
            // Writing with nothing open sends nothing and returns 0.
            Assert.Equal(0u, port.WriteData("lost", 4));
            port.OpenPort(2);
            Assert.Equal(5u, port.WriteData("hello", 5));
            Assert.Equal(5u, port.ReadData(out string text));
            Assert.Equal("hello", text);

            var uart = new UARTPort();
            uart.OpenPort(1);
            uart.WriteData("AT", 2);
            uart.ReadData(out text);
            Assert.Equal("AT", text);

            var ft232 = new FT232UartPort();
            ft232.OpenPort(1);
            Assert.Equal(3u, ft232.WriteData(new byte[] { 1, 2, 0xFF }, 3));
            var read = new byte[65536];
            // ReadData returns the count read, and only the first three bytes of the large buffer
            // are compared.
            Assert.Equal(3u, ft232.ReadData(read));
            Assert.Equal(new byte[] { 1, 2, 0xFF }, read[..3]);
            ft232.ClosePort(1);
            // Once the port is closed, reading returns 0.
            Assert.Equal(0u, ft232.ReadData(read));
        }
    }
}
