/*
 * Decodes the identification bytes read from a target chip into a manufacturer, device name and
 * memory sizes. SIGNATURE keeps the results in protected fields exposed read-only.
 * UNIVERSIAL_SIGNATURE picks a decoder by byte count (three bytes for AVR, seven for NEC) and
 * passes the bytes, in order from index 0, through the overridden GetSignature. Each decoder is a
 * state machine keyed by byte position, so later bytes read fields set by earlier ones. Most
 * unrecognised values set an empty string or a zero size.
 */
using System;

namespace LANDARA
{
    public class SIGNATURE
    {
        protected string myManufactured; // производитель
        protected uint mySizeFlashMemory; // размер памяти программ
        protected string myDevice; // тип устройства
        protected uint mySizeEEPRomMemory; // размер памяти E2PRom    
        protected uint myE2PageSize; // Размер страницы памяти EEPROM
        protected uint myFLAHSPageSize; // Размер страницы памяти программ
        
        public string Manufactured{get{return myManufactured;}}
        public uint SizeFlashMemory { get { return mySizeFlashMemory; } }
        public string Device { get { return myDevice; } }
        public uint SizeEEPRomMemory { get { return mySizeEEPRomMemory; } }
        public uint E2PageSize { get { return myE2PageSize;} }
        public uint FLASHPageSize {get {return myFLAHSPageSize;} }
        /// <summary>
        /// The base version does nothing; only the override in UNIVERSIAL_SIGNATURE decodes bytes.
        /// </summary>
        protected virtual void GetSignature(int num_byte, byte b1) { }
    }

    public class UNIVERSIAL_SIGNATURE:SIGNATURE
    {
        /// <summary>
        /// Selects the decoder: 1 for AVR, 2 for NEC, 0 for neither. It is set before the first
        /// GetSignature call, because the override dispatches on it.
        /// </summary>
        int type_device;

        public UNIVERSIAL_SIGNATURE(byte b1, byte b2, byte b3)
        {
            type_device = 1;
            GetSignature(0, b1);
            GetSignature(1, b2);
            GetSignature(2, b3);
        }
        /// <summary>
        /// A length other than 3 or 7 leaves type_device at 0, so the loop runs but every byte is
        /// ignored and the fields keep their defaults. A null array throws at b.Length.
        /// </summary>
        public UNIVERSIAL_SIGNATURE(byte[] b)
        {
            type_device = 0;
            switch (b.Length)
            {
                case 3:
                    type_device = 1;
                    break;
                case 7:
                    type_device = 2;
                    break;
            }
            for (int i = 0; i < b.Length; i++)
                GetSignature(i, b[i]);
        }

        public UNIVERSIAL_SIGNATURE(byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7)
        {
            type_device = 2;
            GetSignature(0, b1);
            GetSignature(1, b2);
            GetSignature(2, b3);
            GetSignature(3, b4);
            GetSignature(4, b5);
            GetSignature(5, b6);
            GetSignature(6, b7);
        }




        /// <summary>
        /// Byte 0 sets the vendor, byte 1 the flash size and byte 2 the device, which is checked
        /// against that size. For example, 1E 95 02 gives Atmel, 32768 bytes of flash with 128-byte
        /// pages, ATmega32, and 1024 bytes of EEPROM with 4-byte pages.
        /// </summary>
        void GetSignatureAVR(int num_byte, byte b1)
        {
            switch (num_byte)
            {
                case 0:
                    if ((b1 == 0x1E) || (b1 == 0x1F))
                    {
                        myManufactured = "Atmel";
                    }
                    else myManufactured = "";
                    break;
                case 1:
                    // The page size is set only for some codes. For 0x90, 0x92 and 0x98 it keeps
                    // its current value, which is 0 on a new object.
                    if (myManufactured == "Atmel") switch (b1)
                        {
                            case 0x90: mySizeFlashMemory = 1024; break;
                            case 0x91: mySizeFlashMemory = 2048; myFLAHSPageSize = 32; break;
                            case 0x92: mySizeFlashMemory = 4096; break;
                            case 0x93: mySizeFlashMemory = 8192; myFLAHSPageSize = 64; break;
                            case 0x94: mySizeFlashMemory = 16384; myFLAHSPageSize = 128; break;
                            case 0x95: mySizeFlashMemory = 32768; myFLAHSPageSize = 128; break;
                            case 0x96: mySizeFlashMemory = 65536; myFLAHSPageSize = 256; break;
                            case 0x97: mySizeFlashMemory = 131072; myFLAHSPageSize = 256; break;
                            case 0x98: mySizeFlashMemory = 262144; break;
                            default: mySizeFlashMemory = 0; break;
                        } else mySizeFlashMemory = 0;
                    break;
                case 2:
                    switch (b1)
                    {
                        case 0x02: //Mega
                            // CompareTo returning 0 acts as an equality test on the flash size
                            // decoded from byte 1.
                            if (mySizeFlashMemory.CompareTo(65536) == 0)
                            {
                                myDevice = "ATmega64";
                                mySizeEEPRomMemory = 2048;
                                myE2PageSize = 8;
                            }
                            else if (mySizeFlashMemory.CompareTo(32768) == 0)
                            {
                                myDevice = "ATmega32";
                                mySizeEEPRomMemory = 1024;
                                myE2PageSize = 4;
                            }

                            else if (mySizeFlashMemory.CompareTo(131072) == 0) 
                            {
                                myDevice = "ATmega128";
                                mySizeEEPRomMemory = 4096;
                                myE2PageSize = 8;
                            }
                            else myDevice = "";
                            break;
                        case 0x04:
                            if (mySizeFlashMemory.CompareTo(16384) == 0)
                            {
                                myDevice = "ATmega162";
                                mySizeEEPRomMemory = 512;
                                myE2PageSize = 4;
                            }
                            else myDevice = "";
                            break;
                        case 0x07:
                            if (mySizeFlashMemory.CompareTo(8192) == 0)
                            {
                                myDevice = "ATmega8";
                                mySizeEEPRomMemory = 512;
                                myE2PageSize = 0;
                            }
                            else myDevice = "";
                            break;
                        case 0x09:
                            if (mySizeFlashMemory.CompareTo(65536) == 0)
                            {
                                myDevice = "ATmega644";
                                mySizeEEPRomMemory = 2048;
                                myE2PageSize = 8;
                            }
                            else myDevice = "";
                            break;
                        case 0x0A: //TINY
                            if (mySizeFlashMemory.CompareTo(2048) == 0)
                            {
                                myDevice = "ATtiny2313";
                                mySizeEEPRomMemory = 128;
                                myE2PageSize = 4;
                            }
                            else myDevice = "";
                            break;
                        // An unknown third byte clears the device name but leaves the flash size
                        // from byte 1 in place.
                        default: myDevice = ""; break;
                    }
                    break;
            }
        }

        /// <summary>
        /// These fields carry state between calls. DEC1 holds byte 1 until byte 2 checks it, and bs
        /// holds the bits of one byte that are still waiting to be placed in the size.
        /// </summary>
        byte DEC1 = 0;
        byte bs = 0;
        /// <summary>
        /// Byte 0 must be 0x10 for NEC, and bytes 1 and 2 select the family. Bytes 3 to 6 pack a
        /// 24-bit value: the low 7 bits of bytes 3, 4 and 5 and the low 3 bits of byte 6, least
        /// significant first.
        /// </summary>
        void GetSignatureNEC(int num_byte, byte b1)
        {
            switch (num_byte)
            {
                case 0:
                    if (b1 == 0x10)
                    {
                        myManufactured = "NEC";
                    }
                    else myManufactured = "";
                    break;
                case 1: DEC1 = b1; break;
                case 2:
                    // The device is set only when the vendor is NEC and byte 2 is 0x7F. Otherwise
                    // myDevice keeps its current value, which is null on a new object.
                    if ((myManufactured == "NEC") && (b1 == 0x7F))
                        switch (DEC1)
                        {
                            case 0xEC: myDevice = "V850ES/Hx3"; break;
                            case 0x61: myDevice = "V850ES/Jx3"; break;
                            default: myDevice = ""; break;
                        }
                    break;
                case 3: bs = (byte)(b1 & 0x7F); break;
                case 4:
                    // Bit 0 of byte 4 becomes bit 7 of the size, above the seven bits kept from
                    // byte 3. The remaining six bits of byte 4 move into bs.
                    if ((b1 & 0x01) != 0) mySizeFlashMemory = (uint)(bs | 0x80); else mySizeFlashMemory = bs;
                    bs = (byte)((b1 & 0x7F) >> 1);
                    break;
                case 5:
                    if ((b1 & 0x02) != 0)
                    {
                        // Bits 0 and 1 of byte 5 fill bits 6 and 7 of the second size byte (size
                        // bits 14 and 15), above the six bits held in bs.
                        if ((b1 & 0x01) != 0) mySizeFlashMemory += ((uint)(bs | 0x40) | 0x80) << 8; else mySizeFlashMemory += ((uint)(bs | 0x80)) << 8;
                    }
                    else
                    {
                        if ((b1 & 0x01) != 0) mySizeFlashMemory += ((uint)(bs | 0x40)) << 8; else mySizeFlashMemory += ((uint)bs) << 8;
                    }
                    bs = (byte)((b1 & 0x7F) >> 2);
                    break;
                case 6:
                    // Bits 0 to 2 of byte 6 fill bits 5 to 7 of the third size byte (size bits 21
                    // to 23), above the five bits left from byte 5.
                    if ((b1 & 0x04) != 0)
                    {
                        if ((b1 & 0x02) != 0)
                        {
                            if ((b1 & 0x01) != 0) mySizeFlashMemory += ((uint)(bs | 0x20 | 0x40) | 0x80) << 16; else mySizeFlashMemory += ((uint)(bs | 0x40 | 0x80)) << 16;
                        }
                        else
                        {
                            if ((b1 & 0x01) != 0) mySizeFlashMemory += ((uint)(bs | 0x20 | 0x80)) << 16; else mySizeFlashMemory += ((uint)(bs | 0x80)) << 16;
                        }

                    }
                    else
                    {
                        if ((b1 & 0x02) != 0)
                        {
                            if ((b1 & 0x01) != 0) mySizeFlashMemory += ((uint)((bs | 0x20) | 0x40)) << 16; else mySizeFlashMemory += ((uint)(bs | 0x40)) << 16;
                        }
                        else
                        {
                            if ((b1 & 0x01) != 0) mySizeFlashMemory += ((uint)(bs | 0x20)) << 16; else mySizeFlashMemory += ((uint)bs) << 16;
                        }

                    }
                    // Only two decoded values are accepted. For example, bytes 7F 7F 0F 00 decode
                    // to 0x03FFFF, which is incremented to 262144. Any other value clears both the
                    // device name and the size.
                    switch(mySizeFlashMemory)
                    {
                        case 0x01FFFF: mySizeFlashMemory++; 
                            if(myDevice == "V850ES/Hx3") myDevice = "uPD70F3747";
                            if(myDevice == "V850ES/Fx3") myDevice = "uPD70F3370";
                            break;
                        case 0x03FFFF: mySizeFlashMemory++; 
                            if(myDevice ==  "V850ES/Hx3") myDevice = "uPD70F3750";
                            if(myDevice ==  "V850ES/Fx3") myDevice = "uPD70F3371";
                            break;
                        default: myDevice = ""; mySizeFlashMemory = 0; break;
                    }
                    
                    // NEC parts are always reported with no EEPROM.
                    mySizeEEPRomMemory = 0;
                    myE2PageSize = 0;
                    break;
            }
        }

        /// <summary>
        /// With type_device 0 neither case matches, so the byte is ignored.
        /// </summary>
        protected override void GetSignature(int num_byte, byte b1)
        {
            switch (type_device)
            {
                case 1: GetSignatureAVR(num_byte, b1); break;
                case 2: GetSignatureNEC(num_byte, b1); break;
            }
        }

    }
}
