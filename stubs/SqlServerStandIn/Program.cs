// Stand-in for Microsoft SQL Server: listens on 127.0.0.1, speaks TDS 7.4 as Mono's System.Data.SqlClient uses it,
// and hands the work on to SQLite (Microsoft.Data.Sqlite).
// Usage: SqlServerStandIn PORT DBFILE [SQLFILE ...]
// When DBFILE does not exist yet, the SQLFILEs are run in order through the same batch path as a client's batch.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: SqlServerStandIn PORT DBFILE [SQLFILE ...]");
            return 2;
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        try { listener.Start(); }
        catch (SocketException e)
        {
            Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message);
            return 1;
        }

        string dbFile = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(Path.GetDirectoryName(dbFile));
        if (!File.Exists(dbFile))
        {
            // built aside and moved in when complete, so that a failed load never leaves a "not new" file behind
            string loading = dbFile + ".loading";
            File.Delete(loading);
            using (var db = Engine.Open(Engine.ConnectionString(loading)))
            {
                for (int i = 2; i < args.Length; i++)
                {
                    var failed = Engine.Run(db, File.ReadAllText(args[i]), null).Find(r => r.Error != null);
                    if (failed == null) continue;
                    Console.Error.WriteLine(args[i] + ": " + failed.Error);
                    db.Close();
                    SqliteConnection.ClearAllPools();
                    File.Delete(loading);
                    return 1;
                }
            }
            SqliteConnection.ClearAllPools();
            File.Move(loading, dbFile);
        }
        string connStr = Engine.ConnectionString(dbFile);
        using (var db = Engine.Open(connStr))
        using (var wal = db.CreateCommand())
        {
            wal.CommandText = "PRAGMA journal_mode=WAL";
            wal.ExecuteScalar();
        }

        Console.WriteLine("listening on 127.0.0.1:" + port);
        Console.Out.Flush();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client, connStr).Run()) { IsBackground = true }.Start();
        }
    }
}

// What one statement of a batch gave: a result set (Names, Kinds, Rows), a row count, or an error.
sealed class StatementResult
{
    public string Error;
    public ushort CurCmd;      // TDS DONE CurCmd: 0xC1 select, 0xC3 insert, 0xC4 delete, 0xC5 update, 0 other
    public long Count = -1;    // -1: no DONE_COUNT
    public string[] Names;
    public char[] Kinds;       // 'I' bigint, 'D' datetime, 'S' nvarchar(4000), 'M' nvarchar(max)
    public List<object[]> Rows;
}

static class Engine
{
    public static string ConnectionString(string file) =>
        new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30 }.ToString();

    public static SqliteConnection Open(string connStr)
    {
        var db = new SqliteConnection(connStr);
        db.Open();
        return db;
    }

    // Runs the statements of a batch in order; stops at the first failing one.
    public static List<StatementResult> Run(SqliteConnection db, string batch, Dictionary<string, object> parameters)
    {
        var results = new List<StatementResult>();
        List<string> statements;
        try { statements = TSql.Statements(batch); }
        catch (Exception e) { results.Add(new StatementResult { Error = e.Message }); return results; }
        foreach (string sql in statements)
        {
            var res = new StatementResult();
            results.Add(res);
            string verb = FirstWord(sql);
            try
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = sql;
                if (parameters != null)
                    foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                using var r = cmd.ExecuteReader();
                if (r.FieldCount > 0)
                {
                    int n = r.FieldCount;
                    res.Names = new string[n];
                    var decl = new string[n];
                    for (int i = 0; i < n; i++)
                    {
                        res.Names[i] = r.GetName(i);
                        try { decl[i] = r.GetDataTypeName(i); } catch (InvalidOperationException) { }
                    }
                    res.Rows = new List<object[]>();
                    while (r.Read())
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                        res.Rows.Add(row);
                    }
                    res.Kinds = new char[n];
                    for (int i = 0; i < n; i++) res.Kinds[i] = Kind(decl[i], res.Rows, i);
                    res.CurCmd = 0xC1;
                    res.Count = res.Rows.Count;
                }
                else if (verb == "insert" || verb == "update" || verb == "delete")
                {
                    res.CurCmd = verb == "update" ? (ushort)0xC5 : verb == "delete" ? (ushort)0xC4 : (ushort)0xC3;
                    res.Count = r.RecordsAffected;
                }
            }
            catch (Exception e)
            {
                res.Error = e is SqliteException se ? se.Message : e.Message;
                Console.Error.WriteLine("SQL error: " + res.Error + " in: " + sql);
                break;
            }
        }
        return results;
    }

    static string FirstWord(string sql)
    {
        foreach (string t in TSql.Tokenize(sql))
            if (t.Length > 0 && char.IsLetter(t[0])) return t.ToLowerInvariant();
        return "";
    }

    // The declared type of the source column decides; else (or when a value does not fit it) the values do.
    static char Kind(string decl, List<object[]> rows, int col)
    {
        string d = (decl ?? "").ToUpperInvariant();
        char pref = d.Length == 0 ? '\0'
            : d.Contains("INT") ? 'I'
            : d.Contains("DATE") ? 'D'
            : 'S';
        bool any = false, allLong = true, allDate = true, longText = false;
        foreach (var row in rows)
        {
            object v = row[col];
            if (v == null) continue;
            any = true;
            allLong &= v is long;
            allDate &= v is string s && ParseDate(s, out _);
            longText |= v is string t && t.Length > 4000;
        }
        char text = longText ? 'M' : 'S';
        if (!any) return pref == '\0' ? 'S' : pref;
        if (pref == 'D') return allDate ? 'D' : text;
        if (pref == 'S') return text;
        return allLong ? 'I' : text;
    }

    public static bool ParseDate(string s, out DateTime value) =>
        DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value)
        && value.Year >= 1753;

    public static string FormatDate(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
}
