// Stand-in for Microsoft SQL Server (TDS on loopback, work handed on to SQLite): this file is one client
// connection's side of TDS 7.4 -- PRELOGIN, LOGIN7, SQL batches, RPC calls of sp_executesql with bigint,
// nvarchar and datetime parameters, the reset flag of a pooled connection -- answered with token streams
// (LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE/DONEINPROC/DONEPROC, ERROR).
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

sealed class TdsSession
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string connStr;
    SqliteConnection db;
    int packetSize = 4096;
    byte packetId;

    public TdsSession(TcpClient client, string connStr)
    {
        this.client = client;
        this.connStr = connStr;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] msg = ReadMessage(out byte type, out byte status);
                if (msg == null) break;
                // Both reset bits are handled alike: ResetConnection only rolls back an open
                // SQLite transaction and clears nothing else, whereas SQL Server resets session
                // state such as temporary tables and SET options, and keeps the transaction when
                // only the skip-transaction bit is set.
                if ((status & 0x18) != 0) ResetConnection();
                switch (type)
                {
                    case 0x12: Send(PreLoginAnswer()); break;
                    case 0x10: Login(msg); break;
                    case 0x01: Send(Batch(msg)); break;
                    case 0x03: Send(Rpc(msg)); break;
                    default:
                        var e = new ResponseWriter();
                        // Every other request type, the attention signal included, gets an error
                        // and a DONE; SQL Server answers an attention with a DONE that carries the
                        // attention flag.
                        e.Error("request type 0x" + type.ToString("X2") + " is not supported by the stand-in");
                        e.Done(0xFD, 0x02, 0, 0);
                        Send(e);
                        break;
                }
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("connection dropped: " + e); }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // A pooled connection handed to a new user: nothing of a session survives but an open transaction.
    void ResetConnection()
    {
        if (db != null && SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0)
            using (var cmd = db.CreateCommand()) { cmd.CommandText = "ROLLBACK"; cmd.ExecuteNonQuery(); }
    }

    // ---- packets ----

    byte[] ReadMessage(out byte type, out byte status)
    {
        type = 0; status = 0;
        var body = new MemoryStream();
        bool first = true;
        while (true)
        {
            byte[] header = ReadExact(8);
            if (header == null) return null;
            if (first) { type = header[0]; status = header[1]; first = false; }
            int length = (header[2] << 8) | header[3];
            byte[] data = ReadExact(length - 8);
            if (data == null) return null;
            body.Write(data);
            if ((header[1] & 0x01) != 0) return body.ToArray();
        }
    }

    byte[] ReadExact(int n)
    {
        var buf = new byte[n];
        int got = 0;
        while (got < n)
        {
            int r = net.Read(buf, got, n - got);
            if (r <= 0) return null;
            got += r;
        }
        return buf;
    }

    void Send(ResponseWriter w)
    {
        byte[] data = w.ToArray();
        int max = packetSize - 8, pos = 0;
        do
        {
            int n = Math.Min(max, data.Length - pos);
            bool last = pos + n == data.Length;
            var packet = new byte[n + 8];
            packet[0] = 0x04; // tabular result
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = ++packetId;
            Array.Copy(data, pos, packet, 8, n);
            net.Write(packet);
            pos += n;
        } while (pos < data.Length);
    }

    // ---- login ----

    static ResponseWriter PreLoginAnswer()
    {
        // options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, MARS; 4 * 5 bytes + terminator = 21
        byte[][] values = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0, 1, 2, 4 };
        var w = new ResponseWriter();
        int offset = 21;
        for (int i = 0; i < tokens.Length; i++)
        {
            w.U8(tokens[i]);
            w.U8((byte)(offset >> 8)); w.U8((byte)offset);
            w.U8(0); w.U8((byte)values[i].Length);
            offset += values[i].Length;
        }
        w.U8(0xFF);
        foreach (var v in values) w.Bytes(v);
        return w;
    }

    void Login(byte[] m)
    {
        var r = new RequestReader(m);
        int asked = (int)r.U32At(8);
        int dbOffset = r.U16At(68), dbLength = r.U16At(70);
        // The user name and password of LOGIN7 are never read, and the database opened is always
        // the one in connStr; the requested name is only echoed in the ENVCHANGE, whereas SQL
        // Server checks the login and switches to that database.
        string database = dbLength > 0 ? Encoding.Unicode.GetString(m, dbOffset, dbLength * 2) : "master";
        int size = asked == 0 ? 4096 : Math.Clamp(asked, 512, 32767);

        var w = new ResponseWriter();
        try
        {
            db?.Dispose();
            db = Engine.Open(connStr);
        }
        catch (Exception e)
        {
            w.Error("cannot open the database: " + e.Message);
            w.Done(0xFD, 0x02, 0, 0);
            Send(w);
            return;
        }
        w.EnvChange(1, database, "master");
        w.EnvChangeBytes(7, Collation);
        // LOGINACK: interface, TDS 7.4, program name, version 11.0.3128
        var ack = new ResponseWriter();
        ack.U8(1);
        ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Bytes(new byte[] { 11, 0, 0x0C, 0x38 });
        byte[] a = ack.ToArray();
        w.U8(0xAD); w.U16((ushort)a.Length); w.Bytes(a);
        w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
        w.Done(0xFD, 0, 0, 0);
        Send(w);
        packetSize = size;
    }

    // ---- requests ----

    ResponseWriter Batch(byte[] m)
    {
        var r = new RequestReader(m);
        r.Skip((int)r.U32At(0)); // ALL_HEADERS
        string sql = Encoding.Unicode.GetString(m, r.Pos, m.Length - r.Pos);
        return Results(Engine.Run(db, sql, null), false);
    }

    ResponseWriter Rpc(byte[] m)
    {
        var r = new RequestReader(m);
        r.Skip((int)r.U32At(0)); // ALL_HEADERS
        var w = new ResponseWriter();
        while (r.Pos < m.Length)
        {
            int nameLength = r.U16();
            // Of the procedures given by number, only 10 maps to sp_executesql; other numbers
            // become "?" and are refused below, whereas SQL Server accepts its other numbered
            // procedures such as sp_prepare.
            string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
            r.U16(); // option flags
            var values = new List<KeyValuePair<string, object>>();
            string error = null;
            while (r.Pos < m.Length && m[r.Pos] != 0x80 && m[r.Pos] != 0xFF && m[r.Pos] != 0xFE)
            {
                string name = r.Chars(r.U8());
                r.U8(); // status flags
                try { values.Add(new KeyValuePair<string, object>(name.ToLowerInvariant(), ReadValue(r))); }
                catch (NotSupportedException e) { error = e.Message; break; }
            }
            if (error == null && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                error = "Could not find stored procedure '" + proc + "'.";
            if (error == null && (values.Count == 0 || !(values[0].Value is string)))
                error = "sp_executesql expects the statement as its first parameter.";
            if (error != null)
            {
                w.Error(error);
                w.Done(0xFE, 0x02, 0, 0);
                break;
            }
            var parameters = new Dictionary<string, object>();
            for (int i = 2; i < values.Count; i++) parameters[values[i].Key] = values[i].Value;
            w.Append(Results(Engine.Run(db, (string)values[0].Value, parameters), true));
            if (r.Pos < m.Length) r.U8(); // batch separator
        }
        return w;
    }

    // One batch's token stream: per statement its result set and DONE (DONEINPROC within an RPC), then the final DONE.
    static ResponseWriter Results(List<StatementResult> results, bool rpc)
    {
        var w = new ResponseWriter();
        byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;
        for (int i = 0; i < results.Count; i++)
        {
            var res = results[i];
            if (res.Error != null)
            {
                w.Error(res.Error);
                w.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                return w;
            }
            if (res.Names != null) ResultSet(w, res);
            bool more = rpc || i < results.Count - 1;
            ushort status = (ushort)((more ? 0x01 : 0) | (res.Count >= 0 ? 0x10 : 0));
            w.Done(doneToken, status, res.CurCmd, res.Count < 0 ? 0 : res.Count);
        }
        if (rpc) w.Done(0xFE, 0, 0, 0);
        else if (results.Count == 0) w.Done(0xFD, 0, 0, 0);
        return w;
    }

    static void ResultSet(ResponseWriter w, StatementResult res)
    {
        int n = res.Names.Length;
        w.U8(0x81);
        w.U16((ushort)n);
        for (int i = 0; i < n; i++)
        {
            w.U32(0);      // user type
            w.U16(0x0001); // nullable
            switch (res.Kinds[i])
            {
                case 'I': w.U8(0x26); w.U8(8); break;
                case 'D': w.U8(0x6F); w.U8(8); break;
                default: w.U8(0xE7); w.U16(res.Kinds[i] == 'M' ? (ushort)0xFFFF : (ushort)8000); w.Bytes(Collation); break;
            }
            w.BVarChar(res.Names[i]);
        }
        foreach (var row in res.Rows)
        {
            w.U8(0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = row[i];
                char kind = res.Kinds[i];
                if (v == null)
                {
                    if (kind == 'S') w.U16(0xFFFF);
                    else if (kind == 'M') w.U64(ulong.MaxValue);
                    else w.U8(0);
                    continue;
                }
                switch (kind)
                {
                    case 'I': w.U8(8); w.U64((ulong)(long)v); break;
                    case 'D':
                        Engine.ParseDate((string)v, out DateTime d);
                        long ticks300 = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        w.U8(8); w.U32((uint)(d.Date - Epoch1900).Days); w.U32((uint)Math.Min(ticks300, 25919999)); break;
                    default:
                        byte[] text = Encoding.Unicode.GetBytes(AsText(v));
                        if (kind == 'S') { w.U16((ushort)text.Length); w.Bytes(text); }
                        else
                        {
                            w.U64((ulong)text.Length);
                            if (text.Length > 0) { w.U32((uint)text.Length); w.Bytes(text); }
                            w.U32(0);
                        }
                        break;
                }
            }
        }
    }

    static string AsText(object v) => v switch
    {
        string s => s,
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    // ---- RPC parameter values (TYPE_INFO then the value) ----

    static object ReadValue(RequestReader r)
    {
        byte type = r.U8();
        switch (type)
        {
            case 0x26: case 0x6F:                                            // intn (bigint), datetimen (datetime)
            {
                r.U8();
                int n = r.U8();
                return n == 0 ? null : Fixed(type, r.Bytes(n));
            }
            case 0xE7:                                                       // nvarchar
            {
                int max = r.U16();
                r.Bytes(5); // collation
                byte[] data;
                if (max == 0xFFFF) data = ReadPlp(r);
                else { int n = r.U16(); data = n == 0xFFFF ? null : r.Bytes(n); }
                return data == null ? null : Encoding.Unicode.GetString(data);
            }
            default:
                // Only bigint, datetime and nvarchar parameters are read here; any other type ends
                // the RPC with an error, whereas SQL Server accepts its other parameter types.
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in");
        }
    }

    static byte[] ReadPlp(RequestReader r)
    {
        ulong total = r.U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint chunk = r.U32(); chunk != 0; chunk = r.U32()) ms.Write(r.Bytes((int)chunk));
        return ms.ToArray();
    }

    static object Fixed(byte type, byte[] b)
    {
        if (type == 0x26) return BitConverter.ToInt64(b);
        DateTime d = Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
        return Engine.FormatDate(d);
    }
}

// Reader over a request's bytes (little-endian).
sealed class RequestReader
{
    readonly byte[] b;
    public int Pos;
    public RequestReader(byte[] b) { this.b = b; }
    public void Skip(int n) => Pos += n;
    public byte U8() => b[Pos++];
    public ushort U16() { ushort v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
    public uint U32() { uint v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
    public ulong U64() { ulong v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
    public ushort U16At(int at) => BitConverter.ToUInt16(b, at);
    public uint U32At(int at) => BitConverter.ToUInt32(b, at);
    public byte[] Bytes(int n) { var v = b[Pos..(Pos + n)]; Pos += n; return v; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));
}

// Writer of a token stream (little-endian).
sealed class ResponseWriter
{
    readonly MemoryStream ms = new MemoryStream();
    public byte[] ToArray() => ms.ToArray();
    public void Append(ResponseWriter other) => Bytes(other.ToArray());
    public void U8(byte v) => ms.WriteByte(v);
    public void U16(ushort v) => Bytes(BitConverter.GetBytes(v));
    public void U32(uint v) => Bytes(BitConverter.GetBytes(v));
    public void U64(ulong v) => Bytes(BitConverter.GetBytes(v));
    public void Bytes(byte[] v) => ms.Write(v, 0, v.Length);

    public void BVarChar(string s)
    {
        if (s.Length > 255) s = s.Substring(0, 255);
        U8((byte)s.Length);
        Bytes(Encoding.Unicode.GetBytes(s));
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        U8(0xE3);
        U16((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
        U8(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    public void EnvChangeBytes(byte type, byte[] newValue)
    {
        U8(0xE3);
        U16((ushort)(1 + 1 + newValue.Length + 1));
        U8(type);
        U8((byte)newValue.Length);
        Bytes(newValue);
        U8(0);
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        U8(token);
        U16(status);
        U16(curCmd);
        U64((ulong)count);
    }

    public void Error(string message)
    {
        if (message.Length > 4000) message = message.Substring(0, 4000);
        var e = new ResponseWriter();
        e.U32(50000);  // number
        e.U8(1);       // state
        e.U8(16);      // class
        e.U16((ushort)message.Length);
        e.Bytes(Encoding.Unicode.GetBytes(message));
        e.BVarChar("127.0.0.1");
        e.BVarChar("");
        e.U32(1);      // line number
        byte[] body = e.ToArray();
        U8(0xAA);
        U16((ushort)body.Length);
        Bytes(body);
    }
}
