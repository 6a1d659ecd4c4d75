// Stand-in for the SQL Server that UserCredentials (006) keeps its USERS table in: it speaks as much
// TDS 7.4 as System.Data.SqlClient needs (PRELOGIN without encryption, LOGIN7, SQL batches and
// sp_executesql RPC calls) and runs the four statements UserCredentials sends against rows kept
// in memory. Anything else is answered with an error token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04;
        private const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };  // Latin1_General_CI_AS
        private static readonly string[] Columns = { "USRID", "USRNAME", "PASSWD", "FULL_NAME", "EMAIL", "PRIVILEGES", "STATUS_FLAG", "UPDATED_BY", "TIME_STAMP" };

        private readonly TcpListener m_Listener;
        private readonly List<Dictionary<string, object>> m_Users = new List<Dictionary<string, object>>();
        private long m_NextID = 1;

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

        public TdsServer(int port)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = m_Listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { m_Listener.Stop(); }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        TokenWriter reply = new TokenWriter();
                        // Messages of any other type, an attention (cancel) message among them,
                        // get no reply at all. SQL Server answers an attention with a DONE token.
                        if (type == PreLogin)
                            WritePreLogin(reply);
                        else if (type == Login7)
                            WriteLoginAck(reply);
                        else if (type == SqlBatch)
                            lock (m_Users) Run(reply, Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), new Dictionary<string, object>(), false);
                        else if (type == Rpc)
                            lock (m_Users) RunRpc(reply, message);
                        else
                            continue;
                        WriteMessage(stream, reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one marked end of message.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(stream, header, 8))
                    return null;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        private static void WriteMessage(Stream stream, byte[] data)
        {
            const int chunk = 4096 - 8;
            for (int offset = 0, packet = 1; offset < data.Length || offset == 0; offset += chunk, packet++)
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)packet, 0 }, 0, 8);
                stream.Write(data, offset, length);
                if (last) break;
            }
            stream.Flush();
        }

        private static int HeadersLength(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private static void WritePreLogin(TokenWriter reply)
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data.
            byte[][] data = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                reply.Bytes((byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)data[i].Length);
                offset += data[i].Length;
            }
            reply.Bytes(0xFF);
            foreach (byte[] option in data)
                reply.Bytes(option);
        }

        private static void WriteLoginAck(TokenWriter reply)
        {
            // Any login succeeds without its name or password being looked at. The database is
            // always reported as USERS, whatever the client asked for. SQL Server checks the login
            // and switches to the requested database.
            reply.EnvChange(1, "USERS", "master");
            reply.Bytes(0xE3).UShort(8).Bytes(7, 5).Bytes(Collation).Bytes(0);
            reply.EnvChange(4, "4096", "4096");
            string program = "SqlServerStandIn";
            reply.Bytes(0xAD).UShort(1 + 4 + 1 + program.Length * 2 + 4).Bytes(1, 0x74, 0, 0, 4).BVarChar(program).Bytes(11, 0, 0x0B, 0xB8);
            reply.Done(0xFD, DoneFinal, 0);
        }

        /// <summary>
        /// An sp_executesql call: its @stmt runs with the parameters that follow @params.
        /// </summary>
        private void RunRpc(TokenWriter reply, byte[] message)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(HeadersLength(message));
            ushort nameLength = reader.ReadUInt16();
            // Only sp_executesql is run, whether given by name or by procedure ID 10. Any other
            // procedure gets error 2812, even one that SQL Server has.
            string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            reader.ReadUInt16();
            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                // The parameter status flags are skipped, so output parameters are never sent
                // back, unlike SQL Server, which returns their values.
                reader.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
            }
            if (procedure != "sp_executesql" || values.Count < 2)
            {
                reply.Error(2812, "Could not find stored procedure '" + procedure + "'.");
                reply.Done(0xFE, DoneError, 0);
                return;
            }
            // The @params declarations are not parsed, so each value keeps the type it was sent
            // with rather than the declared one.
            Dictionary<string, object> parameters = values.Skip(2).ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase);
            bool ok = Run(reply, (string)values[0].Value, parameters, true);
            reply.Bytes(0x79).Int(ok ? 0 : 1);
            reply.Done(0xFE, ok ? DoneFinal : DoneError, 0);
        }

        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0xE7:  // NVARCHAR
                case 0xEF:  // NCHAR
                    ushort maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5);
                    if (maxLength == 0xFFFF)
                    {
                        if (reader.ReadUInt64() == ulong.MaxValue) return null;
                        MemoryStream text = new MemoryStream();
                        for (uint chunk; (chunk = reader.ReadUInt32()) != 0; )
                            text.Write(reader.ReadBytes((int)chunk), 0, (int)chunk);
                        return Encoding.Unicode.GetString(text.ToArray());
                    }
                    ushort length = reader.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
                case 0x26:  // INTN
                    reader.ReadByte();
                    byte size = reader.ReadByte();
                    return size == 0 ? null : (object)(size == 8 ? reader.ReadInt64() : size == 4 ? reader.ReadInt32() : size == 2 ? reader.ReadInt16() : reader.ReadByte());
                // Only nvarchar, nchar and INTN parameters are read here. Any other type throws,
                // where SQL Server reads the other TDS types as well.
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
            }
        }

        /// <summary>
        /// Runs one of the statements on USERS: INSERT, UPDATE ... WHERE col = @p, or SELECT with or
        /// without that WHERE. Answers whether it ran.
        /// </summary>
        private bool Run(TokenWriter reply, string sql, Dictionary<string, object> parameters, bool inProcedure)
        {
            byte done = inProcedure ? (byte)0xFF : (byte)0xFD;
            sql = Regex.Replace(sql.Trim(), @"\s+", " ");
            // Only these three statement shapes on USERS are recognized, after whitespace is
            // collapsed. Any other SQL, such as joins, other tables or several statements in one
            // batch, is refused.
            Match insert = Regex.Match(sql, @"^INSERT INTO USERS \(([\w,]+)\) VALUES \(([@\w,()]+)\)$", RegexOptions.IgnoreCase);
            Match update = Regex.Match(sql, @"^UPDATE USERS SET (.+) WHERE (\w+) = (@\w+)$", RegexOptions.IgnoreCase);
            Match select = Regex.Match(sql, @"^SELECT ([\w,]+) FROM USERS( WHERE (\w+) = (@\w+))?$", RegexOptions.IgnoreCase);
            try
            {
                if (insert.Success)
                {
                    string[] columns = insert.Groups[1].Value.Split(','), values = insert.Groups[2].Value.Split(',');
                    Dictionary<string, object> row = Columns.ToDictionary(c => c, c => (object)null, StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < columns.Length; i++)
                        row[Column(columns[i])] = Value(values[i], parameters);
                    row["USRID"] = m_NextID++;
                    m_Users.Add(row);
                    reply.Done(done, DoneCount, 1);
                }
                else if (update.Success)
                {
                    List<Dictionary<string, object>> rows = Where(update.Groups[2].Value, update.Groups[3].Value, parameters);
                    foreach (string assignment in update.Groups[1].Value.Split(','))
                    {
                        string[] parts = assignment.Split('=');
                        string column = Column(parts[0].Trim());
                        object value = Value(parts[1].Trim(), parameters);
                        foreach (Dictionary<string, object> row in rows)
                            row[column] = value;
                    }
                    reply.Done(done, DoneCount, rows.Count);
                }
                else if (select.Success)
                {
                    string[] columns = select.Groups[1].Value.Split(',').Select(Column).ToArray();
                    List<Dictionary<string, object>> rows = select.Groups[2].Success ? Where(select.Groups[3].Value, select.Groups[4].Value, parameters) : m_Users;
                    reply.ColumnMetadata(columns);
                    foreach (Dictionary<string, object> row in rows)
                        reply.Row(columns.Select(c => row[c]));
                    reply.Done(done, DoneCount, rows.Count);
                }
                else
                    throw new InvalidOperationException("The stand-in does not run the statement '" + sql + "'.");
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is reported as error 50000 with severity 16. SQL Server gives each
                // failure its own number, such as 207 for an invalid column name.
                reply.Error(50000, ex.Message);
                reply.Done(done, DoneError, 0);
                return false;
            }
        }

        private static string Column(string name)
        {
            string column = Columns.FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
            if (column == null)
                throw new InvalidOperationException("Invalid column name '" + name + "'.");
            return column;
        }

        private static object Value(string expression, Dictionary<string, object> parameters)
        {
            if (string.Equals(expression, "GETDATE()", StringComparison.OrdinalIgnoreCase))
                return DateTime.Now;
            object value;
            if (!expression.StartsWith("@") || !parameters.TryGetValue(expression, out value))
                throw new InvalidOperationException("Must declare the scalar variable \"" + expression + "\".");
            return value;
        }

        private List<Dictionary<string, object>> Where(string column, string parameter, Dictionary<string, object> parameters)
        {
            object value = Value(parameter, parameters);
            column = Column(column);
            // object.Equals compares by type and exact value. Strings therefore match
            // case-sensitively, and a long USRID never equals an int parameter. SQL Server, under
            // the case-insensitive collation, would match both.
            return m_Users.Where(r => Equals(r[column], value)).ToList();
        }

        /// <summary>
        /// Writes the little-endian token stream of a reply.
        /// </summary>
        private class TokenWriter
        {
            private readonly MemoryStream m_Data = new MemoryStream();

            public byte[] ToArray() { return m_Data.ToArray(); }

            public TokenWriter Bytes(params byte[] bytes) { m_Data.Write(bytes, 0, bytes.Length); return this; }
            public TokenWriter UShort(int value) { return Bytes(BitConverter.GetBytes((ushort)value)); }
            public TokenWriter Int(int value) { return Bytes(BitConverter.GetBytes(value)); }
            public TokenWriter BVarChar(string text) { return Bytes((byte)text.Length).Bytes(Encoding.Unicode.GetBytes(text)); }
            public TokenWriter UsVarChar(string text) { return UShort(text.Length).Bytes(Encoding.Unicode.GetBytes(text)); }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                Bytes(0xE3).UShort(3 + 2 * (newValue.Length + oldValue.Length)).Bytes(type).BVarChar(newValue).BVarChar(oldValue);
            }

            public void Done(byte token, ushort status, long count)
            {
                Bytes(token).UShort(status).UShort(0).Bytes(BitConverter.GetBytes(count));
            }

            public void Error(int number, string message)
            {
                string server = "SqlServerStandIn";
                Bytes(0xAA).UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4)
                    .Int(number).Bytes(1, 16).UsVarChar(message).BVarChar(server).BVarChar("").Int(1);
            }

            /// <summary>
            /// USRID is a bigint, TIME_STAMP a datetime, the rest nvarchar(4000).
            /// </summary>
            public void ColumnMetadata(string[] columns)
            {
                Bytes(0x81).UShort(columns.Length);
                foreach (string column in columns)
                {
                    Int(0).UShort(column == "USRID" ? 0 : 1);
                    if (column == "USRID") Bytes(0x7F);
                    else if (column == "TIME_STAMP") Bytes(0x6F, 8);
                    else Bytes(0xE7).UShort(8000).Bytes(Collation);
                    BVarChar(column);
                }
            }

            public void Row(IEnumerable<object> values)
            {
                Bytes(0xD1);
                foreach (object value in values)
                {
                    if (value is long)
                        Bytes(BitConverter.GetBytes((long)value));
                    else if (value is DateTime)
                    {
                        DateTime time = (DateTime)value;
                        Bytes(8).Int((time.Date - new DateTime(1900, 1, 1)).Days).Int((int)(time.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
                    }
                    else if (value == null)
                        UShort(0xFFFF);
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(value.ToString());
                        UShort(text.Length).Bytes(text);
                    }
                }
            }
        }
    }
}
