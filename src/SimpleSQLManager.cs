using UnityEngine;
using System;

/// <summary>
/// DataRow. Serialized Dictionary of column to item that let's you iterate over values
/// </summary>
public class DataRow : System.Collections.Generic.Dictionary<string, object>
{
	public DataRow() : base() {}

	/// <summary>
	/// Hides the base indexer, so the null-for-missing behaviour applies only through a DataRow
	/// reference, not through a Dictionary one.
	/// </summary>
	public new object this[string column]
	{
		get
		{
			if (base.ContainsKey(column))
				return base[column];
			// A missing column reads as null, the same as a column whose stored value is null.
			return null;
		}
		set
		{
			// Setting a new column adds it instead of failing.
			if (base.ContainsKey(column))
				base[column] = value;
			else
				base.Add (column, value);
		}
	}
}

/// <summary>
/// Sqlite exception.
/// </summary>
public class SqliteException : Exception {
	/// <summary>
	/// Initializes a new instance of the <see cref="SqliteException"/> class.
	/// </summary>
	/// <param name="message">Message.</param>
	public SqliteException(string message) : base(message) { }
}
