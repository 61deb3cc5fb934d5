using System;
using System.Collections.Generic;
using Xunit;

namespace LANDARA.Tests
{
    public class AVRmicroJTAGTests
    {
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
            Assert.Equal("6 МГц", avr.clockFrequencyHz);
            avr.clockDivisor = 5;
            Assert.Equal(5u, avr.clockDivisor);
            Assert.Equal("1 МГц", avr.clockFrequencyHz);
            avr.Free();
            avr = Connect("1E9702");
            Assert.Equal(("ATmega128", 4096u), (avr.mySignature.Device, avr.mySignature.SizeEEPRomMemory));
            avr.Free();
        }

        [Fact]
        public void WithoutChipThereIsNoLink()
        {
            var avr = Connect(null);
            var errors = new List<string>();
            avr.OnError += (s, e) => errors.Add(e.CodeError + " " + e.TextCodeError);
            Assert.False(avr.Link);
            Assert.Equal(new[] { "100 DEVICE_MISSING" }, errors);
            Assert.Equal(0u, avr.Erase());
            avr.Free();
        }

        [Theory]
        [InlineData("1E9404")]
        [InlineData("1E9702")]
        public void WritesFlashAndReadsItBack(string signature)
        {
            var avr = Connect(signature);
            var image = AVRmicroSPITests.Image(avr.mySignature.SizeFlashMemory);
            var steps = new List<uint>();
            avr.OnLoadStepFLASH += (s, e) => steps.Add(e.Index);
            avr.Erase();
            avr.FLASH = image;
            avr.WriteFLASH();
            avr.RefreshFLASH();
            Assert.Equal(image, avr.FLASH);
            Assert.Equal(2 * image.Length / avr.mySignature.FLASHPageSize, steps.Count);
            avr.Free();
        }

        [Fact]
        public void WritesEepromAndReadsItBack()
        {
            var avr = Connect("1E9404");
            var bytes = AVRmicroSPITests.Image(512);
            Array.Reverse(bytes);
            var errors = new List<uint>();
            avr.OnError += (s, e) => errors.Add(e.CodeError);
            avr.EEPROM = bytes;
            avr.WriteEEPROM();
            avr.RefreshEEPROM();
            Assert.Equal(bytes, avr.EEPROM);
            Assert.Empty(errors);
            avr.Free();
        }

        [Fact]
        public void EraseClearsTheFlashAndResetAnswers()
        {
            var avr = Connect("1E9404");
            avr.FLASH = AVRmicroSPITests.Image(16384);
            avr.WriteFLASH();
            Assert.Equal(0u, avr.Erase());
            avr.RefreshFLASH();
            Assert.All(avr.FLASH, b => Assert.Equal(0xFF, b));
            Assert.Equal(0u, avr.Reset(5));
            avr.Free();
        }

        [Fact]
        public void FuseAndLockBytesReadAndSet()
        {
            var avr = Connect("1E9404");
            var low = new[] { false, true, false, true, true, true, true, false };
            var high = new[] { true, true, true, false, true, false, false, true };
            var extended = new[] { true, false, true, false, true, true, true, true };
            avr.Low_Fuse.status = low;
            avr.High_Fuse.status = high;
            avr.Extended_Fuse.status = extended;
            avr.Lock_Bits.status = new[] { false, true, false, true, false, true, false, false };
            foreach (var fuse in new AVR_FUSE[] { avr.Low_Fuse, avr.High_Fuse, avr.Extended_Fuse, avr.Lock_Bits })
                Assert.Equal(0u, fuse.ReadStatus("ATmega162"));
            Assert.Equal(low, avr.Low_Fuse.status);
            Assert.Equal(high, avr.High_Fuse.status);
            Assert.Equal(extended, avr.Extended_Fuse.status);
            Assert.Equal(new[] { false, true, false, true, false, true, true, true }, avr.Lock_Bits.status);
            Assert.Equal(("CKOUT", "JTAGEN", "M161C", "BLB11"), (avr.Low_Fuse.name[6], avr.High_Fuse.name[6], avr.Extended_Fuse.name[4], avr.Lock_Bits.name[4]));
            avr.Free();
        }

        [Fact]
        public void CalibrationByte()
        {
            var avr = Connect("1E9404");
            int calibration = 0;
            Assert.True(avr.ReadCalibratoinByte(ref calibration));
            Assert.Equal(0xA7, calibration);
            avr.Free();
        }
    }
}
