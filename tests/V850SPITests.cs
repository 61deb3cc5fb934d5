using System;
using System.Collections.Generic;
using Xunit;

namespace LANDARA.Tests
{
    public class V850SPITests
    {
        static V850SPI Connect(string signature)
        {
            Plug.Chip(signature);
            return new V850SPI(new FTDI_PORT(), 0, false);
        }

        [Fact]
        public void ConnectsAndIdentifiesTheChip()
        {
            var nec = Connect("10EC7F7F7F0700");
            Assert.True(nec.Link);
            Assert.Equal(("NEC", "uPD70F3747", 131072u), (nec.mySignature.Manufactured, nec.mySignature.Device, nec.mySignature.SizeFlashMemory));
            nec.Free();
        }

        [Fact]
        public void WithoutChipEveryCommandReportsNoLink()
        {
            var nec = Connect(null);
            var errors = new List<uint>();
            nec.OnError += (s, e) => errors.Add(e.CodeError);
            Assert.False(nec.Link);
            Assert.Null(nec.mySignature.Device);
            Assert.Equal(CONSTS.ERROR_TEST_LINK, nec.Reset(1));
            Assert.Equal(CONSTS.ERROR_TEST_LINK, nec.Erase());
            // After subscribing, the list holds three ERROR_TEST_LINK reports, and Reset and Erase
            // also return that code.
            Assert.Equal(new[] { CONSTS.ERROR_TEST_LINK, CONSTS.ERROR_TEST_LINK, CONSTS.ERROR_TEST_LINK }, errors);
            nec.Free();
        }

        [Fact]
        public void ResetEraseAndWriteAnswerAck()
        {
            var nec = Connect("10EC7F7F7F0700");
            var errors = new List<uint>();
            nec.OnError += (s, e) => errors.Add(e.CodeError);
            var steps = 0;
            nec.OnLoadStepFLASH += (s, e) => steps++;
            Assert.Equal(0u, nec.Reset(1));
            Assert.Equal(0u, nec.Erase());
            nec.FLASH = AvrJobs.Image(131072);
            nec.WriteFLASH();
            Assert.Empty(errors);
            // 131072 bytes in 512 steps is 256 bytes per step.
            Assert.Equal(512, steps);
            // A 1024-byte array does not match the 131072-byte flash and is refused.
            Assert.Throws<Exception>(() => nec.FLASH = new byte[1024]);
            nec.Free();
        }
    }
}
