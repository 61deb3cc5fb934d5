/*
 * Carries an error to event handlers. Assigning CodeError stores the code and also picks a text
 * name for it from a fixed set of CONSTS values, which TextCodeError then returns. MyFuseBits is a
 * separate event-argument type that holds fuse-bit data in public fields with no logic.
 */
using System;

namespace LANDARA
{
    #region Ошибки общие
    public class MyCodeErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Empty until CodeError is first assigned. The initial FCodeError of 0 never passes
        /// through the setter, so a fresh object reports no text.
        /// </summary>
        string FTextError = "";
        public string TextCodeError { get { return FTextError; } }

        /// <summary>
        /// Starts at 10 and is stored as given, with no range check.
        /// </summary>
        uint FIndex = 10;
        public uint Index
        {
            get { return FIndex; }
            set { FIndex = value; }
        }
        uint FCodeError = 0;
        public uint CodeError
        {
            get
            {
                return FCodeError;
            }
            set
            {
                // Only the listed codes get a name; any other code gets the default text. For
                // example, 29 (FTC_INVALID_CLOCK_DIVISOR) or 0 (success) yields "UNKNOW CODE
                // ERROR". Note that 1000 maps to "ERROR_DEVICE_NO_LINK" and ERROR_INIT_PROG maps
                // to a Russian sentence.
                switch (value)
                {
                    case CONSTS.FTC_INVALID_HANDLE:
                        FTextError = "FTC_INVALID_HANDLE";
                        break;
                    case CONSTS.FTC_DEVICE_IN_USE:
                        FTextError = "FTC_DEVICE_IN_USE";
                        break;
                    case CONSTS.FTC_DEVICE_NOT_FOUND:
                        FTextError = "FTC_DEVICE_NOT_FOUND";
                        break;
                    case CONSTS.FTC_DEVICE_NOT_OPENED:
                        FTextError = "FTC_DEVICE_NOT_OPENED";
                        break;
                    case CONSTS.FTC_IO_ERROR:
                        FTextError = "FTC_IO_ERROR";
                        break;
                    case CONSTS.FTC_INSUFFICIENT_RESOURCES:
                        FTextError = "FTC_INSUFFICIENT_RESOURCES";
                        break;
                    case CONSTS.DEVICE_MISSING:
                        FTextError = "DEVICE_MISSING";
                        break;
                    case CONSTS.ERROR_WRITE:
                        FTextError = "ERROR_WRITE";
                        break;
                    case CONSTS.ERROR_READ_MEMORY:
                        FTextError = "ERROR_READ_MEMORY";
                        break;
                    case CONSTS.ERROR_TEST_LINK:
                        FTextError = "ERROR_DEVICE_NO_LINK";
                        break;
                    case CONSTS.ERROR_PAGE_ACCESS:
                        FTextError = "ERROR_PAGE_ACCESS";
                        break;
                    case CONSTS.ERROR_INIT_PROG:
                        FTextError = "Ошибка инициализации программатора";
                        break;
                    case CONSTS.FTC_COMMAND_SEQUENCE_BUFFER_FULL:
                        FTextError = "COMMAND_SEQUENCE_BUFFER_FULL";
                        break;
                    default:
                        FTextError = "UNKNOW CODE ERROR";
                        break;
                }

                // The code is stored whether or not it was recognised, so CodeError always returns
                // the last value assigned.
                FCodeError = value;
            }
        }
    }
    #endregion

    /// <summary>
    /// All fields are public and default: bit stays null until a caller assigns an array.
    /// </summary>
    public class MyFuseBits : EventArgs
    {
        public bool[] bit;
        public uint Status = 0;
        public int Fnum;
        public byte bits;
    }
}
