// Stand-in for the Andea reader's driver library (RFIDLIB), which is a device driver that can't be
// had here. Written from AndeaReader's calls alone: it acts as a reader with no tag in its field.
using System;

namespace RFIDLIB
{
    /// <summary>
    /// Stand-in reader: it opens, answers and closes, and its inventory finds no tag.
    /// </summary>
    public static class rfidlib_reader
    {
        private static UIntPtr opened = UIntPtr.Zero;

        public static int RDR_LoadReaderDrivers(string path)
        {
            return 0;
        }

        public static int RDR_Open(string connectString, ref UIntPtr hreader)
        {
            opened = new UIntPtr(1);
            hreader = opened;
            return 0;
        }

        public static int RDR_ConfigBlockRead(UIntPtr hreader, int block, byte[] data, uint length)
        {
            return hreader != UIntPtr.Zero && hreader == opened ? 0 : -1;
        }

        public static int RDR_Close(UIntPtr hreader)
        {
            if (hreader == opened) opened = UIntPtr.Zero;
            return 0;
        }

        public static UIntPtr RDR_CreateInvenParamSpecList()
        {
            return new UIntPtr(1);
        }

        public static int RDR_TagInventory(UIntPtr hreader, int mode, int antennaCount, byte[] antennas, UIntPtr invenParamSpecList)
        {
            return 0;
        }

        public static int RDR_GetTagDataReportCount(UIntPtr hreader)
        {
            return 0;
        }

        public static UIntPtr RDR_GetTagDataReport(UIntPtr hreader, int which)
        {
            return UIntPtr.Zero;
        }

        public static int RDR_TagDisconnect(UIntPtr hreader, UIntPtr tagHandle)
        {
            return -1;
        }
    }
}
