/*
 * Four levels a log entry can be tagged with: info, debug, warning and error.
 */
using System.Runtime;

namespace PhonebookServer.Log {
	public enum LogType {
		INFO, DEBUG, WARN, ERROR
	}
}
