/*
 * Drives a networked RFID reader through the RFIDLIB driver for ISO 15693 tags. It opens and
 * closes a reader handle, takes inventories of tag UIDs, reads and sets a tag's EAS or AFI state,
 * and reads and writes the DataMatrix block area. OpenReader fills hreader, which every later
 * driver call passes along. Calls that use that handle run under the shared App.readerLocker. Each
 * tag operation first turns the UID hex string into a tag handle via ConnectTag, runs one command,
 * and disconnects the tag before returning.
 */
using Inventory.Db.ThreadWorker;
using RFIDLIB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Inventory.Andea
{
    class AndeaReader : IReader
    {
        /// <summary>
        /// Zero means no reader is open; OpenReader fills it and CloseReader resets it to zero, so
        /// a second close does nothing.
        /// </summary>
        UIntPtr hreader = UIntPtr.Zero; //Описатель считывателя
        String _conStr;

        /// <summary>
        /// Selects the EAS method: true uses the tag's AFI byte (GetSystemInfo and WriteAFI), false
        /// uses the NXP ICODE SLI EAS commands.
        /// </summary>
        bool _isAfi;


        /// <summary>
        /// _afiOnValue is the byte SetEas writes in AFI mode and the value GetEas counts as EAS on.
        /// </summary>
        byte _afiOnValue, _afiOffValue;

        /// <summary>
        /// Строковый макрос подключения
        /// Формат: RDType=RPAN;CommType=NET;RemoteIP=10.0.11.117;RemotePort=4800;LocalIP=//
        /// </summary>
        /// <param name="ip">IP ридера</param>
        public AndeaReader(String ip, bool isAfi, byte afiOnValue = 0, byte afiOffValue = 0)
        {
            // Only the IP varies; the port is fixed at 4800 and LocalIP is left empty.
            _conStr = "RDType=RPAN;CommType=NET;RemoteIP=" + ip + ";RemotePort=4800;LocalIP=";
            _isAfi = isAfi;
            _afiOnValue = afiOnValue;
            _afiOffValue = afiOffValue;
            // Driver modules are looked up in the folder holding the running entry assembly.
            rfidlib_reader.RDR_LoadReaderDrivers(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
        }

        /// <summary>
        /// Открытие ридера на основе макроса, заданного в классе AndeaReader
        /// </summary>
        public bool OpenReader()
        {
            lock (App.readerLocker)
            {
                // A zero return from RDR_Open counts as success; the driver writes the new handle
                // into hreader by reference.
                return rfidlib_reader.RDR_Open(_conStr, ref hreader) == 0;
            }
        }

        /// <summary>
        /// Проверяет, открыт ли ридер, обращаясь к считывателю.
        /// </summary>
        public bool IsReaderOpen
        {
            get
            {
                try
                {
                    var data = new byte[16];
                    lock (App.readerLocker)
                    {
                        // Liveness is probed by reading configuration block 1 into a 16-byte
                        // buffer; a zero return means the reader answered, and any exception
                        // reports it as closed.
                        return rfidlib_reader.RDR_ConfigBlockRead(hreader, 1, data, (uint)data.Length) == 0;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Закрытие ридера
        /// </summary>
        public void CloseReader()
        {
            if (hreader == UIntPtr.Zero) return;
            lock (App.readerLocker)
            {
                rfidlib_reader.RDR_Close(hreader);
            }
            hreader = UIntPtr.Zero;
        }

        #region Чтение ЭРК
        /// <summary>
        /// Считывает EPC-коды меток, попавших в зону видимости ридера
        /// </summary>
        /// <returns>Список EPC-кодов меток в можество строк</returns>
        public List<string> GetTags1()
        {
            // Unlike GetTags, this variant stops early when the report count is not positive and
            // turns any exception into an empty list; GetTags is the one IReader exposes.
            var tagsList = new List<string>();
            UIntPtr InvenParamSpecList = UIntPtr.Zero; //Тип опроса (инвенторизация, чтение, запись)
            lock (App.readerLocker)
            {
                try
                {
                    InvenParamSpecList = rfidlib_reader.RDR_CreateInvenParamSpecList();
                    rfidlib_aip_iso15693.ISO15693_CreateInvenParam(InvenParamSpecList, 0, 0, 0, 0);

                    int Ret = rfidlib_reader.RDR_TagInventory(hreader, 1, 1, new Byte[] { 1 }, InvenParamSpecList);

                    // Return codes 0 and -21 are both treated as an inventory whose reports can be
                    // read; any other code yields an empty list.
                    if (Ret != 0 && Ret != -21)
                    {
                        return tagsList;
                    }
                    if (rfidlib_reader.RDR_GetTagDataReportCount(hreader) <= 0)
                    {
                        return tagsList;
                    }
                    // The first report is fetched with argument 1 and each next one with 2; a zero
                    // handle ends the walk.
                    UIntPtr tag = rfidlib_reader.RDR_GetTagDataReport(hreader, 1);

                    while (tag != UIntPtr.Zero)
                    {
                        uint antenna = 0;
                        uint readCount = 0;
                        uint tagType = 0;
                        byte dsfid = 0;
                        // An ISO 15693 UID is 8 bytes, so each tag gives a 16-char hex string.
                        byte[] uid = new byte[8];

                        Ret = rfidlib_aip_iso15693.ISO15693_ParseTagDataReport(tag, ref antenna, ref readCount, ref tagType, ref dsfid, uid);
                        if (Ret == 0)
                        {
                            // Example: bytes E0 04 01 00 12 34 56 78 give "E004010012345678";
                            // BitConverter writes uppercase pairs joined by dashes, which are
                            // stripped.
                            string epc = BitConverter.ToString(uid, 0, uid.Length).Replace("-", string.Empty);

                            // A tag seen in several reports is listed once, in order of first
                            // sight.
                            if (!tagsList.Contains(epc))
                            {
                                tagsList.Add(epc);
                            }
                        }

                        tag = rfidlib_reader.RDR_GetTagDataReport(hreader, 2);
                    }
                }
                catch
                {
                    // Any driver exception ends the poll with an empty list rather than a partial
                    // one.
                    return new List<string>();
                }
                return tagsList;
            }
        }
        /// <summary>
        /// Считывает EPC-коды меток, попавших в зону видимости ридера
        /// </summary>
        /// <returns>Список EPC-кодов меток в можество строк</returns>
        public List<string> GetTags()
        {
            // These parse outputs are shared across reports; uid is overwritten by each successful
            // parse before it is formatted.
            uint antenna = 0;
            uint readCount = 0;
            uint tagType = 0;
            byte dsfid = 0;
            byte[] uid = new byte[8];

            var tagsList = new List<string>();
            lock (App.readerLocker)
            {
                var invenParamSpecList = rfidlib_reader.RDR_CreateInvenParamSpecList(); //Тип опроса (инвенторизация, чтение, запись)
                // The ISO 15693 parameter is added only when the list was created; the inventory
                // runs either way.
                if ((uint)invenParamSpecList > 0)
                {
                    rfidlib_aip_iso15693.ISO15693_CreateInvenParam(invenParamSpecList, 0, 0, 0, 0);                
                }
                int Ret = rfidlib_reader.RDR_TagInventory(hreader, 1, 1, new Byte[] { 1 }, invenParamSpecList);
                // As in GetTags1, 0 and -21 are accepted; unlike it, exceptions are not caught
                // here and reach the caller, where RfidWorker.GetSns marks the worker as in error.
                if (Ret == 0 || Ret == -21)
                {
                    UIntPtr tag = rfidlib_reader.RDR_GetTagDataReport(hreader, 1);
                    while ((uint)tag > 0)
                    {
                        if (rfidlib_aip_iso15693.ISO15693_ParseTagDataReport(tag, ref antenna, ref readCount, ref tagType, ref dsfid, uid) == 0)
                        {
                            string epc = BitConverter.ToString(uid).Replace("-", "");
                            if (!tagsList.Contains(epc)) tagsList.Add(epc);
                        }
                        tag = rfidlib_reader.RDR_GetTagDataReport(hreader, 2);
                    }
                }
            }
            return tagsList;
        }
        #endregion
        #region Работа с Eas
        /// <summary>
        /// Проверяет Eas для метки
        /// </summary>
        /// <param name="sn">EPC-код метки</param>
        /// <returns></returns>
        public bool? GetEas(string sn)
        {
            // A zero handle means the tag did not connect, reported as null (unknown) rather than
            // false.
            UIntPtr tagHandle = ConnectTag(sn);
            if (tagHandle == UIntPtr.Zero)
                return null;
            int returnValue = 0;
            byte easState = 0;
            byte condInfo = 0;
            uint percent = 0;
            uint asPercent = 0;
            byte numAS = 0;

            lock (App.readerLocker)
            {
                // In AFI mode the byte GetSystemInfo writes into easState is what gets compared;
                // otherwise the NXP EAS check fills it.
                if (_isAfi)
                {
                    byte[] Uid = StringToByteArrayFastest(sn);
                    returnValue = rfidlib_aip_iso15693.ISO15693_GetSystemInfo(hreader, tagHandle, Uid,
                        ref condInfo, ref easState, ref percent,
                        ref asPercent, ref numAS);
                }
                else
                {
                    returnValue = rfidlib_aip_iso15693.NXPICODESLI_EASCheck(hreader, tagHandle, ref easState);
                }
                // The tag is disconnected inside the same lock before the result is judged, so a
                // failed command still releases the handle.
                rfidlib_reader.RDR_TagDisconnect(hreader, tagHandle);
            }
            if (returnValue != 0) return null;

            // Example: in AFI mode with _afiOnValue 0x07, a read byte of 0x07 gives true and 0x00
            // gives false; in NXP mode only 1 means on.
            return _isAfi ? easState == _afiOnValue : easState == 1;
        }
        /// <summary>
        /// Включение Eas на метке
        /// </summary>
        /// <param name="sn">EPC-код метки</param>
        /// <returns></returns>
        public bool SetEas(string sn)
        {
            // False covers both a failed connect and a failed write; RfidWorker requeues the tag
            // whenever this returns false.
            UIntPtr tagHandle = ConnectTag(sn);
            if (tagHandle == UIntPtr.Zero)
                return false;
            int ret = 0;
            lock (App.readerLocker)
            {
                if (_isAfi)
                {
                    // AFI mode marks EAS on by writing _afiOnValue into the tag's AFI byte.
                    ret = rfidlib_aip_iso15693.ISO15693_WriteAFI(hreader, tagHandle, _afiOnValue);
                }
                else
                {
                    ret = rfidlib_aip_iso15693.NXPICODESLI_EableEAS(hreader, tagHandle);
                }
                rfidlib_reader.RDR_TagDisconnect(hreader, tagHandle);
            }
            return ret == 0;
        }
        /// <summary>
        /// Подключаемся к метке
        /// </summary>
        /// <param name="sn">EPC-код метки</param>
        /// <returns></returns>
        UIntPtr ConnectTag(string sn)
        {
            UIntPtr handle = UIntPtr.Zero;
            byte[] Uid = StringToByteArrayFastest(sn);

            lock (App.readerLocker)
            {
                // The arguments 7 and 1 are passed as they are; the connect result code is
                // ignored, and callers treat a zero handle as failure.
                rfidlib_aip_iso15693.ISO15693_Connect(hreader, 7, 1, Uid, ref handle);
            }
            return handle;
        }
        /// <summary>
        /// Переписанный метод, который преобразует строку в hex-код. Необходим для {rfidlib_aip_iso15693.ISO15693_WriteMultipleBlocks()}
        /// </summary>
        /// <param name="hex">Строка HEX-символов</param>
        /// <returns></returns>
        byte[] StringToByteArrayFastest(string hex)
        {
            // Odd-length input returns null instead of a truncated array.
            if (hex.Length % 2 == 1)
                return null;
            // Example: "0A1F" gives length 2 and bytes 0x0A, 0x1F; char 2i supplies the high
            // nibble and char 2i+1 the low.
            var arrLen = hex.Length >> 1;
            var arr = new byte[arrLen];
            for (var i = 0; i < arrLen; ++i)
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            return arr;
        }
        /// <summary>
        /// Перевод HEX-чара в байт. Вспомогательный метод.
        /// </summary>
        /// <param name="hex">HEX-ариф.</param>
        /// <returns></returns>
        public static int GetHexVal(char hex)
        {
            int val = hex;
            // Digits lose 48, 'A'-'F' lose 55 and 'a'-'f' lose 87, so 'B' (66) and 'b' (98) both
            // give 11; other chars are not checked.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }
        #endregion
        #region Работа с DM
        /// <summary>
        /// Читает со считанной метки DataMatrix-карточку
        /// </summary>
        /// <param name="sn">EPC-код метки</param>
        /// <returns></returns>
        public string ReadDmMemory(string sn, byte blockCount)
        {
            UIntPtr tagHandle = ConnectTag(sn);
            if (tagHandle == UIntPtr.Zero)
                return string.Empty;
            uint blockSize = 0;
            uint actReadCount = 0;
            // Sized at 4 bytes per block: RfidWorker asks for 3 blocks (12 bytes, 24 hex chars) in
            // ShortDm mode and 9 (36 bytes, 72 hex chars) otherwise.
            var blockData = new byte[blockCount * 4];
            uint blockDataSize = (uint)blockData.GetLength(0);

            lock (App.readerLocker)
            {
                int Ret = rfidlib_aip_iso15693.ISO15693_ReadMultiBlocks(hreader, tagHandle, (byte)0, 0u, blockCount, ref blockSize, blockData, blockDataSize, ref actReadCount);
                // The tag is disconnected whether or not the read succeeded.
                rfidlib_reader.RDR_TagDisconnect(hreader, tagHandle);
                // An empty string on failure is rejected by DmWork.DMParse, which needs at least
                // 24 hex chars.
                if (Ret != 0)
                    return string.Empty;
            }
            // Only the actReadCount bytes reported by the driver are turned into hex.
            return BitConverter.ToString(blockData, 0, (int)actReadCount).Replace("-", string.Empty);
        }
        /// <summary>
        /// Записывает DataMatrix-код на ленточку
        /// </summary>
        /// <param name="sn">EPC-код метки</param>
        /// <param name="dmData">DataMatrix код</param>
        public bool WriteDmData(string sn, Dm dmData)
        {
            UIntPtr tagHandle = ConnectTag(sn);
            if (tagHandle == UIntPtr.Zero)
                return false;

            var bytes = new List<byte>();

            // The high nibble holds the TypeUsage and the low nibble is 1; Book (1) gives 0x11 and
            // New (0) gives 0x01, and DMParse reads the type back with >> 4.
            int typeCode = ((byte)dmData.TypeUsage << 4) + 1;

            bytes.Add((byte)typeCode);
            bytes.Add((byte)dmData.ComplectCount);
            bytes.Add((byte)dmData.ComplectNo);
            // Id, Country and Isil are NUL-padded to 16, 2 and 11 chars; with one byte per char
            // the record so far is 3 + 16 + 2 + 11 = 32 bytes.
            bytes.AddRange(Encoding.Default.GetBytes(dmData.Id.PadRight(16, '\0')));
            bytes.AddRange(Encoding.Default.GetBytes(dmData.Country.PadRight(2, '\0')));
            bytes.AddRange(Encoding.Default.GetBytes(dmData.Isil.PadRight(11, '\0')));

            // Latin-1 turns each byte into the char of the same code, as DMParse hands them on.
            var crc = DmWork.Crc16DMHexGet(Encoding.GetEncoding(28591).GetString(bytes.ToArray()));
            // The CRC hex comes back byte-swapped and is split into two bytes placed at offset 19,
            // ahead of Country; CRC 0x1234 arrives as "3412" and inserts 0x34, 0x12. DMParse reads
            // the CRC from the same offset and removes it before recomputing.
            bytes.InsertRange(19, Enumerable.Range(0, crc.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(crc.Substring(x, 2), 16)).ToArray());

            // Two NUL bytes bring 34 bytes up to 36, exactly 9 four-byte blocks.
            bytes.AddRange(Encoding.Default.GetBytes("\0\0"));
            byte[] data = bytes.ToArray();
            lock (App.readerLocker)
            {
                // Blocks 0 to 8 are written in one call, matching the 9 blocks read outside
                // ShortDm mode; the tag is disconnected before the result is returned.
                var written = rfidlib_aip_iso15693.ISO15693_WriteMultipleBlocks(hreader, tagHandle, 0, 9, data, (uint)data.Length) == 0;
                rfidlib_reader.RDR_TagDisconnect(hreader, tagHandle);
                return written;
            }
        }
        #endregion
    }
}
