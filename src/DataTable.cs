/*
 * Holds query results in memory as a list of column names and a list of DataRow objects keyed by
 * those names, with rows reachable by index and a text dump for on-screen display.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Class to read and write data tables
/// </summary>
public class DataTable
{
    public DataTable()
    {
        Columns = new List<string>();
        Rows = new List<DataRow>();
    }

    public List<string> Columns { get; set; }
    public List<DataRow> Rows { get; set; }

    public DataRow this[int row]
    {
        get { return Rows[row]; }
    }

    /// <summary>
    /// Add a row to the data table
    /// </summary>
    public void AddRow(object[] values)
    {
        // Values are matched to columns by position, so the counts must agree; a mismatch throws
        // before any row is added.
        if (values.Length != Columns.Count)
        {
            throw new IndexOutOfRangeException("The number of values in the row must match the number of column");
        }

        DataRow newRow = new DataRow();

        for (int i = 0; i < values.Length; i++)
        {
            newRow[Columns[i]] = values[i];
        }

        Rows.Add(newRow);
    }

    public override string ToString()
    {
        string output = string.Empty;

        List<string> cols = Columns;
        for (int i = 0; i < cols.Count; i++)
        {
            // The bold tags are Unity rich text; every header and cell, including the last, is
            // followed by ", ".
            output += "<b>" + cols[i] + "</b>, ";
        }
        output += "\n";

        List<DataRow> rows = Rows;
        for (int i = 0; i < rows.Count; i++)
        {
            foreach (var column in cols)
            {
                output += rows[i][column] + ", ";
            }
            output += "\n";
        }
        return output;
    }
}
