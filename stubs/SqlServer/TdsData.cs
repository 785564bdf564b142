// Part of the SQL Server stand-in: TDS tokens, types and values, written and read.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServer
{
    class TdsParameter
    {
        public string Name;
        public bool Output;
        public bool Default;
        public Type Type;
        public object Value;
    }

    class TdsWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        readonly MemoryStream data = new MemoryStream();
        readonly BinaryWriter writer;

        public TdsWriter()
        {
            writer = new BinaryWriter(data);
        }

        public byte[] ToArray()
        {
            return data.ToArray();
        }

        public void Byte(int value) { writer.Write((byte)value); }
        public void Bytes(params byte[] values) { writer.Write(values); }
        public void UShort(int value) { writer.Write((ushort)value); }
        public void BVarChar(string value) { Byte(value.Length); writer.Write(Encoding.Unicode.GetBytes(value)); }
        public void USVarChar(string value) { UShort(value.Length); writer.Write(Encoding.Unicode.GetBytes(value)); }

        // A token with a 2-byte length of its body.
        public void Token(byte token, Action<TdsWriter> body)
        {
            var content = new TdsWriter();
            body(content);
            var bytes = content.ToArray();
            Byte(token);
            UShort(bytes.Length);
            Bytes(bytes);
        }

        public void Done(byte token, int status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            writer.Write(count);
        }

        public void Error(int number, string message)
        {
            // Severity is always 16, the procedure name empty and the line number 1, whatever
            // failed; SQL Server reports the error's own class, procedure and line.
            Token(0xAA, token =>
            {
                token.writer.Write(number);
                token.Bytes(1, 16);
                token.USVarChar(message);
                token.BVarChar("SqlServer");
                token.BVarChar("");
                token.writer.Write(1);
            });
        }

        public void ReturnValue(int ordinal, TdsParameter parameter, object value)
        {
            var type = value == null || value is DBNull ? parameter.Type : value.GetType();
            byte scale = value is decimal ? (byte)(decimal.GetBits((decimal)value)[3] >> 16) : (byte)0;
            Byte(0xAC);
            UShort(ordinal);
            BVarChar(parameter.Name);
            Bytes(0x01, 0, 0, 0, 0, 0, 0);
            TypeInfo(type, scale);
            Value(type, scale, value);
        }

        // Strings, and any type without one of its own, travel as nvarchar(max); byte arrays as varbinary(max).
        public void TypeInfo(Type type, byte scale)
        {
            switch (System.Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: Bytes(0x68, 1); break;
                case TypeCode.Byte: Bytes(0x26, 1); break;
                case TypeCode.SByte: case TypeCode.Int16: Bytes(0x26, 2); break;
                case TypeCode.UInt16: case TypeCode.Int32: Bytes(0x26, 4); break;
                case TypeCode.UInt32: case TypeCode.Int64: Bytes(0x26, 8); break;
                case TypeCode.Single: Bytes(0x6D, 4); break;
                case TypeCode.Double: Bytes(0x6D, 8); break;
                case TypeCode.UInt64: case TypeCode.Decimal: Bytes(0x6A, 17, 38, scale); break;
                case TypeCode.DateTime: Bytes(0x6F, 8); break;
                default:
                    if (type == typeof(byte[]))
                        Bytes(0xA5, 0xFF, 0xFF);
                    else if (type == typeof(Guid))
                        Bytes(0x24, 16);
                    else
                    {
                        // SQL Server would describe a varchar(200) column with its own type and
                        // length, not as nvarchar(max) with this fixed collation.
                        Bytes(0xE7, 0xFF, 0xFF);
                        Bytes(Collation);
                    }
                    break;
            }
        }

        public void Value(Type type, byte scale, object value)
        {
            bool isNull = value == null || value is DBNull;
            var code = System.Type.GetTypeCode(type);
            if (type == typeof(byte[]) || (code == TypeCode.Object && type != typeof(Guid)) || code == TypeCode.String || code == TypeCode.Char)
            {
                if (isNull)
                    writer.Write(ulong.MaxValue);
                else
                    Plp(value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                return;
            }
            if (isNull)
            {
                Byte(0);
                return;
            }
            switch (code)
            {
                case TypeCode.Boolean:
                    Bytes(1, (byte)(Convert.ToBoolean(value) ? 1 : 0));
                    break;
                case TypeCode.Single:
                    Byte(4);
                    writer.Write(Convert.ToSingle(value));
                    break;
                case TypeCode.Double:
                    Byte(8);
                    writer.Write(Convert.ToDouble(value));
                    break;
                case TypeCode.UInt64:
                case TypeCode.Decimal:
                    var number = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(value)), 38, scale);
                    Bytes(17, (byte)(number.IsPositive ? 1 : 0));
                    foreach (var part in number.Data)
                        writer.Write(part);
                    break;
                case TypeCode.DateTime:
                    // Days since 1900-01-01, then three-hundredths of a second since midnight.
                    var time = Convert.ToDateTime(value);
                    long ticks = (long)Math.Round(time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    int days = (int)(time.Date - BaseDate).TotalDays;
                    if (ticks >= 300L * 86400)
                    {
                        days++;
                        ticks = 0;
                    }
                    Byte(8);
                    writer.Write(days);
                    writer.Write((uint)ticks);
                    break;
                case TypeCode.Object:
                    Byte(16);
                    Bytes(((Guid)value).ToByteArray());
                    break;
                default:
                    // Integers, of the size that TypeInfo gave them.
                    int size = code == TypeCode.Byte ? 1 : code == TypeCode.SByte || code == TypeCode.Int16 ? 2
                        : code == TypeCode.UInt16 || code == TypeCode.Int32 ? 4 : 8;
                    Byte(size);
                    writer.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, size);
                    break;
            }
        }

        // A long value: its total length, one chunk, and a zero terminator.
        void Plp(byte[] bytes)
        {
            writer.Write((ulong)bytes.Length);
            if (bytes.Length > 0)
            {
                writer.Write(bytes.Length);
                Bytes(bytes);
            }
            writer.Write(0);
        }
    }

    class TdsReader
    {
        readonly byte[] data;
        int position;

        public TdsReader(byte[] data, int position)
        {
            this.data = data;
            this.position = position;
        }

        public bool End { get { return position >= data.Length; } }

        public int Byte() { return data[position++]; }

        public int UShort()
        {
            position += 2;
            return BitConverter.ToUInt16(data, position - 2);
        }

        public byte[] Take(long count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(data, position, bytes, 0, bytes.Length);
            position += bytes.Length;
            return bytes;
        }

        public string Chars(int count)
        {
            return Encoding.Unicode.GetString(Take(count * 2));
        }

        // An RPC parameter: name, status (0x01 output, 0x02 default: SqlClient's mark for a null Value), TYPE_INFO and value.
        public TdsParameter Parameter()
        {
            var parameter = new TdsParameter { Name = Chars(Byte()) };
            int status = Byte();
            parameter.Output = (status & 0x01) != 0;
            parameter.Default = (status & 0x02) != 0;
            parameter.Value = Value(out parameter.Type);
            return parameter;
        }

        object Value(out Type type)
        {
            int tdsType = Byte();
            byte[] bytes;
            switch (tdsType)
            {
                case 0x26:
                    int size = Byte();
                    type = size == 1 ? typeof(byte) : size == 2 ? typeof(short) : size == 4 ? typeof(int) : typeof(long);
                    bytes = Take(Byte());
                    if (bytes.Length == 0)
                        return null;
                    return Convert.ChangeType(bytes.Length == 1 ? bytes[0] : bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0)
                        : bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0) : BitConverter.ToInt64(bytes, 0), type);
                case 0x68:
                    Byte();
                    type = typeof(bool);
                    bytes = Take(Byte());
                    return bytes.Length == 0 ? null : (object)(bytes[0] != 0);
                case 0x6D:
                    Byte();
                    bytes = Take(Byte());
                    type = bytes.Length == 4 ? typeof(float) : typeof(double);
                    return bytes.Length == 0 ? null : bytes.Length == 4 ? BitConverter.ToSingle(bytes, 0) : (object)BitConverter.ToDouble(bytes, 0);
                case 0x6A:
                case 0x6C:
                    Byte();
                    byte precision = (byte)Byte(), scale = (byte)Byte();
                    type = typeof(decimal);
                    bytes = Take(Byte());
                    if (bytes.Length == 0)
                        return null;
                    var magnitude = new int[4];
                    Buffer.BlockCopy(bytes, 1, magnitude, 0, bytes.Length - 1);
                    return new SqlDecimal(precision, scale, bytes[0] == 1, magnitude).Value;
                case 0x6F:
                    Byte();
                    type = typeof(DateTime);
                    bytes = Take(Byte());
                    if (bytes.Length == 0)
                        return null;
                    if (bytes.Length == 4)
                        return TdsWriter.BaseDate.AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2));
                    return TdsWriter.BaseDate.AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0));
                case 0x24:
                    Byte();
                    type = typeof(Guid);
                    bytes = Take(Byte());
                    return bytes.Length == 0 ? null : (object)new Guid(bytes);
                case 0xE7:
                case 0xEF:
                    type = typeof(string);
                    bytes = LongValue(UShort(), true);
                    return bytes == null ? null : Encoding.Unicode.GetString(bytes);
                case 0xA5:
                case 0xAD:
                    type = typeof(byte[]);
                    return LongValue(UShort(), false);
                // TDS types not listed above, such as date, time, datetime2, datetimeoffset or
                // money, end in NotSupportedException, which the session sends back as an error;
                // SQL Server accepts them.
                default:
                    throw new NotSupportedException("TDS type 0x" + tdsType.ToString("X2") + " is not supported");
            }
        }

        // A value of a type with a 2-byte maximum size: PLP chunks when that size is 0xFFFF, else a 2-byte length.
        byte[] LongValue(int maximumSize, bool hasCollation)
        {
            if (hasCollation)
                Take(5);
            if (maximumSize != 0xFFFF)
            {
                int length = UShort();
                return length == 0xFFFF ? null : Take(length);
            }
            position += 8;
            if (BitConverter.ToUInt64(data, position - 8) == ulong.MaxValue)
                return null;
            var chunks = new List<byte>();
            for (uint chunk; (chunk = BitConverter.ToUInt32(data, position)) != 0; )
            {
                position += 4;
                chunks.AddRange(Take(chunk));
            }
            position += 4;
            return chunks.ToArray();
        }
    }
}
