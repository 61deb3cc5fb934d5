using System;

namespace LANDARA
{
    #region Ошибки общие
    /// <summary>
    /// Event data that turns a numeric error code into its text.
    /// </summary>
    public class MyCodeErrorEventArgs : EventArgs
    {
        string FTextError = "";
        public string TextCodeError { get { return FTextError; } }

        /// <summary>
        /// Index starts at 10 until a caller sets it.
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
                // Setting CodeError also sets TextCodeError. Codes that are not listed, including
                // 0, give "UNKNOW CODE ERROR".
                switch (value)
                {
                    case 1:
                        FTextError = "FTC_INVALID_HANDLE";
                        break;
                    case 27:
                        FTextError = "FTC_DEVICE_IN_USE";
                        break;
                    case 2:
                        FTextError = "FTC_DEVICE_NOT_FOUND";
                        break;
                    case 3:
                        FTextError = "FTC_DEVICE_NOT_OPENED";
                        break;
                    case 4:
                        FTextError = "FTC_IO_ERROR";
                        break;
                    case 5:
                        FTextError = "FTC_INSUFFICIENT_RESOURCES";
                        break;
                    case 100:
                        FTextError = "DEVICE_MISSING";
                        break;
                    case 101:
                        FTextError = "ERROR_WRITE";
                        break;
                    case 102:
                        FTextError = "ERROR_READ_MEMORY";
                        break;
                    case 1000:
                        FTextError = "ERROR_DEVICE_NO_LINK";
                        break;
                    case 103:
                        FTextError = "ERROR_PAGE_ACCESS";
                        break;
                    case 104:
                        // Unlike the other codes, this message is in Russian.
                        FTextError = "Ошибка инициализации программатора";
                        break;
                    case 52:
                        FTextError = "COMMAND_SEQUENCE_BUFFER_FULL";
                        break;
                    default:
                        FTextError = "UNKNOW CODE ERROR";
                        break;
                }

                FCodeError = value;
            }
        }
    }
    #endregion

    /// <summary>
    /// Data passed between AVR_FUSE and its handlers. A handler sets Status, where 0 means success.
    /// bits carries the byte read from the chip, and bit carries the eight values to write.
    /// </summary>
    public class MyFuseBits : EventArgs
    {
        public bool[] bit;
        public uint Status = 0;
        public int Fnum;
        public byte bits;
    }
}
