// Part of the SQL Server stand-in: TDS 7.4 packets and the tokens of the server's answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SqlServerStub
{
    public static class PacketType
    {
        public const byte SqlBatch = 0x01;
        public const byte Rpc = 0x03;
        public const byte TabularResult = 0x04;
        public const byte Attention = 0x06;
        public const byte Login7 = 0x10;
        public const byte PreLogin = 0x12;
    }

    public class TdsMessage
    {
        public byte Type;
        public byte Status;
        public byte[] Data;
        public bool ResetConnection => (Status & 0x08) != 0;
    }

    public class TdsStream
    {
        private readonly NetworkStream stream;
        public int PacketSize = 4096;

        public TdsStream(NetworkStream stream)
        {
            this.stream = stream;
        }

        public async Task<TdsMessage> ReadMessageAsync()
        {
            var data = new MemoryStream();
            var header = new byte[8];
            var message = new TdsMessage();
            while (true)
            {
                if (!await ReadExactAsync(header, 8))
                {
                    return null;
                }
                message.Type = header[0];
                message.Status |= header[1];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!await ReadExactAsync(body, body.Length))
                {
                    return null;
                }
                data.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    break;
                }
            }
            message.Data = data.ToArray();
            return message;
        }

        private async Task<bool> ReadExactAsync(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = await stream.ReadAsync(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        public async Task WriteMessageAsync(byte type, byte[] data)
        {
            int max = PacketSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(max, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                var packet = new byte[chunk + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                // Header bytes 4 and 5 stay zero, where SQL Server puts the session's process id.
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                await stream.WriteAsync(packet, 0, packet.Length);
                offset += chunk;
            }
            while (offset < data.Length);
            await stream.FlushAsync();
        }
    }

    /// <summary>
    /// Writes the tokens of a tabular result.
    /// </summary>
    public class TokenWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        /// <summary>
        /// Every string column and the login report this one collation, where SQL Server reports
        /// each column's own.
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter w;

        public TokenWriter()
        {
            w = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public byte[] ToArray() => buffer.ToArray();

        public void BVarChar(string s)
        {
            s ??= "";
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        private void UsVarChar(string s)
        {
            s ??= "";
            w.Write((ushort)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        private void Token(byte token, Action<BinaryWriter> body)
        {
            var inner = new MemoryStream();
            var iw = new BinaryWriter(inner, Encoding.Unicode);
            body(iw);
            w.Write(token);
            w.Write((ushort)inner.Length);
            w.Write(inner.ToArray());
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Token(0xE3, b =>
            {
                b.Write(type);
                b.Write((byte)newValue.Length);
                b.Write(Encoding.Unicode.GetBytes(newValue));
                b.Write((byte)oldValue.Length);
                b.Write(Encoding.Unicode.GetBytes(oldValue));
            });
        }

        public void CollationChange()
        {
            Token(0xE3, b =>
            {
                b.Write((byte)7);
                b.Write((byte)5);
                b.Write(Collation);
                b.Write((byte)0);
            });
        }

        public void LoginAck()
        {
            Token(0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                const string name = "Microsoft SQL Server";
                b.Write((byte)name.Length);
                b.Write(Encoding.Unicode.GetBytes(name));
                b.Write(new byte[] { 16, 0, 0x10, 0x00 });
            });
        }

        public void Error(int number, byte state, byte severity, string message, string procedure = "")
        {
            Token(0xAA, b =>
            {
                b.Write(number);
                b.Write(state);
                b.Write(severity);
                b.Write((ushort)message.Length);
                b.Write(Encoding.Unicode.GetBytes(message));
                const string server = "QUATAVIK-SQL";
                b.Write((byte)server.Length);
                b.Write(Encoding.Unicode.GetBytes(server));
                b.Write((byte)procedure.Length);
                b.Write(Encoding.Unicode.GetBytes(procedure));
                // The line number is written as 1 for every error, while SQL Server gives the line
                // of the failing statement.
                b.Write(1);
            });
        }

        public void Done(byte token, ushort status, long rowCount)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rowCount);
        }

        public void ReturnStatus(int value)
        {
            w.Write((byte)0x79);
            w.Write(value);
        }

        public void ColumnMetadata(IList<Column> columns)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Count);
            foreach (var column in columns)
            {
                w.Write(0u);
                w.Write((ushort)0x0009);
                TypeInfo(column.Type);
                BVarChar(column.Name);
            }
        }

        public void Row(IList<Column> columns, object[] values)
        {
            Whole(() =>
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < columns.Count; i++)
                {
                    Value(columns[i].Type, values[i]);
                }
            });
        }

        public void ReturnValue(ushort ordinal, string name, SqlType type, object value)
        {
            Whole(() =>
            {
                w.Write((byte)0xAC);
                w.Write(ordinal);
                BVarChar(name);
                w.Write((byte)0x01);
                w.Write(0u);
                w.Write((ushort)0x0009);
                TypeInfo(type);
                Value(type, value);
            });
        }

        // a token is written whole or not at all, so that an error token can follow
        private void Whole(Action write)
        {
            w.Flush();
            long mark = buffer.Length;
            try
            {
                write();
            }
            catch
            {
                w.Flush();
                buffer.SetLength(mark);
                buffer.Position = mark;
                throw;
            }
        }

        private void TypeInfo(SqlType type)
        {
            w.Write(type.Tds);
            switch (type.Tds)
            {
                case SqlType.IntN:
                case SqlType.BitN:
                case SqlType.FltN:
                case SqlType.DateTimeN:
                    w.Write(type.Length);
                    break;
                case SqlType.DecimalN:
                    w.Write((byte)17);
                    w.Write((byte)38);
                    w.Write(type.Scale);
                    break;
                case SqlType.NVarChar:
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                    break;
                case SqlType.VarBinary:
                    // Binary columns are always declared with a maximum length of 8000, not with
                    // the length of the column they come from.
                    w.Write((ushort)8000);
                    break;
            }
        }

        private void Value(SqlType type, object value)
        {
            if (value == null || value is DBNull)
            {
                if (type.Tds == SqlType.NVarChar)
                {
                    w.Write(ulong.MaxValue);
                }
                else if (type.Tds == SqlType.VarBinary)
                {
                    w.Write((ushort)0xFFFF);
                }
                else
                {
                    w.Write((byte)0);
                }
                return;
            }
            switch (type.Tds)
            {
                case SqlType.IntN:
                    long l = Values.ToLong(value);
                    w.Write(type.Length);
                    if (type.Length == 1) w.Write((byte)l);
                    else if (type.Length == 2) w.Write((short)l);
                    else if (type.Length == 4) w.Write((int)l);
                    else w.Write(l);
                    break;
                case SqlType.BitN:
                    w.Write((byte)1);
                    w.Write((byte)(Values.ToBool(value) ? 1 : 0));
                    break;
                case SqlType.FltN:
                    w.Write(type.Length);
                    if (type.Length == 4) w.Write((float)Values.ToDouble(value));
                    else w.Write(Values.ToDouble(value));
                    break;
                case SqlType.DecimalN:
                    decimal d = Math.Round(Values.ToDecimal(value), type.Scale);
                    w.Write((byte)17);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    var scaled = new System.Numerics.BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, type.Scale));
                    var bytes = new byte[16];
                    byte[] raw = scaled.ToByteArray();
                    Buffer.BlockCopy(raw, 0, bytes, 0, Math.Min(raw.Length, 16));
                    w.Write(bytes);
                    break;
                case SqlType.DateTimeN:
                    DateTime t = Values.ToDateTime(value);
                    var day = new DateTime(1900, 1, 1);
                    w.Write((byte)8);
                    w.Write((int)(t.Date - day).TotalDays);
                    w.Write((uint)Math.Round((t - t.Date).TotalMilliseconds * 300 / 1000));
                    break;
                case SqlType.NVarChar:
                    byte[] text = Encoding.Unicode.GetBytes(Values.ToText(value));
                    w.Write((ulong)text.Length);
                    if (text.Length > 0)
                    {
                        w.Write((uint)text.Length);
                        w.Write(text);
                    }
                    w.Write(0u);
                    break;
                case SqlType.VarBinary:
                    byte[] blob = value as byte[] ?? Encoding.Latin1.GetBytes(Values.ToText(value));
                    w.Write((ushort)blob.Length);
                    w.Write(blob);
                    break;
            }
        }
    }

    public class Column
    {
        public string Name;
        public SqlType Type;
    }
}
