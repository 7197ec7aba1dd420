// Replacement for Pellucid.Dicom (ClearCanvas API shape): one attribute of a data set and its values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Pellucid.Dicom
{
    public class DicomAttribute
    {
        /// <summary>
        /// Every text value is encoded and decoded here as code page 28591 (ISO-8859-1), whatever
        /// the data set's Specific Character Set (0008,0005) holds; ClearCanvas instead chooses the
        /// text encoding from that attribute.
        /// </summary>
        internal static readonly Encoding TextEncoding = Encoding.GetEncoding(28591);

        private string[] texts = new string[0];
        private byte[] data = new byte[0];

        public DicomAttribute(DicomTag tag)
        {
            Tag = tag;
        }

        public DicomTag Tag { get; }

        /// <summary>Number of values (items, for a sequence).</summary>
        public virtual int Count
        {
            get
            {
                if (Tag.VR.Kind == DicomVrKind.Text)
                {
                    return texts.Length;
                }
                if (Tag.VR.Kind == DicomVrKind.Binary)
                {
                    return data.Length / Tag.VR.UnitSize;
                }
                return data.Length > 0 ? 1 : 0;
            }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        public virtual object Values
        {
            get { return Tag.VR.Kind == DicomVrKind.Text ? (object)texts : data; }
        }

        public virtual void SetEmptyValue()
        {
            texts = new string[0];
            data = new byte[0];
        }

        public void SetNullValue()
        {
            SetEmptyValue();
        }

        public virtual bool TryGetString(int i, out string value)
        {
            value = null;
            switch (Tag.VR.Kind)
            {
                case DicomVrKind.Text:
                    if (i < 0 || i >= texts.Length)
                    {
                        return false;
                    }
                    value = texts[i];
                    return true;
                case DicomVrKind.Binary:
                    if (i < 0 || i >= Count)
                    {
                        return false;
                    }
                    value = Convert.ToString(GetBinary(i), CultureInfo.InvariantCulture);
                    return true;
                case DicomVrKind.Bytes:
                    if (i != 0 || data.Length == 0)
                    {
                        return false;
                    }
                    value = TextEncoding.GetString(data).TrimEnd(' ', '\0');
                    return true;
            }
            return false;
        }

        public string GetString(int i, string defaultVal)
        {
            string value;
            return TryGetString(i, out value) ? value : defaultVal;
        }

        public virtual void SetString(int i, string value)
        {
            if (Tag.VR.Kind == DicomVrKind.Text)
            {
                var list = texts.ToList();
                while (list.Count <= i)
                {
                    list.Add(string.Empty);
                }
                list[i] = value ?? string.Empty;
                texts = list.ToArray();
            }
            else if (Tag.VR.Kind == DicomVrKind.Binary)
            {
                SetBinary(i, Double.Parse(value, CultureInfo.InvariantCulture));
            }
            else
            {
                data = TextEncoding.GetBytes(value ?? string.Empty);
            }
        }

        /// <summary>Sets the whole value; multiple values are separated by a backslash.</summary>
        public virtual void SetStringValue(string value)
        {
            SetEmptyValue();
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            if (Tag.VR.Kind == DicomVrKind.Bytes)
            {
                SetString(0, value);
                return;
            }
            string[] parts = value.Split('\\');
            for (int i = 0; i < parts.Length; i++)
            {
                SetString(i, parts[i]);
            }
        }

        public bool TryGetInt32(int i, out int value)
        {
            string text;
            double number;
            value = 0;
            if (!TryGetString(i, out text) || !Double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            value = (int)number;
            return true;
        }

        public int GetInt32(int i, int defaultVal)
        {
            int value;
            return TryGetInt32(i, out value) ? value : defaultVal;
        }

        public ushort GetUInt16(int i, ushort defaultVal)
        {
            int value;
            return TryGetInt32(i, out value) ? (ushort)value : defaultVal;
        }

        public uint GetUInt32(int i, uint defaultVal)
        {
            string text;
            uint value;
            return TryGetString(i, out text) && UInt32.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultVal;
        }

        public void SetInt32(int i, int value)
        {
            SetString(i, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetUInt16(int i, ushort value)
        {
            SetString(i, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetUInt32(int i, uint value)
        {
            SetString(i, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Reads a DA, TM or DT value (TM on a date of 1 January 0001).</summary>
        public bool TryGetDateTime(int i, out DateTime value)
        {
            value = DateTime.MinValue;
            string text;
            if (!TryGetString(i, out text) || text.Trim().Length == 0)
            {
                return false;
            }
            text = text.Trim();
            if (Tag.VR == DicomVr.TMvr)
            {
                return TryParseTime(text, DateTime.MinValue, out value);
            }
            string date = text.Length >= 8 ? text.Substring(0, 8) : text;
            if (!DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return false;
            }
            if (Tag.VR == DicomVr.DTvr && text.Length > 8)
            {
                string time = text.Substring(8);
                int zone = time.IndexOfAny(new[] { '+', '-' });
                return TryParseTime(zone >= 0 ? time.Substring(0, zone) : time, value, out value);
            }
            return true;
        }

        public DateTime GetDateTime(int i, DateTime defaultVal)
        {
            DateTime value;
            return TryGetDateTime(i, out value) ? value : defaultVal;
        }

        public void SetDateTime(int i, DateTime value)
        {
            string format = Tag.VR == DicomVr.TMvr ? "HHmmss" : Tag.VR == DicomVr.DTvr ? "yyyyMMddHHmmss" : "yyyyMMdd";
            SetString(i, value.ToString(format, CultureInfo.InvariantCulture));
        }

        /// <summary>The raw value bytes (little endian, not padded).</summary>
        public virtual byte[] GetRawData()
        {
            if (Tag.VR.Kind == DicomVrKind.Text)
            {
                return TextEncoding.GetBytes(string.Join("\\", texts));
            }
            return data;
        }

        /// <summary>Sets the value from raw bytes (little endian), as read from a stream.</summary>
        public virtual void SetRawData(byte[] raw)
        {
            if (Tag.VR.Kind == DicomVrKind.Text)
            {
                string text = TextEncoding.GetString(raw).TrimEnd(' ', '\0');
                texts = text.Length == 0 ? new string[0] : text.Split('\\').Select(v => Trim(v)).ToArray();
            }
            else
            {
                data = raw;
            }
        }

        public override string ToString()
        {
            if (Tag.VR.Kind == DicomVrKind.Bytes)
            {
                return GetString(0, string.Empty);
            }
            var values = new List<string>();
            for (int i = 0; i < Count; i++)
            {
                values.Add(GetString(i, string.Empty));
            }
            return string.Join("\\", values);
        }

        public static implicit operator string(DicomAttribute attribute)
        {
            return attribute == null ? null : attribute.ToString();
        }

        private string Trim(string value)
        {
            return Tag.VR == DicomVr.UTvr || Tag.VR == DicomVr.LTvr || Tag.VR == DicomVr.STvr ? value.TrimEnd(' ') : value.Trim(' ', '\0');
        }

        private static bool TryParseTime(string text, DateTime day, out DateTime value)
        {
            value = day;
            string[] formats = { "HHmmss.FFFFFF", "HHmmss", "HHmm", "HH", "HH:mm:ss.FFFFFF", "HH:mm:ss", "HH:mm" };
            DateTime time;
            if (!DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                return false;
            }
            value = day.Date + time.TimeOfDay;
            return true;
        }

        private double GetBinary(int i)
        {
            int offset = i * Tag.VR.UnitSize;
            switch (Tag.VR.Name)
            {
                case "US":
                    return BitConverter.ToUInt16(data, offset);
                case "SS":
                    return BitConverter.ToInt16(data, offset);
                case "SL":
                    return BitConverter.ToInt32(data, offset);
                case "FL":
                    return BitConverter.ToSingle(data, offset);
                case "FD":
                    return BitConverter.ToDouble(data, offset);
                case "AT":
                    return ((uint)BitConverter.ToUInt16(data, offset) << 16) | BitConverter.ToUInt16(data, offset + 2);
                default:
                    return BitConverter.ToUInt32(data, offset);
            }
        }

        private void SetBinary(int i, double value)
        {
            byte[] bytes;
            switch (Tag.VR.Name)
            {
                case "US":
                    bytes = BitConverter.GetBytes((ushort)value);
                    break;
                case "SS":
                    bytes = BitConverter.GetBytes((short)value);
                    break;
                case "SL":
                    bytes = BitConverter.GetBytes((int)value);
                    break;
                case "FL":
                    bytes = BitConverter.GetBytes((float)value);
                    break;
                case "FD":
                    bytes = BitConverter.GetBytes(value);
                    break;
                case "AT":
                    uint tag = (uint)value;
                    bytes = BitConverter.GetBytes((ushort)(tag >> 16)).Concat(BitConverter.GetBytes((ushort)tag)).ToArray();
                    break;
                default:
                    bytes = BitConverter.GetBytes((uint)value);
                    break;
            }
            int size = Tag.VR.UnitSize;
            if (data.Length < (i + 1) * size)
            {
                Array.Resize(ref data, (i + 1) * size);
            }
            Buffer.BlockCopy(bytes, 0, data, i * size, size);
        }
    }
}
