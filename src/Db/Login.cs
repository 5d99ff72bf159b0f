/*
 * Builds the login request from the given login and password plus the configured location code,
 * and reads whether the server accepted it. SIP.Connect sends it when login is enabled.
 */
namespace Inventory.Db
{
    class Login : ICommand
    {
        #region Constants


        const string RequestId = "93";
        const string AnswerId = "94";
        #endregion


        #region Fields


        readonly string login;
        readonly string password;
        public bool IsLoginOk;
        #endregion


        #region Constructors


        public Login(string login, string password)
        {
            this.login = login;
            this.password = password;
        }
        #endregion


        #region Functions


        public string CreateRequest()
        {
            return CheckSum.CheckSumAdd(RequestId + "00" + "CN"
                                        + login
                                        + "|CO" + password
                                        + "|CP" + App.Config.DbSettings.LocationCode
                                        + "|AY" + SequenceNumber.SeqNumber);
        }

        public bool ParseResponse(string response)
        {
            // True here means only that the answer is well formed. Acceptance goes to IsLoginOk
            // from the third character, e.g. "941..." gives true.
            if (response.Length < 11 || response.Substring(0, 2) != AnswerId || !CheckSum.IsCheckSumCorrect(response))
                return false;

            IsLoginOk = (response[2] == '1');

            return true;
        }
        #endregion
    }
}
