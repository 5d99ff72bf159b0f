/*
 * Plain field bag of database connection values: name, address, port, optional login and a
 * location code.
 */
namespace Inventory
{
    public class DbSettings
    {
        public string DbName;
        public string Ip;
        public int Port;
        public bool IsUseLogin;
        public string Login;
        public string Password;
        public string LocationCode;
    }
}
