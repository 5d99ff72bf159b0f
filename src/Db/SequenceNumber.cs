/*
 * Hands out the AY sequence digit for requests: each read advances it 1 through 9, then 0.
 * LastSeqNumber reads it without advancing.
 */
namespace Inventory.Db
{
    static class SequenceNumber
    {
        static int seqNumber;


        public static int SeqNumber
        {
            get
            {
                seqNumber++;
                if (seqNumber >= 10)
                    seqNumber = 0;

                return seqNumber;
            }

        }
        public static int LastSeqNumber { get { return seqNumber; } }

    }
}
