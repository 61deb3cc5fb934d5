/*
 * Holds the jobs that both programmer tests run. Each job sets memory or fuse contents, writes
 * them, reads them back and compares, then frees the device, so a caller must not use the object
 * afterwards. Image builds the pattern that the flash, EEPROM and V850 tests write, sized from the
 * signature or given directly.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace LANDARA.Tests
{
    /// <summary>
    /// The jobs that AVRmicroSPI and AVRmicroJTAG share, run through either; each frees the device.
    /// </summary>
    static class AvrJobs
    {
        /// <summary>Bytes that differ from page to page.</summary>
        public static byte[] Image(uint size)
        {
            var image = new byte[size];
            // Each byte is the low byte of i xor its higher bytes, so every 256-byte block is
            // shifted: 0x0000 gives 0x00, 0x0100 gives 0x01, 0x0101 gives 0x00.
            for (int i = 0; i < image.Length; i++) image[i] = (byte)(i ^ (i >> 8) ^ (i >> 16));
            return image;
        }

        public static void WriteFlashAndReadBack(AVRmicroJTAG avr)
        {
            var image = Image(avr.mySignature.SizeFlashMemory);
            var steps = new List<uint>();
            avr.OnLoadStepFLASH += (s, e) => steps.Add(e.Index);
            avr.Erase();
            avr.FLASH = image;
            // The setter keeps the caller's array itself, not a copy.
            Assert.Same(image, avr.FLASH);
            avr.WriteFLASH();
            avr.RefreshFLASH();
            Assert.Equal(image, avr.FLASH);
            // The count is twice the number of pages: for ATmega8, 8192 / 64 gives 128 pages, so
            // 256 steps.
            Assert.Equal(2 * image.Length / avr.mySignature.FLASHPageSize, steps.Count);
            // The last step reports the start of the last page, for ATmega8 8192 − 64 = 8128.
            Assert.Equal(image.Length - avr.mySignature.FLASHPageSize, steps[^1]);

            // A length other than the flash size is refused with an Exception, not cut or padded.
            var thrown = Assert.Throws<Exception>(() => avr.FLASH = new byte[100]);
            Assert.Equal("Массив не соответствует сигнатуре", thrown.Message);
            avr.Free();
        }

        public static void WriteEepromAndReadBack(AVRmicroJTAG avr)
        {
            var bytes = Image(avr.mySignature.SizeEEPRomMemory);
            // Reversed so that the EEPROM pattern differs from a flash image of the same size.
            Array.Reverse(bytes);
            var errors = new List<uint>();
            avr.OnError += (s, e) => errors.Add(e.CodeError);
            var steps = 0;
            avr.OnLoadStepEEPROM += (s, e) => steps++;
            avr.EEPROM = bytes;
            Assert.Same(bytes, avr.EEPROM);
            avr.WriteEEPROM();
            avr.RefreshEEPROM();
            Assert.Equal(bytes, avr.EEPROM);
            Assert.Empty(errors);
            // More than two steps shows that the transfer is split, without tying the test to an
            // EEPROM page size that differs by model.
            Assert.True(steps > 2);
            avr.Free();
        }

        public static void EraseAndReset(AVRmicroJTAG avr)
        {
            avr.FLASH = Image(avr.mySignature.SizeFlashMemory);
            avr.WriteFLASH();
            Assert.Equal(0u, avr.Erase());
            avr.RefreshFLASH();
            // Erase leaves every flash byte at 0xFF.
            Assert.All(avr.FLASH, b => Assert.Equal(0xFF, b));
            Assert.Equal(0u, avr.Reset(5));
            avr.Free();
        }

        /// <summary>
        /// Sets new bits in the four fuse and lock bytes and reads them back, with their names for
        /// the device; the lock byte keeps its top two bits set.
        /// </summary>
        public static AVR_FUSE[] SetAndReadFuses(AVRmicroJTAG avr)
        {
            // The order low, high, extended, lock is the order in which callers index the returned
            // names.
            var fuses = new AVR_FUSE[] { avr.Low_Fuse, avr.High_Fuse, avr.Extended_Fuse, avr.Lock_Bits };
            var bits = new[] { false, true, false, true, true, true, false, false };
            foreach (var fuse in fuses)
                fuse.status = bits;
            // Each byte is read back only after all four have been set, and ReadStatus with the
            // device name answers 0 on success.
            foreach (var fuse in fuses)
                Assert.Equal(0u, fuse.ReadStatus(avr.mySignature.Device));
            Assert.Equal(bits, avr.Low_Fuse.status);
            Assert.Equal(bits, avr.High_Fuse.status);
            Assert.Equal(bits, avr.Extended_Fuse.status);
            Assert.Equal(new[] { false, true, false, true, true, true, true, true }, avr.Lock_Bits.status);
            avr.Free();
            return fuses;
        }
    }
}
