// Part of the SQL Server stand-in (see Program.cs): T-SQL types on the wire and their PostgreSQL peers.
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Translates column and parameter types between the client's TDS wire format and PostgreSQL.
/// ColumnInfo.FromPostgres picks a wire type from a PostgreSQL type name, and WriteTypeInfo and
/// WriteValue then write that column's metadata and each row value. RpcParameter.Read decodes an
/// incoming RPC parameter into an NpgsqlDbType and a .NET value.
/// </summary>
enum WireType { TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, DateTime, Date, NVarChar, NVarCharMax, VarBinary }

/// <summary>A result column as it goes into COLMETADATA (and, in browse mode, TABNAME and COLINFO).</summary>
sealed class ColumnInfo
{
    public string Name;
    public WireType Type;
    public int MaxBytes;            // nvarchar and varbinary
    public bool Nullable = true;
    public bool IsKey;
    public string BaseSchema, BaseTable, BaseColumn;

    /// <summary>Maps a PostgreSQL type (its internal name and, for varchar, the declared length) to T-SQL's.</summary>
    public static ColumnInfo FromPostgres(string name, string pgType, int? size)
    {
        var c = new ColumnInfo { Name = name };
        switch (pgType)
        {
            case "int2": c.Type = WireType.SmallInt; break;
            case "int4": case "oid": case "regclass": case "regproc": c.Type = WireType.Int; break;
            case "int8": c.Type = WireType.BigInt; break;
            case "bool": c.Type = WireType.Bit; break;
            case "float4": c.Type = WireType.Real; break;
            // numeric goes out as float, an 8-byte double, so digits beyond double precision are
            // lost; SQL Server sends numeric columns as decimal/numeric with their precision and
            // scale.
            case "float8": case "numeric": c.Type = WireType.Float; break;
            // Both timestamp kinds become datetime, which carries no offset, whereas SQL Server
            // has datetimeoffset for values with an offset.
            case "timestamp": case "timestamptz": c.Type = WireType.DateTime; break;
            case "date": c.Type = WireType.Date; break;
            case "bytea": c.Type = WireType.VarBinary; c.MaxBytes = 8000; break;
            case "varchar": case "bpchar":
                if (size.HasValue && size.Value > 0 && size.Value <= 4000) { c.Type = WireType.NVarChar; c.MaxBytes = size.Value * 2; }
                else c.Type = WireType.NVarCharMax;
                break;
            case "name": c.Type = WireType.NVarChar; c.MaxBytes = 256; break;
            // Any other PostgreSQL type, uuid for instance, is sent as nvarchar(max) text, where
            // SQL Server would send its own type, such as uniqueidentifier.
            default: c.Type = WireType.NVarCharMax; break;
        }
        return c;
    }

    public void WriteTypeInfo(TdsWriter w)
    {
        switch (Type)
        {
            case WireType.TinyInt: w.Byte(0x26); w.Byte(1); break;
            case WireType.SmallInt: w.Byte(0x26); w.Byte(2); break;
            case WireType.Int: w.Byte(0x26); w.Byte(4); break;
            case WireType.BigInt: w.Byte(0x26); w.Byte(8); break;
            case WireType.Bit: w.Byte(0x68); w.Byte(1); break;
            case WireType.Real: w.Byte(0x6D); w.Byte(4); break;
            case WireType.Float: w.Byte(0x6D); w.Byte(8); break;
            case WireType.DateTime: w.Byte(0x6F); w.Byte(8); break;
            case WireType.Date: w.Byte(0x28); break;
            case WireType.NVarChar: w.Byte(0xE7); w.UInt16(MaxBytes); w.Bytes(TdsWriter.Collation); break;
            case WireType.NVarCharMax: w.Byte(0xE7); w.UInt16(0xFFFF); w.Bytes(TdsWriter.Collation); break;
            case WireType.VarBinary: w.Byte(0xA5); w.UInt16(MaxBytes); break;
        }
    }

    public void WriteValue(TdsWriter w, object value)
    {
        bool isNull = value == null || value is DBNull;
        switch (Type)
        {
            case WireType.TinyInt: case WireType.SmallInt: case WireType.Int: case WireType.BigInt:
                if (isNull) { w.Byte(0); break; }
                long l = Convert.ToInt64(value);
                if (Type == WireType.TinyInt) { w.Byte(1); w.Byte((byte)l); }
                else if (Type == WireType.SmallInt) { w.Byte(2); w.UInt16((ushort)(short)l); }
                else if (Type == WireType.Int) { w.Byte(4); w.Int32((int)l); }
                else { w.Byte(8); w.Int64(l); }
                break;
            case WireType.Bit:
                if (isNull) { w.Byte(0); break; }
                w.Byte(1); w.Byte((byte)(Convert.ToBoolean(value) ? 1 : 0));
                break;
            case WireType.Real:
                if (isNull) { w.Byte(0); break; }
                w.Byte(4); w.Int32(BitConverter.SingleToInt32Bits(Convert.ToSingle(value)));
                break;
            case WireType.Float:
                if (isNull) { w.Byte(0); break; }
                w.Byte(8); w.Double(Convert.ToDouble(value));
                break;
            case WireType.DateTime:
                if (isNull) { w.Byte(0); break; }
                var (days, ticks) = ToSqlDateTime((DateTime)value);
                w.Byte(8); w.Int32(days); w.UInt32(ticks);
                break;
            case WireType.Date:
                if (isNull) { w.Byte(0); break; }
                int d = value is DateOnly date ? date.DayNumber : (int)(((DateTime)value).Date - DateTime.MinValue).TotalDays;
                w.Byte(3); w.Byte((byte)d); w.Byte((byte)(d >> 8)); w.Byte((byte)(d >> 16));
                break;
            case WireType.NVarChar:
                if (isNull) { w.UInt16(0xFFFF); break; }
                var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                if (bytes.Length > MaxBytes) Array.Resize(ref bytes, MaxBytes);
                w.UInt16(bytes.Length); w.Bytes(bytes);
                break;
            case WireType.NVarCharMax:
                if (isNull) { w.UInt64(ulong.MaxValue); break; }
                var text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                w.UInt64((ulong)text.Length);
                if (text.Length > 0) { w.UInt32((uint)text.Length); w.Bytes(text); }
                w.UInt32(0);
                break;
            case WireType.VarBinary:
                if (isNull) { w.UInt16(0xFFFF); break; }
                var bin = (byte[])value;
                w.UInt16(bin.Length); w.Bytes(bin);
                break;
        }
    }

    static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

    /// <summary>datetime on the wire: days since 1900-01-01 and 1/300 seconds since midnight.</summary>
    public static (int, uint) ToSqlDateTime(DateTime value)
    {
        int days = (int)(value.Date - SqlEpoch).TotalDays;
        uint ticks = (uint)Math.Round((value - value.Date).Ticks / (TimeSpan.TicksPerSecond / 300.0));
        if (ticks >= 300u * 86400) { days++; ticks = 0; }
        return (days, ticks);
    }

    public static DateTime FromSqlDateTime(int days, uint ticks) =>
        SqlEpoch.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0)));
}

/// <summary>An RPC parameter with its value and the PostgreSQL type it is sent as.</summary>
sealed class RpcParameter
{
    public string Name;
    public bool IsOutput;
    public object Value;            // DBNull.Value for NULL
    public NpgsqlDbType PgType;
    public string SqlTypeName;      // for error messages and sp_executesql declarations

    /// <summary>Reads TYPE_INFO and the value that follows it.</summary>
    public static RpcParameter Read(TdsReader r)
    {
        var p = new RpcParameter { Name = r.BVarChar() };
        byte status = r.Byte();
        p.IsOutput = (status & 0x01) != 0;
        byte type = r.Byte();
        switch (type)
        {
            case 0x30: p.Set(NpgsqlDbType.Smallint, (short)r.Byte(), "tinyint"); break;
            case 0x34: p.Set(NpgsqlDbType.Smallint, (short)r.UInt16(), "smallint"); break;
            case 0x38: p.Set(NpgsqlDbType.Integer, r.Int32(), "int"); break;
            case 0x7F: p.Set(NpgsqlDbType.Bigint, r.Int64(), "bigint"); break;
            case 0x32: p.Set(NpgsqlDbType.Boolean, r.Byte() != 0, "bit"); break;
            case 0x3E: p.Set(NpgsqlDbType.Double, BitConverter.Int64BitsToDouble(r.Int64()), "float"); break;
            case 0x3B: p.Set(NpgsqlDbType.Real, BitConverter.Int32BitsToSingle(r.Int32()), "real"); break;
            case 0x3D: { int d = r.Int32(); uint t = r.UInt32(); p.Set(NpgsqlDbType.Timestamp, ColumnInfo.FromSqlDateTime(d, t), "datetime"); break; }
            case 0x26:
            {
                r.Byte();
                int len = r.Byte();
                var (pg, name) = len switch
                {
                    1 => (NpgsqlDbType.Smallint, "tinyint"), 2 => (NpgsqlDbType.Smallint, "smallint"),
                    8 => (NpgsqlDbType.Bigint, "bigint"), _ => (NpgsqlDbType.Integer, "int")
                };
                object v = len switch
                {
                    0 => DBNull.Value, 1 => (short)r.Byte(), 2 => (short)r.UInt16(), 4 => r.Int32(), _ => r.Int64()
                };
                p.Set(pg, v, name);
                break;
            }
            case 0x68:
            {
                r.Byte();
                int len = r.Byte();
                p.Set(NpgsqlDbType.Boolean, len == 0 ? DBNull.Value : r.Byte() != 0, "bit");
                break;
            }
            case 0x6D:
            {
                int max = r.Byte();
                int len = r.Byte();
                object v = len == 0 ? DBNull.Value : len == 4 ? BitConverter.Int32BitsToSingle(r.Int32()) : BitConverter.Int64BitsToDouble(r.Int64());
                p.Set(max == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double, v, max == 4 ? "real" : "float");
                break;
            }
            case 0x6F:
            {
                r.Byte();
                int len = r.Byte();
                object v = DBNull.Value;
                if (len == 8) { int d = r.Int32(); uint t = r.UInt32(); v = ColumnInfo.FromSqlDateTime(d, t); }
                else if (len == 4) { int d = r.UInt16(); int m = r.UInt16(); v = new DateTime(1900, 1, 1).AddDays(d).AddMinutes(m); }
                p.Set(NpgsqlDbType.Timestamp, v, "datetime");
                break;
            }
            case 0x28:
            {
                int len = r.Byte();
                object v = DBNull.Value;
                if (len == 3) { int d = r.Byte() | (r.Byte() << 8) | (r.Byte() << 16); v = DateTime.MinValue.AddDays(d); }
                p.Set(NpgsqlDbType.Date, v, "date");
                break;
            }
            case 0x2A:
            {
                int scale = r.Byte();
                int len = r.Byte();
                object v = DBNull.Value;
                if (len > 0)
                {
                    int timeLen = len - 3;
                    ulong time = 0;
                    for (int i = 0; i < timeLen; i++) time |= (ulong)r.Byte() << (8 * i);
                    int d = r.Byte() | (r.Byte() << 8) | (r.Byte() << 16);
                    long ticks = (long)time;
                    for (int i = scale; i < 7; i++) ticks *= 10;
                    v = DateTime.MinValue.AddDays(d).AddTicks(ticks);
                }
                p.Set(NpgsqlDbType.Timestamp, v, "datetime2");
                break;
            }
            case 0x6A: case 0x6C:
            {
                r.Byte(); r.Byte(); int scale = r.Byte();
                int len = r.Byte();
                object v = DBNull.Value;
                if (len > 0)
                {
                    bool positive = r.Byte() == 1;
                    var mantissa = new System.Numerics.BigInteger(r.Bytes(len - 1), isUnsigned: true);
                    decimal m = (decimal)mantissa;
                    for (int i = 0; i < scale; i++) m /= 10;
                    v = positive ? m : -m;
                }
                p.Set(NpgsqlDbType.Numeric, v, "decimal");
                break;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
            {
                int max = r.UInt16();
                // The five collation bytes are skipped, and varchar/char data is decoded as
                // Latin-1 whatever the collation says; SQL Server decodes it with the code page of
                // the collation that was sent.
                r.Skip(5);
                bool unicode = type == 0xE7 || type == 0xEF;
                byte[] bytes;
                if (max == 0xFFFF) bytes = r.Plp();
                else { int len = r.UInt16(); bytes = len == 0xFFFF ? null : r.Bytes(len); }
                object v = bytes == null ? DBNull.Value : (unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes));
                // untyped, so that PostgreSQL infers the type from where the value is used, as T-SQL converts implicitly
                p.Set(NpgsqlDbType.Unknown, v, unicode ? "nvarchar" : "varchar");
                break;
            }
            case 0xA5: case 0xAD:
            {
                int max = r.UInt16();
                byte[] bytes;
                if (max == 0xFFFF) bytes = r.Plp();
                else { int len = r.UInt16(); bytes = len == 0xFFFF ? null : r.Bytes(len); }
                p.Set(NpgsqlDbType.Bytea, (object)bytes ?? DBNull.Value, "varbinary");
                break;
            }
            case 0x24:
            {
                r.Byte();
                int len = r.Byte();
                p.Set(NpgsqlDbType.Uuid, len == 0 ? DBNull.Value : new Guid(r.Bytes(16)), "uniqueidentifier");
                break;
            }
            default:
                // Parameter types that SQL Server accepts in RPC calls but this switch does not
                // handle, such as money, time, datetimeoffset or xml, end here with error 8016
                // instead.
                throw new TdsException(8016, $"The incoming RPC parameter type 0x{type:X2} is not supported by this server.");
        }
        return p;
    }

    void Set(NpgsqlDbType type, object value, string sqlName) { PgType = type; Value = value; SqlTypeName = sqlName; }

    public object ValueOrNull => Value is DBNull ? null : Value;
}

/// <summary>An error that goes to the client as an ERROR token with SQL Server's number.</summary>
sealed class TdsException : Exception
{
    public readonly int Number;
    public readonly byte Severity;
    public TdsException(int number, string message, byte severity = 16) : base(message) { Number = number; Severity = severity; }
}
