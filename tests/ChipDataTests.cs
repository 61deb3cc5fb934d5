/*
 * Checks that UNIVERSIAL_SIGNATURE turns AVR three-byte and NEC seven-byte signatures into maker,
 * model and memory sizes. It also covers the empty and null answers for unknown or short input,
 * and the code-to-text mapping of MyCodeErrorEventArgs.
 */
using Xunit;

namespace LANDARA.Tests
{
    public class ChipDataTests
    {
        [Fact]
        public void AvrSignatureGivesModelAndSizes()
        {
            var mega8 = new UNIVERSIAL_SIGNATURE(0x1E, 0x93, 0x07);
            Assert.Equal(("Atmel", "ATmega8", 8192u, 512u, 64u, 0u),
                (mega8.Manufactured, mega8.Device, mega8.SizeFlashMemory, mega8.SizeEEPRomMemory, mega8.FLASHPageSize, mega8.E2PageSize));
            // The array constructor is used here, and a first byte of 0x1F still gives ATtiny2313
            // with its sizes.
            var tiny = new UNIVERSIAL_SIGNATURE(new byte[] { 0x1F, 0x91, 0x0A });
            Assert.Equal(("ATtiny2313", 2048u, 128u, 32u, 4u), (tiny.Device, tiny.SizeFlashMemory, tiny.SizeEEPRomMemory, tiny.FLASHPageSize, tiny.E2PageSize));
            Assert.Equal("ATmega32", new UNIVERSIAL_SIGNATURE(0x1E, 0x95, 0x02).Device);
            Assert.Equal("ATmega128", new UNIVERSIAL_SIGNATURE(0x1E, 0x97, 0x02).Device);

            // A model whose flash size disagrees, or an unknown maker, names no model.
            Assert.Equal("", new UNIVERSIAL_SIGNATURE(0x1E, 0x93, 0x02).Device);
            var unknown = new UNIVERSIAL_SIGNATURE(0x12, 0x93, 0x07);
            // An unknown maker yields empty strings and zero sizes rather than null.
            Assert.Equal(("", "", 0u), (unknown.Manufactured, unknown.Device, unknown.SizeFlashMemory));
        }

        [Fact]
        public void NecSignatureGivesModelAndSize()
        {
            var nec = new UNIVERSIAL_SIGNATURE(0x10, 0xEC, 0x7F, 0x7F, 0x7F, 0x07, 0x00);
            Assert.Equal(("NEC", "uPD70F3747", 131072u, 0u), (nec.Manufactured, nec.Device, nec.SizeFlashMemory, nec.SizeEEPRomMemory));
            // Only the sixth byte differs from the case above, and the flash size doubles from
            // 131072 to 262144.
            Assert.Equal(262144u, new UNIVERSIAL_SIGNATURE(new byte[] { 0x10, 0xEC, 0x7F, 0x7F, 0x7F, 0x0F, 0x00 }).SizeFlashMemory);
            var odd = new UNIVERSIAL_SIGNATURE(0x10, 0xEC, 0x7F, 0x7F, 0x7F, 0x03, 0x00);
            // A sixth byte of 0x03 gives no model and no size.
            Assert.Equal(("", 0u), (odd.Device, odd.SizeFlashMemory));
            // A two-byte array gives null, not the empty string that an unrecognised full
            // signature gives.
            Assert.Null(new UNIVERSIAL_SIGNATURE(new byte[] { 0x1E, 0x93 }).Device);
        }

        [Fact]
        public void ErrorCodesHaveTheirTexts()
        {
            var e = new MyCodeErrorEventArgs();
            e.CodeError = 102;
            Assert.Equal("ERROR_READ_MEMORY", e.TextCodeError);
            e.CodeError = 1000;
            Assert.Equal("ERROR_DEVICE_NO_LINK", e.TextCodeError);
            e.CodeError = 52;
            Assert.Equal("COMMAND_SEQUENCE_BUFFER_FULL", e.TextCodeError);
            e.CodeError = 6;
            // A code with no text gives this fixed string, while CodeError keeps the value that
            // was set.
            Assert.Equal("UNKNOW CODE ERROR", e.TextCodeError);
            Assert.Equal(6u, e.CodeError);
        }
    }
}
