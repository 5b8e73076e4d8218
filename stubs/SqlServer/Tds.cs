// Part of the SQL Server stand-in (see Program.cs): reading and writing TDS 7.4 messages and tokens.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>One client message: its packet type, the status of its first packet, and its payload.</summary>
sealed class TdsMessage
{
    public byte Type;
    public byte FirstStatus;
    public byte[] Data;
}

static class PacketType
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E,
        Login7 = 0x10, PreLogin = 0x12;
}

/// <summary>Reads whole messages from the client's packets and writes replies as packets.</summary>
sealed class TdsConnection
{
    readonly Stream stream;
    public int PacketSize = 4096;
    byte packetId;

    public TdsConnection(NetworkStream stream) { this.stream = stream; }

    public TdsMessage ReadMessage()
    {
        var data = new MemoryStream();
        var header = new byte[8];
        TdsMessage message = null;
        while (true)
        {
            if (!ReadExactly(header, 8)) return null;
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[length - 8];
            if (!ReadExactly(body, body.Length)) return null;
            message ??= new TdsMessage { Type = header[0], FirstStatus = header[1] };
            data.Write(body);
            if ((header[1] & 0x01) != 0) break;
        }
        message.Data = data.ToArray();
        return message;
    }

    bool ReadExactly(byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n <= 0) return false;
            read += n;
        }
        return true;
    }

    public void Send(byte type, byte[] payload)
    {
        int max = PacketSize - 8;
        int offset = 0;
        do
        {
            int n = Math.Min(max, payload.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = (byte)(offset + n >= payload.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            // The SPID field is always 51 here, whereas SQL Server writes the session's own SPID.
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), 51);
            packet[6] = ++packetId;
            Array.Copy(payload, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < payload.Length);
        stream.Flush();
    }
}

/// <summary>Little-endian reader over a message payload.</summary>
sealed class TdsReader
{
    readonly byte[] data;
    public int Position;

    public TdsReader(byte[] data, int position = 0) { this.data = data; Position = position; }

    public bool AtEnd => Position >= data.Length;
    public byte Byte() => data[Position++];
    public ushort UInt16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }
    public int Int32() { var v = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public uint UInt32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public long Int64() { var v = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public ulong UInt64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public byte[] Bytes(int n) { var v = data.AsSpan(Position, n).ToArray(); Position += n; return v; }
    public string Unicode(int chars) { var v = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return v; }
    public string BVarChar() => Unicode(Byte());
    public string UnicodeAt(int offset, int chars) => Encoding.Unicode.GetString(data, offset, chars * 2);
    public void Skip(int n) => Position += n;

    /// <summary>A partially length-prefixed value: null, or the concatenated chunks.</summary>
    public byte[] Plp()
    {
        ulong total = UInt64();
        if (total == ulong.MaxValue) return null;
        var result = new MemoryStream();
        while (true)
        {
            uint chunk = UInt32();
            if (chunk == 0) break;
            result.Write(data, Position, (int)chunk);
            Position += (int)chunk;
        }
        return result.ToArray();
    }
}

/// <summary>Builds a token stream.</summary>
sealed class TdsWriter
{
    readonly MemoryStream buffer = new MemoryStream();

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public int Length => (int)buffer.Length;
    public byte[] ToArray() => buffer.ToArray();
    public void Clear() => buffer.SetLength(0);

    public void Byte(byte v) => buffer.WriteByte(v);
    public void Bytes(byte[] v) => buffer.Write(v);
    public void UInt16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); buffer.Write(b); }
    public void Int32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); buffer.Write(b); }
    public void UInt32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); buffer.Write(b); }
    public void Int64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); buffer.Write(b); }
    public void UInt64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); buffer.Write(b); }
    public void Double(double v) => Int64(BitConverter.DoubleToInt64Bits(v));
    public void Unicode(string s) => buffer.Write(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { Byte((byte)s.Length); Unicode(s); }
    public void UsVarChar(string s) { UInt16(s.Length); Unicode(s); }

    /// <summary>Writes a token whose body is preceded by its USHORT length.</summary>
    public void LengthPrefixed(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        Byte(token);
        UInt16(inner.Length);
        Bytes(inner.ToArray());
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        Byte(token);
        UInt16(status);
        UInt16(curCmd);
        Int64(count);
    }

    public void Error(int number, byte state, byte severity, string message, string server, string proc = "")
    {
        LengthPrefixed(0xAA, w =>
        {
            w.Int32(number); w.Byte(state); w.Byte(severity);
            // The line number is always written as 1, whereas SQL Server reports the line of the
            // batch that raised the message.
            w.UsVarChar(message); w.BVarChar(server); w.BVarChar(proc); w.Int32(1);
        });
    }

    public void Info(int number, string message, string server)
    {
        LengthPrefixed(0xAB, w =>
        {
            w.Int32(number); w.Byte(1); w.Byte(0);
            w.UsVarChar(message); w.BVarChar(server); w.BVarChar(""); w.Int32(1);
        });
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        LengthPrefixed(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });
    }

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
    {
        LengthPrefixed(0xE3, w =>
        {
            w.Byte(type);
            w.Byte((byte)newValue.Length); w.Bytes(newValue);
            w.Byte((byte)oldValue.Length); w.Bytes(oldValue);
        });
    }
}

static class DoneStatus
{
    public const ushort Final = 0x00, More = 0x01, Error = 0x02, Count = 0x10, Attention = 0x20;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
}
