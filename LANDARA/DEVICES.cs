using System;
using System.ComponentModel;
//
namespace LANDARA
{
    //Базовый класс для всех программаторов
    public abstract class DEVICES : Component, IDisposable
    {
        public uint clockFrequencyHz;
        protected uint Divisor;
        private byte[] fFLASH;
        private byte[] fEEPROM;
        //refs - ссылка на устройство
        protected IntPtr ftHandle = IntPtr.Zero;
        private bool ReadFLASH = false;
        private bool ReadEEPROM = false;
        protected SIGNATURE tSignature = null;
        //Событие от ошибке
        private EventHandler<MyCodeErrorEventArgs> OnError_;
        //Событие по записи каждой страницы EEPROM
        private EventHandler<MyCodeErrorEventArgs> OnLoadStepEEPROM_;
        //Событие по записи каждой страницы FLASH
        private EventHandler<MyCodeErrorEventArgs> OnLoadStepFLASH_;
        /// <summary>
        /// Список ошибок
        /// </summary>
        public event EventHandler<MyCodeErrorEventArgs> OnError
        {
            add { OnError_ += value; }
            remove { OnError_ -= value; }
        }
        /// <summary>
        /// Событие по записи каждой страницы EEPROM
        /// </summary>
        public event EventHandler<MyCodeErrorEventArgs> OnLoadStepEEPROM
        {
            add { OnLoadStepEEPROM_ += value; }
            remove { OnLoadStepEEPROM_ -= value; }
        }
        /// <summary>
        /// Событие по записи каждой страницы FLASH
        /// </summary>
        public event EventHandler<MyCodeErrorEventArgs> OnLoadStepFLASH
        {
            add { OnLoadStepFLASH_ += value; }
            remove { OnLoadStepFLASH_ -= value; }

        }
        #region Методы
        public abstract uint Erase();
        public abstract uint Reset(int TimrOut);
        #endregion
        #region Свойства
        /// <summary>
        /// Свойство чтения массива памяти EEPROM
        /// </summary>
        public byte[] EEPROM
        {
            // Reads from the chip only while nothing is cached; later gets return the cached array,
            // which may be the one given to the setter or hold edits made to the array itself.
            get
            {
                //Если память не считана то считать
                if (!ReadEEPROM)
                {
                    // When the signature reports no EEPROM, this raises ERROR_READ_MEMORY and the
                    // getter returns null.
                    localRefreshREADEEPROM();
                    //возвращаем память
                    return fEEPROM;
                }
                else
                    return fEEPROM;
            }
            // The array is kept by reference, not copied, and its length must equal the EEPROM
            // size from the signature; a null value throws NullReferenceException on Length.
            set
            {
                //Проверяем что размер массива соответствует памяти
                if (tSignature.SizeEEPRomMemory == value.Length)
                {
                    fEEPROM = value;
                    ReadEEPROM = true;
                }
                else
                {
                    // On a size mismatch the cached array is dropped before the throw, so the next
                    // get reads the chip again and a WriteEEPROM before it passes null to the device.
                    fEEPROM = null;
                    ReadEEPROM = false;
                    throw new Exception("Массив не соответствует сигнатуре");
                }
            }
        }
        /// <summary>
        /// Свойство чтения массива памяти FLASH
        /// </summary>
        public byte[] FLASH
        {
            get
            {
                //Если память не считана то считать
                if (!ReadFLASH)
                {
                    localRefreshREADFLASH();
                    return fFLASH;
                }
                else
                    return fFLASH;
            }
            // Same rule as EEPROM: the length must equal the FLASH size from the signature,
            // otherwise the cache is cleared and an exception is thrown.
            set
            {
                //Проверяем что размер массива соответствует памяти
                if (tSignature.SizeFlashMemory == value.Length)
                {
                    fFLASH = value;
                    ReadFLASH = true;
                }
                else
                {
                    fFLASH = null;
                    ReadFLASH = false;
                    throw new Exception("Массив не соответствует сигнатуре");
                }
            }
        }
        /// <summary>
        /// Свойство, отвечает на вопрос о наличии
        /// программатора, если "нет" возвращает "FALSE"
        /// </summary>
        public bool Link
        {
            get 
            {
                // Each call asks the programmer again; nothing is cached.
                return TestLink();
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Базовый конструктор, необходимо наличие методов обязательных методов для его
        /// дальнейшей работы.
        /// </summary>
        public DEVICES() { }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="port">Ссылка на порт</param>
        public DEVICES(PORTS port)
        {
            //Проверяем что указан порт
            if (port == null)
            {
                throw new Exception("Не указан порт");
            }
            //открывам устроейство
            ftHandle = OpenDevice(port);

            // Zero means the open failed; the base OpenDevice always returns zero, so a derived
            // class must override it or every port-taking constructor throws.
            if(ftHandle != IntPtr.Zero)
            init_Device();
            else
               throw new Exception("Ошибка при открытии устройства");
        }
        /// <summary>
        /// Конструктор
        /// <param name="port">Ссылка на порт</param>
        /// <param name="Divisor">Делитель</param>
        /// </summary>
        public DEVICES(PORTS port, uint Divisor)
        {
            //Проверяем что указан порт
            if (port == null)
            {
                throw new Exception("Не указан порт");
            }
            ftHandle = OpenDevice(port);
            // The divisor goes through the clockDivisor setter, so a derived Set_clockDivisor runs
            // before init_Device and can push it to the hardware; the handle is already open at
            // this point.
            clockDivisor = Divisor;
            if (ftHandle != IntPtr.Zero)
                init_Device();
            else
                throw new Exception("Ошибка при открытии устройства");
        }
        /// <summary>
        /// Конструктор
        /// <param name="port">Ссылка на порт</param>
        /// <param name="Divisor">Делитель</param>
        /// <param name="Power">Питание</param>
        /// </summary>
        public DEVICES(PORTS port, uint Divisor, bool Power)
        {
            //Проверяем что указан порт
            if (port == null)
            {
                throw new Exception("Не указан порт");
            }
            ftHandle = OpenDevice(port);
            clockDivisor = Divisor;
            // Only this constructor creates a SIGNATURE and reads it from the chip; the other
            // constructors leave tSignature null, so EEPROM, FLASH and the Refresh methods throw
            // on it until a derived class sets it.
            if (ftHandle != IntPtr.Zero)
            {
                if (tSignature == null)
                {
                    tSignature = new SIGNATURE();
                }
                init_Device();
                ReadSignature(ftHandle);
            }
            else
                throw new Exception("Ошибка при открытии устройства");
        }
        #endregion
        #region
        /// <summary>
        /// Частота передачи данных от устройства к приемнику
        /// </summary>
        public uint clockDivisor
        {
            get
            {
                return Divisor;
            }
            set
            {
                Set_clockDivisor(value);
            }
        }
        /// <summary>
        /// Считать память программатора
        /// </summary>
        private void localRefreshREADEEPROM()
        {
            //Если есть память
            if (tSignature.SizeEEPRomMemory != 0)
            {
                //Выделяем память
                fEEPROM = new byte[tSignature.SizeEEPRomMemory];
                // The flag is set before the read; a failed ReadEEPROMDevice clears it again, so the
                // next get reads again, and its code goes to OnError.
                ReadEEPROM = true;
                uint ret = ReadEEPROMDevice( ref fEEPROM);
                if (ret != 0) { ReadEEPROM = false; CheckError(this, ret); }
            }
            else
            {
                //Если нет памяти
                if (OnError_ != null)
                {
                    MyCodeErrorEventArgs myEvent = new MyCodeErrorEventArgs();
                    // ERROR_READ_MEMORY here means the signature reports no memory of this kind.
                    myEvent.CodeError = CONSTS.ERROR_READ_MEMORY;
                    OnError_(this, myEvent);
                }
                fEEPROM = null;
            }
        }
        /// <summary>
        /// Считать память программатора
        /// </summary>
        private void localRefreshREADFLASH()
        {
            //Если есть память
            if (tSignature.SizeFlashMemory != 0)
            {

                //Выделяем память
                fFLASH = new byte[tSignature.SizeFlashMemory];
                // Same rule as for EEPROM: a failed read is reported and read again by the next get.
                ReadFLASH = true;
                // The page size from the signature is passed so the derived reader can fetch
                // memory page by page.
                uint ret = ReadFLASHDevice( ref fFLASH, tSignature.FLASHPageSize);
                if (ret != 0) { ReadFLASH = false; CheckError(this, ret); }
            }
            else
            {
                //Если нет памяти
                if (OnError_ != null)
                {
                    MyCodeErrorEventArgs myEvent = new MyCodeErrorEventArgs();
                    myEvent.CodeError = CONSTS.ERROR_READ_MEMORY;
                    OnError_(this, myEvent);
                }
                fFLASH = null;
            }
        }
        /// <summary>
        /// Вызывает переопределенную предачу ошибок в базовом классе
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="Code"></param>
        protected void CheckError(object sender, uint Code)
        {
            //Если есть ссылка на событие
            if (OnError_ != null)
            {
                MyCodeErrorEventArgs myEvent = new MyCodeErrorEventArgs();
                myEvent.CodeError = Code;
                OnError_(this, myEvent);
            }
        }
        /// <summary>
        /// Передача события об ошибке наружу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void fOnError(object sender, MyCodeErrorEventArgs e)
        {
            //Если есть ссылка на событие
            if (OnError_ != null)
                OnError_(this, e);
        }
        #region VIRTUAL METHODS WINAPI FOR OVERIDING
        /// <summary>
        /// Метод определяется в производном классе и вызывается из базового класа,
        /// возвращает ссылку на точку в памяти для идентификации интерфейса
        /// </summary>
        /// <param name="port">ссылка на порт</param>
        /// <returns></returns>
        protected virtual IntPtr OpenDevice(PORTS port)
        {
            // Zero is the failure value checked by the constructors.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Метод определяется в производном классе и вызывается из базового класа,
        /// закрывает точку в памяти для идентификации интерфейса
        /// </summary>
        /// <returns>результат работы метода в виде целочисленного значения</returns>
        protected virtual uint CloseDevice()
        {
            return 0;
        }
        /// <summary>
        /// Определяется в производном конструкторе для вызова из базового класса.
        /// Дополнительные методы инициализации устройства, уточняются производителем
        /// устройства
        /// </summary>
        protected virtual void init_Device()
        {
        }
        /// <summary>
        /// Метод определяется в производном классе и вызывается из базового класа,
        /// считывает содержимое EEPROM памяти
        /// </summary>
        /// <param name="fEEPROM">буфер считанных данных</param>
        /// <returns></returns>
        protected virtual uint ReadEEPROMDevice(ref byte[] fEEPROM)
        {
            // ERROR_TEST_LINK is the code returned when the programmer does not answer; 0 is
            // success.
            if (TestLink())
                return 0;
            else
                return CONSTS.ERROR_TEST_LINK;

        }
        /// <summary>
        /// Метод определяется в производном классе и вызывается из базового класа,
        /// считывает содержимое FLASH памяти
        /// </summary>
        /// <param name="fFLASH">буфер считанных данных</param>
        /// <param name="size_page">размер страниц FLASH памяти микроконтроллера</param>
        /// <returns></returns>
        protected virtual uint ReadFLASHDevice(ref byte[] fFLASH, uint size_page)
        {
            if (TestLink())
                return 0;
            else
                return CONSTS.ERROR_TEST_LINK;

        }
        /// <summary>
        /// Метод определяется в производном классе и вызывается из базового класа,
        /// считывает сигнатуру ИС
        /// </summary>
        /// <param name="ftHandle">ссылка на устройство</param>
        /// <returns></returns>
        protected virtual uint ReadSignature(IntPtr ftHandle)
        {
            // A zero handle means the device is not open; FTC_INVALID_HANDLE is raised to
            // subscribers and returned.
            if (ftHandle == IntPtr.Zero)
            {
                CheckError(this, CONSTS.FTC_INVALID_HANDLE);
                return CONSTS.FTC_INVALID_HANDLE;
            }
            else
                return 0;

        }
        /// <summary>
        /// Обновить массив памяти EEPROM
        /// </summary>
        public void RefreshEEPROM()
        {
            localRefreshREADEEPROM();
        }
        /// <summary>
        /// Обновить массив памяти FLASH
        /// </summary>
        public void RefreshFLASH()
        {
            localRefreshREADFLASH();
        }
        /// <summary>
        /// Вызывающий метод передачи событий по записи EEPROM
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="adress"></param>
        protected void RunStepEEPROM(object sender, uint adress)
        {
            if (OnLoadStepEEPROM_ != null)
            {
                MyCodeErrorEventArgs myEvent = new MyCodeErrorEventArgs();
                // Index carries the address of the page just written, so a caller can show
                // progress.
                myEvent.Index = adress;
                OnLoadStepEEPROM_(this, myEvent);
            }
        }
        /// <summary>
        /// Вызывающий метод передачи событий по записи FLASH
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="adress"></param>
        protected void RunStepFLASH(object sender, uint adress)
        {
            if (OnLoadStepFLASH_ != null)
            {
                MyCodeErrorEventArgs myEvent = new MyCodeErrorEventArgs();
                myEvent.Index = adress;
                OnLoadStepFLASH_(this, myEvent);
            }
        }
        /// <summary>
        /// Запись FLASH памяти
        /// </summary>
        /// <param name="size_page"></param>
        /// <param name="fFLASH"></param>
        protected virtual uint WriteFLASHDevice(uint size_page, byte[] fFLASH)
        {
            if (TestLink())
                return 0;
            else
                return CONSTS.ERROR_TEST_LINK;
        }
        /// <summary>
        /// Запись EEPROM памяти
        /// </summary>
        /// <param name="size_page"></param>
        /// <param name="fEEPROM"></param>
        protected virtual uint WriteEEPROMDevice(uint size_page, byte[] fEEPROM)
        {
            if (TestLink())
                return 0;
            else
                return CONSTS.ERROR_TEST_LINK;
        }
        /// <summary>
        /// Тестирует наличие программатора
        /// </summary>
        /// <returns>
        /// TRUE - если есть
        /// FALSE - нет
        /// </returns>
        protected abstract bool TestLink();
        #endregion
        #endregion
        /// <summary>
        /// Reading the signature is attempted only while none is stored; the base ReadSignature
        /// does not create one, so this may still return null.
        /// </summary>
        public SIGNATURE mySignature
        {
            get
            {
                if(tSignature == null)
                ReadSignature(ftHandle);
                return tSignature;
            }
        }
        public uint WriteFLASH()
        {
            // Without a signature the page size is unknown, so nothing is written and no error is
            // raised.
            if (tSignature == null)
                return 0;
            // Writes the cached array as it stands and returns the device's code, 0 on success; if
            // FLASH was never read or set, fFLASH is null here.
            return WriteFLASHDevice(tSignature.FLASHPageSize, fFLASH);
        }
        public void Free()
        {
            CloseDevice();
            // The handle is cleared even if CloseDevice reports an error, so the finalizer does
            // not close it again.
            ftHandle = IntPtr.Zero;
        }
        ~DEVICES()
        {
            // The finalizer closes the device only while the handle is still set, so after Free it
            // does nothing.
            if (ftHandle != IntPtr.Zero)
            {
                Free();
            }
        }
        protected virtual void Set_clockDivisor(uint value)
        {
            // A derived class that sends the divisor to hardware should still store it here,
            // because the clockDivisor getter reads this field.
            Divisor = value;
        }
        public uint WriteEEPROM()
        {
            if (tSignature == null)
                return 0;
            // EEPROM is written in pages of E2PageSize from the signature, using the cached array
            // as it stands; the device's code is returned, 0 on success.
            return WriteEEPROMDevice(tSignature.E2PageSize, fEEPROM);
        }
        public void Dispose()
        {
            // Also what a using block or a container calls: it closes the device and clears the
            // handle, as Free does, then disposes the component.
            Free();
            base.Dispose();
        }
    }
}
