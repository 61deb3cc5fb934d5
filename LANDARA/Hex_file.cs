using System;
using System.IO;
using System.Data;

namespace LANDARA
{
    public class WorksFiles
    {
        // Формирование внутренних переменных
        byte[] buffer = null;        // Буфер для заполнения или записи для внешнего файла
        byte[,] memo = null;       // Область памяти
        int maxs = 4096; // Колличество адресов HEX файла
        int maxb = 16; // Максимальный размер записываемых данных

        // Именя файла
        string fold_name = "";

        // Регистр адресов
        int newadr = 0;

        /// <summary>
        /// Конструктор без параметров (Необходимо задать максимальное количество строк и максимальное колличество записей в строке отдельно)
        /// </summary>
        public WorksFiles()
        {
            memo = new byte[maxs, maxb];
        }

        /// <summary>
        /// Конструктор с параметрами (Количество строк, количество данных в строке)
        /// </summary>
        /// <param name="strok">Количество строк</param>
        /// <param name="byteinstr">Количество данных в строке</param>
        public WorksFiles(int strok, int byteinstr)
        {
            maxs = strok;
            maxb = byteinstr;
            // The check tests strok and maxb for zero only. Negative sizes fall through to the
            // array allocation.
            if (strok == 0 || maxb == 0) throw new HandleException("Не определен размер!");
            memo = new byte[maxs, maxb];
        }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string NameFile
        {
            set
            {
                // Setting NameFile loads and parses the file immediately instead of only storing
                // the name.
                this.load_data(value);
            }
            get
            {
                return fold_name;
            }
        }


        /// <summary>
        /// Проверка и расчет CRC контрольной суммы
        /// </summary>
        /// <param name="data1">Входная строка из hex файла</param>
        /// <param name="kb">Количество блоков для проверки</param>
        /// <returns></returns>
        private byte crc(byte[] data1, int kb)
        {
            byte crc = 0;
            int num = 0;
            // If the array is shorter than kb, this returns 0 and does not throw.
            for (int i = 0; i < kb; i++) if (data1.Length > i) num += data1[i]; else return 0;
            // This is the two's complement of the low byte, so adding it to the summed bytes gives
            // 0 modulo 256.
            crc = (byte)(~(num & 0xff) + 1);
            return crc;
        }

        /// <summary>
        /// Получение информации из строки и запись в буфер для считывания
        /// </summary>
        /// <param name="index">Индекс блока</param>
        /// <returns></returns>
        int fGetInfoStr(int index)
        {
            // A record takes 13 bytes besides its data: ':', 2 count chars, 4 address chars, 2
            // type chars, 2 checksum chars and CR LF. For example, 16 data bytes give 16*2+13 = 45
            // bytes.
            int blen = 13;                                          // Размеры блока = (Данные + 13)
            int lenstr = 0, index2, i;                              // Длина строки, индекс для дайтов, служебный
            string adrstr, d_strok;
            byte[] masdata;
            string strok;
            if (buffer == null) return 0;
            if (index >= buffer.Length) return buffer.Length;

            // Проверка на наличие ошибочных данных
            if (buffer[index] != ':' || (buffer[index + 7] == '0' && buffer[index + 8] == '1')) return -1;

            // Определение количества данных в строке
            try
            {
                lenstr = Convert.ToInt32(Convert.ToChar(buffer[index + 1]).ToString() + Convert.ToChar(buffer[index + 2]).ToString(), 16);
                blen = lenstr * 2 + 13;
            }
            catch
            {
                return -1;
            }

            // Выделение адреса строки
            adrstr = "";
            for (i = 0; i < 4; i++) adrstr += Convert.ToChar(buffer[index + 3 + i]);

            // Выделение данных из строки
            masdata = new byte[255]; masdata[0] = (byte)lenstr;
            strok = "" + Convert.ToChar(buffer[index + 3]) + Convert.ToChar(buffer[index + 4]); masdata[1] = (byte)Convert.ToInt32(strok, 16);
            strok = "" + Convert.ToChar(buffer[index + 5]) + Convert.ToChar(buffer[index + 6]); masdata[2] = (byte)Convert.ToInt32(strok, 16);
            strok = "" + Convert.ToChar(buffer[index + 7]) + Convert.ToChar(buffer[index + 8]); masdata[3] = (byte)Convert.ToInt32(strok, 16);

            // Проверка контрольной суммы
            for (int jj = 0; jj < lenstr + 1; jj++)
            {
                strok = "" + Convert.ToChar(buffer[index + 9 + jj * 2]) + Convert.ToChar(buffer[index + 10 + jj * 2]);
                masdata[4 + jj] = (byte)Convert.ToInt32(strok, 16);
            }
            // The checksum covers count, two address bytes, type and data (lenstr + 4 bytes).
            // Their sum plus the checksum must be 0 mod 256. For example, bytes summing to 0x1A3
            // give 0x5D.
            if (masdata[4 + lenstr] != crc(masdata, lenstr + 4)) return -1; // Error

            // На основании поля типа работать со строкой данных
            switch (masdata[3])
            {
                    // Данные
                case 0:
                    for (index2 = Convert.ToInt32(adrstr, 16); index2 < Convert.ToInt32(adrstr, 16) + lenstr; index2++)
                        if ((index2 + newadr) >= maxs * maxb || (index2 < 0)) return -1;
                        else memo[(index2 + newadr) / maxb, (index2 + newadr) % maxb] = masdata[4 + index2 - Convert.ToInt32(adrstr, 16)];
                    break;
                    // Расширенный адрес
                case 2:
                    d_strok = "";
                    // This loop starts at the record's own address field. It reads segment digits
                    // correctly only when that field is 0000.
                    for (index2 = Convert.ToInt32(adrstr, 16); index2 < Convert.ToInt32(adrstr, 16) + lenstr * 2; index2++)
                        d_strok += Convert.ToChar(buffer[index + 9 + index2]);
                    // The type 02 segment value is multiplied by 16, so 0x1000 gives a base of
                    // 0x10000. The value holds until the next type 02 record.
                    newadr = Convert.ToInt32(d_strok, 16) * 16;
                    break;
            }
            // This returns the start of the next record, after a line end of CR LF or of LF alone.
            if (index + blen - 2 < buffer.Length && buffer[index + blen - 2] == '\n') blen--;
            return index + blen;
        }


        /// <summary>
        /// Получить данные по адресу
        /// </summary>
        /// <param name="adress">Адрес ячейки меласти</param>
        /// <returns></returns>
        public byte[] Data(int adress)
        {
            byte[] rezult = new byte[maxb];
            // A negative address that is greater than -maxb still passes, because integer division
            // truncates toward zero and gives row 0.
            if (adress / maxb >= 0 && adress / maxb < maxs) for (int i = 0; i < maxb; i++) rezult[i] = memo[adress / maxb, i];
            else return null;
            return rezult;
        }

        /// <summary>
        /// Сохранить данные в файл
        /// </summary>
        /// <param name="sData">DataSet данные из фремы</param>
        /// <param name="num_table">Номер таблицы</param>
        /// <param name="NameFile">Имя файла</param>
        private bool SaveFile(DataSet sData, int num_table, string NameFile)
        {
            try
            {
                // Определение необходимого размера буфера
                int clen = 0;
                for (int i = 0; i < sData.Tables[num_table].Rows.Count; i++)
                {
                    // Проверка на чистую строку
                    bool has_data = false;
                    for (int j = 1; j < sData.Tables[num_table].Columns.Count; j++) if (sData.Tables[num_table].Rows[i].ItemArray[j].ToString().ToUpper() != "FF")
                        {
                            has_data = true;
                            break;
                        }
                    // Only rows that are not entirely FF are counted, matching the rows written
                    // below. Every row has the same width: column 0 is skipped as a label, and
                    // each data byte takes 2 chars.
                    if (has_data) clen += 13 + (sData.Tables[num_table].Columns.Count - 1) * 2;
                }
                // This adds room for the end-of-file record (13 bytes) and for an extended address
                // record (17 bytes) for each 64 KiB that the table reaches.
                clen += 13 + 17 * (1 + sData.Tables[num_table].Rows.Count * (sData.Tables[num_table].Columns.Count - 1) / 0x10000); // запас на адресацию

                // Создание буфера под входные данные
                byte[] data_file = new byte[clen];
                int ip = 0;

                // Формирование HEX
                int polex = 0x10000;
                bool resetadr = false;
                for (int i = 0; i < sData.Tables[num_table].Rows.Count; i++)
                {
                    // Заполнение стандартной строки
                    byte[] data_k = new byte[sData.Tables[num_table].Columns.Count + 4];
                    data_k[0] = (byte)(sData.Tables[num_table].Columns.Count - 1);
                    int ik = i * (sData.Tables[num_table].Columns.Count - 1);
                    // Only the low 16 bits of the linear address go into the record. The bits
                    // above them are carried by the type 02 record emitted when ik passes polex.
                    data_k[1] = (byte)((i * (sData.Tables[num_table].Columns.Count - 1) & 0xFFFF) >> 8);
                    data_k[2] = (byte)((i * (sData.Tables[num_table].Columns.Count - 1) & 0xFFFF) & 0xFF);
                    data_k[3] = 0;

                    // Необходимо вставить смещение 
                    byte[] data_help = new byte[7];
                    // Each time the threshold is crossed, the segment becomes polex/16 and polex
                    // steps on by 0x10000. For example, at 0x10000 the segment is 0x1000, then the
                    // next threshold is 0x20000. This is emitted even if the row itself is all FF.
                    if (ik >= polex)
                    {
                        data_help[0] = 2;
                        data_help[1] = 0;
                        data_help[2] = 0;
                        data_help[3] = 2;
                        data_help[4] = (byte)((polex / 16) >> 8);
                        data_help[5] = (byte)((polex / 16));
                        polex += 0x10000;
                        resetadr = true;
                        data_help[6] = crc(data_help, 6);
                    }

                    // Проверка на чистую строку
                    bool has_data = false;
                    for (int j = 1; j < sData.Tables[num_table].Columns.Count; j++) if (sData.Tables[num_table].Rows[i].ItemArray[j].ToString().ToUpper() != "FF")
                        {
                            has_data = true;
                            break;
                        }

                    // Вставка сдвига адреса
                    if (resetadr)
                    {
                        data_file[ip] = 0x3a;
                        // Преобразование в HEX
                        for (int ii = 0; ii < 7; ii++)
                        {
                            string ststr = Convert.ToString(data_help[ii], 16);
                            if (ststr.Length < 2) ststr = "0" + ststr;
                            ststr = ststr.ToUpper();
                            data_file[ip + 1 + ii * 2] = (byte)ststr[0];
                            data_file[ip + 2 + ii * 2] = (byte)ststr[1];
                        }
                        // перевод строки
                        data_file[ip + 14 + 1] = 0x0d;
                        data_file[ip + 14 + 2] = 0x0a;
                        ip = ip + 14 + 3;
                        resetadr = false;
                    }

                    // Вставка строки
                    if (has_data)
                    {
                        for (int j = 1; j < sData.Tables[num_table].Columns.Count; j++)
                            data_k[4 + j - 1] = Convert.ToByte(sData.Tables[num_table].Rows[i].ItemArray[j].ToString().ToUpper(), 16);
                        data_k[sData.Tables[num_table].Columns.Count + 3] = crc(data_k, sData.Tables[num_table].Columns.Count + 3);

                        data_file[ip] = 0x3a;

                        // Преобразование в HEX ACSII строку
                        for (int ii = 0; ii < sData.Tables[num_table].Columns.Count + 4; ii++)
                        {
                            string ststr = Convert.ToString(data_k[ii], 16);
                            if (ststr.Length < 2) ststr = "0" + ststr;
                            ststr = ststr.ToUpper();
                            data_file[ip + 1 + ii * 2] = (byte)ststr[0];
                            data_file[ip + 2 + ii * 2] = (byte)ststr[1];
                        }

                        // перевод строки
                        data_file[ip + (sData.Tables[num_table].Columns.Count + 4) * 2 + 1] = 0x0d;
                        data_file[ip + (sData.Tables[num_table].Columns.Count + 4) * 2 + 2] = 0x0a;

                        // Перенос счетчика
                        ip = ip + (sData.Tables[num_table].Columns.Count + 4) * 2 + 3;
                    }
                }

                // Добавить строку окончания
                string tst = ":00000001FF\r\n";
                for (int j = 0; j < tst.Length; j++) { data_file[ip] = (byte)tst[j]; ip++; }

                // Записать в файл
                FileStream ff = new FileStream(NameFile, FileMode.Create, FileAccess.ReadWrite); ff.Write(data_file, 0, ip); ff.Close();
                
                // Вернуть что-то
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Сохранить данные в файл
        /// </summary>
        /// <param name="sData">DataSet данные из фремы</param>
        /// <param name="num_table">Номер таблицы</param>
        /// <param name="NameFile">Имя файла</param>
        public bool SetData(DataSet sData, int num_table, string NameFile)
        {
            return SaveFile(sData, num_table, NameFile);
        }

        /// <summary>
        /// Загрузить данные
        /// </summary>
        /// <param name="name_file">Имя файла</param>
        void load_data(string name_file)
        {
            try
            {
                // Формируем входной файл данных
                FileStream ff = new FileStream(name_file, FileMode.Open, FileAccess.Read);
                // Any read or parse exception is swallowed. fold_name is set before parsing, so
                // NameFile can report a file that failed to load.
                buffer = new byte[ff.Length]; ff.Read(buffer, 0, (int)ff.Length); ff.Close();
                fold_name = name_file;

                // Заполняем область памяти 0xFF
                for (int i = 0; i < maxs; i++) for (int j = 0; j < maxb; j++) memo[i, j] = 0xff;

                // Проверка данных
                int indexs = 0;
                while (indexs != -1)
                {
                    // A -1 (bad record or end-of-file) ends the loop. So does running past the
                    // buffer. Records loaded before an error are kept.
                    if ((indexs = fGetInfoStr(indexs)) >= buffer.Length) break;
                }

            }
            catch
            {
                // Сбой чтения исходного файла
            }
        }
    }

    class HandleException : Exception
    {
        public HandleException(string message)
            : base(message)
        {
        }
    }
}
