/*
 * Reader operations that AndeaReader implements: open and close, tag inventory, EAS access and
 * DataMatrix memory access.
 */
using System.Collections.Generic;

namespace Inventory.Db.ThreadWorker
{
    public interface IReader
    {
        bool OpenReader();
        void CloseReader();
        List<string> GetTags();
        bool? GetEas(string sn);
        bool SetEas(string sn);
        string ReadDmMemory(string sn, byte blockCount);
        bool WriteDmData(string sn, Dm dm);
        bool IsReaderOpen { get; }
    }
}
