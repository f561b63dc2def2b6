/*
 * String constants naming two file kinds: contacts and menu.
 */
namespace PhonebookServer.HttpServer {

	public static class FileType {
		public const string CONTACTS = "Contacts";
		public const string MENU = "Menu";
	}
}
