// Stand-in for SQL Server, which no registry serves for this machine: a small TDS server on
// 127.0.0.1:1433 that hands the SQL it receives to SQLite (Microsoft.Data.Sqlite), one SQLite file
// per database in a data folder. It answers PRELOGIN without encryption, takes LOGIN7 (the
// integrated-login ticket is accepted unchecked; the catalog named in the login is the database),
// runs SQL batches and sp_executesql calls, and returns rows, row counts and errors as SQL Server's
// tokens. It adapts only the T-SQL that the project sends: N'..' literals, ISNULL, DELETE without
// FROM, IF [NOT] EXISTS (..) .. ELSE .., IDENTITY, sysobjects, master..sysdatabases, CREATE DATABASE.
// Usage: SqlServerStandIn <data folder> [port]
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens for TDS clients and serves each on its own thread.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Folder of the database files, NAME.db each.
        /// </summary>
        public static string m_DataDir;

        public static void Main(string[] args)
        {
            m_DataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
            int port = args.Length > 1 ? int.Parse(args[1]) : 1433;
            Directory.CreateDirectory(m_DataDir);
            if (FindDatabase("master") == null)
            {
                File.WriteAllBytes(Path.Combine(m_DataDir, "master.db"), new byte[0]);
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", data in " + m_DataDir);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The file of a database, found without regard to letter case, or null.
        /// </summary>
        public static string FindDatabase(string name)
        {
            string found = DatabaseNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : Path.Combine(m_DataDir, found + ".db");
        }

        /// <summary>
        /// The names of the databases that exist.
        /// </summary>
        public static IEnumerable<string> DatabaseNames()
        {
            return Directory.GetFiles(m_DataDir, "*.db").Select(Path.GetFileNameWithoutExtension);
        }
    }

    /// <summary>
    /// An error to be sent to the client as SQL Server's ERROR token.
    /// </summary>
    public class SqlError : Exception
    {
        public int m_Number;
        public byte m_Class;

        public SqlError(int number, byte errorClass, string message) : base(message)
        {
            m_Number = number;
            m_Class = errorClass;
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages and answers them.
    /// </summary>
    public class Session
    {
        private const byte TOKEN_DONE = 0xFD, TOKEN_DONEPROC = 0xFE, TOKEN_DONEINPROC = 0xFF;
        private static readonly byte[] m_Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient m_Client;
        private readonly NetworkStream m_Stream;
        private SqliteConnection m_Db;
        private int m_PacketSize = 4096;
        private byte[] m_TdsVersion = { 0x74, 0x00, 0x00, 0x04 };

        /// <summary>
        /// TDS types of the columns of the result set being sent.
        /// </summary>
        private byte[] m_ColumnTypes;

        public Session(TcpClient client)
        {
            m_Client = client;
            m_Stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] message = ReadMessage(out type);
                    if (message == null)
                    {
                        break;
                    }
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(message); break;
                        case 0x01: Batch(message); break;
                        case 0x03: Rpc(message); break;
                        case 0x06: Send(Done(TOKEN_DONE, 0x20, 0)); break;
                        default: Send(Error(new SqlError(40000, 16, "Unsupported request type " + type + ".")), Done(TOKEN_DONE, 0x02, 0)); break;
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                m_Db?.Dispose();
                m_Client.Close();
            }
        }

        /// <summary>
        /// Reads the packets of one message, or null when the client has gone.
        /// </summary>
        private byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header))
                {
                    return null;
                }
                type = header[0];
                byte[] data = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!ReadFully(data))
                {
                    return null;
                }
                message.Write(data);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = m_Stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Sends the tokens as one tabular-result message, in packets of the agreed size.
        /// </summary>
        private void Send(params byte[][] tokens)
        {
            byte[] data = tokens.SelectMany(t => t).ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(m_PacketSize - 8, data.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == data.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                m_Stream.Write(packet);
                offset += length;
            }
            while (offset < data.Length);
        }

        private void PreLogin()
        {
            // Options VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, then their data.
            byte[] data = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 4, 0x04, 0, 38, 0, 1, 0xFF,
                16, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0, 0, 0, 0, 0x00 };
            Send(data);
        }

        /// <summary>
        /// Neither the user name nor the password in LOGIN7 is checked, so any login to an existing
        /// database succeeds, unlike SQL Server, which authenticates the login.
        /// </summary>
        private void Login(byte[] login)
        {
            m_TdsVersion = login.AsSpan(4, 4).ToArray().Reverse().ToArray();
            m_PacketSize = Math.Clamp((int)BinaryPrimitives.ReadUInt32LittleEndian(login.AsSpan(8)), 512, 32767);
            string database = LoginString(login, 68);
            string user = LoginString(login, 40);
            if (database.Length == 0)
            {
                database = "master";
            }
            string file = Program.FindDatabase(database);
            if (file == null)
            {
                Send(Error(new SqlError(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.")),
                    Error(new SqlError(18456, 14, "Login failed for user '" + user + "'.")), Done(TOKEN_DONE, 0x02, 0));
                return;
            }
            m_Db = new SqliteConnection("Data Source=" + file + ";Default Timeout=30");
            m_Db.Open();
            TdsWriter loginAck = new TdsWriter();
            loginAck.Byte(1).Bytes(m_TdsVersion).BVarChar("Microsoft SQL Server").Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
            Send(EnvChange(1, database, "master"), EnvChange(4, m_PacketSize.ToString(), "4096"),
                new TdsWriter().Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(m_Collation).Byte(0).ToArray(),
                loginAck.Token(0xAD), Done(TOKEN_DONE, 0, 0));
        }

        private static string LoginString(byte[] login, int offsetField)
        {
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(offsetField));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(offsetField + 2));
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        private static byte[] EnvChange(byte type, string newValue, string oldValue)
        {
            return new TdsWriter().Byte(type).BVarChar(newValue).BVarChar(oldValue).Token(0xE3);
        }

        /// <summary>
        /// A SQL batch: ALL_HEADERS, then the text.
        /// </summary>
        private void Batch(byte[] message)
        {
            int start = (int)BinaryPrimitives.ReadUInt32LittleEndian(message);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            List<byte[]> tokens = new List<byte[]>();
            try
            {
                Execute(sql, new Dictionary<string, object>(), tokens, TOKEN_DONE);
                tokens.Add(Done(TOKEN_DONE, 0, 0));
            }
            catch (Exception ex)
            {
                tokens.Add(Error(AsSqlError(ex)));
                tokens.Add(Done(TOKEN_DONE, 0x02, 0));
            }
            Send(tokens.ToArray());
        }

        /// <summary>
        /// An RPC: sp_executesql with the statement, the declarations and the parameter values.
        /// </summary>
        private void Rpc(byte[] message)
        {
            List<byte[]> tokens = new List<byte[]>();
            try
            {
                TdsReader reader = new TdsReader(message, (int)BinaryPrimitives.ReadUInt32LittleEndian(message));
                int nameLength = reader.UShort();
                string procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Unicode(nameLength);
                reader.UShort();
                // Only sp_executesql runs, whether it is sent by name or by its procedure id. Any
                // other procedure gets error 2812, unlike SQL Server, which runs the stored
                // procedures of the database.
                if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    throw new SqlError(2812, 16, "Could not find stored procedure '" + procedure + "'.");
                }
                List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
                while (!reader.AtEnd)
                {
                    string name = reader.Unicode(reader.Byte());
                    reader.Byte();
                    values.Add(new KeyValuePair<string, object>(name, reader.Value()));
                }
                // The second argument, the parameter declarations, is skipped. Values keep the
                // types they were sent in and are not converted to the declared types as SQL
                // Server converts them.
                Dictionary<string, object> parameters = values.Skip(2).ToDictionary(v => v.Key, v => v.Value);
                Execute((string)values[0].Value, parameters, tokens, TOKEN_DONEINPROC);
                tokens.Add(new byte[] { 0x79, 0, 0, 0, 0 });
                tokens.Add(Done(TOKEN_DONEPROC, 0, 0));
            }
            catch (Exception ex)
            {
                tokens.Add(Error(AsSqlError(ex)));
                tokens.Add(Done(TOKEN_DONEPROC, 0x02, 0));
            }
            Send(tokens.ToArray());
        }

        /// <summary>
        /// Every SQLite failure is reported as error 102 and every other exception as 50000, both
        /// class 16, unlike SQL Server, which gives each kind of failure its own number.
        /// </summary>
        private static SqlError AsSqlError(Exception ex)
        {
            return ex as SqlError ?? new SqlError(ex is SqliteException ? 102 : 50000, 16, ex.Message);
        }

        /// <summary>
        /// Runs every statement of the text and adds its result to the tokens.
        /// </summary>
        private void Execute(string sql, Dictionary<string, object> parameters, List<byte[]> tokens, byte doneToken)
        {
            foreach (string statement in TSql.SplitStatements(Regex.Replace(sql, @"('(?:[^']|'')*')|--[^\n]*|/\*.*?\*/", m => m.Groups[1].Value, RegexOptions.Singleline)))
            {
                string condition, then, otherwise;
                bool negate;
                if (TSql.ParseIf(statement, out negate, out condition, out then, out otherwise))
                {
                    bool exists = Run("SELECT EXISTS(" + condition + ")", parameters, null) is long n && n == 1;
                    string branch = exists != negate ? then : otherwise;
                    if (branch != null)
                    {
                        Execute(branch, parameters, tokens, doneToken);
                    }
                    continue;
                }
                Match create = Regex.Match(statement, @"^\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
                if (create.Success)
                {
                    if (Program.FindDatabase(create.Groups[1].Value) != null)
                    {
                        throw new SqlError(1801, 16, "Database '" + create.Groups[1].Value + "' already exists. Choose a different database name.");
                    }
                    File.WriteAllBytes(Path.Combine(Program.m_DataDir, create.Groups[1].Value + ".db"), new byte[0]);
                    tokens.Add(Done(doneToken, 0x01, 0));
                    continue;
                }
                Run(statement, parameters, tokens, doneToken);
            }
        }

        /// <summary>
        /// Runs one statement on SQLite. With tokens, adds its rows or row count to them; without,
        /// returns the first value of the first row.
        /// </summary>
        private object Run(string statement, Dictionary<string, object> parameters, List<byte[]> tokens, byte doneToken = TOKEN_DONE)
        {
            using SqliteCommand command = m_Db.CreateCommand();
            command.CommandText = TSql.Translate(statement);
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }
            using SqliteDataReader reader = command.ExecuteReader();
            if (tokens == null)
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
            if (reader.FieldCount == 0)
            {
                bool dml = Regex.IsMatch(statement, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
                tokens.Add(Done(doneToken, (ushort)(0x01 | (dml ? 0x10 : 0)), dml ? reader.RecordsAffected : 0));
                return null;
            }
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            tokens.Add(Columns(reader, rows));
            foreach (object[] row in rows)
            {
                tokens.Add(Row(row));
            }
            tokens.Add(Done(doneToken, 0x11, rows.Count));
            return null;
        }

        /// <summary>
        /// COLMETADATA: a column whose values are all whole numbers is bigint, all numbers float,
        /// anything else nvarchar(max).
        /// </summary>
        private byte[] Columns(SqliteDataReader reader, List<object[]> rows)
        {
            TdsWriter writer = new TdsWriter().Byte(0x81).UShort((ushort)reader.FieldCount);
            m_ColumnTypes = new byte[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                List<object> values = rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList();
                // Column types here come from the returned values, not from declarations as in SQL
                // Server. Integers are always bigint, and a column of only nulls, or any column of
                // an empty result, is nvarchar(max).
                m_ColumnTypes[i] = values.Count > 0 && values.All(v => v is long) ? (byte)0x26 : values.Count > 0 && values.All(v => v is long || v is double) ? (byte)0x6D : (byte)0xE7;
                writer.UInt(0).UShort(0x0009).Byte(m_ColumnTypes[i]);
                if (m_ColumnTypes[i] == 0xE7)
                {
                    writer.UShort(0xFFFF).Bytes(m_Collation);
                }
                else
                {
                    writer.Byte(8);
                }
                writer.BVarChar(reader.GetName(i));
            }
            return writer.ToArray();
        }

        private byte[] Row(object[] row)
        {
            TdsWriter writer = new TdsWriter().Byte(0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                if (m_ColumnTypes[i] != 0xE7)
                {
                    if (row[i] is DBNull)
                    {
                        writer.Byte(0);
                    }
                    else if (m_ColumnTypes[i] == 0x26)
                    {
                        writer.Byte(8).Bytes(BitConverter.GetBytes((long)row[i]));
                    }
                    else
                    {
                        writer.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(row[i])));
                    }
                }
                else if (row[i] is DBNull)
                {
                    writer.Bytes(BitConverter.GetBytes(ulong.MaxValue));
                }
                else
                {
                    // Binary values go out as hexadecimal text in an nvarchar column, unlike SQL
                    // Server, which returns varbinary.
                    byte[] text = Encoding.Unicode.GetBytes(row[i] is byte[] bytes ? Convert.ToHexString(bytes) : Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture));
                    writer.Bytes(BitConverter.GetBytes((ulong)text.Length));
                    if (text.Length > 0)
                    {
                        writer.UInt((uint)text.Length).Bytes(text);
                    }
                    writer.UInt(0);
                }
            }
            return writer.ToArray();
        }

        private byte[] Done(byte token, ushort status, long rowCount)
        {
            return new TdsWriter().Byte(token).UShort(status).UShort(0xC1).Bytes(BitConverter.GetBytes(rowCount)).ToArray();
        }

        private static byte[] Error(SqlError error)
        {
            TdsWriter writer = new TdsWriter().Bytes(BitConverter.GetBytes(error.m_Number)).Byte(1).Byte(error.m_Class);
            writer.UShort((ushort)error.Message.Length).Bytes(Encoding.Unicode.GetBytes(error.Message));
            // The server name is always "localhost" and the line number always 1, unlike SQL
            // Server, which reports its own name and the failing line.
            return writer.BVarChar("localhost").BVarChar("").Bytes(BitConverter.GetBytes(1)).Token(0xAA);
        }
    }

    /// <summary>
    /// Builds little-endian TDS data.
    /// </summary>
    public class TdsWriter
    {
        private readonly MemoryStream m_Data = new MemoryStream();

        public TdsWriter Byte(byte value) { m_Data.WriteByte(value); return this; }
        public TdsWriter Bytes(byte[] value) { m_Data.Write(value); return this; }
        public TdsWriter UShort(ushort value) { return Bytes(BitConverter.GetBytes(value)); }
        public TdsWriter UInt(uint value) { return Bytes(BitConverter.GetBytes(value)); }
        public TdsWriter BVarChar(string value) { return Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value)); }
        public byte[] ToArray() { return m_Data.ToArray(); }

        /// <summary>
        /// The data as a token with a two-byte length.
        /// </summary>
        public byte[] Token(byte token)
        {
            return new TdsWriter().Byte(token).UShort((ushort)m_Data.Length).Bytes(ToArray()).ToArray();
        }
    }

    /// <summary>
    /// Reads the parameters of an RPC request.
    /// </summary>
    public class TdsReader
    {
        private readonly byte[] m_Data;
        private int m_Position;

        public TdsReader(byte[] data, int position)
        {
            m_Data = data;
            m_Position = position;
        }

        public bool AtEnd { get { return m_Position >= m_Data.Length; } }
        public byte Byte() { return m_Data[m_Position++]; }
        public ushort UShort() { m_Position += 2; return BinaryPrimitives.ReadUInt16LittleEndian(m_Data.AsSpan(m_Position - 2)); }
        public uint UInt() { m_Position += 4; return BinaryPrimitives.ReadUInt32LittleEndian(m_Data.AsSpan(m_Position - 4)); }
        public byte[] Take(int count) { m_Position += count; return m_Data.AsSpan(m_Position - count, count).ToArray(); }
        public string Unicode(int chars) { return Encoding.Unicode.GetString(Take(chars * 2)); }

        /// <summary>
        /// TYPE_INFO and value of a parameter: character and binary types, and INTN, BITN, FLTN.
        /// </summary>
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    bool text = type != 0xA5 && type != 0xAD;
                    ushort maxLength = UShort();
                    if (text)
                    {
                        Take(5);
                    }
                    byte[] data;
                    if (maxLength == 0xFFFF)
                    {
                        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
                        if (total == ulong.MaxValue)
                        {
                            return null;
                        }
                        MemoryStream chunks = new MemoryStream();
                        for (uint chunk = UInt(); chunk > 0; chunk = UInt())
                        {
                            chunks.Write(Take((int)chunk));
                        }
                        data = chunks.ToArray();
                    }
                    else
                    {
                        ushort length = UShort();
                        if (length == 0xFFFF)
                        {
                            return null;
                        }
                        data = Take(length);
                    }
                    if (!text)
                    {
                        return data;
                    }
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                case 0x26: case 0x68: case 0x6D:
                    Byte();
                    byte size = Byte();
                    if (size == 0)
                    {
                        return null;
                    }
                    byte[] bytes = Take(size);
                    if (type == 0x6D)
                    {
                        return size == 4 ? BitConverter.ToSingle(bytes) : BitConverter.ToDouble(bytes);
                    }
                    long value = 0;
                    for (int i = size - 1; i >= 0; i--)
                    {
                        value = (value << 8) | bytes[i];
                    }
                    return size == 1 ? value : size == 2 ? (short)value : size == 4 ? (int)value : value;
                // Parameter types outside this list, such as datetime or decimal, get error 8016
                // here, while SQL Server accepts them.
                default:
                    throw new SqlError(8016, 16, "The parameter type 0x" + type.ToString("X2") + " is not supported here.");
            }
        }
    }

    /// <summary>
    /// The T-SQL that the project sends, made into SQLite's.
    /// </summary>
    public static class TSql
    {
        /// <summary>
        /// Splits the text on semicolons outside literals and parentheses.
        /// </summary>
        public static IEnumerable<string> SplitStatements(string sql)
        {
            int start = 0;
            for (int i = Find(sql, 0, at => sql[at] == ';'); i < sql.Length; i = Find(sql, i + 1, at => sql[at] == ';'))
            {
                yield return sql.Substring(start, i - start);
                start = i + 1;
            }
            if (sql.Substring(start).Trim().Length > 0)
            {
                yield return sql.Substring(start);
            }
        }

        /// <summary>
        /// The first index from start on, outside literals and at parenthesis depth 0, where isStop
        /// holds, or the text's length.
        /// </summary>
        private static int Find(string sql, int start, Func<int, bool> isStop)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    i = sql.IndexOf(c == '[' ? ']' : c, i + 1);
                    if (i < 0)
                    {
                        return sql.Length;
                    }
                    continue;
                }
                if (depth == 0 && isStop(i))
                {
                    return i;
                }
                depth += c == '(' ? 1 : c == ')' ? -1 : 0;
            }
            return sql.Length;
        }

        /// <summary>
        /// IF [NOT] EXISTS (subquery) statement [ELSE statement].
        /// </summary>
        public static bool ParseIf(string statement, out bool negate, out string condition, out string then, out string otherwise)
        {
            negate = false;
            condition = then = otherwise = null;
            Match head = Regex.Match(statement, @"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", RegexOptions.IgnoreCase);
            if (!head.Success)
            {
                return false;
            }
            negate = head.Groups[1].Success;
            int close = Find(statement, head.Length, at => statement[at] == ')');
            condition = statement.Substring(head.Length, close - head.Length);
            string rest = statement.Substring(close + 1);
            int elseAt = Find(rest, 0, at => Regex.IsMatch(rest.Substring(at), @"^ELSE\b", RegexOptions.IgnoreCase) && (at == 0 || !char.IsLetterOrDigit(rest[at - 1])));
            then = rest.Substring(0, elseAt);
            otherwise = elseAt < rest.Length ? rest.Substring(elseAt + 4) : null;
            return true;
        }

        /// <summary>
        /// Rewrites the parts outside literals; an N before a literal is dropped.
        /// </summary>
        public static string Translate(string statement)
        {
            StringBuilder result = new StringBuilder();
            int position = 0;
            while (position < statement.Length)
            {
                int quote = statement.IndexOf('\'', position);
                string code = statement.Substring(position, (quote < 0 ? statement.Length : quote) - position);
                if (quote >= 0)
                {
                    code = Regex.Replace(code, @"(?<![\w@#$])[Nn]$", "");
                }
                result.Append(TranslateCode(code, position == 0));
                if (quote < 0)
                {
                    break;
                }
                int end = quote + 1;
                while (true)
                {
                    end = statement.IndexOf('\'', end);
                    if (end < 0 || end + 1 >= statement.Length || statement[end + 1] != '\'')
                    {
                        break;
                    }
                    end += 2;
                }
                end = end < 0 ? statement.Length : end + 1;
                result.Append(statement, quote, end - quote);
                position = end;
            }
            return result.ToString();
        }

        private static string TranslateCode(string code, bool atStart)
        {
            if (atStart)
            {
                code = Regex.Replace(code, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", RegexOptions.IgnoreCase);
            }
            code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\b\w*INT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
            // Only name and xtype are offered for sysobjects, and xtype is only U, V or X, unlike
            // SQL Server's full catalog view.
            code = Regex.Replace(code, @"\bsysobjects\b", "(SELECT name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'X' END AS xtype FROM sqlite_master) AS sysobjects", RegexOptions.IgnoreCase);
            return Regex.Replace(code, @"\bmaster\s*\.\s*(dbo)?\s*\.\s*sysdatabases\b", match =>
                "(SELECT column1 AS name FROM (VALUES " + string.Join(",", Program.DatabaseNames().Select(n => "('" + n.Replace("'", "''") + "')")) + ")) AS sysdatabases", RegexOptions.IgnoreCase);
        }
    }
}
