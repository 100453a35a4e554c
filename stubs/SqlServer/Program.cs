// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1 and speaks the part of TDS 7.4 that
// Mono's System.Data.SqlClient uses: pre-login without encryption, login, SQL batches, RPC calls of a stored
// procedure by name with output parameters, and sp_executesql. It does no work of its own on the data: the SQL,
// with its few T-SQL forms mapped, goes to SQLite in a file, made anew at each start.
// Run: dotnet SqlServer.dll PORT DBFILE [SQLFILE...]   (the .sql files run in order, their batches split at GO)
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

int port = int.Parse(args[0]);
File.Delete(args[1]);
string connectionString = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
var procedures = new Dictionary<string, (string Output, string Query)>(StringComparer.OrdinalIgnoreCase);

foreach (string file in args.Skip(2))
    foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        if (batch.Trim().Length > 0)
            Execute(batch, []);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, data in {args[1]}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

// One connection: each request message gets one reply message of tokens.
async Task Serve(TcpClient client)
{
    using var _ = client;
    var stream = client.GetStream();
    int packetSize = 4096;
    try
    {
        while (await ReadMessage(stream) is (byte type, byte[] message))
        {
            int headers = type is 0x01 or 0x03 ? BitConverter.ToInt32(message, 0) : 0;  // ALL_HEADERS of a batch or RPC
            // Login accepts any credentials and takes whatever packet size the client asks for,
            // and an attention (0x06) only gets its acknowledging DONE, as each reply is fully
            // sent before the next message is read; SQL Server checks the login and cancels the
            // running request.
            byte[] reply = type switch
            {
                0x12 => PreLogin(),
                0x10 => Login(packetSize = BitConverter.ToInt32(message, 8)),
                0x01 => Batch(Encoding.Unicode.GetString(message, headers, message.Length - headers)),
                0x03 => Rpc(new BinaryReader(new MemoryStream(message, headers, message.Length - headers))),
                0x06 => Done(0xFD, 0x20, 0),
                _ => throw new NotSupportedException($"TDS message type 0x{type:X2}"),
            };
            for (int offset = 0, id = 1; offset < reply.Length; offset += packetSize - 8, id++)
            {
                int length = Math.Min(packetSize - 8, reply.Length - offset);
                byte last = (byte)(offset + length == reply.Length ? 1 : 0);
                // The SPID field is 0x33 on every connection, whereas SQL Server gives each
                // session its own.
                await stream.WriteAsync(new byte[] { 0x04, last, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0x33, (byte)id, 0 });
                await stream.WriteAsync(reply.AsMemory(offset, length));
            }
        }
    }
    catch (Exception ex) when (ex is IOException or NotSupportedException)
    {
        Console.WriteLine("connection closed: " + ex.Message);
    }
}

// A message: the payloads of its packets, up to the one marked end of message; null at the end of the stream.
static async Task<(byte, byte[])?> ReadMessage(NetworkStream stream)
{
    var payload = new MemoryStream();
    byte[] header = new byte[8];
    do
    {
        try { await stream.ReadExactlyAsync(header); }
        catch (EndOfStreamException) { return null; }
        byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
        await stream.ReadExactlyAsync(data);
        payload.Write(data);
    } while ((header[1] & 1) == 0);
    return (header[0], payload.ToArray());
}

static byte[] PreLogin() =>
[
    0x00, 0, 16, 0, 6,  // VERSION
    0x01, 0, 22, 0, 1,  // ENCRYPTION
    0x02, 0, 23, 0, 1,  // INSTOPT
    0xFF,
    16, 0, 0x07, 0xD0, 0, 0,  // 16.0.2000
    0x02,  // ENCRYPT_NOT_SUP
    0x00,
];

static byte[] Login(int packetSize)
{
    var w = Tokens();
    // The database is always reported as changed from master to SOLTANEX, whatever the login asked
    // for.
    EnvChange(w, 1, "SOLTANEX", "master");
    w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7);  // collation: Latin1_General_CI_AS, code page 1252
    w.Write((byte)5); w.Write(Collation()); w.Write((byte)0);
    EnvChange(w, 4, packetSize.ToString(), "4096");
    string program = "SoltaNex SQL stand-in";
    w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * program.Length));
    w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });  // TDS 7.4
    BVarChar(w, program); w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
    w.Write(Done(0xFD, 0, 0));
    return Bytes(w);
}

static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
{
    w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length))); w.Write(type);
    BVarChar(w, newValue); BVarChar(w, oldValue);
}

byte[] Batch(string sql)
{
    var w = Tokens();
    try
    {
        var (sets, affected) = Execute(sql, []);
        foreach (var set in sets)
            WriteResultSet(w, set, 0xFD);
        w.Write(Done(0xFD, (ushort)(affected >= 0 ? 0x10 : 0), affected));
    }
    catch (Exception ex) when (ex is SqliteException or InvalidOperationException)
    {
        Error(w, ex.Message);
        w.Write(Done(0xFD, 0x02, 0));
    }
    return Bytes(w);
}

// An RPC: sp_executesql (procedure id 10) runs its statement with its parameters; a stored procedure by name
// runs its query with the input parameters and hands the value back in its output parameter.
byte[] Rpc(BinaryReader r)
{
    var w = Tokens();
    try
    {
        ushort nameLength = r.ReadUInt16();
        string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(2 * nameLength));
        r.ReadUInt16();  // option flags
        var parameters = new List<(string Name, bool Output, object? Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string parameter = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
            bool output = (r.ReadByte() & 1) == 1;
            parameters.Add((parameter, output, ReadValue(r)));
        }
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // The declaration string (the second parameter) is skipped, so values reach SQLite as
            // sent instead of being converted to the declared types as SQL Server does.
            var (sets, affected) = Execute((string)parameters[0].Value!, parameters.Skip(2));
            foreach (var set in sets)
                WriteResultSet(w, set, 0xFF);
            if (affected >= 0)
                w.Write(Done(0xFF, 0x11, affected));
        }
        else if (procedures.TryGetValue(name.Trim('[', ']'), out var procedure))
        {
            var (sets, _) = Execute(procedure.Query, parameters.Where(p => !p.Output));
            object? value = sets.Count > 0 ? sets[0].Rows.LastOrDefault()?[0] : null;
            w.Write((byte)0x79); w.Write(0);
            for (int i = 0; i < parameters.Count; i++)
                if (parameters[i].Output)
                {
                    w.Write((byte)0xAC); w.Write((ushort)i); BVarChar(w, parameters[i].Name); w.Write((byte)1);
                    w.Write(0); w.Write((ushort)1);
                    WriteNVarCharType(w);
                    // Every output parameter comes back as nvarchar(max), and one that isn't the
                    // procedure's output gets its input value back; SQL Server returns each in its
                    // declared type.
                    WriteString(w, parameters[i].Name.TrimStart('@').Equals(procedure.Output.TrimStart('@'), StringComparison.OrdinalIgnoreCase) ? value : parameters[i].Value);
                }
        }
        else
            throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
        w.Write(Done(0xFE, 0, 0));
    }
    catch (Exception ex) when (ex is SqliteException or InvalidOperationException or NotSupportedException)
    {
        Error(w, ex.Message);
        w.Write(Done(0xFE, 0x02, 0));
    }
    return Bytes(w);
}

// A parameter's TYPE_INFO and value: int (INTN) or a (n)varchar, nvarchar(max) coming in PLP chunks.
static object? ReadValue(BinaryReader r)
{
    byte type = r.ReadByte();
    if (type == 0x26)
    {
        r.ReadByte();
        return r.ReadByte() switch { 0 => null, 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
    }
    if (type is not (0xE7 or 0xA7 or 0xEF or 0xAF))
        throw new NotSupportedException($"TDS type 0x{type:X2}");
    ushort maxLength = r.ReadUInt16();
    r.ReadBytes(5);  // collation
    Encoding encoding = type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
    if (maxLength != 0xFFFF)
    {
        ushort length = r.ReadUInt16();
        return length == 0xFFFF ? null : encoding.GetString(r.ReadBytes(length));
    }
    if (r.ReadUInt64() == ulong.MaxValue)
        return null;
    var data = new MemoryStream();
    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
        data.Write(r.ReadBytes(chunk));
    return encoding.GetString(data.ToArray());
}

// Runs a batch of T-SQL in SQLite: the result sets with their columns (name, whether int) and rows, and the rows changed.
(List<(List<(string Name, bool IsInt)> Columns, List<object?[]> Rows)>, int) Execute(string sql, IEnumerable<(string Name, bool Output, object? Value)> parameters)
{
    // Only a procedure whose body is one SELECT @output = expression is stored, as a query to run
    // later; SQL Server accepts any T-SQL body.
    var create = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)\b.*?\bAS\s+(?:BEGIN\s+)?SELECT\s+(@\w+)\s*=\s*(.*?)(?:\s*\bEND)?\s*;?\s*$",
        RegexOptions.Singleline | RegexOptions.IgnoreCase);
    if (create.Success)
    {
        procedures[create.Groups[1].Value] = (create.Groups[2].Value, "SELECT " + create.Groups[3].Value);
        return ([], -1);
    }
    sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*varchar\s*\(\s*8\s*\)\s*,\s*(.+?)\s*,\s*108\s*\)", "strftime('%H:%M:%S', $1)", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
    // IDENTITY's seed and increment are dropped, unlike SQL Server, which numbers rows by them.
    sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);

    using var db = new SqliteConnection(connectionString);
    db.Open();
    using var command = db.CreateCommand();
    command.CommandText = sql;
    foreach (var (name, _, value) in parameters)
        command.Parameters.AddWithValue(name, value ?? DBNull.Value);
    using var reader = command.ExecuteReader();
    var sets = new List<(List<(string, bool)>, List<object?[]>)>();
    do
    {
        if (reader.FieldCount == 0)
            continue;
        var columns = Enumerable.Range(0, reader.FieldCount)
            .Select(i => (reader.GetName(i), reader.GetDataTypeName(i).Contains("INT", StringComparison.OrdinalIgnoreCase))).ToList();
        var rows = new List<object?[]>();
        while (reader.Read())
            rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
        sets.Add((columns, rows));
    } while (reader.NextResult());
    return (sets, reader.RecordsAffected);
}

// COLMETADATA, the rows, and a DONE (or DONEINPROC) with their count; int columns as INTN, the rest as nvarchar(max).
static void WriteResultSet(BinaryWriter w, (List<(string Name, bool IsInt)> Columns, List<object?[]> Rows) set, byte done)
{
    w.Write((byte)0x81); w.Write((ushort)set.Columns.Count);
    foreach (var (name, isInt) in set.Columns)
    {
        w.Write(0); w.Write((ushort)1);  // user type, nullable
        if (isInt) { w.Write((byte)0x26); w.Write((byte)4); }
        else WriteNVarCharType(w);
        BVarChar(w, name);
    }
    foreach (var row in set.Rows)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < row.Length; i++)
            if (!set.Columns[i].IsInt) WriteString(w, row[i]);
            else if (row[i] == null) w.Write((byte)0);
            else { w.Write((byte)4); w.Write(Convert.ToInt32(row[i])); }
    }
    w.Write(Done(done, 0x11, set.Rows.Count));
}

static void WriteNVarCharType(BinaryWriter w)
{
    w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation());
}

static byte[] Collation() => [0x09, 0x04, 0xD0, 0x00, 0x34];

static void WriteString(BinaryWriter w, object? value)
{
    if (value == null) { w.Write(ulong.MaxValue); return; }
    byte[] data = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!);
    w.Write((ulong)data.Length);
    if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
    w.Write(0);
}

static void Error(BinaryWriter w, string message)
{
    string server = "SOLTANEX";
    w.Write((byte)0xAA); w.Write((ushort)(14 + 2 * (message.Length + server.Length)));
    // Every error goes out as number 50000, state 1, severity 16, instead of SQL Server's own
    // number and severity for each error.
    w.Write(50000); w.Write((byte)1); w.Write((byte)16);
    w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
    BVarChar(w, server); w.Write((byte)0); w.Write(1);
}

static byte[] Done(byte token, ushort status, long count)
{
    var w = Tokens();
    w.Write(token); w.Write(status); w.Write((ushort)0); w.Write(count);
    return Bytes(w);
}

static void BVarChar(BinaryWriter w, string s)
{
    w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
}

static BinaryWriter Tokens() => new(new MemoryStream());

static byte[] Bytes(BinaryWriter w) => ((MemoryStream)w.BaseStream).ToArray();
