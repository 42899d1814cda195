// Stand-in for SQL Server, for running and testing the page on a machine that has none. It runs the
// T-SQL scripts named on its command line (db/schema.sql, then data) into one SQLite database that
// lives while it runs, and answers on 127.0.0.1:1433 the part of TDS 7.4 that System.Data.SqlClient
// uses: PRELOGIN without encryption, LOGIN7 with any login, SQL batches and RPC sp_executesql.
// Before SQLite runs a text, it translates the T-SQL that this project's SQL uses: N'..' literals,
// CONVERT(type, x[, 104]), ISNUMERIC and LIKE with [..] classes.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// The database exists only in memory and is lost when this process ends, unlike SQL Server's
// databases, which persist.
var db = new SqliteConnection("Data Source=:memory:");
db.Open();
db.CreateFunction("isnumeric", (string s) => s != null && double.TryParse(s,
    NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol, CultureInfo.InvariantCulture, out _) ? 1 : 0);
db.CreateFunction("like", (string pattern, string value) => pattern == null || value == null ? (bool?)null : Tds.Like(pattern, value));
foreach (var path in args)
{
    using var cmd = db.CreateCommand();
    cmd.CommandText = Tds.Translate(File.ReadAllText(path));
    cmd.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    _ = Task.Run(() => new Tds(client.GetStream(), db).Serve());
}

class Tds(Stream stream, SqliteConnection db)
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    enum Col { Bit, Int, BigInt, Float, Decimal, Date, NVarChar }

    public void Serve()
    {
        try
        {
            while (true)
            {
                var (type, data) = Receive();
                var o = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                if (type == 0x12) Prelogin(o);
                else if (type == 0x10) Login(o);
                else if (type == 0x01) Run(o, Encoding.Unicode.GetString(data.AsSpan(AllHeaders(data))), null);
                else if (type == 0x03) Rpc(o, data);
                else if (type == 0x06) Done(o, 0xFD, 0x20, 0);
                else throw new IOException("unknown packet type " + type);
                Send(((MemoryStream)o.BaseStream).ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException e) { Console.Error.WriteLine(e.Message); }
        stream.Dispose();
    }

    (byte, byte[]) Receive()
    {
        var body = new MemoryStream();
        byte type, status;
        do
        {
            var header = new byte[8];
            stream.ReadExactly(header);
            type = header[0];
            status = header[1];
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(part);
            body.Write(part);
        } while ((status & 1) == 0);
        return (type, body.ToArray());
    }

    void Send(byte[] data)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + n == data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            stream.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    static int AllHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    static void Prelogin(BinaryWriter o)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off).
        byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            o.Write((byte)i);
            o.Write(BigEndian(offset));
            o.Write(BigEndian(options[i].Length));
            offset += options[i].Length;
        }
        o.Write((byte)0xFF);
        foreach (var option in options) o.Write(option);
    }

    static byte[] BigEndian(int value) => new[] { (byte)(value >> 8), (byte)value };

    /// <summary>
    /// Any login is accepted and no credentials are checked, unlike SQL Server, which rejects
    /// unknown logins and wrong passwords.
    /// </summary>
    static void Login(BinaryWriter o)
    {
        o.Write((byte)0xE3); // ENVCHANGE: the collation that the client sends with its strings
        o.Write((ushort)8);
        o.Write((byte)7);
        o.Write((byte)5);
        o.Write(Collation);
        o.Write((byte)0);
        const string name = "SQL Server stand-in";
        o.Write((byte)0xAD); // LOGINACK, TDS 7.4
        o.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
        o.Write((byte)1);
        o.Write(new byte[] { 0x74, 0, 0, 4 });
        BVarChar(o, name);
        o.Write(new byte[] { 16, 0, 0, 0 });
        Done(o, 0xFD, 0, 0);
    }

    void Rpc(BinaryWriter o, byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
        r.BaseStream.Position = AllHeaders(data);
        int nameLength = r.ReadUInt16();
        string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var values = new List<(string, object)>();
        try
        {
            while (r.BaseStream.Position < data.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                values.Add((name, ReadValue(r)));
            }
            // Only sp_executesql is run, and any other procedure name is answered with an error.
            // SQL Server runs any stored procedure that exists.
            if (proc != "sp_executesql") throw new NotSupportedException("only sp_executesql is supported, not " + proc);
        }
        catch (NotSupportedException e)
        {
            Error(o, e.Message, 0xFE);
            return;
        }
        Run(o, (string)values[0].Item2, values.Skip(2));
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0xE7: // NVARCHAR
                // Parameters declared as nvarchar(max) are rejected here, although SQL Server
                // accepts them.
                if (r.ReadUInt16() == 0xFFFF) throw new NotSupportedException("nvarchar(max) parameters are not supported");
                r.ReadBytes(5);
                int length = r.ReadUInt16();
                return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
            case 0x26: // INTN
            case 0x68: // BITN
                r.ReadByte();
                var bytes = r.ReadBytes(r.ReadByte());
                if (bytes.Length == 0) return DBNull.Value;
                long value = 0;
                for (int i = bytes.Length - 1; i >= 0; i--) value = value << 8 | bytes[i];
                return bytes.Length == 4 ? (int)value : bytes.Length == 2 ? (short)value : value;
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
                r.ReadBytes(2);
                int scale = r.ReadByte();
                int size = r.ReadByte();
                if (size == 0) return DBNull.Value;
                bool positive = r.ReadByte() == 1;
                var magnitude = new BigInteger(r.ReadBytes(size - 1), isUnsigned: true);
                var number = (double)magnitude / Math.Pow(10, scale);
                return positive ? number : -number;
            default:
                throw new NotSupportedException($"parameter type 0x{type:X2} is not supported");
        }
    }

    void Run(BinaryWriter o, string sql, IEnumerable<(string Name, object Value)> parameters)
    {
        byte inner = parameters == null ? (byte)0xFD : (byte)0xFF, final = parameters == null ? (byte)0xFD : (byte)0xFE;
        long resultStart = o.BaseStream.Position;
        // All connections share one database under a lock, so batches run one at a time. SQL
        // Server runs sessions concurrently.
        lock (db)
        {
            try
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = Translate(sql);
                foreach (var (name, value) in parameters ?? [])
                    cmd.Parameters.AddWithValue(name, value);
                using var reader = cmd.ExecuteReader();
                do
                {
                    resultStart = o.BaseStream.Position;
                    if (reader.FieldCount == 0) continue;
                    var types = Enumerable.Range(0, reader.FieldCount).Select(i => ColumnType(reader.GetDataTypeName(i))).ToArray();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    var scales = types.Select((t, i) => t != Col.Decimal ? 0 : rows.Select(row => row[i] is DBNull ? 0 :
                        decimal.GetBits(Convert.ToDecimal(row[i], CultureInfo.InvariantCulture))[3] >> 16 & 0xFF).DefaultIfEmpty(0).Max()).ToArray();
                    ColMetadata(o, reader, types, scales);
                    foreach (var row in rows) Row(o, row, types, scales);
                    Done(o, inner, 0x11, rows.Count);
                } while (reader.NextResult());
                Done(o, final, 0x10, Math.Max(reader.RecordsAffected, 0));
            }
            catch (Exception e)
            {
                o.BaseStream.SetLength(resultStart); // no half-written result set before the error
                Error(o, e.Message, final);
            }
        }
    }

    static Col ColumnType(string declared) => declared.ToLowerInvariant() switch
    {
        "bit" => Col.Bit,
        "int" or "smallint" or "tinyint" => Col.Int,
        "bigint" or "integer" => Col.BigInt,
        "real" or "float" => Col.Float,
        "decimal" or "numeric" or "money" => Col.Decimal,
        "date" => Col.Date,
        _ => Col.NVarChar,
    };

    static void ColMetadata(BinaryWriter o, SqliteDataReader reader, Col[] types, int[] scales)
    {
        o.Write((byte)0x81);
        o.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            o.Write(0u); // user type
            o.Write((ushort)1); // nullable
            switch (types[i])
            {
                case Col.Bit: o.Write(new byte[] { 0x68, 1 }); break;
                case Col.Int: o.Write(new byte[] { 0x26, 4 }); break;
                case Col.BigInt: o.Write(new byte[] { 0x26, 8 }); break;
                case Col.Float: o.Write(new byte[] { 0x6D, 8 }); break;
                // Decimal columns are always reported with precision 38 and with the largest scale
                // found among the values returned. SQL Server reports the column's declared
                // precision and scale.
                case Col.Decimal: o.Write(new byte[] { 0x6A, 17, 38, (byte)scales[i] }); break;
                case Col.Date: o.Write((byte)0x28); break;
                default: o.Write((byte)0xE7); o.Write((ushort)8000); o.Write(Collation); break;
            }
            BVarChar(o, reader.GetName(i));
        }
    }

    static void Row(BinaryWriter o, object[] row, Col[] types, int[] scales)
    {
        o.Write((byte)0xD1);
        var inv = CultureInfo.InvariantCulture;
        for (int i = 0; i < types.Length; i++)
        {
            object v = row[i];
            if (v is DBNull)
            {
                if (types[i] == Col.NVarChar) o.Write((ushort)0xFFFF);
                else o.Write((byte)0);
                continue;
            }
            switch (types[i])
            {
                case Col.Bit: o.Write((byte)1); o.Write((byte)(Convert.ToDecimal(v, inv) != 0 ? 1 : 0)); break;
                case Col.Int: o.Write((byte)4); o.Write(Convert.ToInt32(v, inv)); break;
                case Col.BigInt: o.Write((byte)8); o.Write(Convert.ToInt64(v, inv)); break;
                case Col.Float: o.Write((byte)8); o.Write(Convert.ToDouble(v, inv)); break;
                case Col.Decimal:
                    decimal d = Convert.ToDecimal(v, inv);
                    var magnitude = new BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, scales[i])).ToByteArray(isUnsigned: true);
                    o.Write((byte)17);
                    o.Write((byte)(d < 0 ? 0 : 1));
                    o.Write(magnitude);
                    o.Write(new byte[16 - magnitude.Length]);
                    break;
                case Col.Date:
                    int days = (DateTime.Parse(Convert.ToString(v, inv), inv).Date - DateTime.MinValue).Days;
                    o.Write((byte)3);
                    o.Write(new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) });
                    break;
                default:
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(v, inv));
                    o.Write((ushort)text.Length);
                    o.Write(text);
                    break;
            }
        }
    }

    static void Error(BinaryWriter o, string message, byte done)
    {
        o.Write((byte)0xAA);
        o.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4));
        o.Write(50000);
        o.Write((byte)1); // state
        o.Write((byte)16); // class: an error in the statement
        o.Write((ushort)message.Length);
        o.Write(Encoding.Unicode.GetBytes(message));
        o.Write((byte)0); // server name
        o.Write((byte)0); // procedure name
        o.Write(1); // line
        Done(o, done, 0x02, 0);
    }

    static void Done(BinaryWriter o, byte token, ushort status, long count)
    {
        o.Write(token);
        o.Write(status);
        // Every DONE token is marked as coming from a SELECT, even after other statements. SQL
        // Server reports the actual statement type.
        o.Write((ushort)0xC1); // SELECT
        o.Write(count);
    }

    static void BVarChar(BinaryWriter o, string s)
    {
        o.Write((byte)s.Length);
        o.Write(Encoding.Unicode.GetBytes(s));
    }

    const string Literal = @"'(?:[^']|'')*'";

    public static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"(?:(?<!\w)N)?" + Literal, m => m.Value.TrimStart('N', 'n'), RegexOptions.IgnoreCase);
        // The last CONVERT first, so that the arguments of each one are already translated.
        Match convert;
        while ((convert = Regex.Matches(sql, Literal + @"|\bCONVERT\s*\(", RegexOptions.IgnoreCase).LastOrDefault(m => m.Value[0] != '\'')) != null)
        {
            var arguments = new List<string>();
            int depth = 0, from = convert.Index + convert.Length, end = from;
            for (; depth >= 0; end++)
            {
                char c = sql[end];
                if (c == '\'') end = sql.IndexOf('\'', end + 1);
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                if (depth < 0 || c == ',' && depth == 0)
                {
                    arguments.Add(sql[from..end].Trim());
                    from = end + 1;
                }
            }
            string type = arguments[0].ToLowerInvariant(), x = arguments[1];
            // Only style 104 is honoured, and any other style is dropped in favour of a plain
            // CAST. SQL Server formats by every style it supports.
            string sqlite = arguments.Count > 2 && arguments[2] == "104" ? $"strftime('%d.%m.%Y', {x})"
                : Regex.IsMatch(type, "int") ? $"CAST({x} AS INTEGER)"
                : Regex.IsMatch(type, "dec|num|money|float|real") ? $"CAST({x} AS REAL)"
                : $"CAST({x} AS TEXT)";
            sql = sql[..convert.Index] + sqlite + sql[end..];
        }
        return sql;
    }

    // T-SQL LIKE: % and _ wildcards, [..] and [^..] classes, case-insensitive.
    public static bool Like(string pattern, string value)
    {
        var regex = new StringBuilder("^");
        for (int i = 0; i < pattern.Length; i++)
        {
            int close = pattern[i] == '[' ? pattern.IndexOf(']', i + 1) : -1;
            if (close > i)
            {
                string set = pattern[(i + 1)..close];
                regex.Append('[').Append(set.Replace(@"\", @"\\").Replace("[", @"\[")).Append(']');
                i = close;
            }
            else regex.Append(pattern[i] == '%' ? ".*" : pattern[i] == '_' ? "." : Regex.Escape(pattern[i].ToString()));
        }
        return Regex.IsMatch(value, regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}
