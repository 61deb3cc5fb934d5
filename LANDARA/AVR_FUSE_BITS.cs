/*
 * Models one AVR lock or fuse register as eight named bits and moves its value to and from the
 * chip only through two events. ReadStatus raises OnReadFuseAndLock, and on success GetFuseAndLock
 * picks bit names for the device model and unpacks the returned byte into Status. The status
 * setter raises OnSetFuseAndLock with the proposed bits and keeps them only on success. Name,
 * Status and sDevice are shared state. Names stay unset until a successful read for a listed
 * model. The four subclasses only forward to the base constructor.
 */
using System;

namespace LANDARA
{
    /// <summary>
    /// One register of eight named bits, identified by Fnum (3 is the lock byte, 2 low, 1 high, 0
    /// extended fuses); the actual transfer is done by event handlers.
    /// </summary>
    public class AVR_FUSE
    {
        /// <summary>
        /// Starts as eight null entries. The name property returns this same array, so callers
        /// holding it see names written by later reads.
        /// </summary>
        private string[] Name = new string[8];
        /// <summary>
        /// All false until a successful read or write.
        /// </summary>
        private bool[] Status = new bool[8];
        /// <summary>
        /// Set by the constructor, but replaced by the argument of each ReadStatus call before
        /// names are chosen.
        /// </summary>
        private string sDevice;
        /// <summary>
        /// Sent to handlers in every event so they know which register to touch. It also selects
        /// the name table and the row GetStatus reads.
        /// </summary>
        private int Fnum = -1;
        public AVR_FUSE(int num, string Device)
        {
            Fnum = num;
            sDevice = Device;            
        }

        /// <summary>
        /// The handler should put the read byte in e.bits and its result in e.Status. Both start at
        /// 0, so a handler that sets neither gives all-false bits reported as success.
        /// </summary>
        public event EventHandler<MyFuseBits> OnReadFuseAndLock;
        /// <summary>
        /// The handler gets the proposed array in e.bit. A nonzero e.Status leaves the stored bits
        /// as they were.
        /// </summary>
        public event EventHandler<MyFuseBits> OnSetFuseAndLock;

        
        public string[] name { get { return Name; } }
        /// <summary>
        /// Gives back the status reported by the handler, or 0 when none is attached. Names and
        /// bits are updated only when the status is 0.
        /// </summary>
        public uint ReadStatus(string dev)
        {
            // Stored even if the read later fails, so it is the model used by the next successful
            // read.
            sDevice = dev;
            if (OnReadFuseAndLock != null)
            {
                MyFuseBits e = new MyFuseBits();
                e.Fnum = Fnum;
                OnReadFuseAndLock(this, e);
                // For example, Status 0 with bits 0x05 sets Status[0] and Status[2] true and the
                // other six false.
                if (e.Status == 0) GetFuseAndLock(e.bits, sDevice);
                return e.Status;
            }

            return 0;
        }
        /// <summary>
        /// The setter raises an event only when at least one of the first eight bits differs. It
        /// keeps the caller's array, not a copy, and only after the handler reports status 0.
        /// </summary>
        public bool[] status
        {
            set
            {
                // Before any read Status is all false, so assigning eight false values raises no
                // event.
                bool changed = false;
                // The value must have at least 8 elements, otherwise indexing throws.
                for (int i = 0; i < 8; i++)
                    if (Status[i] != value[i])
                    {
                        changed = true;
                        break;
                    }
                // With no handler attached, a changed value is dropped without any error.
                if (changed == true) 
                {
                    if (OnSetFuseAndLock != null)
                    {
                        MyFuseBits e = new MyFuseBits();
                        e.Fnum = Fnum;
                        // This is the caller's own array, so a handler that edits it changes what
                        // gets stored after success.
                        e.bit = value;
                        OnSetFuseAndLock(this, e);
                        // After this, the caller's later edits to that array change Status
                        // directly, with no event.
                        if (e.Status == 0) Status = value;
                    }
                
                
                }
            }
            get { return Status; }
        }

        /// <summary>
        /// Returns the register number passed to the constructor.
        /// </summary>
        public int NumMas { get { return Fnum; } }
        /// <summary>
        /// Reads row Fnum of an array with eight columns; Fnum must be a valid row index.
        /// </summary>
        public bool[] GetStatus(bool[,] val)
        {
            bool[] res = new bool[8];
            // For Fnum 2, res[i] is val[2, i]. An array with fewer than Fnum + 1 rows throws
            // IndexOutOfRangeException.
            for (int i = 0; i < 8; i++) res[i] = val[Fnum, i];
            return res;
        }
        /// <summary>
        /// Names are overwritten only for the listed models; for any other model, earlier names are
        /// kept.
        /// </summary>
        void GetFuseAndLock(byte b1, string Device)
        {
            switch (Fnum)
            {
                case 3:
                    // Ordinal prefix match, so it is case-sensitive. Lock names cover a whole
                    // family here, while the fuse cases need exact model names.
                    if (Device.StartsWith("ATmega", StringComparison.Ordinal))
                    {
                        Name[0] = "LB1";
                        Name[1] = "LB2";
                        Name[2] = "BLB01";
                        Name[3] = "BLB02";
                        Name[4] = "BLB11";
                        Name[5] = "BLB12";
                        Name[6] = "";
                        Name[7] = "";
                    }
                    if (Device.StartsWith("ATtiny", StringComparison.Ordinal))
                    {
                        Name[0] = "LB1";
                        Name[1] = "LB2";
                        Name[2] = "";
                        Name[3] = "";
                        Name[4] = "";
                        Name[5] = "";
                        Name[6] = "";
                        Name[7] = "";
                    }
                    break;
                case 2:                    
                    // Exact, case-sensitive equality, so a model such as "ATmega16" keeps whatever
                    // names it had before.
                    if (Device == "ATmega64" || Device == "ATmega8" || Device == "ATmega32" || Device == "ATmega128")
                    {
                        Name[0] = "CKSEL0";
                        Name[1] = "CKSEL1";
                        Name[2] = "CKSEL2";
                        Name[3] = "CKSEL3";
                        Name[4] = "SUT0";
                        Name[5] = "SUT1";
                        Name[6] = "BODEN";
                        Name[7] = "BODLEVEL";
                    }
                    // These two models share the low-fuse layout, with CKOUT and CKDIV8 in bits 6
                    // and 7.
                    if (Device == "ATtiny2313" || Device == "ATmega162")
                    {
                        Name[0] = "CKSEL0";
                        Name[1] = "CKSEL1";
                        Name[2] = "CKSEL2";
                        Name[3] = "CKSEL3";
                        Name[4] = "SUT0";
                        Name[5] = "SUT1";
                        Name[6] = "CKOUT";
                        Name[7] = "CKDIV8";
                    }
                    break;
                case 1:
                    // These three share one high-fuse layout. ATmega8 differs in bits 6 and 7, and
                    // ATmega162 puts WDTON at bit 4.
                    if (Device == "ATmega64" || Device == "ATmega32" ||Device == "ATmega128")
                    {
                        Name[0] = "BOOTRST";
                        Name[1] = "BOOTSZ0";
                        Name[2] = "BOOTSZ1";
                        Name[3] = "EESAVE";
                        Name[4] = "CKOPT";
                        Name[5] = "SPIEN";
                        Name[6] = "JTAGEN";
                        Name[7] = "OCDEN";
                    }
                    if (Device == "ATmega8")
                    {
                        Name[0] = "BOOTRST";
                        Name[1] = "BOOTSZ0";
                        Name[2] = "BOOTSZ1";
                        Name[3] = "EESAVE";
                        Name[4] = "CKOPT";
                        Name[5] = "SPIEN";
                        Name[6] = "WDTON";
                        Name[7] = "RSTDISBL";
                    }
                    if (Device == "ATmega162")
                    {
                        Name[0] = "BOOTRST";
                        Name[1] = "BOOTSZ0";
                        Name[2] = "BOOTSZ1";
                        Name[3] = "EESAVE";
                        Name[4] = "WDTON";
                        Name[5] = "SPIEN";
                        Name[6] = "JTAGEN";
                        Name[7] = "OCDEN";
                    }
                    if (Device == "ATtiny2313")
                    {
                        Name[0] = "RSTDISBL";
                        Name[1] = "BODLEVEL0";
                        Name[2] = "BODLEVEL1";
                        Name[3] = "BODLEVEL2";
                        Name[4] = "WDTON";
                        Name[5] = "SPIEN";
                        Name[6] = "EESAVE";
                        Name[7] = "DWEN";
                    }
                    break;
                case 0:
                    if (Device == "ATmega64" || Device == "ATmega128")
                    {
                        Name[0] = "WDTON";
                        Name[1] = "M103C";
                        Name[2] = "";
                        Name[3] = "";
                        Name[4] = "";
                        Name[5] = "";
                        Name[6] = "";
                        Name[7] = "";
                    } 
                    // Bit 0 has no name for this model, while bits 1 to 4 do.
                    if (Device == "ATmega162")
                    {
                        Name[0] = "";
                        Name[1] = "BODLEVEL0";
                        Name[2] = "BODLEVEL1";
                        Name[3] = "BODLEVEL2";
                        Name[4] = "M161C";
                        Name[5] = "";
                        Name[6] = "";
                        Name[7] = "";
                    }
                    // For these models every extended-fuse bit gets an empty name, though their
                    // values are still unpacked below.
                    if (Device == "ATmega8" || Device == "ATmega32")
                    {
                        Name[0] = "";
                        Name[1] = "";
                        Name[2] = "";
                        Name[3] = "";
                        Name[4] = "";
                        Name[5] = "";
                        Name[6] = "";
                        Name[7] = "";
                    }
                    if (Device == "ATtiny2313")
                    {
                        Name[0] = "SELFPRGEN";
                        Name[1] = "";
                        Name[2] = "";
                        Name[3] = "";
                        Name[4] = "";
                        Name[5] = "";
                        Name[6] = "";
                        Name[7] = "";
                    }
                    break;
              }
                // Bit i of the read byte becomes Status[i], so Status[0] is the least significant
                // bit; this happens for every Fnum.
                for (int i = 0; i < 8; i++)
                    Status[i] = ((b1 & (1 << i))!=0);

        }
    }

    /// <summary>
    /// Adds nothing to AVR_FUSE. The num argument, not the subclass, decides the register, so this
    /// class built with 1 behaves as the high fuse.
    /// </summary>
    public class AVR_LOCK_BITS:AVR_FUSE
    {
       public  AVR_LOCK_BITS(int num, string Device) : base(num, Device)
        {
        }
    }

    /// <summary>
    /// Gets the low-fuse names only when constructed with num 2.
    /// </summary>
    public class AVR_LOW_FUSE_BYTE : AVR_FUSE
    {
        public AVR_LOW_FUSE_BYTE(int num, string Device)
            : base(num, Device)
        {
        }
    }

    /// <summary>
    /// Gets the high-fuse names only when constructed with num 1.
    /// </summary>
    public class AVR_HIGH_FUSE_BYTE : AVR_FUSE
    {
        public AVR_HIGH_FUSE_BYTE(int num, string Device)
            : base(num, Device)
        {
        }
    }

    /// <summary>
    /// Gets the extended-fuse names only when constructed with num 0.
    /// </summary>
    public class AVR_EXTENDED_FUSE_BYTE : AVR_FUSE
    {
        public AVR_EXTENDED_FUSE_BYTE(int num, string Device)
            : base(num, Device)
        {
        }
    }
}
