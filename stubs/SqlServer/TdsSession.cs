// Stand-in for Microsoft SQL Server: one client connection speaking TDS 7.4 (prelogin without
// encryption, login, SQL batches, RPC of sp_executesql, transaction manager requests, attention).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

class TdsSession
{
    const int PacketSize = 4096;
    static long lastTransaction;
    readonly TcpClient client;
    readonly Stream stream;
    readonly Database db;
    string transaction;
    bool fmtOnly;

    public TdsSession(TcpClient client, Database db)
    {
        this.client = client;
        this.stream = client.GetStream();
        this.db = db;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte type;
                byte status;
                byte[] message = ReadMessage(out type, out status);
                if (message == null) break;
                // Every message of every connection is handled under one lock on the shared
                // database, so in this stub sessions never run side by side, unlike SQL Server.
                lock (db)
                {
                    // a reset of the connection (reused from the pool): SET options back to their defaults, its transaction rolled back
                    if ((status & 0x18) != 0) fmtOnly = false;
                    if ((status & 0x18) != 0 && transaction != null) EndTransaction(false);
                    MemoryStream response = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(response, Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(w); break;
                        case 0x01: Batch(w, message); break;
                        case 0x03: Rpc(w, message); break;
                        case 0x0E: TransactionRequest(w, message); break;
                        // Attention is answered at once and cancels nothing, because the request
                        // before it has already finished; SQL Server stops the running request.
                        case 0x06: Done(w, 0xFD, 0x20, 0, 0); break;
                    }
                    Send(response.ToArray());
                }
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        finally
        {
            lock (db) { if (transaction != null) EndTransaction(false); }
            client.Close();
        }
    }

    byte[] ReadMessage(out byte type, out byte status)
    {
        MemoryStream message = new MemoryStream();
        type = 0;
        status = 0;
        byte first = 0;
        while (true)
        {
            byte[] header = ReadExactly(8);
            if (header == null) return null;
            if (message.Length == 0) first = header[1];
            type = header[0];
            int length = (header[2] << 8) | header[3];
            byte[] body = ReadExactly(length - 8);
            if (body == null) return null;
            message.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0) break;
        }
        status = first;
        return message.ToArray();
    }

    byte[] ReadExactly(int count)
    {
        byte[] buffer = new byte[count];
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n <= 0) return null;
            read += n;
        }
        return buffer;
    }

    void Send(byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int chunk = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + chunk >= data.Length;
            byte[] packet = new byte[chunk + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((chunk + 8) >> 8);
            packet[3] = (byte)((chunk + 8) & 0xFF);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, chunk);
            stream.Write(packet, 0, packet.Length);
            offset += chunk;
        } while (offset < data.Length);
        stream.Flush();
    }

    void PreLogin(BinaryWriter w)
    {
        // options: VERSION, ENCRYPTION (not supported), INSTOPT, MARS; then the terminator and the data
        byte[][] data = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0, 1, 2, 4 };
        int offset = tokens.Length * 5 + 1;
        for (int i = 0; i < tokens.Length; i++)
        {
            w.Write(tokens[i]);
            w.Write((byte)(offset >> 8)); w.Write((byte)offset);
            w.Write((byte)0); w.Write((byte)data[i].Length);
            offset += data[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] d in data) w.Write(d);
    }

    /// <summary>
    /// This stub accepts any login without checking its user or password, whereas SQL Server
    /// verifies them and may refuse.
    /// </summary>
    void Login(BinaryWriter w)
    {
        // The database becomes maxblox whatever the login asked for; SQL Server switches to the
        // requested database and fails the login if it cannot.
        EnvChange(w, 1, UsVarChar("maxblox"), UsVarChar("master"));
        EnvChange(w, 7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
        // The packet size is fixed at 4096, whereas SQL Server grants the size the client asks for
        // within its limits.
        EnvChange(w, 4, UsVarChar(PacketSize.ToString()), UsVarChar("4096"));
        byte[] name = UsVarChar("Microsoft SQL Server");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write(name);
        w.Write(new byte[] { 11, 0, 0x0C, 0x38 });
        Done(w, 0xFD, 0, 0, 0);
    }

    static byte[] UsVarChar(string s)
    {
        byte[] b = new byte[1 + s.Length * 2];
        b[0] = (byte)s.Length;
        Encoding.Unicode.GetBytes(s, 0, s.Length, b, 1);
        return b;
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    static int SkipHeaders(byte[] message)
    {
        return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
    }

    void Batch(BinaryWriter w, byte[] message)
    {
        int start = SkipHeaders(message);
        string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
        RunStatements(w, sql, null, false);
    }

    // Runs each statement of the text; false when one failed (its error has been written).
    bool RunStatements(BinaryWriter w, string sql, List<SqliteParameter> parameters, bool inProc)
    {
        sql = Regex.Replace(sql, @"\bSET\s+FMTONLY\s+(ON|OFF)\b", ";SET FMTONLY $1;", RegexOptions.IgnoreCase);
        List<string> statements = Database.Split(sql);
        if (statements.Count == 0) statements.Add("");
        for (int i = 0; i < statements.Count; i++)
        {
            string statement = statements[i];
            bool last = i == statements.Count - 1 && !inProc;
            ushort more = (ushort)(last ? 0 : 1);
            byte done = inProc ? (byte)0xFF : (byte)0xFD;
            string[] words = statement.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // SET statements other than FMTONLY are accepted and ignored here, whereas SQL Server
            // applies them.
            if (words.Length == 0 || words[0].ToUpperInvariant() == "SET")
            {
                if (words.Length >= 3 && words[1].ToUpperInvariant() == "FMTONLY")
                    fmtOnly = words[2].ToUpperInvariant() == "ON";
                Done(w, done, more, 0, 0);
                continue;
            }
            bool isSelect = words[0].ToUpperInvariant() == "SELECT";
            if (fmtOnly && !isSelect) { Done(w, done, more, 0, 0); continue; }
            try
            {
                Result result = db.Execute(statement, parameters);
                if (result.IsQuery)
                {
                    if (fmtOnly) result.Rows.Clear();
                    WriteResult(w, result);
                    Done(w, done, (ushort)(more | 0x10), 0xC1, result.Rows.Count);
                }
                else
                    Done(w, done, (ushort)(more | 0x10), 0xC3, result.RecordsAffected);
            }
            catch (SqliteException ex)
            {
                Error(w, ex.Message);
                Done(w, done, 0x02, 0, 0);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every error gets the same number, state, severity and line, whereas SQL Server reports each
    /// error's own values.
    /// </summary>
    static void Error(BinaryWriter w, string text)
    {
        byte[] server = UsVarChar("maxblox");
        byte[] proc = UsVarChar("");
        MemoryStream ms = new MemoryStream();
        BinaryWriter e = new BinaryWriter(ms, Encoding.Unicode);
        e.Write(50000);
        e.Write((byte)1);
        e.Write((byte)16);
        e.Write((ushort)text.Length);
        e.Write(Encoding.Unicode.GetBytes(text));
        e.Write(server);
        e.Write(proc);
        e.Write(1);
        w.Write((byte)0xAA);
        w.Write((ushort)ms.Length);
        w.Write(ms.ToArray());
    }

    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static void WriteResult(BinaryWriter w, Result r)
    {
        w.Write((byte)0x81);
        w.Write((ushort)r.Names.Length);
        for (int i = 0; i < r.Names.Length; i++)
        {
            w.Write(0);
            w.Write((ushort)0x0009);
            switch (r.Types[i])
            {
                case ColType.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                case ColType.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                case ColType.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case ColType.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case ColType.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
            string name = r.Names[i] ?? "";
            w.Write((byte)name.Length);
            w.Write(Encoding.Unicode.GetBytes(name));
        }
        foreach (object[] row in r.Rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                object v = row[i];
                bool isNull = v == null || v == DBNull.Value;
                switch (r.Types[i])
                {
                    case ColType.Int:
                        if (isNull) w.Write((byte)0); else { w.Write((byte)4); w.Write((int)(long)v); }
                        break;
                    case ColType.BigInt:
                        if (isNull) w.Write((byte)0); else { w.Write((byte)8); w.Write((long)v); }
                        break;
                    case ColType.Bit:
                        if (isNull) w.Write((byte)0); else { w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); }
                        break;
                    case ColType.Float:
                        if (isNull) w.Write((byte)0); else { w.Write((byte)8); w.Write((double)v); }
                        break;
                    case ColType.DateTime:
                        if (isNull) { w.Write((byte)0); break; }
                        DateTime dt = (DateTime)v;
                        w.Write((byte)8);
                        w.Write((dt.Date - new DateTime(1900, 1, 1)).Days);
                        w.Write((uint)Math.Min(Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3), 25919999));
                        break;
                    default:
                        if (isNull) { w.Write(ulong.MaxValue); break; }
                        byte[] text = Encoding.Unicode.GetBytes((string)v);
                        w.Write((ulong)text.Length);
                        if (text.Length > 0) { w.Write(text.Length); w.Write(text); }
                        w.Write(0);
                        break;
                }
            }
        }
    }

    void Rpc(BinaryWriter w, byte[] message)
    {
        BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
        r.BaseStream.Position = SkipHeaders(message);
        ushort nameLength = r.ReadUInt16();
        if (nameLength == 0xFFFF) r.ReadUInt16();
        else r.ReadBytes(nameLength * 2);
        r.ReadUInt16();
        List<SqliteParameter> parameters = new List<SqliteParameter>();
        string sql = null;
        int position = 0;
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            object value = ReadValue(r);
            if (position == 0) sql = value as string;
            else if (position > 1) parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
            position++;
        }
        // SET options of sp_executesql's statement last until it ends, as in a stored procedure
        bool wasFmtOnly = fmtOnly;
        bool ok = RunStatements(w, sql ?? "", parameters, true);
        fmtOnly = wasFmtOnly;
        w.Write((byte)0x79);
        w.Write(ok ? 0 : 1);
        Done(w, 0xFE, (ushort)(ok ? 0 : 0x02), 0xE0, 0);
    }

    // Reads one RPC parameter's TYPE_INFO and value.
    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                ushort max = r.ReadUInt16();
                bool text = type != 0xA5 && type != 0xAD;
                if (text) r.ReadBytes(5);
                byte[] data;
                if (max == 0xFFFF)
                {
                    ulong total = r.ReadUInt64();
                    if (total == ulong.MaxValue) return null;
                    MemoryStream ms = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32()) ms.Write(r.ReadBytes(chunk), 0, chunk);
                    data = ms.ToArray();
                }
                else
                {
                    ushort len = r.ReadUInt16();
                    if (len == 0xFFFF) return null;
                    data = r.ReadBytes(len);
                }
                if (!text) return data;
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            case 0x63: case 0x23:
            {
                r.ReadInt32();
                r.ReadBytes(5);
                int len = r.ReadInt32();
                if (len < 0) return null;
                byte[] data = r.ReadBytes(len);
                return type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            case 0x6A: case 0x6C:
            {
                r.ReadByte();
                r.ReadByte();
                byte scale = r.ReadByte();
                int len = r.ReadByte();
                if (len == 0) return null;
                int sign = r.ReadByte();
                byte[] mag = r.ReadBytes(len - 1);
                decimal d = 0;
                for (int i = mag.Length - 1; i >= 0; i--) d = d * 256 + mag[i];
                for (int i = 0; i < scale; i++) d /= 10;
                // Decimal parameters become double here, so they can lose digits that SQL Server
                // keeps.
                return (double)(sign == 1 ? d : -d);
            }
            case 0x28:
            {
                int len = r.ReadByte();
                if (len == 0) return null;
                byte[] b = r.ReadBytes(3);
                return new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16)).ToString("yyyy-MM-dd HH:mm:ss");
            }
            case 0x2A:
            {
                byte scale = r.ReadByte();
                int len = r.ReadByte();
                if (len == 0) return null;
                byte[] b = r.ReadBytes(len);
                long ticks = 0;
                for (int i = len - 4; i >= 0; i--) ticks = ticks * 256 + b[i];
                for (int i = scale; i < 7; i++) ticks *= 10;
                int days = b[len - 3] | (b[len - 2] << 8) | (b[len - 1] << 16);
                return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks).ToString("yyyy-MM-dd HH:mm:ss");
            }
            default:
            {
                r.ReadByte();
                int len = r.ReadByte();
                if (len == 0) return null;
                byte[] b = r.ReadBytes(len);
                switch (type)
                {
                    case 0x26: return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                    case 0x68: return b[0] != 0 ? 1 : 0;
                    case 0x6D: return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    case 0x6F:
                        if (len == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2)).ToString("yyyy-MM-dd HH:mm:ss");
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(BitConverter.ToUInt32(b, 4) / 0.3).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    case 0x24: return new Guid(b).ToString();
                    default: return b;
                }
            }
        }
    }

    void TransactionRequest(BinaryWriter w, byte[] message)
    {
        int request = BitConverter.ToUInt16(message, SkipHeaders(message));
        if (request == 5)
        {
            long id = Interlocked.Increment(ref lastTransaction);
            transaction = "t" + id;
            db.Begin(transaction);
            byte[] value = new byte[9];
            value[0] = 8;
            BitConverter.GetBytes(id).CopyTo(value, 1);
            EnvChange(w, 8, value, new byte[] { 0 });
        }
        else if ((request == 7 || request == 8) && transaction != null)
        {
            byte[] value = new byte[9];
            value[0] = 8;
            BitConverter.GetBytes(long.Parse(transaction.Substring(1))).CopyTo(value, 1);
            EndTransaction(request == 7);
            EnvChange(w, (byte)(request == 7 ? 9 : 10), new byte[] { 0 }, value);
        }
        Done(w, 0xFD, 0, 0, 0);
    }

    void EndTransaction(bool commit)
    {
        try { db.End(transaction, commit); }
        catch (SqliteException) { }
        transaction = null;
    }
}
