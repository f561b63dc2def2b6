namespace PhonebookServer.Database {
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// The underlying type of a column in a table when using SQLite version 3.
	/// </summary>
	public enum ColType {
		/// <summary>
		/// Explicit values keep each kind stable if the members are reordered.
		/// </summary>
		Text = 0,
		DateTime = 1,
		Integer = 2,
		Decimal = 3,
		BLOB = 4,
	}
}
