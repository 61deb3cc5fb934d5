// Programs an Intel HEX file into the flash of the chip on an FTDI adapter, as a caller of LANDARA
// would: example [spi|jtag|v850] firmware.hex
using System;
using LANDARA;

if (args.Length == 0)
{
    Console.WriteLine("usage: example [spi|jtag|v850] firmware.hex");
    return 2;
}
// With one argument that argument is the file and the programmer defaults to "spi", and any
// unknown name also takes the SPI case; "example fw.hex" gives programmer "spi" and file fw.hex.
string programmer = args.Length > 1 ? args[0] : "spi";
FTDI_PORT port = new FTDI_PORT();
// Typed as AVRmicroJTAG so that any of the three programmer classes can be held here.
AVRmicroJTAG device;
try
{
    switch (programmer)
    {
        case "jtag": device = new AVRmicroJTAG(port, 0, false); break;
        case "v850": device = new V850SPI(port, 0, false); break;
        default: device = new AVRmicroSPI(port, 0, false); break;
    }
}
catch (Exception e)
{
    Console.WriteLine("no adapter: " + e.Message);
    return 1;
}
int errors = 0;
// Counts every error raised from here on; the count decides the result and the exit code.
device.OnError += (sender, e) => { errors++; Console.WriteLine("error " + e.CodeError + ": " + e.TextCodeError); };

SIGNATURE chip = device.mySignature;
Console.WriteLine("chip: " + chip.Manufactured + " " + chip.Device + ", flash " + chip.SizeFlashMemory + " bytes (pages of " + chip.FLASHPageSize
    + "), EEPROM " + chip.SizeEEPRomMemory + " bytes, clock " + device.clockFrequencyHz);
// A missing link or a zero flash size means no chip, so the adapter is freed before exiting.
if (!device.Link || chip.SizeFlashMemory == 0)
{
    Console.WriteLine("no chip answers");
    device.Free();
    return 1;
}

// The HEX file in rows of 16 bytes; what it leaves out stays 0xFF.
WorksFiles hex = new WorksFiles((int)chip.SizeFlashMemory / 16, 16);
hex.NameFile = args[args.Length - 1];
byte[] image = new byte[chip.SizeFlashMemory];
for (int row = 0; row < image.Length; row += 16)
    Array.Copy(hex.Data(row), 0, image, row, 16);

device.Erase();
device.FLASH = image;
device.WriteFLASH();
// Any error during erase or write fails the run before any read-back.
bool same = errors == 0;
if (device is V850SPI)
    Console.WriteLine(same ? "written " + image.Length + " bytes, every status NEC_ACK (the protocol reads nothing back)" : "write failed");
else
{
    device.RefreshFLASH();
    // Once any byte read back differs, same stays false.
    for (int i = 0; i < image.Length; i++)
        same &= device.FLASH[i] == image[i];
    Console.WriteLine(same ? "written and verified " + image.Length + " bytes" : "verify failed");
}
device.Free();
// Exit 0 on success, 1 on any failure; 2 is kept for usage.
return same ? 0 : 1;
