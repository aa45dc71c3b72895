using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A tab-separated table. Rows and columns count from 1; row 1 names the columns.
/// </summary>
public class KTabObject
{
    private List<string[]> m_lisRows = new List<string[]>();
    private Dictionary<string, int> m_mapColumns = new Dictionary<string, int>();

    public KTabObject(string text)
    {
        List<string> lines = new List<string>(text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
        while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
            lines.RemoveAt(lines.Count - 1);
        foreach (string line in lines)
            m_lisRows.Add(line.Split('\t'));
        if (m_lisRows.Count > 0)
        {
            string[] head = m_lisRows[0];
            for (int i = 0; i < head.Length; i++)
            {
                string name = head[i].Trim();
                if (name.Length > 0 && !m_mapColumns.ContainsKey(name))
                    m_mapColumns[name] = i + 1;
            }
        }
    }

    /// <summary>
    /// The number of the last row.
    /// </summary>
    public int Row
    {
        get { return m_lisRows.Count; }
    }

    /// <summary>
    /// The number of the column with this name in row 1, 0 when there is none.
    /// </summary>
    public int GetColumnNumber(string name)
    {
        int col;
        return m_mapColumns.TryGetValue(name, out col) ? col : 0;
    }

    public T GetValue<T>(int row, string column, T def = default(T))
    {
        return GetValue<T>(row, GetColumnNumber(column), def);
    }

    /// <summary>
    /// The cell converted to T; def when the cell is missing or empty.
    /// </summary>
    public T GetValue<T>(int row, int column, T def = default(T))
    {
        if (row < 1 || row > m_lisRows.Count || column < 1)
            return def;
        string[] cells = m_lisRows[row - 1];
        if (column > cells.Length)
            return def;
        string cell = cells[column - 1];
        if (string.IsNullOrEmpty(cell))
            return def;
        Type t = typeof(T);
        if (t == typeof(string))
            return (T)(object)cell;
        cell = cell.Trim();
        if (t.IsEnum)
            return (T)Enum.Parse(t, cell);
        if (t == typeof(bool))
            return (T)(object)(cell == "1" || cell.Equals("true", StringComparison.OrdinalIgnoreCase));
        if (t == typeof(int) || t == typeof(long))
            return (T)Convert.ChangeType(double.Parse(cell, CultureInfo.InvariantCulture), t);
        return (T)Convert.ChangeType(cell, t, CultureInfo.InvariantCulture);
    }
}
