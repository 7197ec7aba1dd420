// Replacement for Pellucid.Dicom (ClearCanvas API shape): encodes and decodes data sets in a transfer syntax
// (implicit/explicit VR, little/big endian; sequences of defined or undefined length).
using System;
using System.IO;
using System.Text;

namespace Pellucid.Dicom
{
    public static class DicomCodec
    {
        private const uint ItemTag = 0xFFFEE000;
        private const uint ItemDelimitationTag = 0xFFFEE00D;
        private const uint SequenceDelimitationTag = 0xFFFEE0DD;
        private const uint UndefinedLength = 0xFFFFFFFF;

        public static byte[] Encode(DicomAttributeCollection dataSet, TransferSyntax syntax)
        {
            using (var stream = new MemoryStream())
            {
                Write(stream, dataSet, syntax);
                return stream.ToArray();
            }
        }

        public static void Write(Stream stream, DicomAttributeCollection dataSet, TransferSyntax syntax)
        {
            var writer = new BinaryWriter(stream);
            foreach (DicomAttribute attribute in dataSet)
            {
                WriteAttribute(writer, attribute, syntax);
            }
            writer.Flush();
        }

        public static DicomAttributeCollection Decode(byte[] data, TransferSyntax syntax)
        {
            var dataSet = new DicomAttributeCollection();
            Read(data, 0, data.Length, dataSet, syntax);
            return dataSet;
        }

        /// <summary>Reads attributes from data[offset..end) into the collection; stops before a tag at or past
        /// stopAtTag, or after an item delimiter. Returns the offset reached.</summary>
        public static int Read(byte[] data, int offset, int end, DicomAttributeCollection into, TransferSyntax syntax, uint stopAtTag = UndefinedLength)
        {
            int position = offset;
            while (position + 8 <= end)
            {
                int start = position;
                uint tag = ReadTag(data, ref position, syntax.LittleEndian);
                if (tag >= stopAtTag && tag != ItemDelimitationTag)
                {
                    return start;
                }
                if (tag == ItemDelimitationTag || tag == SequenceDelimitationTag)
                {
                    position += 4;
                    return position;
                }
                DicomVr vr;
                uint length;
                DicomTag known = DicomTag.GetTag(tag);
                if (syntax.ExplicitVr)
                {
                    string vrName = Encoding.ASCII.GetString(data, position, 2);
                    position += 2;
                    vr = DicomVr.GetVR(vrName);
                    if (vr == null || vr.LongLength)
                    {
                        position += 2;
                        length = ReadUInt32(data, ref position, syntax.LittleEndian);
                    }
                    else
                    {
                        length = ReadUInt16(data, ref position, syntax.LittleEndian);
                    }
                    vr = vr ?? DicomVr.UNvr;
                }
                else
                {
                    vr = known.VR;
                    length = ReadUInt32(data, ref position, syntax.LittleEndian);
                }
                var attributeTag = known.VR == vr ? known : new DicomTag(tag, known.Name, vr);
                if (vr == DicomVr.SQvr || (length == UndefinedLength && vr == DicomVr.UNvr))
                {
                    var sequence = new DicomAttributeSQ(vr == DicomVr.SQvr ? attributeTag : new DicomTag(tag, known.Name, DicomVr.SQvr));
                    TransferSyntax itemSyntax = vr == DicomVr.SQvr ? syntax : TransferSyntax.ImplicitVrLittleEndian;
                    position = ReadItems(data, position, length == UndefinedLength ? end : position + (int)length, length == UndefinedLength, sequence, itemSyntax);
                    into[tag] = sequence;
                    continue;
                }
                if (length == UndefinedLength)
                {
                    // Encapsulated pixel data (undefined-length OB/OW) throws in this stub;
                    // ClearCanvas reads it as a fragment sequence.
                    throw new NotSupportedException("Undefined length value of " + attributeTag);
                }
                var value = new byte[length];
                Buffer.BlockCopy(data, position, value, 0, (int)length);
                position += (int)length;
                if (!syntax.LittleEndian)
                {
                    Swap(value, vr);
                }
                var attribute = new DicomAttribute(attributeTag);
                attribute.SetRawData(value);
                into[tag] = attribute;
            }
            return position;
        }

        private static int ReadItems(byte[] data, int position, int end, bool undefined, DicomAttributeSQ sequence, TransferSyntax syntax)
        {
            while (position + 8 <= end)
            {
                uint tag = ReadTag(data, ref position, syntax.LittleEndian);
                uint length = ReadUInt32(data, ref position, syntax.LittleEndian);
                if (tag == SequenceDelimitationTag)
                {
                    return position;
                }
                var item = new DicomSequenceItem();
                if (length == UndefinedLength)
                {
                    position = Read(data, position, end, item, syntax);
                }
                else
                {
                    Read(data, position, position + (int)length, item, syntax);
                    position += (int)length;
                }
                sequence.AddSequenceItem(item);
            }
            return position;
        }

        private static void WriteAttribute(BinaryWriter writer, DicomAttribute attribute, TransferSyntax syntax)
        {
            DicomVr vr = attribute.Tag.VR;
            WriteTag(writer, attribute.Tag.TagValue, syntax.LittleEndian);
            var sequence = attribute as DicomAttributeSQ;
            byte[] value = null;
            uint length = UndefinedLength;
            if (sequence == null)
            {
                value = Pad(attribute.GetRawData(), vr);
                if (!syntax.LittleEndian)
                {
                    Swap(value, vr);
                }
                length = (uint)value.Length;
            }
            if (syntax.ExplicitVr)
            {
                writer.Write(Encoding.ASCII.GetBytes(vr.Name));
                if (vr.LongLength)
                {
                    writer.Write((ushort)0);
                    WriteUInt32(writer, length, syntax.LittleEndian);
                }
                else
                {
                    WriteUInt16(writer, (ushort)length, syntax.LittleEndian);
                }
            }
            else
            {
                WriteUInt32(writer, length, syntax.LittleEndian);
            }
            if (sequence == null)
            {
                writer.Write(value);
                return;
            }
            foreach (DicomSequenceItem item in (DicomSequenceItem[])sequence.Values)
            {
                WriteTag(writer, ItemTag, syntax.LittleEndian);
                WriteUInt32(writer, UndefinedLength, syntax.LittleEndian);
                foreach (DicomAttribute child in item)
                {
                    WriteAttribute(writer, child, syntax);
                }
                WriteTag(writer, ItemDelimitationTag, syntax.LittleEndian);
                WriteUInt32(writer, 0, syntax.LittleEndian);
            }
            WriteTag(writer, SequenceDelimitationTag, syntax.LittleEndian);
            WriteUInt32(writer, 0, syntax.LittleEndian);
        }

        private static byte[] Pad(byte[] raw, DicomVr vr)
        {
            if (raw.Length % 2 == 0)
            {
                return (byte[])raw.Clone();
            }
            var padded = new byte[raw.Length + 1];
            Buffer.BlockCopy(raw, 0, padded, 0, raw.Length);
            padded[raw.Length] = (byte)vr.PadChar;
            return padded;
        }

        private static void Swap(byte[] value, DicomVr vr)
        {
            int size = vr.Kind == DicomVrKind.Text || vr == DicomVr.OBvr || vr == DicomVr.UNvr ? 1 : vr == DicomVr.ATvr ? 2 : vr.UnitSize;
            for (int i = 0; size > 1 && i + size <= value.Length; i += size)
            {
                Array.Reverse(value, i, size);
            }
        }

        private static uint ReadTag(byte[] data, ref int position, bool littleEndian)
        {
            uint group = ReadUInt16(data, ref position, littleEndian);
            uint element = ReadUInt16(data, ref position, littleEndian);
            return (group << 16) | element;
        }

        private static ushort ReadUInt16(byte[] data, ref int position, bool littleEndian)
        {
            int value = littleEndian ? data[position] | (data[position + 1] << 8) : (data[position] << 8) | data[position + 1];
            position += 2;
            return (ushort)value;
        }

        private static uint ReadUInt32(byte[] data, ref int position, bool littleEndian)
        {
            uint first = ReadUInt16(data, ref position, littleEndian);
            uint second = ReadUInt16(data, ref position, littleEndian);
            return littleEndian ? first | (second << 16) : (first << 16) | second;
        }

        private static void WriteTag(BinaryWriter writer, uint tag, bool littleEndian)
        {
            WriteUInt16(writer, (ushort)(tag >> 16), littleEndian);
            WriteUInt16(writer, (ushort)tag, littleEndian);
        }

        private static void WriteUInt16(BinaryWriter writer, ushort value, bool littleEndian)
        {
            writer.Write(littleEndian ? value : (ushort)((value >> 8) | (value << 8)));
        }

        private static void WriteUInt32(BinaryWriter writer, uint value, bool littleEndian)
        {
            if (littleEndian)
            {
                writer.Write(value);
                return;
            }
            WriteUInt16(writer, (ushort)(value >> 16), false);
            WriteUInt16(writer, (ushort)value, false);
        }
    }
}
