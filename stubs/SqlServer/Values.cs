// Part of the SQL Server stand-in: the T-SQL types it sends, and conversions between SQLite values and them.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    public class SqlType
    {
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DecimalN = 0x6A, DateTimeN = 0x6F, NVarChar = 0xE7, VarBinary = 0xA5;

        public byte Tds;
        public byte Length;
        public byte Scale;

        public static readonly SqlType Int = new SqlType { Tds = IntN, Length = 4 };
        public static readonly SqlType SmallInt = new SqlType { Tds = IntN, Length = 2 };
        public static readonly SqlType TinyInt = new SqlType { Tds = IntN, Length = 1 };
        public static readonly SqlType BigInt = new SqlType { Tds = IntN, Length = 8 };
        public static readonly SqlType Bit = new SqlType { Tds = BitN, Length = 1 };
        public static readonly SqlType Float = new SqlType { Tds = FltN, Length = 8 };
        public static readonly SqlType Real = new SqlType { Tds = FltN, Length = 4 };
        /// <summary>
        /// Money and smallmoney answer as a decimal with scale 4 here, whereas SQL Server describes
        /// money and smallmoney columns with the MONEYN type.
        /// </summary>
        public static readonly SqlType Money = new SqlType { Tds = DecimalN, Scale = 4 };
        public static readonly SqlType DateTime = new SqlType { Tds = DateTimeN, Length = 8 };
        public static readonly SqlType Text = new SqlType { Tds = NVarChar };
        public static readonly SqlType Binary = new SqlType { Tds = VarBinary };

        /// <summary>
        /// The type that SQL Server sends for a declared T-SQL type name, null when the name is unknown.
        /// </summary>
        public static SqlType FromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            name = name.Trim().ToLowerInvariant();
            string bare = name.Split('(', ' ')[0].Trim();
            switch (bare)
            {
                case "int": case "integer": return Int;
                case "smallint": return SmallInt;
                case "tinyint": return TinyInt;
                case "bigint": return BigInt;
                case "bit": return Bit;
                case "float": return Float;
                case "real": return Real;
                case "money": case "smallmoney": return Money;
                case "decimal": case "numeric":
                    var m = Regex.Match(name, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
                    return new SqlType { Tds = DecimalN, Scale = (byte)(m.Success ? int.Parse(m.Groups[1].Value) : 0) };
                // Date, smalldatetime and datetime2 all answer as the 8-byte datetime here. SQL
                // Server describes date columns as DATEN, datetime2 columns as DATETIME2N and
                // smalldatetime columns as a 4-byte DATETIMN.
                case "datetime": case "date": case "smalldatetime": case "datetime2": return DateTime;
                // Every character type answers as nvarchar here. SQL Server sends char and varchar
                // columns as the non-Unicode BIGCHAR and BIGVARCHAR types.
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": return Text;
                case "binary": case "varbinary": case "image": case "rowversion": case "timestamp": return Binary;
            }
            return null;
        }

        /// <summary>
        /// The type of a column whose declaration is unknown, by the kind of its first value.
        /// </summary>
        public static SqlType FromValue(object value)
        {
            switch (value)
            {
                case long _: case int _: case short _: return Int;
                case double _: case float _: return Float;
                case decimal _: return Money;
                case byte[] _: return Binary;
                case bool _: return Bit;
                case System.DateTime _: return DateTime;
                case string s when Values.IsDateText(s): return DateTime;
            }
            return Text;
        }
    }

    public static class Values
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly Regex DateText = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

        public static bool IsDateText(string s) => DateText.IsMatch(s);

        public static string FormatDate(DateTime d) => d.ToString(DateFormat, CultureInfo.InvariantCulture);

        public static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)d;
                case decimal money: return (long)money;
                case bool b: return b ? 1 : 0;
                // Binary converts to its length in bytes here. SQL Server instead reads the bytes
                // as a big-endian integer.
                case byte[] bytes: return bytes.Length;
            }
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            if (s.Length == 0)
            {
                return 0;
            }
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long r))
            {
                return r;
            }
            // Text with a fraction, such as '1.5', is truncated to 1 here. SQL Server rejects it
            // with error 245.
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal m))
            {
                return (long)m;
            }
            throw new SqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type int.");
        }

        public static bool ToBool(object v)
        {
            if (v is bool flag)
            {
                return flag;
            }
            if (v is string s)
            {
                s = s.Trim();
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase) || s.Length == 0) return false;
            }
            return ToDouble(v) != 0;
        }

        public static double ToDouble(object v)
        {
            return v is double d ? d : (double)ToDecimal(v);
        }

        public static decimal ToDecimal(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (decimal)d;
                case decimal m: return m;
                case bool b: return b ? 1 : 0;
            }
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            if (s.Length == 0)
            {
                return 0;
            }
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal r))
            {
                return r;
            }
            throw new SqlError(8114, $"Error converting data type varchar '{s}' to numeric.");
        }

        /// <summary>
        /// T-SQL's conversion of a value to datetime: yyyyMMdd, ISO dates, or the empty string as 1900-01-01.
        /// </summary>
        public static DateTime ToDateTime(object v)
        {
            if (v is DateTime dt)
            {
                return dt;
            }
            if (v is long || v is double)
            {
                return new DateTime(1900, 1, 1).AddDays(ToDouble(v));
            }
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            if (s.Length == 0)
            {
                return new DateTime(1900, 1, 1);
            }
            string[] formats = { DateFormat, "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "yyyyMMdd HH:mm:ss" };
            if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime r))
            {
                return r;
            }
            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        }

        public static string ToText(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case double d: return d.ToString(CultureInfo.InvariantCulture);
                case byte[] b: return Encoding.Latin1.GetString(b);
                case DateTime t: return FormatDate(t);
                case bool b: return b ? "1" : "0";
            }
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value as SQLite stores it: dates as text in one sortable form, booleans as integers.
        /// </summary>
        public static object ToSqlite(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case DateTime t: return FormatDate(t);
                case bool b: return b ? 1L : 0L;
                case decimal m: return (double)m;
            }
            return v;
        }
    }

    /// <summary>
    /// An error that the client receives as an ERROR token (SqlException).
    /// </summary>
    public class SqlError : Exception
    {
        public int Number { get; }
        public byte Severity { get; }

        public SqlError(int number, string message, byte severity = 16) : base(message)
        {
            Number = number;
            Severity = severity;
        }
    }

    /// <summary>
    /// Reads the little-endian fields of a client message.
    /// </summary>
    public class TdsReader
    {
        private readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data, int position = 0)
        {
            this.data = data;
            Position = position;
        }

        public bool AtEnd => Position >= data.Length;
        public byte Byte() => data[Position++];
        public ushort UShort() { ushort v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
        public uint UInt() { uint v = BitConverter.ToUInt32(data, Position); Position += 4; return v; }
        public int Int() { int v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
        public ulong ULong() { ulong v = BitConverter.ToUInt64(data, Position); Position += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(data, Position, b, 0, n); Position += n; return b; }
        public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public string BVarChar() => Unicode(Byte());

        private byte[] Plp()
        {
            ulong total = ULong();
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var result = new MemoryStream();
            while (true)
            {
                uint chunk = UInt();
                if (chunk == 0)
                {
                    break;
                }
                result.Write(Bytes((int)chunk));
            }
            return result.ToArray();
        }

        /// <summary>
        /// A parameter's TYPE_INFO and value, as the CLR value and the type to answer it with.
        /// </summary>
        public (object value, SqlType type) TypedValue()
        {
            byte tds = Byte();
            switch (tds)
            {
                case 0x26:
                {
                    int max = Byte();
                    int len = Byte();
                    var type = max == 1 ? SqlType.TinyInt : max == 2 ? SqlType.SmallInt : max == 8 ? SqlType.BigInt : SqlType.Int;
                    if (len == 0) return (null, type);
                    long v = len == 1 ? Byte() : len == 2 ? (short)UShort() : len == 4 ? Int() : (long)ULong();
                    return (v, type);
                }
                case 0x68:
                {
                    Byte();
                    int len = Byte();
                    return (len == 0 ? null : (object)(Byte() != 0), SqlType.Bit);
                }
                case 0x6D:
                {
                    int max = Byte();
                    int len = Byte();
                    if (len == 0) return (null, max == 4 ? SqlType.Real : SqlType.Float);
                    return len == 4 ? ((double)BitConverter.ToSingle(Bytes(4), 0), SqlType.Real) : (BitConverter.ToDouble(Bytes(8), 0), SqlType.Float);
                }
                case 0x6E:
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return (null, SqlType.Money);
                    long raw = len == 4 ? Int() : ((long)UInt() << 32) | UInt();
                    return (raw / 10000m, SqlType.Money);
                }
                case 0x6A:
                case 0x6C:
                {
                    Byte();
                    Byte();
                    byte scale = Byte();
                    int len = Byte();
                    var type = new SqlType { Tds = SqlType.DecimalN, Scale = scale };
                    if (len == 0) return (null, type);
                    bool positive = Byte() == 1;
                    var magnitude = new System.Numerics.BigInteger(Bytes(len - 1).Concat0());
                    decimal d = (decimal)magnitude / (decimal)Math.Pow(10, scale);
                    return (positive ? d : -d, type);
                }
                case 0x6F:
                {
                    Byte();
                    int len = Byte();
                    if (len == 0) return (null, SqlType.DateTime);
                    if (len == 4)
                    {
                        int days4 = UShort();
                        int minutes = UShort();
                        return (new DateTime(1900, 1, 1).AddDays(days4).AddMinutes(minutes), SqlType.DateTime);
                    }
                    int days = Int();
                    uint ticks = UInt();
                    return (new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(ticks * 10.0 / 3), SqlType.DateTime);
                }
                case 0x28:
                {
                    int len = Byte();
                    if (len == 0) return (null, SqlType.DateTime);
                    byte[] b = Bytes(3);
                    return (new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16)), SqlType.DateTime);
                }
                case 0x2A:
                {
                    byte scale = Byte();
                    int len = Byte();
                    if (len == 0) return (null, SqlType.DateTime);
                    byte[] time = Bytes(len - 3);
                    long units = 0;
                    for (int i = time.Length - 1; i >= 0; i--) units = (units << 8) | time[i];
                    byte[] b = Bytes(3);
                    var date = new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16));
                    return (date.AddTicks(units * (long)Math.Pow(10, 7 - scale)), SqlType.DateTime);
                }
                case 0xA7:
                case 0xAF:
                case 0xE7:
                case 0xEF:
                {
                    ushort max = UShort();
                    Bytes(5);
                    bool unicode = tds == 0xE7 || tds == 0xEF;
                    byte[] raw;
                    if (max == 0xFFFF)
                    {
                        raw = Plp();
                    }
                    else
                    {
                        ushort len = UShort();
                        raw = len == 0xFFFF ? null : Bytes(len);
                    }
                    if (raw == null) return (null, SqlType.Text);
                    return (unicode ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw), SqlType.Text);
                }
                case 0xA5:
                case 0xAD:
                {
                    ushort max = UShort();
                    byte[] raw;
                    if (max == 0xFFFF)
                    {
                        raw = Plp();
                    }
                    else
                    {
                        ushort len = UShort();
                        raw = len == 0xFFFF ? null : Bytes(len);
                    }
                    return (raw, SqlType.Binary);
                }
            }
            throw new SqlError(8009, $"The stand-in does not read parameters of TDS type 0x{tds:X2}.");
        }
    }

    internal static class ByteArrayExtensions
    {
        // Appends a zero byte so that BigInteger reads the magnitude as unsigned
        public static byte[] Concat0(this byte[] bytes)
        {
            var result = new byte[bytes.Length + 1];
            Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            return result;
        }
    }
}
