// Stand-in for SQL Server: one TDS session, its statements run on PostgreSQL through Npgsql.
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

internal sealed class Session(TcpClient client, string pgConnString)
{
    private const int PacketSize = 4096;
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1_General_CI_AS
    private readonly NetworkStream _net = client.GetStream();
    private NpgsqlConnection? _pg;

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte[] data))
            {
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(data); break;
                    case 0x01: Execute(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), [], false); break;
                    case 0x03: Rpc(data); break;
                    case 0x06: Send(Done(0xFD, 0x20, 0, 0)); break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
        }
        finally
        {
            _pg?.Dispose();
            client.Dispose();
        }
    }

    // ---- packets ----

    private bool ReadMessage(out byte type, out byte[] data)
    {
        var message = new MemoryStream();
        type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header))
            {
                data = [];
                return false;
            }
            type = header[0];
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(body))
            {
                data = [];
                return false;
            }
            message.Write(body);
            if ((header[1] & 0x01) != 0)
                break;
        }
        data = message.ToArray();
        return true;
    }

    private bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = _net.Read(buffer, read, buffer.Length - read);
            if (n == 0)
                return false;
            read += n;
        }
        return true;
    }

    /// <summary>A tabular result (0x04), cut into packets.</summary>
    private void Send(byte[] payload)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int size = Math.Min(PacketSize - 8, payload.Length - offset);
            bool last = offset + size == payload.Length;
            var packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = id++;
            Array.Copy(payload, offset, packet, 8, size);
            _net.Write(packet);
            offset += size;
        } while (offset < payload.Length);
    }

    private static int SkipHeaders(byte[] data) => data.Length >= 4 ? BitConverter.ToInt32(data, 0) : 0;

    // ---- login ----

    private void PreLogin()
    {
        // VERSION 10.0.1600, ENCRYPTION not supported (no TLS at all), INSTOPT, THREADID, MARS off.
        byte[][] options = [[10, 0, 0x06, 0x40, 0, 0], [0x02], [0x00], [0, 0, 0, 0], [0x00]];
        var head = new MemoryStream();
        var body = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            head.Write([(byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
            body.Write(options[i]);
            offset += options[i].Length;
        }
        head.WriteByte(0xFF);
        head.Write(body.ToArray());
        Send(head.ToArray());
    }

    private static string LoginString(byte[] data, int at)
    {
        int offset = BitConverter.ToUInt16(data, at), chars = BitConverter.ToUInt16(data, at + 2);
        return Encoding.Unicode.GetString(data, offset, chars * 2);
    }

    private void Login(byte[] data)
    {
        // Only the host and database are read from the login record and no sign-in is checked,
        // unlike SQL Server, which refuses a failed login.
        string host = LoginString(data, 36);
        string database = LoginString(data, 68);
        _pg = new NpgsqlConnection(pgConnString);
        _pg.Open();
        using (var cmd = new NpgsqlCommand("SELECT set_config('tds.host_name', @host, false)", _pg))
        {
            cmd.Parameters.AddWithValue("host", host);
            cmd.ExecuteNonQuery();
        }
        if (database.Length > 0)
            Run(UseDatabase(database));

        var token = new Tokens();
        byte[] program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        token.Byte(0xAD).UShort(1 + 4 + 1 + program.Length + 4).Byte(1).Bytes([0x74, 0x00, 0x00, 0x04])
            .Byte((byte)(program.Length / 2)).Bytes(program).Bytes([10, 0, 0x06, 0x40]);
        // ENVCHANGE: the server's collation, which the client writes with string parameters.
        token.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(Collation).Byte(0);
        token.Bytes(Done(0xFD, 0, 0, 0));
        Send(token.ToArray());
    }

    private static string UseDatabase(string database) =>
        Regex.IsMatch(database, @"^\w+$") ? $"SET search_path TO \"{database.ToLowerInvariant()}\", public" : throw new ArgumentException("Invalid database " + database);

    private void Run(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, _pg);
        cmd.ExecuteNonQuery();
    }

    // ---- RPC: sp_executesql (ProcID 10) with its statement and parameters ----

    private void Rpc(byte[] data)
    {
        int pos = SkipHeaders(data);
        int nameLength = BitConverter.ToUInt16(data, pos);
        pos += 2;
        string proc = "";
        if (nameLength == 0xFFFF)
        {
            proc = BitConverter.ToUInt16(data, pos) == 10 ? "sp_executesql" : "proc" + BitConverter.ToUInt16(data, pos);
            pos += 2;
        }
        else
        {
            proc = Encoding.Unicode.GetString(data, pos, nameLength * 2);
            pos += nameLength * 2;
        }
        pos += 2; // option flags

        var values = new List<KeyValuePair<string, object?>>();
        while (pos < data.Length)
        {
            int length = data[pos++];
            string name = Encoding.Unicode.GetString(data, pos, length * 2).TrimStart('@');
            pos += length * 2 + 1; // status flags
            values.Add(new(name, ReadValue(data, ref pos)));
        }

        // Only sp_executesql runs; any other procedure gets error 2812 here, even one SQL Server
        // would run.
        if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            Send(Error($"Could not find stored procedure '{proc}'.", 2812).Concat(Done(0xFE, 0x02, 0, 0)).ToArray());
            return;
        }
        // The statement, then the declaration of the parameters, then their values.
        Execute((string)values[0].Value!, values.Skip(2).ToList(), true);
    }

    /// <summary>The parameter types the callers send: INTN and NVARCHAR.</summary>
    private static object? ReadValue(byte[] data, ref int pos)
    {
        byte type = data[pos++];
        if (type == 0x26)
        {
            pos++; // max length
            int length = data[pos++];
            pos += length;
            return length switch
            {
                0 => null,
                1 => (short)data[pos - 1],
                2 => BitConverter.ToInt16(data, pos - 2),
                4 => BitConverter.ToInt32(data, pos - 4),
                _ => BitConverter.ToInt64(data, pos - 8),
            };
        }
        if (type == 0xE7)
        {
            pos += 2 + 5; // max length, collation
            int length = BitConverter.ToUInt16(data, pos);
            pos += 2;
            if (length == 0xFFFF)
                return null;
            pos += length;
            return Encoding.Unicode.GetString(data, pos - length, length);
        }
        throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported");
    }

    // ---- statements ----

    /// <summary>
    /// What PostgreSQL lacks of T-SQL: db..table and db.dbo.table, USE db, EXEC proc @a = ...
    /// (text + text, SPACE() and HOST_NAME() are functions and an operator in the seed).
    /// </summary>
    internal static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"\b(\w+)\.(?:dbo)?\.(\w+)\b", "$1.$2", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bUSE\s+\[?(\w+)\]?", m => UseDatabase(m.Groups[1].Value), RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bEXEC(?:UTE)?\s+([\w.]+)([^;]*)", m =>
        {
            var args = m.Groups[2].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(a => Regex.Replace(a, @"^@(\w+)\s*=\s*", "$1 => "));
            return $"CALL {m.Groups[1].Value}({string.Join(", ", args)})";
        }, RegexOptions.IgnoreCase);
    }

    private void Execute(string sql, List<KeyValuePair<string, object?>> parameters, bool rpc)
    {
        byte doneInProc = rpc ? (byte)0xFF : (byte)0xFD;
        var result = new Tokens();
        try
        {
            using var cmd = new NpgsqlCommand(Translate(sql), _pg);
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                long rows = 0;
                WriteColumns(result, reader);
                while (reader.Read())
                {
                    WriteRow(result, reader);
                    rows++;
                }
                result.Bytes(Done(doneInProc, 0x11, 0xC1, rows));
            } while (reader.NextResult());
            long affected = Math.Max(0, reader.RecordsAffected);
            result.Bytes(rpc ? [0x79, 0, 0, 0, 0, .. Done(0xFE, 0x10, 0xE0, affected)] : Done(0xFD, 0x10, 0xC1, affected));
        }
        catch (Exception ex) when (ex is NpgsqlException or ArgumentException or NotSupportedException or InvalidOperationException)
        {
            result = new Tokens();
            // Every failure is reported as error 50000 at severity 16, not under SQL Server's own
            // error numbers.
            result.Bytes(Error(ex.Message, 50000));
            result.Bytes(Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0));
        }
        Send(result.ToArray());
    }

    private static void WriteColumns(Tokens t, NpgsqlDataReader reader)
    {
        t.Byte(0x81).UShort(reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            t.Bytes([0, 0, 0, 0]).UShort(0x0001); // user type, flags: nullable
            Type type = reader.GetFieldType(i);
            // Every column that is not an integer is sent as NVARCHAR(4000), cut at 4000
            // characters, where SQL Server would send the column's own type.
            if (IsInteger(type))
                t.Byte(0x26).Byte((byte)(type == typeof(int) ? 4 : type == typeof(long) ? 8 : 2));
            else
                t.Byte(0xE7).UShort(8000).Bytes(Collation); // NVARCHAR(4000)
            byte[] name = Encoding.Unicode.GetBytes(reader.GetName(i));
            t.Byte((byte)(name.Length / 2)).Bytes(name);
        }
    }

    private static void WriteRow(Tokens t, NpgsqlDataReader reader)
    {
        t.Byte(0xD1);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            object value = reader.GetValue(i);
            switch (value)
            {
                case DBNull when IsInteger(reader.GetFieldType(i)):
                    t.Byte(0);
                    break;
                case DBNull:
                    t.UShort(0xFFFF);
                    break;
                case int n: t.Byte(4).Bytes(BitConverter.GetBytes(n)); break;
                case long n: t.Byte(8).Bytes(BitConverter.GetBytes(n)); break;
                case short n: t.Byte(2).Bytes(BitConverter.GetBytes(n)); break;
                default:
                {
                    string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
                    byte[] bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text[..4000] : text);
                    t.UShort(bytes.Length).Bytes(bytes);
                    break;
                }
            }
        }
    }

    private static bool IsInteger(Type type) => type == typeof(int) || type == typeof(long) || type == typeof(short);

    private static byte[] Done(byte token, ushort status, ushort command, long rows) =>
        new Tokens().Byte(token).UShort(status).UShort(command).Bytes(BitConverter.GetBytes(rows)).ToArray();

    private static byte[] Error(string message, int number)
    {
        byte[] text = Encoding.Unicode.GetBytes(message.Length > 2000 ? message[..2000] : message);
        byte[] server = Encoding.Unicode.GetBytes("localhost");
        var body = new Tokens().Bytes(BitConverter.GetBytes(number)).Byte(1).Byte(16)
            .UShort(text.Length / 2).Bytes(text).Byte((byte)(server.Length / 2)).Bytes(server).Byte(0).Bytes(BitConverter.GetBytes(1)).ToArray();
        return new Tokens().Byte(0xAA).UShort(body.Length).Bytes(body).ToArray();
    }

    private sealed class Tokens
    {
        private readonly MemoryStream _stream = new();
        public Tokens Byte(byte b) { _stream.WriteByte(b); return this; }
        public Tokens UShort(int n) { _stream.Write(BitConverter.GetBytes((ushort)n)); return this; }
        public Tokens Bytes(byte[] bytes) { _stream.Write(bytes); return this; }
        public byte[] ToArray() => _stream.ToArray();
    }
}
