using System;
using System.Collections.Generic;
using Xunit;

namespace LANDARA.Tests
{
    public class AVRmicroJTAGTests
    {
        /// <summary>
        /// The plug settings have to be in place before the programmer is built, because building
        /// it opens the port.
        /// </summary>
        static AVRmicroJTAG Connect(string signature)
        {
            Plug.Chip(signature);
            return new AVRmicroJTAG(new FTDI_PORT(), 0, false);
        }

        [Fact]
        public void ConnectsIdentifiesAndSetsTheClock()
        {
            var avr = Connect("1E9404");
            Assert.Equal(("Atmel", "ATmega162", 16384u), (avr.mySignature.Manufactured, avr.mySignature.Device, avr.mySignature.SizeFlashMemory));
            Assert.True(avr.Link);
            // With divisor 0 the text reads 6 МГц; setting 5 must be kept and bring the text to 1
            // МГц.
            Assert.Equal("6 МГц", avr.clockFrequencyHz);
            avr.clockDivisor = 5;
            Assert.Equal(5u, avr.clockDivisor);
            Assert.Equal("1 МГц", avr.clockFrequencyHz);
            avr.Free();
            // Disposing through using drops the link just as Free does, so Link is false after the
            // block.
            using (avr = Connect("1E9702"))
                Assert.Equal(("ATmega128", 4096u), (avr.mySignature.Device, avr.mySignature.SizeEEPRomMemory));
            Assert.False(avr.Link);
        }

        [Fact]
        public void WithoutChipThereIsNoLink()
        {
            var avr = Connect(null);
            var errors = new List<string>();
            // The handler is attached after construction, and only Link is read before the list is
            // checked, so the one DEVICE_MISSING report comes from the Link check.
            avr.OnError += (s, e) => errors.Add(e.CodeError + " " + e.TextCodeError);
            Assert.False(avr.Link);
            Assert.Equal(new[] { "100 DEVICE_MISSING" }, errors);
            // Erase still answers 0 with no chip, whereas V850SPI answers ERROR_TEST_LINK in the
            // same case.
            Assert.Equal(0u, avr.Erase());
            avr.Free();
        }

        [Theory]
        [InlineData("1E9404")]
        [InlineData("1E9702")]
        public void WritesFlashAndReadsItBack(string signature)
        {
            AvrJobs.WriteFlashAndReadBack(Connect(signature));
        }

        [Fact]
        public void WritesEepromAndReadsItBack()
        {
            AvrJobs.WriteEepromAndReadBack(Connect("1E9404"));
        }

        [Fact]
        public void EraseClearsTheFlashAndResetAnswers()
        {
            AvrJobs.EraseAndReset(Connect("1E9404"));
        }

        [Fact]
        public void FuseAndLockBytesReadAndSet()
        {
            var fuses = AvrJobs.SetAndReadFuses(Connect("1E9404"));
            // Index 6 of the low and high fuse names and index 4 of the extended and lock names
            // are checked against the ATmega162 naming.
            Assert.Equal(("CKOUT", "JTAGEN", "M161C", "BLB11"), (fuses[0].name[6], fuses[1].name[6], fuses[2].name[4], fuses[3].name[4]));
        }

        [Fact]
        public void CalibrationByte()
        {
            var avr = Connect("1E9404");
            int calibration = 0;
            Assert.True(avr.ReadCalibratoinByte(ref calibration));
            // The SPI tests expect the same 0xA7 for the ATmega8 signature.
            Assert.Equal(0xA7, calibration);
            avr.Free();
        }
    }
}
