/*
 * Implements IDataBase over one Client. Connect checks the server status and optionally logs in.
 * GetDocInfo and GetDocState each send a BookInfo request for one item id and map the parsed
 * answer to what callers use.
 */
namespace Inventory.Db
{
    public class SIP : IDataBase
    {
        readonly string ip;
        readonly int port;
        readonly string login, password, dbName;

        Client client;

        readonly bool isLoginNeed;
        public SIP(string ip, int port, string login, string password, string dbName, bool isUseLogin)
        {
            this.ip = ip;
            isLoginNeed = isUseLogin;
            this.port = port;
            this.login = login;
            this.password = password;
            this.dbName = dbName;

            client = new Client(this.ip, this.port);
        }


        #region Properties


        public bool IsConnected => client.IsConnected;


        public BookData GetDocInfo(string docID)
        {
            BookData data = null;
            BookInfo command = new BookInfo(docID);
            if (client.SendCommand(command))
            {
                data = new BookData { Name = command.BookName, Place = command.BookPlace };
                // A well-formed answer without a title counts as not found.
                if (data.Name == string.Empty) return null;
            }

            return data;
        }

        public string GetDocState(string docID)
        {
            BookInfo command = new BookInfo(docID);
            if (client.SendCommand(command))
            {
                // State 3 maps to "03" and any other parsed state, including -1, maps to "04";
                // "-1" means the exchange failed. E.g. "1803..." gives "03" and "1801..." gives
                // "04".
                return command.State != 3 ? "04" : "03";
            }
            return "-1";
        }


        #endregion


        #region Functions

        public bool Disconnect()
        {
            try
            {

                client.Disconnect();
                return true;
            }
            catch
            {
                return false;
            }
        }


        public bool Connect()
        {
            // Drops any old connection first. The order is TCP connect, then status check, then
            // login, and a failing step returns false.
            Disconnect();

            if (client.Connect() && IsDbOk)
            {
                if (isLoginNeed)
                {
                    Login command = new Login(login, password);
                    return client.SendCommand(command) && command.IsLoginOk;
                }
                return true;
            }
            return false;
        }

        public bool IsDbOk
        {
            get
            {
                // Without a connected socket no status request is sent.
                if (!client.IsConnected) return false;
                SCStatus command = new SCStatus();
                return client.SendCommand(command) && command.IsOnline;
            }
        }

        #endregion
    }
}
