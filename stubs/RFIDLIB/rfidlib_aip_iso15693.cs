// Stand-in for the ISO 15693 part of the Andea reader's driver library (RFIDLIB), which can't be
// had here. Written from AndeaReader's calls alone: no tag is in the field, so every tag
// operation fails.
using System;

namespace RFIDLIB
{
    /// <summary>
    /// Stand-in tag operations: no tag answers, so each returns an error code.
    /// </summary>
    public static class rfidlib_aip_iso15693
    {
        private const int NoTag = -1;

        public static int ISO15693_CreateInvenParam(UIntPtr invenParamSpecList, int antenna, int useAfi, int afi, int slots)
        {
            return 0;
        }

        public static int ISO15693_ParseTagDataReport(UIntPtr tagReport, ref uint antenna, ref uint readCount, ref uint tagType, ref byte dsfid, byte[] uid)
        {
            return NoTag;
        }

        public static int ISO15693_Connect(UIntPtr hreader, int tagType, int mode, byte[] uid, ref UIntPtr tagHandle)
        {
            return NoTag;
        }

        public static int ISO15693_GetSystemInfo(UIntPtr hreader, UIntPtr tagHandle, byte[] uid, ref byte condInfo, ref byte easState, ref uint percent, ref uint asPercent, ref byte numAS)
        {
            return NoTag;
        }

        public static int NXPICODESLI_EASCheck(UIntPtr hreader, UIntPtr tagHandle, ref byte easState)
        {
            return NoTag;
        }

        public static int NXPICODESLI_EableEAS(UIntPtr hreader, UIntPtr tagHandle)
        {
            return NoTag;
        }

        public static int ISO15693_WriteAFI(UIntPtr hreader, UIntPtr tagHandle, byte afi)
        {
            return NoTag;
        }

        public static int ISO15693_ReadMultiBlocks(UIntPtr hreader, UIntPtr tagHandle, byte flags, uint firstBlock, byte blockCount, ref uint blockSize, byte[] blockData, uint blockDataSize, ref uint actReadCount)
        {
            return NoTag;
        }

        public static int ISO15693_WriteMultipleBlocks(UIntPtr hreader, UIntPtr tagHandle, int firstBlock, int blockCount, byte[] data, uint length)
        {
            return NoTag;
        }
    }
}
