// A stand-in for Microsoft SQL Server, for the tests and the example only. It speaks as much of
// TDS 7.4 as System.Data.SqlClient needs for stored-procedure calls (pre-login, login, RPC) on
// 127.0.0.1 and hands each call on to MariaDB through MySqlConnector, which holds db/portal.sql.
// Usage: SqlServerStandIn [port] [MariaDB connection string]
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using MySqlConnector;

class TypeInfo
{
    public byte Type, Prec, Scale;
    public int Len;
    public List<TypeInfo> Columns;
}

class Cursor
{
    readonly byte[] b;
    public int p;
    public Cursor(byte[] bytes) { b = bytes; }
    public bool AtEnd => p >= b.Length;
    public byte U8() => b[p++];
    public int U16() => (int)Le(2);
    public int I32() => (int)Le(4);
    public long Le(int n)
    {
        long v = 0;
        for (int i = 0; i < n; i++) v |= (long)b[p++] << (8 * i);
        return v;
    }
    public string Str(int chars)
    {
        p += chars * 2;
        return Encoding.Unicode.GetString(b, p - chars * 2, chars * 2);
    }
}

static class Program
{
    static string mariaDb = "Server=127.0.0.1;Database=portal;User ID=portal;Password=portal";
    static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        if (args.Length > 1) mariaDb = args[1];
        // This stub listens only on the loopback address, so only local clients can connect; SQL
        // Server can also listen on other addresses.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (var db = new MySqlConnection(mariaDb))
        {
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    byte[] message = ReadMessage(stream, out byte type);
                    var w = new BinaryWriter(new MemoryStream());
                    // Only pre-login, login and RPC messages get an answer of their own. Any other
                    // message, such as a SQL batch, gets only a DONE token, so command text runs
                    // nothing here, unlike SQL Server, which executes it.
                    if (type == 0x12) PreLogin(w);
                    else if (type == 0x10) Login(w);
                    else if (type == 0x03)
                    {
                        if (db.State != ConnectionState.Open) db.Open();
                        Rpc(new Cursor(message), db, w);
                    }
                    else Done(w, 0xFD, type == 0x06 ? 0x20 : 0, 0, 0);
                    Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (Exception e) { Console.WriteLine(e); }
        }
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        type = header[0];
        return message.ToArray();
    }

    static void Send(Stream stream, byte[] data)
    {
        const int room = 4096 - 8;
        byte id = 1;
        for (int off = 0; ; off += room)
        {
            int n = Math.Min(room, data.Length - off);
            bool last = off + n == data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            stream.Write(data, off, n);
            if (last) return;
        }
    }

    /// <summary>
    /// Because encryption is refused, clients must connect with Encrypt=false, whereas SQL Server
    /// can offer TLS.
    /// </summary>
    static void PreLogin(BinaryWriter w)
    {
        // VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte): ENCRYPT_NOT_SUP.
        w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
    }

    /// <summary>
    /// Acknowledges every login without reading the message, so no user name or password is
    /// checked, unlike SQL Server, which authenticates the login.
    /// </summary>
    static void Login(BinaryWriter w)
    {
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(collation); w.Write((byte)0);
        const string name = "SQL Server stand-in";
        w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * name.Length)); w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(w, name); w.Write(new byte[] { 15, 0, 0, 0 });
        Done(w, 0xFD, 0, 0, 0);
    }

    static void Rpc(Cursor c, MySqlConnection db, BinaryWriter w)
    {
        c.p = c.I32(); // ALL_HEADERS: its total length counts from the start
        var cmd = new MySqlCommand(c.Str(c.U16()), db) { CommandType = CommandType.StoredProcedure };
        c.U16();
        var types = new List<TypeInfo>();
        while (!c.AtEnd)
        {
            string name = c.Str(c.U8());
            byte status = c.U8();
            var t = ReadType(c);
            types.Add(t);
            cmd.Parameters.Add(new MySqlParameter(name, ReadValue(c, t))
            { Direction = (status & 0x01) != 0 ? ParameterDirection.InputOutput : ParameterDirection.Input });
        }
        var ms = (MemoryStream)w.BaseStream;
        try
        {
            int affected;
            using (var r = cmd.ExecuteReader())
            {
                do if (r.FieldCount > 0) WriteResultSet(r, w); while (r.NextResult());
                r.Close();
                affected = r.RecordsAffected;
            }
            for (int i = 0; i < types.Count; i++)
            {
                var p = cmd.Parameters[i];
                if (p.Direction == ParameterDirection.Input) continue;
                w.Write((byte)0xAC); w.Write((ushort)i); BVarChar(w, p.ParameterName);
                w.Write((byte)0x01); w.Write(0); w.Write((ushort)0);
                WriteType(w, types[i]); WriteValue(w, types[i], p.Value);
            }
            Done(w, 0xFE, 0x10, 0xE0, affected);
        }
        catch (Exception e) when (e is MySqlException || e is NotSupportedException)
        {
            // Any output already written for this call is dropped. Every MariaDB failure then goes
            // back under the one error number 50000 with MariaDB's message, whereas SQL Server
            // reports each error's own number.
            ms.SetLength(0);
            w.Write((byte)0xAA); w.Write((ushort)(14 + 2 * e.Message.Length)); w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((ushort)e.Message.Length); w.Write(Encoding.Unicode.GetBytes(e.Message));
            w.Write((byte)0); w.Write((byte)0); w.Write(0);
            Done(w, 0xFE, 0x02, 0xE0, 0);
        }
    }

    static void WriteResultSet(MySqlDataReader r, BinaryWriter w)
    {
        var schema = r.GetColumnSchema();
        var types = schema.Select(col => ColumnType(col.DataType, col.NumericScale ?? 0)).ToArray();
        w.Write((byte)0x81); w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            w.Write(0); w.Write((ushort)0x01);
            WriteType(w, types[i]); BVarChar(w, schema[i].ColumnName);
        }
        long rows = 0;
        for (; r.Read(); rows++)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < types.Length; i++) WriteValue(w, types[i], r.GetValue(i));
        }
        Done(w, 0xFF, 0x11, 0xC1, rows);
    }

    // MariaDB gives BIGINT where SQL Server gives int (COUNT(*)): every integer goes as int.
    static TypeInfo ColumnType(Type type, int scale) => Type.GetTypeCode(type) switch
    {
        TypeCode.String => new TypeInfo { Type = 0xE7, Len = 8000 },
        TypeCode.DateTime => new TypeInfo { Type = 0x6F, Len = 8 },
        TypeCode.Decimal => new TypeInfo { Type = 0x6A, Len = 17, Prec = 38, Scale = (byte)scale },
        TypeCode.Boolean => new TypeInfo { Type = 0x68, Len = 1 },
        TypeCode.Double or TypeCode.Single => new TypeInfo { Type = 0x6D, Len = 8 },
        >= TypeCode.SByte and <= TypeCode.UInt64 => new TypeInfo { Type = 0x26, Len = 4 },
        _ => throw new NotSupportedException($"column type {type}"),
    };

    static TypeInfo ReadType(Cursor c)
    {
        var t = new TypeInfo { Type = c.U8() };
        switch (t.Type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: t.Len = c.U8(); break;
            case 0x6A: case 0x6C: t.Len = c.U8(); t.Prec = c.U8(); t.Scale = c.U8(); break;
            case 0x2A: t.Scale = c.U8(); break;
            case 0xE7: t.Len = c.U16(); c.p += collation.Length; break;
            case 0xF3:
                for (int i = 0; i < 3; i++) c.Str(c.U8());
                t.Columns = new List<TypeInfo>();
                for (int n = c.U16(), i = 0; n != 0xFFFF && i < n; i++)
                {
                    c.p += 6;
                    t.Columns.Add(ReadType(c));
                    c.Str(c.U8());
                }
                c.U8();
                break;
            default: throw new NotSupportedException($"parameter type 0x{t.Type:X2}");
        }
        return t;
    }

    static object ReadValue(Cursor c, TypeInfo t)
    {
        if (t.Type == 0xF3)
        {
            // A table-valued parameter goes to MariaDB as a JSON array of row arrays.
            var rows = new List<object[]>();
            while (c.U8() == 0x01)
                rows.Add(t.Columns.Select(col => ReadValue(c, col) switch
                {
                    DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    bool b => b ? 1 : 0,
                    DBNull => null,
                    var v => v,
                }).ToArray());
            return JsonSerializer.Serialize(rows);
        }
        if (t.Type == 0xE7 && t.Len == 0xFFFF)
        {
            if (c.Le(8) == -1) return DBNull.Value;
            var text = new StringBuilder();
            for (int n; (n = c.I32()) > 0;) text.Append(c.Str(n / 2));
            return text.ToString();
        }
        if (t.Type == 0xE7)
        {
            int bytes = c.U16();
            return bytes == 0xFFFF ? DBNull.Value : c.Str(bytes / 2);
        }
        int len = c.U8();
        if (len == 0) return DBNull.Value;
        switch (t.Type)
        {
            case 0x26: long v = c.Le(len); return len == 8 ? v : len == 4 ? (int)v : len == 2 ? (short)v : (object)(byte)v;
            case 0x68: return c.U8() != 0;
            case 0x6D: long bits = c.Le(len); return len == 8 ? BitConverter.Int64BitsToDouble(bits) : BitConverter.Int32BitsToSingle((int)bits);
            case 0x6F: int days = c.I32(); return new DateTime(1900, 1, 1).AddDays(days).AddTicks((uint)c.I32() * 100000L / 3);
            case 0x2A: long time = c.Le(len - 3); long date = c.Le(3);
                return new DateTime(date * TimeSpan.TicksPerDay + time * (long)Math.Pow(10, 7 - t.Scale));
            default: // 0x6A, 0x6C
                bool positive = c.U8() == 1;
                var data = new int[4];
                for (int i = 0; i < (len - 1) / 4; i++) data[i] = c.I32();
                return new SqlDecimal(t.Prec, t.Scale, positive, data).Value;
        }
    }

    static void WriteType(BinaryWriter w, TypeInfo t)
    {
        w.Write(t.Type);
        if (t.Type == 0xE7) { w.Write((ushort)t.Len); w.Write(collation); return; }
        if (t.Type != 0x2A) w.Write((byte)t.Len);
        if (t.Type == 0x6A || t.Type == 0x6C) w.Write(t.Prec);
        if (t.Type == 0x6A || t.Type == 0x6C || t.Type == 0x2A) w.Write(t.Scale);
    }

    static void WriteValue(BinaryWriter w, TypeInfo t, object v)
    {
        bool isNull = v == null || v is DBNull;
        if (t.Type == 0xE7)
        {
            byte[] text = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            w.Write((ushort)(text == null ? 0xFFFF : text.Length));
            if (text != null) w.Write(text);
            return;
        }
        if (isNull) { w.Write((byte)0); return; }
        w.Write((byte)t.Len);
        switch (t.Type)
        {
            case 0x26:
                long n = Convert.ToInt64(v);
                for (int i = 0; i < t.Len; i++) w.Write((byte)(n >> (8 * i)));
                break;
            case 0x68: w.Write(Convert.ToBoolean(v)); break;
            case 0x6D: if (t.Len == 8) w.Write(Convert.ToDouble(v)); else w.Write(Convert.ToSingle(v)); break;
            case 0x6F:
                var d = Convert.ToDateTime(v);
                w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((int)Math.Round((d - d.Date).Ticks * 3 / 100000.0));
                break;
            case 0x6A: case 0x6C:
                var dec = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v)), t.Prec, t.Scale);
                w.Write((byte)(dec.IsPositive ? 1 : 0));
                for (int i = 0; i < (t.Len - 1) / 4; i++) w.Write(dec.Data[i]);
                break;
            default: throw new NotSupportedException($"output type 0x{t.Type:X2}");
        }
    }

    static void Done(BinaryWriter w, byte token, int status, int command, long count)
    {
        w.Write(token); w.Write((ushort)status); w.Write((ushort)command); w.Write(count);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
    }
}
