using System;
using System.Collections.Generic;
using Xunit;

namespace LANDARA.Tests
{
    public class AVRmicroSPITests
    {
        /// <summary>
        /// The optional divisor goes straight to the constructor: with 2 the clock is expected to
        /// read 2 МГц, and with the default 0 it reads 6 МГц.
        /// </summary>
        static AVRmicroSPI Connect(string signature, uint divisor = 0)
        {
            Plug.Chip(signature);
            return new AVRmicroSPI(new FTDI_PORT(), divisor, false);
        }

        [Fact]
        public void ConnectsAndIdentifiesTheChip()
        {
            var avr = Connect("1E9307", 2);
            Assert.Equal(("ATmega8", 8192u, 512u), (avr.mySignature.Device, avr.mySignature.SizeFlashMemory, avr.mySignature.SizeEEPRomMemory));
            Assert.True(avr.Link);
            Assert.Equal(2u, avr.clockDivisor);
            Assert.Equal("2 МГц", avr.clockFrequencyHz);
            avr.Free();
            avr = Connect("1E910A");
            // ATtiny2313 at divisor 0 reads 6 МГц, as the JTAG programmer does.
            Assert.Equal(("ATtiny2313", 2048u, "6 МГц"), (avr.mySignature.Device, avr.mySignature.SizeFlashMemory, avr.clockFrequencyHz));
            avr.Free();
        }

        [Fact]
        public void WithoutChipOrAdapterNothingConnects()
        {
            var avr = Connect(null);
            var errors = new List<string>();
            // Subscribed after construction, so the single ERROR_READ_MEMORY comes from the reads
            // that follow, not from connecting.
            avr.OnError += (s, e) => errors.Add(e.CodeError + " " + e.TextCodeError);
            Assert.False(avr.Link);
            Assert.Null(avr.mySignature.Device);
            // Without a chip, FLASH stays null rather than an empty array.
            Assert.Null(avr.FLASH);
            Assert.Equal(new[] { "102 ERROR_READ_MEMORY" }, errors);
            avr.Free();

            // With no adapter listed, construction itself fails with an Exception carrying this
            // message, instead of reporting through OnError.
            Plug.Set("FTDI_DEVICES", null);
            var thrown = Assert.Throws<Exception>(() => new AVRmicroSPI(new FTDI_PORT(), 0, false));
            Assert.Equal("Ошибка при открытии устройства", thrown.Message);
        }

        [Theory]
        [InlineData("1E9307")]
        [InlineData("1E9702")]
        public void WritesFlashAndReadsItBack(string signature)
        {
            AvrJobs.WriteFlashAndReadBack(Connect(signature));
        }

        [Theory]
        [InlineData("1E9307")] // no EEPROM page size: byte access
        [InlineData("1E9702")] // page access, pages of 8, more than 256 pages
        public void WritesEepromAndReadsItBack(string signature)
        {
            AvrJobs.WriteEepromAndReadBack(Connect(signature));
        }

        [Fact]
        public void EraseClearsTheFlashAndResetAnswers()
        {
            // 1E9502 is the ATmega32 signature, as ChipDataTests shows.
            AvrJobs.EraseAndReset(Connect("1E9502"));
        }

        [Fact]
        public void FuseAndLockBytesReadAndSet()
        {
            var fuses = AvrJobs.SetAndReadFuses(Connect("1E9307"));
            // Here the names follow ATmega8, whose extended byte has an empty name at index 0.
            Assert.Equal(("CKSEL0", "WDTON", "", "BLB12"), (fuses[0].name[0], fuses[1].name[6], fuses[2].name[0], fuses[3].name[5]));
        }

        [Fact]
        public void CalibrationByteOfListedModelsOnly()
        {
            var avr = Connect("1E9307");
            int calibration = 0;
            Assert.True(avr.ReadCalibratoinByte(ref calibration));
            Assert.Equal(0xA7, calibration);
            avr.Free();
            avr = Connect("1E9502");
            // ATmega32 is expected to give false, and the value is not checked in that case.
            Assert.False(avr.ReadCalibratoinByte(ref calibration));
            avr.Free();
        }
    }
}
