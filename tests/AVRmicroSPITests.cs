using System;
using System.Collections.Generic;
using Xunit;

namespace LANDARA.Tests
{
    public class AVRmicroSPITests
    {
        static AVRmicroSPI Connect(string signature, uint divisor = 0)
        {
            Plug.Chip(signature);
            return new AVRmicroSPI(new FTDI_PORT(), divisor, false);
        }

        /// <summary>Bytes that differ from page to page of the flash.</summary>
        public static byte[] Image(uint size)
        {
            var image = new byte[size];
            for (int i = 0; i < image.Length; i++) image[i] = (byte)(i ^ (i >> 8) ^ (i >> 16));
            return image;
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
            Assert.Equal(("ATtiny2313", 2048u, "6 МГц"), (avr.mySignature.Device, avr.mySignature.SizeFlashMemory, avr.clockFrequencyHz));
            avr.Free();
        }

        [Fact]
        public void WithoutChipOrAdapterNothingConnects()
        {
            var avr = Connect(null);
            var errors = new List<string>();
            avr.OnError += (s, e) => errors.Add(e.CodeError + " " + e.TextCodeError);
            Assert.False(avr.Link);
            Assert.Null(avr.mySignature.Device);
            Assert.Null(avr.FLASH);
            Assert.Equal(new[] { "102 ERROR_READ_MEMORY" }, errors);
            avr.Free();

            Plug.Set("FTDI_DEVICES", null);
            var thrown = Assert.Throws<Exception>(() => new AVRmicroSPI(new FTDI_PORT(), 0, false));
            Assert.Equal("Ошибка при открытии устройства", thrown.Message);
        }

        [Theory]
        [InlineData("1E9307")]
        [InlineData("1E9702")]
        public void WritesFlashAndReadsItBack(string signature)
        {
            var avr = Connect(signature);
            var image = Image(avr.mySignature.SizeFlashMemory);
            var steps = new List<uint>();
            avr.OnLoadStepFLASH += (s, e) => steps.Add(e.Index);
            avr.Erase();
            avr.FLASH = image;
            avr.WriteFLASH();
            avr.RefreshFLASH();
            Assert.Equal(image, avr.FLASH);
            Assert.Equal(2 * image.Length / avr.mySignature.FLASHPageSize, steps.Count);
            Assert.Equal(image.Length - avr.mySignature.FLASHPageSize, steps[^1]);

            var thrown = Assert.Throws<Exception>(() => avr.FLASH = new byte[100]);
            Assert.Equal("Массив не соответствует сигнатуре", thrown.Message);
            avr.Free();
        }

        [Theory]
        [InlineData("1E9307")] // no EEPROM page size: byte access
        [InlineData("1E9404")] // page access
        public void WritesEepromAndReadsItBack(string signature)
        {
            var avr = Connect(signature);
            var bytes = Image(avr.mySignature.SizeEEPRomMemory);
            Array.Reverse(bytes);
            var errors = new List<uint>();
            avr.OnError += (s, e) => errors.Add(e.CodeError);
            var steps = 0;
            avr.OnLoadStepEEPROM += (s, e) => steps++;
            avr.EEPROM = bytes;
            avr.WriteEEPROM();
            avr.RefreshEEPROM();
            Assert.Equal(bytes, avr.EEPROM);
            Assert.Empty(errors);
            Assert.True(steps > 2);
            avr.Free();
        }

        [Fact]
        public void EraseClearsTheFlashAndResetAnswers()
        {
            var avr = Connect("1E9502");
            avr.FLASH = Image(32768);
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
            var avr = Connect("1E9307");
            var fuse = avr.Low_Fuse;
            Assert.Equal(0u, fuse.ReadStatus("ATmega8"));
            Assert.Equal("CKCEL0", fuse.name[0]);
            Assert.Equal("BODLEVEL", fuse.name[7]);
            var bits = new[] { true, false, false, true, true, true, false, true };
            fuse.status = bits;
            avr.High_Fuse.status = new[] { true, true, true, true, true, true, false, true };
            fuse.ReadStatus("ATmega8");
            Assert.Equal(bits, fuse.status);
            Assert.Equal(0u, avr.High_Fuse.ReadStatus("ATmega8"));
            Assert.False(avr.High_Fuse.status[6]);
            Assert.Equal("WDTON", avr.High_Fuse.name[6]);

            avr.Lock_Bits.status = new[] { false, false, true, true, true, true, false, false };
            avr.Lock_Bits.ReadStatus("ATmega8");
            Assert.Equal(new[] { false, false, true, true, true, true, true, true }, avr.Lock_Bits.status);
            Assert.Equal("BLB12", avr.Lock_Bits.name[5]);
            Assert.Equal(0u, avr.Extended_Fuse.ReadStatus("ATmega8"));
            avr.Free();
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
            Assert.False(avr.ReadCalibratoinByte(ref calibration));
            avr.Free();
        }
    }
}
