/*
 * Abstract base that only stores serial-port settings and the device name, and declares the open,
 * read, write, close and state calls each subclass fills in. Its setters keep any value with no
 * checks and no driver calls.
 */
using System;
using FTD2XX_NET;

namespace LANDARA
{
public abstract class PORTS
    {
        protected string myNameDevice = "";                     //имя устройства (порта компьютера)
        protected uint myBaudRate =  9600;                      //скорость обмена
        protected byte myParity = 0;                            //0 - чет, 1 - неч, 2 - нет
        protected byte myStopBits = 0;                          //0 - 1, 1 - 1.5, 2 - 2
        protected byte mySize = 0;                              //7 - 7 бит, 8 - 8 бит        
        protected string[] myNamePorts;                         //имена доступных портов на устройстве 
        private uint myCountPorts = 0;                          //количество используемых портов
        
                
        /// <summary>
        /// Set by subclass constructors: 2 in FTDI_PORT, then 1 in FT232UartPort.
        /// </summary>
        public uint CountPorts
        {
            get { return myCountPorts; }
            set { myCountPorts = value; }
        }

        /// <summary>
        /// Read-only here; a subclass sets it through myNameDevice.
        /// </summary>
        public string NameDevice
        {
            get { return myNameDevice; }
        }
        public byte StopBits
        {
            get { return myStopBits; }
            set { myStopBits = value; }
        }

        public byte Size
        {
            get { return mySize; }
            set { mySize = value; }
        }
        public byte Parity
        {
            get { return myParity; }
            set { myParity = value; }
        }

        public string ParityStr
        {
            get 
            {
                // Here 0 reads as ЧЕТ, matching the field comment; the FTDI_PORT version of this
                // property uses a different numbering.
                switch(myParity)
                {
                    case 0:
                        return "ЧЕТ";
                    case 1:
                        return "НЕЧЕТ";
                    case 2:
                        return "НЕТ";
                    case 3:
                        return "МАРКЕР";
                    case 4:
                        return "ПРОБЕЛ";
                    default:
                        return "НЕИЗВЕСТЕН";
                }
            }

            set 
            {
                // Input is upper-cased first, so нечет matches НЕЧЕТ; any unknown name sets 0.
                switch (value.ToUpper())
                {
                    case "ЧЕТ":
                        myParity = 0;
                        break;
                    case "НЕЧЕТ":
                        myParity = 1;
                        break;
                    case "НЕТ":
                        myParity = 2;
                        break;
                    case "МАРКЕР":
                        myParity = 3;
                        break;
                    case "ПРОБЕЛ":
                        myParity = 4;
                        break;
                    default:
                        myParity = 0;
                        break;
                }
                  
            }
        }
        /// <summary>
        /// Plain storage; the FTDI_PORT BaudRate hides this one and calls the driver.
        /// </summary>
        public uint BaudRate
        {
            get { return myBaudRate; }
            set { myBaudRate = value;  }
        }

        /// <summary>
        /// Virtual, yet FTDI_PORT hides it with new rather than overriding, so which getter runs
        /// depends on the declared type of the reference.
        /// </summary>
        public virtual string[]  NamePorts
        { 
            get {return myNamePorts;}
            set {myNamePorts=value;}
        }

        /// <summary>
        /// The FTDI implementations return a zero IntPtr on failure.
        /// </summary>
        public abstract IntPtr OpenPort(uint NumPort);           //открытие порта
        public abstract UInt32 ReadData(out string data);        //чтение данных из порта
        public abstract UInt32 WriteData(string data, int lendata);       //запись данных в порт
        public abstract void ClosePort(uint NumPort);            //закрытие порта
        public abstract bool IsOpen(uint NumPort);               //открыт ли порт
    }
}
