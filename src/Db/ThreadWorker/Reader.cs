/*
 * Drives an RFID reader through native calls, each run under App.readerLocker so that only one
 * thread talks to the device at a time. Results are compared with 1 for success. With
 * App.Config.OneOpenMode the device is opened and closed explicitly; otherwise OpenReader only
 * asks whether the reader is online. The IReader members turn native string buffers into tag
 * lists, flags and Dm text, and Dm carries the fields written to a tag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Inventory.Db.ThreadWorker
{
    class AnyReader : IReader
    {
        #region DLL import

        /// <summary>
        /// Every import defaults readerNo to 1, so all calls here address reader number 1.
        /// </summary>
        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "RfidReadDataByCfgPtr")]
        public static extern int RfidReadDataByCfgPtr(ref int tagsCount, StringBuilder data,
                                                       int readerNo = 1, int fullDm = 0, int eas = 0, int readTypeID = -1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "RfidDM15RawReadPtr")]
        public static extern int RfidDM15RawReadPtr(StringBuilder uid, int byteCount, StringBuilder dm, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "DeviceOpen")]
        public static extern int DeviceOpen(int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "DeviceClose")]
        public static extern int DeviceClose(int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "DeviceIsOpened")]
        public static extern int DeviceIsOpened(int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "RfidDM15WritePtr")]
        public static extern int RfidDM15WritePtr(StringBuilder uid, StringBuilder dm, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "RfidEASSetPtr")]
        public static extern int RfidEASSetPtr(StringBuilder uid, byte value, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "RfidEASGetPtr")]
        public static extern int RfidEASGetPtr(StringBuilder uid, ref byte value, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll", SetLastError = false, EntryPoint = "IsReaderOnline")]
        public static extern int IsReaderOnline(ref int stateOk, int readerNo = 1);

        #endregion

        #region Interface Implementation

        public bool IsReaderOpen
        {
            get
            {
                // In OneOpenMode the device's open flag is enough. Otherwise both the call's
                // result and its stateOk output must be 1.
                lock (App.readerLocker)
                {
                    if (App.Config.OneOpenMode)
                        return (DeviceIsOpened() == 1);
                    int stateOk = 0;
                    return (IsReaderOnline(ref stateOk) == 1 && stateOk == 1);
                }
            }
        }

        public bool OpenReader()
        {
            if (App.Config.OneOpenMode)
            {
                lock (App.readerLocker)
                    return (DeviceOpen() == 1);
            }

            // Without OneOpenMode nothing is opened; the result only reports whether the reader is
            // online.
            return IsReaderOpen;
        }

        public void CloseReader()
        {
            if (App.Config.OneOpenMode)
                lock (App.readerLocker)
                    DeviceClose();
        }

        public List<string> GetTags()
        {
            int count = 0;
            // A buffer of 1000 characters for the native call to fill.
            StringBuilder data = new StringBuilder(1000);
            List<string> list = new List<string>();
 
            lock (App.readerLocker)
            {
                // A failed read returns the empty list, as does a zero count below.
                if (RfidReadDataByCfgPtr(ref count, data) != 1)
                    return list;
            }
            if (count == 0)
                return list;
            // Entries are comma-separated and the id is the part before '='. Repeats are dropped
            // in first-seen order, e.g. "A=1,B=2,A=3" gives A, B.
            var tags = data.ToString().Split(',');
            foreach (var s in tags)
            {
                var tag = s.Split('=')[0];
                if (!list.Contains(tag))
                    list.Add(tag);
            }
            return list;
        }

        public bool? GetEas(string sn)
        {
            StringBuilder tag = new StringBuilder(sn);
            byte eas = 0;
            int res;
            lock (App.readerLocker)
                res = RfidEASGetPtr(tag, ref eas);
            // Null means the flag could not be read; otherwise the result is true when the flag is
            // 1.
            if (res != 1)
                return null;
            return eas == 1;
        }

        public bool SetEas(string sn)
        {
            StringBuilder tag = new StringBuilder(sn);
            lock (App.readerLocker)
                return RfidEASSetPtr(tag, 1) == 1;
        }

        public string ReadDmMemory(string sn, byte blockCount)
        {
            StringBuilder tag = new StringBuilder(sn);
            StringBuilder data = new StringBuilder(100);
            lock (App.readerLocker)
                RfidDM15RawReadPtr(tag, blockCount * 4, data);
            return data.ToString();
        }

        public bool WriteDmData(string sn, Dm dm)
        {
            StringBuilder tag = new StringBuilder(sn);
            // Semicolon-separated, with TypeUsage as its number. TypeUsage 1, ComplectNo 1,
            // ComplectCount 2 and Id 123 start "1;1;2;123;", followed by Country and Isil.
            StringBuilder tagDm = new StringBuilder($"{((int)dm.TypeUsage)};{dm.ComplectNo};{dm.ComplectCount};" +
                                              $"{dm.Id};{dm.Country};{dm.Isil}");
            lock (App.readerLocker)
                return RfidDM15WritePtr(tag, tagDm) == 1;
        }

        #endregion
    }

    public class Dm
    {
        public TypeUsage TypeUsage;
        public string Country;
        public string Isil;
        public int ComplectNo;
        public int ComplectCount;
        public string Id;

        /// <summary>
        /// Only TypeUsage, Country and Isil decide equality; ComplectNo, ComplectCount and Id are
        /// ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            Dm dm = obj as Dm;
            if (dm == null)
                return false;
            return
                TypeUsage == dm.TypeUsage &&
                Country == dm.Country &&
                Isil == dm.Isil;
        }
    }
}
