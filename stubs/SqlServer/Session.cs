// Part of the SQL Server stand-in: one client connection: login, SQL batches, RPC calls and transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public class Parameter
    {
        public string Name;
        public object Value;
        public SqlType Type;
        public bool Output;
    }

    public class Session
    {
        private readonly Server server;
        private readonly TdsStream tds;
        private SqliteConnection connection;
        private int tranCount;

        public Session(Server server, TcpClient client)
        {
            this.server = server;
            tds = new TdsStream(client.GetStream());
        }

        public SqliteConnection Connection => connection;
        public Server Server => server;

        public async Task RunAsync()
        {
            try
            {
                while (true)
                {
                    var message = await tds.ReadMessageAsync();
                    if (message == null)
                    {
                        return;
                    }
                    if (message.ResetConnection)
                    {
                        ResetConnection();
                    }
                    switch (message.Type)
                    {
                        case PacketType.PreLogin:
                            await tds.WriteMessageAsync(PacketType.TabularResult, PreLoginResponse());
                            break;
                        case PacketType.Login7:
                            if (!await LoginAsync(message.Data))
                            {
                                return;
                            }
                            break;
                        case PacketType.SqlBatch:
                            await tds.WriteMessageAsync(PacketType.TabularResult, Batch(message.Data));
                            break;
                        case PacketType.Rpc:
                            await tds.WriteMessageAsync(PacketType.TabularResult, Rpc(message.Data));
                            break;
                        // Each request is answered in full before the next message is read, so an
                        // attention cancels nothing here and only the acknowledgement is sent.
                        case PacketType.Attention:
                            var attention = new TokenWriter();
                            attention.Done(0xFD, TokenWriter.DoneAttention, 0);
                            await tds.WriteMessageAsync(PacketType.TabularResult, attention.ToArray());
                            break;
                        // Any other request type, such as bulk load or a transaction manager
                        // request, ends the session here, whereas SQL Server serves them.
                        default:
                            Console.Error.WriteLine($"Packet type 0x{message.Type:X2} is not served; closing.");
                            return;
                    }
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            finally
            {
                connection?.Dispose();
            }
        }

        /// <summary>
        /// The answer declines encryption, so no TLS handshake follows and the login arrives in the
        /// clear, whereas SQL Server can encrypt the login or the whole session.
        /// </summary>
        private static byte[] PreLoginResponse()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            var options = new (byte token, byte[] data)[]
            {
                (0, new byte[] { 16, 0, 0x10, 0x00, 0, 0 }),
                (1, new byte[] { 2 }),
                (2, new byte[] { 0 }),
                (3, new byte[0]),
                (4, new byte[] { 0 })
            };
            var header = new List<byte>();
            var data = new List<byte>();
            int offset = options.Length * 5 + 1;
            foreach (var (token, bytes) in options)
            {
                header.Add(token);
                header.Add((byte)((offset + data.Count) >> 8));
                header.Add((byte)(offset + data.Count));
                header.Add((byte)(bytes.Length >> 8));
                header.Add((byte)bytes.Length);
                data.AddRange(bytes);
            }
            header.Add(0xFF);
            header.AddRange(data);
            return header.ToArray();
        }

        private async Task<bool> LoginAsync(byte[] data)
        {
            var reader = new TdsReader(data);
            string Field(int at)
            {
                reader.Position = at;
                ushort offset = reader.UShort();
                ushort length = reader.UShort();
                reader.Position = offset;
                return reader.Unicode(length);
            }
            reader.Position = 4;
            string user = Field(40);
            reader.Position = 44;
            ushort passwordOffset = reader.UShort();
            ushort passwordLength = reader.UShort();
            var password = new StringBuilder();
            for (int i = 0; i < passwordLength * 2; i += 2)
            {
                byte lo = Unscramble(data[passwordOffset + i]);
                byte hi = Unscramble(data[passwordOffset + i + 1]);
                password.Append((char)(lo | (hi << 8)));
            }
            string database = Field(68);

            var answer = new TokenWriter();
            // Only the user name and password are checked against one login; other Login7 fields,
            // such as the requested TDS version, packet size and integrated security, are never
            // read.
            if (user != server.User || password.ToString() != server.Password)
            {
                answer.Error(18456, 1, 14, $"Login failed for user '{user}'.");
                answer.Done(0xFD, TokenWriter.DoneError, 0);
                await tds.WriteMessageAsync(PacketType.TabularResult, answer.ToArray());
                return false;
            }
            string file = server.DatabaseFile(database);
            if (file == null)
            {
                answer.Error(4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
                answer.Done(0xFD, TokenWriter.DoneError, 0);
                await tds.WriteMessageAsync(PacketType.TabularResult, answer.ToArray());
                return false;
            }
            connection = Server.Open(file);
            answer.EnvChange(1, database, "master");
            answer.CollationChange();
            // The packet size is announced as 4096 whatever the client asked for, while SQL Server
            // grants the size requested in the login.
            answer.EnvChange(4, "4096", "4096");
            answer.LoginAck();
            answer.Done(0xFD, 0, 0);
            await tds.WriteMessageAsync(PacketType.TabularResult, answer.ToArray());
            return true;
        }

        private static byte Unscramble(byte b)
        {
            b ^= 0xA5;
            return (byte)((b >> 4) | ((b & 0x0F) << 4));
        }

        private void ResetConnection()
        {
            if (tranCount > 0)
            {
                Execute("ROLLBACK");
                tranCount = 0;
            }
        }

        private static int SkipHeaders(byte[] data)
        {
            return data.Length >= 4 ? (int)BitConverter.ToUInt32(data, 0) : 0;
        }

        private byte[] Batch(byte[] data)
        {
            int start = SkipHeaders(data);
            string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
            var answer = new TokenWriter();
            try
            {
                Run(sql, new List<Parameter>(), answer, 0xFD);
                answer.Done(0xFD, 0, 0);
            }
            catch (SqlError error)
            {
                answer.Error(error.Number, 1, error.Severity, error.Message);
                answer.Done(0xFD, TokenWriter.DoneError, 0);
            }
            catch (Exception ex) when (!(ex is System.IO.IOException))
            {
                answer.Error(50000, 1, 16, ex.Message);
                answer.Done(0xFD, TokenWriter.DoneError, 0);
            }
            return answer.ToArray();
        }

        private byte[] Rpc(byte[] data)
        {
            var reader = new TdsReader(data, SkipHeaders(data));
            var answer = new TokenWriter();
            string procedure;
            ushort nameLength = reader.UShort();
            // Of the numbered system procedures only sp_executesql is named; any other procedure
            // id goes on as sp_unknown.
            procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "sp_unknown") : reader.Unicode(nameLength);
            reader.UShort();
            var parameters = new List<Parameter>();
            try
            {
                while (!reader.AtEnd)
                {
                    string name = reader.BVarChar();
                    byte status = reader.Byte();
                    var (value, type) = reader.TypedValue();
                    parameters.Add(new Parameter { Name = name, Value = value, Type = type, Output = (status & 0x01) != 0 });
                }
                procedure = procedure.Split('.').Last().Trim('[', ']');
                if (procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // The parameter definition list is skipped, so the types it declares play no
                    // part, while SQL Server checks the passed values against it.
                    Run((string)parameters[0].Value, parameters.Skip(2).ToList(), answer, 0xFF);
                }
                else
                {
                    Procedures.Run(this, procedure, parameters, answer);
                }
                // The return status is 0 for every procedure, whatever the procedure itself would
                // return in SQL Server.
                answer.ReturnStatus(0);
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i].Output)
                    {
                        answer.ReturnValue((ushort)i, parameters[i].Name, parameters[i].Type, parameters[i].Value);
                    }
                }
                answer.Done(0xFE, 0, 0);
            }
            catch (SqlError error)
            {
                answer.Error(error.Number, 1, error.Severity, error.Message, procedure);
                answer.Done(0xFE, TokenWriter.DoneError, 0);
            }
            catch (Exception ex) when (!(ex is System.IO.IOException))
            {
                answer.Error(50000, 1, 16, ex.Message, procedure);
                answer.Done(0xFE, TokenWriter.DoneError, 0);
            }
            return answer.ToArray();
        }

        /// <summary>
        /// Runs a T-SQL batch, writing each statement's result.
        /// </summary>
        public void Run(string sql, List<Parameter> parameters, TokenWriter answer, byte doneToken)
        {
            foreach (var statement in Translator.Translate(sql))
            {
                switch (statement.Kind)
                {
                    case StatementKind.Begin:
                        if (tranCount++ == 0)
                        {
                            // BEGIN IMMEDIATE takes SQLite's write lock at once and shuts out
                            // other writers until commit, while SQL Server takes locks only as
                            // rows are touched.
                            Execute("BEGIN IMMEDIATE");
                        }
                        break;
                    case StatementKind.Commit:
                        if (tranCount == 0)
                        {
                            throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                        }
                        if (--tranCount == 0)
                        {
                            Execute("COMMIT");
                        }
                        break;
                    case StatementKind.Rollback:
                        if (tranCount == 0)
                        {
                            throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                        }
                        ResetConnection();
                        break;
                    case StatementKind.RollbackIfActive:
                        ResetConnection();
                        break;
                    case StatementKind.Query:
                        Query(statement, parameters, answer, doneToken);
                        break;
                    case StatementKind.NonQuery:
                        using (var command = Command(statement.Sql, parameters))
                        {
                            int count = Guard(() => command.ExecuteNonQuery());
                            answer.Done(doneToken, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneCount), count);
                        }
                        break;
                }
            }
        }

        private void Query(Statement statement, List<Parameter> parameters, TokenWriter answer, byte doneToken)
        {
            using var command = Command(statement.Sql, parameters);
            var rows = new List<object[]>();
            var columns = new List<Column>();
            Guard(() =>
            {
                using var reader = command.ExecuteReader();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string declared = reader.GetDataTypeName(i);
                    bool byValue = declared == "INTEGER" || declared == "REAL" || declared == "TEXT" || declared == "BLOB";
                    columns.Add(new Column
                    {
                        Name = reader.GetName(i),
                        Type = (i < statement.Types.Count ? statement.Types[i] : null) ?? (byValue ? null : SqlType.FromName(declared))
                    });
                }
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                return 0;
            });
            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i].Type == null)
                {
                    var sample = rows.Select(r => r[i]).FirstOrDefault(v => v != null && !(v is DBNull));
                    columns[i].Type = SqlType.FromValue(sample);
                }
            }
            answer.ColumnMetadata(columns);
            foreach (var row in rows)
            {
                answer.Row(columns, row);
            }
            answer.Done(doneToken, (ushort)(TokenWriter.DoneMore | TokenWriter.DoneCount), rows.Count);
        }

        public SqliteCommand Command(string sql, IEnumerable<Parameter> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters)
            {
                if (!string.IsNullOrEmpty(parameter.Name) && sql.Contains(parameter.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // integers go as text, which SQLite turns back into numbers against numeric columns and
                    // which then equals the text of a CASE that mixes numeric and text columns, as in T-SQL
                    object value = parameter.Value is long number ? number.ToString(System.Globalization.CultureInfo.InvariantCulture) : Values.ToSqlite(parameter.Value);
                    command.Parameters.AddWithValue(parameter.Name.ToLowerInvariant(), value);
                    if (parameter.Value is long)
                    {
                        // compared with text, the integer wins, as in T-SQL
                        command.CommandText = command.CommandText.Replace(parameter.Name.ToLowerInvariant() + " COLLATE TSQL ", parameter.Name.ToLowerInvariant() + " COLLATE TSQLINT ");
                    }
                }
            }
            return command;
        }

        public void Execute(string sql)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            Guard(() => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs SQLite work, turning its errors into SQL Server errors.
        /// </summary>
        public static T Guard<T>(Func<T> work)
        {
            try
            {
                return work();
            }
            catch (SqliteException ex)
            {
                // SQLite code 19 covers every constraint failure, so NOT NULL, foreign key and
                // check violations also come back as 2627, where SQL Server reports 515 or 547;
                // the message stays SQLite's text.
                int number = ex.SqliteErrorCode == 19 ? 2627 : ex.Message.Contains("no such table") ? 208 : ex.Message.Contains("no such column") ? 207 : 50000;
                throw new SqlError(number, ex.Message);
            }
            catch (SqlError)
            {
                throw;
            }
            catch (Exception ex) when (ex.InnerException is SqlError inner)
            {
                throw inner;
            }
        }
    }
}
