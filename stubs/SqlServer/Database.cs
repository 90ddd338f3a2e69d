// Stand-in for Microsoft SQL Server: the SQLite side. Splits T-SQL batches into statements, runs them
// on the one shared connection and types their columns as SQL Server would send them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

/// <summary>
/// Runs T-SQL text on one SQLite connection: Split cuts a batch at semicolons, and Execute reads
/// each result into rows, types each column from its declared name or else its first non-null
/// value, then converts every cell to that type; nested savepoints stand in for transactions.
/// </summary>
enum ColType { Text, Int, BigInt, Bit, Float, DateTime }

class Result
{
    public string[] Names;
    public ColType[] Types;
    public List<object[]> Rows = new List<object[]>();
    public int RecordsAffected;
    public bool IsQuery { get { return Names != null; } }
}

class Database
{
    readonly SqliteConnection db;
    readonly List<string> savepoints = new List<string>();

    public Database(SqliteConnection db) { this.db = db; }

    public void RunScript(string script)
    {
        foreach (string statement in Split(script))
            Execute(statement, null);
    }

    // Splits a batch on the semicolons that stand outside strings and quoted names.
    public static List<string> Split(string sql)
    {
        List<string> list = new List<string>();
        StringBuilder sb = new StringBuilder();
        char quote = '\0';
        foreach (char c in sql)
        {
            if (quote != '\0') { if (c == quote) quote = '\0'; }
            else if (c == '\'' || c == '"') quote = c;
            else if (c == '[') quote = ']';
            else if (c == ';') { if (sb.ToString().Trim() != "") list.Add(sb.ToString().Trim()); sb.Clear(); continue; }
            sb.Append(c);
        }
        if (sb.ToString().Trim() != "") list.Add(sb.ToString().Trim());
        return list;
    }

    public Result Execute(string statement, List<SqliteParameter> parameters)
    {
        using (SqliteCommand cmd = db.CreateCommand())
        {
            cmd.CommandText = statement;
            if (parameters != null)
                foreach (SqliteParameter p in parameters)
                    if (statement.IndexOf(p.ParameterName, StringComparison.OrdinalIgnoreCase) >= 0)
                        cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                Result result = new Result();
                if (reader.FieldCount > 0)
                {
                    int n = reader.FieldCount;
                    result.Names = new string[n];
                    result.Types = new ColType[n];
                    string[] declared = new string[n];
                    for (int i = 0; i < n; i++)
                    {
                        result.Names[i] = reader.GetName(i);
                        try { declared[i] = reader.GetDataTypeName(i); } catch (Exception) { declared[i] = null; }
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[n];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    for (int i = 0; i < n; i++)
                        result.Types[i] = TypeOf(declared[i], result.Rows, i);
                    foreach (object[] row in result.Rows)
                        for (int i = 0; i < n; i++)
                            row[i] = Convert(row[i], result.Types[i]);
                }
                result.RecordsAffected = Math.Max(reader.RecordsAffected, 0);
                return result;
            }
        }
    }

    static ColType TypeOf(string declared, List<object[]> rows, int i)
    {
        string d = (declared ?? "").ToLowerInvariant();
        if (d == "int" || d == "smallint" || d == "tinyint") return ColType.Int;
        if (d.Contains("int")) return ColType.BigInt;
        if (d == "bit") return ColType.Bit;
        if (d.Contains("date") || d.Contains("time")) return ColType.DateTime;
        if (d == "float" || d == "real" || d == "decimal" || d == "numeric" || d == "money") return ColType.Float;
        if (d != "" && d != "blob") return ColType.Text;
        foreach (object[] row in rows)
        {
            if (row[i] is long) return ColType.BigInt;
            if (row[i] is double) return ColType.Float;
            if (row[i] != null && row[i] != DBNull.Value) return ColType.Text;
        }
        return ColType.Text;
    }

    // What SQL Server would make of a stored value in a column of that type; DBNull where it can't.
    static object Convert(object value, ColType type)
    {
        if (value == null || value == DBNull.Value) return DBNull.Value;
        string s = System.Convert.ToString(value, CultureInfo.InvariantCulture);
        switch (type)
        {
            case ColType.Int:
            case ColType.BigInt:
                double l;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out l)) return (long)l;
                return DBNull.Value;
            case ColType.Float:
                double f;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
                return DBNull.Value;
            case ColType.Bit:
                bool b;
                if (bool.TryParse(s, out b)) return b;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f != 0;
                return DBNull.Value;
            case ColType.DateTime:
                DateTime dt;
                if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
                if (DateTime.TryParse(s, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out dt)) return dt;
                return DBNull.Value;
            default:
                return s;
        }
    }

    // Transactions of every client nest as savepoints on the shared connection.
    public void Begin(string name) { Execute("SAVEPOINT " + name, null); savepoints.Add(name); }

    public void End(string name, bool commit)
    {
        int at = savepoints.IndexOf(name);
        // An unknown name is ignored here, whereas SQL Server raises an error when told to roll
        // back a savepoint or transaction that doesn't exist.
        if (at < 0) return;
        if (!commit) Execute("ROLLBACK TO " + name, null);
        Execute("RELEASE " + name, null);
        savepoints.RemoveRange(at, savepoints.Count - at);
    }
}
