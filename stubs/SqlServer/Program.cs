// Stand-in for SQL Server, the attendance system's database: a small TDS server on loopback port
// 1433 that logs in to PostgreSQL with the login's user, password and database and hands it every
// statement. It speaks what Mono's SqlClient sends: PRELOGIN, LOGIN7, SQL batches and RPC
// sp_executesql with NVARCHAR, INTN and FLTN parameters. Results come back as NVARCHAR, FLTN and
// DATETIMN columns; PostgreSQL's errors come back as TDS errors.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

// Each client gets its own task. Serve reads whole messages with Receive and builds each answer as
// TDS tokens, which Send splits into packets. The PostgreSQL connection opened at LOGIN7 lasts for
// the rest of that client's session. Unlike SQL Server, it listens only on loopback and checks a
// login only by whether PostgreSQL accepts it. It also runs T-SQL unchanged apart from one
// rewrite, so other T-SQL syntax fails.
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => Serve(client));
}

static void Serve(TcpClient client)
{
    NpgsqlConnection pg = null;
    try
    {
        var stream = client.GetStream();
        while (true)
        {
            var (type, data) = Receive(stream);
            var reply = new BinaryWriter(new MemoryStream());
            if (type == 0x12)
                // VERSION, ENCRYPTION 2 (not supported) and MARS 0, so the client stays plain.
                reply.Write(new byte[] { 0, 0, 16, 0, 6, 1, 0, 22, 0, 1, 4, 0, 23, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2, 0 });
            else if (type == 0x10)
                pg = Login(data, reply);
            else if (type == 0x01)
                Execute(pg, Text(data, BitConverter.ToInt32(data, 0), data.Length), new(), reply);
            else if (type == 0x03)
                ExecuteRpc(pg, data, reply);
            else
                Done(reply, 0x20, 0);
            Send(stream, reply);
            if (type == 0x10 && pg == null)
                return;
        }
    }
    catch (EndOfStreamException) { }
    catch (IOException) { }
    finally
    {
        pg?.Dispose();
        client.Dispose();
    }
}

static (int, byte[]) Receive(Stream stream)
{
    var body = new MemoryStream();
    byte[] header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var part = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(part);
        body.Write(part);
    } while ((header[1] & 1) == 0);
    return (header[0], body.ToArray());
}

static void Send(Stream stream, BinaryWriter reply)
{
    var body = ((MemoryStream)reply.BaseStream).ToArray();
    for (int start = 0, id = 1; ; start += 4088, id++)
    {
        int length = Math.Min(4088, body.Length - start);
        bool last = start + length == body.Length;
        stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)id, 0 });
        stream.Write(body, start, length);
        if (last)
            return;
    }
}

static string Text(byte[] data, int start, int end) => Encoding.Unicode.GetString(data, start, end - start);

static NpgsqlConnection Login(byte[] data, BinaryWriter reply)
{
    // After the 36-byte fixed part come offset/length pairs: 1 user, 2 password, 8 database.
    string Field(int index, Func<byte, byte> decode)
    {
        int offset = BitConverter.ToUInt16(data, 36 + 4 * index), length = 2 * BitConverter.ToUInt16(data, 38 + 4 * index);
        return Encoding.Unicode.GetString(data.Skip(offset).Take(length).Select(decode).ToArray());
    }
    var login = new NpgsqlConnectionStringBuilder
    {
        Host = Environment.GetEnvironmentVariable("PGHOST") ?? "localhost",
        Username = Field(1, b => b),
        Password = Field(2, b => { b ^= 0xA5; return (byte)(b << 4 | b >> 4); }),
        Database = Field(8, b => b),
        Pooling = false,
    };
    var pg = new NpgsqlConnection(login.ConnectionString);
    try
    {
        pg.Open();
    }
    catch (Exception ex)
    {
        // 18456 is SQL Server's "login failed", which the client does not retry.
        pg.Dispose();
        // Unlike SQL Server's message, this one appends PostgreSQL's own reason after the usual
        // login-failed text.
        Error(reply, 18456, $"Login failed for user '{login.Username}'. {ex.Message}");
        return null;
    }
    // ENVCHANGE 7: the SQL collation, which the client needs before it sends parameters.
    Token(reply, 0xE3, w => w.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }));
    Token(reply, 0xAD, w =>
    {
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0, 0, 4 });
        BVarChar(w, "SQL Server");
        w.Write(new byte[] { 15, 0, 0, 0 });
    });
    Done(reply, 0, 0);
    return pg;
}

static void ExecuteRpc(NpgsqlConnection pg, byte[] data, BinaryWriter reply)
{
    // ALL_HEADERS, then 0xFFFF with proc id 10 (sp_executesql) and 2 option bytes: @stmt,
    // @params, then the statement's own parameters.
    int at = BitConverter.ToInt32(data, 0) + 6;
    var values = new List<(string Name, object Value)>();
    while (at < data.Length)
    {
        string name = Text(data, at + 1, at + 1 + 2 * data[at]);
        at += 2 + 2 * data[at];
        byte type = data[at++];
        object value = null;
        if (type == 0xE7)
        {
            int length = BitConverter.ToUInt16(data, at + 7);
            at += 9;
            if (length != 0xFFFF)
                value = Text(data, at, at += length);
        }
        else
        {
            int length = data[at + 1];
            at += 2;
            if (length > 0)
                value = type == 0x6D ? (length == 8 ? BitConverter.ToDouble(data, at) : BitConverter.ToSingle(data, at))
                    : length == 8 ? BitConverter.ToInt64(data, at) : length == 4 ? BitConverter.ToInt32(data, at)
                    : length == 2 ? BitConverter.ToInt16(data, at) : data[at];
            at += length;
        }
        values.Add((name, value));
    }
    Execute(pg, (string)values[0].Value, values.Skip(2).ToList(), reply);
}

static void Execute(NpgsqlConnection pg, string sql, List<(string Name, object Value)> parameters, BinaryWriter reply)
{
    var tokens = new BinaryWriter(new MemoryStream());
    try
    {
        // The one T-SQL form of the service's SQL that PostgreSQL lacks.
        sql = Regex.Replace(sql, @"CONVERT\s*\(\s*DATE\s*,([^)]*)\)", "CAST($1 AS DATE)", RegexOptions.IgnoreCase);
        using var command = new NpgsqlCommand(sql, pg);
        foreach (var (name, value) in parameters)
            // A string goes as PostgreSQL's unknown type, so the statement decides its type.
            command.Parameters.Add(new NpgsqlParameter(name.TrimStart('@'), value ?? DBNull.Value)
            { NpgsqlDbType = value is string ? NpgsqlDbType.Unknown : value is double ? NpgsqlDbType.Double : NpgsqlDbType.Bigint });
        using var reader = command.ExecuteReader();
        long rows = 0;
        do
        {
            if (reader.FieldCount == 0)
                continue;
            // DATETIMN for dates, FLTN for numbers, NVARCHAR for the rest.
            var types = Enumerable.Range(0, reader.FieldCount).Select(i => Type.GetTypeCode(reader.GetFieldType(i)))
                .Select(code => code == TypeCode.DateTime ? (byte)0x6F : code >= TypeCode.SByte && code <= TypeCode.Decimal ? (byte)0x6D : (byte)0xE7).ToArray();
            tokens.Write((byte)0x81);
            tokens.Write((short)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                tokens.Write(0);
                tokens.Write((short)1);
                tokens.Write(types[i] == 0xE7 ? new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 } : new byte[] { types[i], 8 });
                BVarChar(tokens, reader.GetName(i));
            }
            while (reader.Read())
            {
                rows++;
                tokens.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    object value = reader.GetValue(i);
                    bool isNull = value is DBNull;
                    if (types[i] == 0xE7)
                    {
                        var text = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        tokens.Write((ushort)(isNull ? 0xFFFF : text.Length));
                        if (!isNull)
                            tokens.Write(text);
                        continue;
                    }
                    tokens.Write((byte)(isNull ? 0 : 8));
                    if (isNull)
                        continue;
                    if (types[i] == 0x6D)
                        tokens.Write(Convert.ToDouble(value));
                    else
                    {
                        var date = (DateTime)value;
                        tokens.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                        tokens.Write((uint)(date.TimeOfDay.Ticks * 3 / 100000));
                    }
                }
            }
        } while (reader.NextResult());
        Done(tokens, 0x10, Math.Max(rows, reader.RecordsAffected));
        ((MemoryStream)tokens.BaseStream).WriteTo(reply.BaseStream);
    }
    catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException)
    {
        // Every PostgreSQL failure comes back as error 50000 at severity 16 with PostgreSQL's
        // message, not as the error number SQL Server would use for that fault.
        Error(reply, 50000, ex.Message);
    }
}

static void Error(BinaryWriter reply, int number, string message)
{
    Token(reply, 0xAA, w =>
    {
        w.Write(number);
        w.Write(new byte[] { 1, 16 });
        w.Write((short)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(w, "localhost");
        BVarChar(w, "");
        w.Write(0);
    });
    Done(reply, 0x02, 0);
}

static void Token(BinaryWriter reply, byte token, Action<BinaryWriter> write)
{
    var body = new MemoryStream();
    write(new BinaryWriter(body));
    reply.Write(token);
    reply.Write((short)body.Length);
    reply.Write(body.ToArray());
}

static void BVarChar(BinaryWriter writer, string text)
{
    writer.Write((byte)text.Length);
    writer.Write(Encoding.Unicode.GetBytes(text));
}

static void Done(BinaryWriter writer, short status, long rows)
{
    writer.Write((byte)0xFD);
    writer.Write(status);
    writer.Write((short)0);
    writer.Write(rows);
}
