/*
 * Maps TypeCode values to CLR types and back, and uses the code to write and read boxed primitive
 * values through BinaryWriter and BinaryReader. WriteValue picks the BinaryWriter overload from
 * the value's runtime type code and writes only the bare value, with no type marker, so ReadValue
 * must be given the same TypeCode, in the same order, to read it back. Both cover the same
 * fourteen codes and reject DateTime, DBNull, Object and Empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
namespace App.Core
{
    public static class TypeCodeExtensions
    {
        /// <summary>
        /// GetType is called on the value, so null throws; for any other value the code comes from
        /// its runtime type, not its declared type.
        /// </summary>
        public static TypeCode GetTypeCodeOf(this object v) => Type.GetTypeCode(v.GetType());
        public static TypeCode GetTypeCodeOfType(this Type t) => Type.GetTypeCode(t);
        /// <summary>
        /// Reverses GetTypeCodeOfType for the listed codes: Int32 maps to typeof(int), whose code
        /// is Int32 again. Empty gives null instead of a type, and DBNull is the one defined code
        /// that reaches the default case and throws.
        /// </summary>
        public static Type ToType(this TypeCode t)
        {
            switch (t)
            {
                case TypeCode.Boolean:
                    return typeof(Boolean);
                case TypeCode.Byte:
                    return typeof(Byte);
                case TypeCode.Char:
                    return typeof(Char);
                case TypeCode.DateTime:
                    return typeof(DateTime);
                case TypeCode.Decimal:
                    return typeof(Decimal);
                case TypeCode.Double:
                    return typeof(Double);
                case TypeCode.Empty:
                    return null;
                case TypeCode.Int16:
                    return typeof(Int16);
                case TypeCode.Int32:
                    return typeof(Int32);
                case TypeCode.Int64:
                    return typeof(Int64);
                case TypeCode.Object:
                    return typeof(Object);
                case TypeCode.SByte:
                    return typeof(SByte);
                case TypeCode.Single:
                    return typeof(Single);
                case TypeCode.String:
                    return typeof(String);
                case TypeCode.UInt16:
                    return typeof(UInt16);
                case TypeCode.UInt32:
                    return typeof(UInt32);
                case TypeCode.UInt64:
                    return typeof(UInt64);
                default:
                    throw new ArgumentException(Localization.Messages.GetLiteral41() + t.ToString());
            }
        }
        /// <summary>
        /// A null value throws before the switch; a DateTime or any non-primitive object reaches
        /// the default case and throws ArgumentException.
        /// </summary>
        public static void WriteValue(this BinaryWriter writer, object value)
        {
            switch (value.GetTypeCodeOf())
            {
                case TypeCode.Boolean:
                    writer.Write((Boolean)value);
                    break;
                case TypeCode.Byte:
                    writer.Write((Byte)value);
                    break;
                case TypeCode.Char:
                    writer.Write((Char)value);
                    break;
                case TypeCode.Decimal:
                    writer.Write((Decimal)value);
                    break;
                case TypeCode.Double:
                    writer.Write((Double)value);
                    break;
                case TypeCode.Int16:
                    writer.Write((Int16)value);
                    break;
                // An Int32 of 42 is written as four little-endian bytes, and ReadValue with
                // TypeCode.Int32 reads those four bytes back as a boxed int 42.
                case TypeCode.Int32:
                    writer.Write((Int32)value);
                    break;
                case TypeCode.Int64:
                    writer.Write((Int64)value);
                    break;
                case TypeCode.SByte:
                    writer.Write((SByte)value);
                    break;
                case TypeCode.Single:
                    writer.Write((Single)value);
                    break;
                // Strings are length-prefixed, so ReadString knows where each one ends; chars and
                // strings use the writer's encoding, and the reader must use the same one.
                case TypeCode.String:
                    writer.Write((String)value);
                    break;
                case TypeCode.UInt16:
                    writer.Write((UInt16)value);
                    break;
                case TypeCode.UInt32:
                    writer.Write((UInt32)value);
                    break;
                case TypeCode.UInt64:
                    writer.Write((UInt64)value);
                    break;
                default:
                    throw new ArgumentException(Localization.Messages.GetLiteral42() + value.GetType()?.ToString());
            }
        }
        /// <summary>
        /// Returns the value boxed as object. The stream must hold exactly the layout WriteValue
        /// produced for that code, or every later read drifts out of step, and a stream that ends
        /// early throws EndOfStreamException.
        /// </summary>
        public static object ReadValue(this BinaryReader reader, TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    return reader.ReadBoolean();
                case TypeCode.Byte:
                    return reader.ReadByte();
                case TypeCode.Char:
                    return reader.ReadChar();
                case TypeCode.Decimal:
                    return reader.ReadDecimal();
                case TypeCode.Double:
                    return reader.ReadDouble();
                case TypeCode.Int16:
                    return reader.ReadInt16();
                case TypeCode.Int32:
                    return reader.ReadInt32();
                case TypeCode.Int64:
                    return reader.ReadInt64();
                case TypeCode.SByte:
                    return reader.ReadSByte();
                case TypeCode.Single:
                    return reader.ReadSingle();
                case TypeCode.String:
                    return reader.ReadString();
                case TypeCode.UInt16:
                    return reader.ReadUInt16();
                case TypeCode.UInt32:
                    return reader.ReadUInt32();
                case TypeCode.UInt64:
                    return reader.ReadUInt64();
                default:
                    // This rejects the same codes WriteValue rejects, which keeps the two switches
                    // in step.
                    throw new ArgumentException(Localization.Messages.GetLiteral43() + typeCode.ToString());
            }
        }
    }
}
