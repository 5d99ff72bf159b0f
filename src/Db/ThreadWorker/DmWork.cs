using Inventory.Db;
using System;
using System.Collections.Generic;

namespace Inventory.Db.ThreadWorker
{
    /// <summary>
    /// Содержит методы для проверки, парсинга и обработки DataMatrix кодов
    /// </summary>
    public static class DmWork
    {
        /// <summary>
        /// Парсит hex-код считанного DataMatrix, вычисляет контрольную сумму, а также определяет тип hex-кода: FullDm или ShortDm
        /// </summary>
        /// <param name="dmData">hex-код, считанный с чипа в виде строки</param>
        /// <returns>Распаршенный DataMatrix</returns>
        public static Dm DMParse(string dmData)
        {
            // Anything shorter than 24 hex characters (12 bytes) cannot hold a record in any mode,
            // so it is rejected before the per-mode parsing.
            if (string.IsNullOrEmpty(dmData) || dmData.Length < 24)
                return null;

            // Every parse failure, including bad hex and substrings past the end, is caught and
            // reported as null, so callers only need to test for null.
            try
            {
                switch (App.Config.DmMode)
                {
                    case DmMode.ShortDm:
                        {
                            //В данной версии используется только формат книг, в дальнейшем можно подключить новые форматы
                            if (dmData[2] != '1') return null;
                            // Offset 22 - 14 = 8 hex characters is byte 4; 16 hex characters give
                            // an 8-character identifier with trailing NULs and spaces trimmed.
                            var id = HexToString(dmData.Substring(22 - 14, 16)).TrimEnd('\0').TrimEnd(' ');
                            if (string.IsNullOrEmpty(id)) return null;
                            return new Dm
                            {
                                Id = id,
                                TypeUsage = TypeUsage.Book
                            };
                        }
                    // The record has 34 bytes (68 hex characters) with the stored CRC at bytes
                    // 19-20. The CRC covers the other 32 bytes, so a shorter read throws and falls
                    // through to null.
                    case DmMode.FullDm:
                        {
                            //Собираем данные для вычисления CRC-16
                            var data = dmData.Substring(0, 34 * 2).Remove((19 * 2), (2 * 2));
                            //CRC-16, записанный в чипе (20, 21 байт)
                            var rCrc = dmData.Substring((19 * 2), (2 * 2));
                            //Вычисленный локально CRC-16
                            var crc = Crc16DMHexGet(HexToString(data));
                            //Если CRC-16 из считанных данных равен вычисленному, то парсим дальше
                            if (string.Compare(rCrc, crc, System.StringComparison.OrdinalIgnoreCase) != 0) return null;
                            //Определяем тип кода
                            var typeCode = Convert.ToByte(HexToString(dmData.Substring(0, 2))[0]) >> 4; //hex to char
                            //Определяем позицию кода в комплексе
                            var codePosition = int.Parse(dmData.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                            //Численность комплекта из ДМ
                            var complexCount = int.Parse(dmData.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                            //Инвентарный номер/Единый идентификатор
                            var id = HexToString(dmData.Substring(6, 32)).TrimEnd('\0').TrimEnd(' ');
                            //Сигла страны издательства
                            var country = HexToString(dmData.Substring(42, 4));
                            //Сигла издательства
                            var isil = HexToString(dmData.Substring(46, dmData.Length - 46)).TrimEnd('\0').TrimEnd(' ');
                            // TypeUsage comes from the high nibble of byte 0 and is cast without a
                            // range check, so values outside the enum pass through as they are.
                            return new Dm
                            {
                                Id = id,
                                TypeUsage = (TypeUsage)typeCode,
                                Country = country,
                                Isil = isil,
                                ComplectCount = complexCount,
                                ComplectNo = codePosition
                            };
                        }
                    case DmMode.SpecDm:
                        {
                            // This mode works on raw bytes. An odd-length or non-hex string
                            // becomes an empty array before the identifier is extracted.
                            var id = SpecDmMode.GetBookId(GetBytesByHexString(dmData));
                            if (string.IsNullOrEmpty(id)) return null;
                            return new Dm
                            {
                                Id = id,
                                TypeUsage = TypeUsage.Book
                            };
                        }
                    // Serial-number mode has no stored record, so there is nothing to parse.
                    case DmMode.Sn:
                    default: return null;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns an empty array on null, empty, odd-length or non-hex input, and never throws.
        /// </summary>
        private static byte[] GetBytesByHexString(string val)
        {
            // An odd length would leave half a byte, so the whole string is rejected.
            if (string.IsNullOrEmpty(val) || val.Length % 2 != 0) return new byte[0];
            try
            {
                var c = val.Length / 2;
                var b = new byte[c];
                for (int j = 0; j < c; j++)
                {
                    b[j] = Convert.ToByte(val.Substring(j * 2, 2), 16);
                }
                return b;
            }
            catch { return new byte[0]; }
        }

        /// <summary>
        /// Преобразует HEX-код FF00FF00FF в строку ASCII
        /// </summary>
        /// <param name="hex">Hex-код</param>
        /// <returns>Строковый код</returns>
        private static string HexToString(string hex)
        {
            var s = "";
            // Each pair of hex digits becomes one char with that code, 0-255. A trailing odd digit
            // is ignored.
            for (int i = 0; i <= hex.Length / 2 - 1; i++)
            {
                var ch = Convert.ToChar(Convert.ToInt32(hex.Substring(i * 2, 2), 16));
                s += ch.ToString();
            }
            return s;
        }

        /// <summary>
        /// Подсчитывает контрольную сумму (алгоритм CRC-16 -16-разрядное циклическое избыточное кодирование)
        /// </summary>
        /// <param name="aBuff">Данные в ASCII-формате</param>
        /// <param name="aPoly">Полином с поля ДМ</param>
        /// <param name="aInit">Начальное значение полинома с поля ДМ</param>
        /// <returns>CRC-16</returns>
        private static int Crc16Get(string aBuff, int aPoly, int aInit)
        {
            // Инициализация crc16
            int crc16 = aInit;
            // Кодируем наш массив в байты; Latin-1 gives each char 0-255 back as the same byte
            byte[] convByte = System.Text.Encoding.GetEncoding(28591).GetBytes(aBuff);
            // Побитовая операция
            for (int iLen = 0; iLen < aBuff.Length; iLen++)
            {
                // The byte goes into the high half of the register. The register is not masked
                // inside the loop and may grow above 16 bits; only the final value is masked.
                crc16 = crc16 ^ convByte[iLen] << 8;
                for (int ixChar = 7; ixChar >= 0; ixChar--)
                {
                    // A set bit 15 means the shift would carry out, so the polynomial is XORed in.
                    if ((crc16 & 0x8000) != 0)/*Если в полученном значении уже есть единица, то сдвинуть влево на единицу, как минимум, 
                                               за это отвечают "<<" и ^ с полиномом*/
                    {
                        crc16 = (crc16 << 1) ^ aPoly;
                    }
                    else
                    {
                        crc16 <<= 1;
                    }
                }
            }
            // Вернуть 16битное значение
            return crc16 & 0xffff;
        }

        /// <summary>
        /// Поворачивает полученный байтовый массив для использования в {DmWork.Crc16Get(string aBuff, int aPoly, int aInit)}
        /// 
        /// </summary>
        /// <param name="data">Данные в ASCII-формате</param>
        /// <returns>CRC-16</returns>
        public static string Crc16DMHexGet(string data)
        {
            // 4129 = 0x1021 and 65535 = 0xFFFF, the CRC-16 polynomial and the start value.
            int aPoly = 4129;
            int aInit = 65535;
            // Padding to 4 digits keeps the byte swap below valid for small CRCs, for example
            // 0x0A3 becomes "00a3".
            var res = Convert.ToString(Crc16Get(data, aPoly, aInit), 16).PadLeft(4, '0');//Значащие байты для получения сути

            // The result is returned low byte first, so CRC 0x1234 gives "3412", which matches how
            // the CRC is stored on the chip.
            return res.Substring(2, 2) + res.Substring(0, 2);
        }

        /// <summary>
        /// Переопределяет значения ДМ на основе файлика
        /// </summary>
        /// <param name="dm"></param>
        /// <returns></returns>
        public static Dm SetValuesToWrite(Dm dm)
        {
            // A null input gives null; callers treat that as a failed write.
            if (dm == null) return null;

            // Id and set fields are always kept. Type, country and ISIL are replaced only where
            // the DmToWrite flags allow it.
            return new Dm
            {
                ComplectCount = dm.ComplectCount,
                ComplectNo = dm.ComplectNo,
                Id = dm.Id,
                TypeUsage = App.Config.DmToWrite.ChangeTypeUsage ? App.Config.DmToWrite.TypeUsage : dm.TypeUsage,
                Country = App.Config.DmToWrite.ChangeCountry ? App.Config.DmToWrite.Country : dm.Country,
                Isil = App.Config.DmToWrite.ChangeIsil ? App.Config.DmToWrite.Isil : dm.Isil
            };
        }
    }
}
