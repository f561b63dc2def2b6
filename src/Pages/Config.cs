/*
 * Holds a user name, password and port as strings, each starting out empty rather than null.
 */
namespace PhonebookServer.Pages
{
    public class Config
    {
        #region property

        public string UserName { get; set; } = "";

        public string Password { get; set; } = "";

        public string Port { get; set; } = "";
        #endregion
    }
}
