/*
 * Contract for a command that builds a request and parses the response.
 */
namespace Inventory.Db
{
    public interface ICommand
    {
        string CreateRequest();
        bool ParseResponse(string response);
    }
}
