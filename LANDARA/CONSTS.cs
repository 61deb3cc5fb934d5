/*
 * Gathers the numeric codes the program shares into one class of public constants. It holds the
 * FTC_ status codes of the FT2232C interface library, JTAG state selectors, buffer limits, the
 * program's own error codes (100 to 104 and 1000), AVR JTAG instruction codes and NEC controller
 * reply bytes. Because they are const, their values are compiled into each caller, so a changed
 * value takes effect only after every assembly using it is rebuilt. MyCodeErrorEventArgs uses
 * several uint codes as switch labels, so those must stay distinct.
 */
namespace LANDARA
{
    public class CONSTS
    {
        #region Ошибки библиотеки FT2232C

        /// <summary>
        /// Zero is the one success status and every other FTC_ value is an error. The numbering is
        /// not contiguous: 0 to 5, then 27 to 60, with 27 and 28 declared out of order.
        /// </summary>
        public const uint FTC_SUCCESS = 0;
        public const uint FTC_DEVICE_IN_USE = 27;
        public const uint FTC_INVALID_HANDLE = 1;
        public const uint FTC_DEVICE_NOT_FOUND = 2;
        public const uint FTC_DEVICE_NOT_OPENED = 3;
        public const uint FTC_IO_ERROR = 4;
        public const uint FTC_INSUFFICIENT_RESOURCES = 5;
        public const uint FTC_TOO_MANY_DEVICES = 28;
        public const uint FTC_INVALID_CLOCK_DIVISOR = 29;
        public const uint FTC_NULL_INPUT_BUFFER_POINTER = 30;
        public const uint FTC_NULL_CHIP_SELECT_BUFFER_POINTER = 31;
        public const uint FTC_NULL_INPUT_OUTPUT_BUFFER_POINTER = 32;
        public const uint FTC_NULL_OUTPUT_PINS_BUFFER_POINTER = 33;
        public const uint FTC_NULL_INITIAL_CONDITION_BUFFER_POINTER = 34;
        public const uint FTC_NULL_WRITE_CONTROL_BUFFER_POINTER = 35;
        public const uint FTC_NULL_WRITE_DATA_BUFFER_POINTER = 36;
        public const uint FTC_NULL_WAIT_DATA_WRITE_BUFFER_POINTER = 37;
        public const uint FTC_NULL_READ_DATA_BUFFER_POINTER = 38;
        public const uint FTC_NULL_READ_CMDS_DATA_BUFFER_POINTER = 39;
        public const uint FTC_INVALID_NUMBER_CONTROL_BITS = 40;
        public const uint FTC_INVALID_NUMBER_CONTROL_BYTES = 41;
        public const uint FTC_NUMBER_CONTROL_BYTES_TOO_SMALL = 42;
        public const uint FTC_INVALID_NUMBER_WRITE_DATA_BITS = 43;
        public const uint FTC_INVALID_NUMBER_WRITE_DATA_BYTES = 44;
        public const uint FTC_NUMBER_WRITE_DATA_BYTES_TOO_SMALL = 45;
        public const uint FTC_INVALID_NUMBER_READ_DATA_BITS = 46;
        public const uint FTC_INVALID_INIT_CLOCK_PIN_STATE = 47;
        public const uint FTC_INVALID_FT2232C_CHIP_SELECT_PIN = 48;
        public const uint FTC_INVALID_FT2232C_DATA_WRITE_COMPLETE_PIN = 49;
        public const uint FTC_DATA_WRITE_COMPLETE_TIMEOUT = 50;
        public const uint FTC_INVALID_CONFIGURATION_HIGHER_GPIO_PIN = 51;
        public const uint FTC_COMMAND_SEQUENCE_BUFFER_FULL = 52;
        public const uint FTC_NO_COMMAND_SEQUENCE = 53;
        public const uint FTC_NULL_DLL_VERSION_BUFFER_POINTER = 54;
        public const uint FTC_DLL_VERSION_BUFFER_TOO_SMALL = 55;
        public const uint FTC_NULL_LANGUAGE_CODE_BUFFER_POINTER = 56;
        public const uint FTC_NULL_ERROR_MESSAGE_BUFFER_POINTER = 57;
        public const uint FTC_ERROR_MESSAGE_BUFFER_TOO_SMALL = 58;
        public const uint FTC_INVALID_LANGUAGE_CODE = 59;
        public const uint FTC_INVALID_STATUS_CODE = 60;

        /// <summary>
        /// These state selectors reuse the numbers 1 to 6, which are also FTC_ error codes (1 is
        /// FTC_INVALID_HANDLE). What a value means therefore depends on where it is passed.
        /// </summary>
        public const uint TEST_LOGIC_STATE = 1;
        public const uint RUN_TEST_IDLE_STATE = 2;
        public const uint PAUSE_TEST_DATA_REGISTER_STATE = 3;
        public const uint PAUSE_INSTRUCTION_REGISTER_STATE = 4;
        public const uint SHIFT_TEST_DATA_REGISTER_STATE = 5;
        public const uint SHIFT_INSTRUCTION_REGISTER_STATE = 6;

        /// <summary>
        /// These are character limits for text buffers: device name, channel, DLL version and error
        /// message.
        /// </summary>
        public const uint MAX_NUM_DEVICE_NAME_CHARS = 50;
        public const uint MAX_NUM_CHANNEL_CHARS = 5;
        public const uint MAX_NUM_DLL_VERSION_CHARS = 10;
        public const uint MAX_NUM_ERROR_MESSAGE_CHARS = 100;
        /// <summary>
        /// 64 * 1024 gives 65536 bytes, the same for the write and read data buffers.
        /// </summary>
        public const uint WRITE_DATA_BUFFER_SIZE = 64 * 1024;
        public const uint READ_DATA_BUFFER_SIZE = 64 * 1024;
        public const uint WRITE_CONTROL_BUFFER_SIZE = 256;
        /// <summary>
        /// 128 * 1024 - 2 evaluates to 131070.
        /// </summary>
        public const uint READ_CMDS_DATA_BYTES_BUFFER_SIZE = 128 * 1024 - 2;
        #endregion

        #region общие
        /// <summary>
        /// Контроллер не подключен
        /// </summary>
        public const uint DEVICE_MISSING = 100;
        /// <summary>
        /// Ошиьбка записи данных
        /// </summary>
        public const uint ERROR_WRITE = 101;
        /// <summary>
        /// Ошибка чтения данных
        /// </summary>
        public const uint ERROR_READ_MEMORY = 102;
        /// <summary>
        /// Ошибка в получения доступа к странице памяти
        /// </summary>
        public const uint ERROR_PAGE_ACCESS = 103;
        /// <summary>
        /// Ошибка инициализации контроллера
        /// </summary>
        public const uint ERROR_INIT_PROG = 104;
        /// <summary>
        /// Ошибка связи с программатором ВС-850
        /// </summary>
        public const uint ERROR_TEST_LINK = 1000;
        #endregion
        #region  IR - комманды для AVR

        /// <summary>
        /// Every AVR instruction code here fits in four bits (0x00 to 0x0F) even though it is typed
        /// as byte.
        /// </summary>
        public const byte AVR_RESET = 0x0C;
        public const byte AVR_PROG_ENABLE = 0x04;
        public const byte AVR_PROG_COMMANDS = 0x05;
        public const byte AVR_PROG_PAGELOAD = 0x06;
        public const byte AVR_PROG_PAGEREAD = 0x07;

        /// <summary>
        /// These are the boundary-scan instructions. BYPASS is the all-ones four-bit code 0x0F.
        /// </summary>
        public const byte AVR_EXTEST = 0x00;
        public const byte AVR_IPCODE = 0x01;
        public const byte AVR_SAMPLE_PRELOAD = 0x02;
        public const byte AVR_BYPASS = 0x0F;
        #endregion

        #region Ошибки контроллера NEC
        /// <summary>
        /// NEC reply codes are bytes, unlike the uint error codes above. NEC_ACK (6) is the only
        /// value marking a successful command.
        /// </summary>
        public const byte NEC_COMMAND_NUMBER_ERROR = 4; // ошибочный код команды
        public const byte NEC_PARAMETER_ERROR = 5;      // ошибка параметра команды
        public const byte NEC_ACK = 6;                  // правильное завершение команды
        public const byte NEC_CHECKSUM_ERROR = 7;       // Ошибка контрольной суммы
        public const byte NEC_VERIFY_ERROR = 15;        // Ошибка верификации
        public const byte NEC_PROTECT_ERROR = 16;       // ошибки защиты от записи
        public const byte NEC_NACK = 21;                // недопустимая команда/режим
        public const byte NEC_MRG10_ERROR = 26;         // ошибка при получении доступа к Mode Register 10
        public const byte NEC_MRG11_ERROR = 27;         // ошибка при получении доступа к Mode Register 11
        public const byte NEC_WRITE_ERROR = 28;         // ошибка записи
        /// <summary>
        /// 255 is the largest byte value.
        /// </summary>
        public const byte NEC_BUSY = 255;
        #endregion
   }
}
