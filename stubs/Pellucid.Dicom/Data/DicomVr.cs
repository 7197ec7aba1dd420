// Replacement for Pellucid.Dicom (ClearCanvas API shape): value representations.
using System.Collections.Generic;

namespace Pellucid.Dicom
{
    public enum DicomVrKind
    {
        Text,
        Binary,
        Bytes,
        Sequence
    }

    public sealed class DicomVr
    {
        private static readonly Dictionary<string, DicomVr> byName = new Dictionary<string, DicomVr>();

        public static readonly DicomVr AEvr = Add("AE", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr ASvr = Add("AS", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr ATvr = Add("AT", DicomVrKind.Binary, 4, false, '\0');
        public static readonly DicomVr CSvr = Add("CS", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr DAvr = Add("DA", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr DSvr = Add("DS", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr DTvr = Add("DT", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr FLvr = Add("FL", DicomVrKind.Binary, 4, false, '\0');
        public static readonly DicomVr FDvr = Add("FD", DicomVrKind.Binary, 8, false, '\0');
        public static readonly DicomVr ISvr = Add("IS", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr LOvr = Add("LO", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr LTvr = Add("LT", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr OBvr = Add("OB", DicomVrKind.Bytes, 1, true, '\0');
        public static readonly DicomVr ODvr = Add("OD", DicomVrKind.Bytes, 8, true, '\0');
        public static readonly DicomVr OFvr = Add("OF", DicomVrKind.Bytes, 4, true, '\0');
        public static readonly DicomVr OLvr = Add("OL", DicomVrKind.Bytes, 4, true, '\0');
        public static readonly DicomVr OWvr = Add("OW", DicomVrKind.Bytes, 2, true, '\0');
        public static readonly DicomVr PNvr = Add("PN", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr SHvr = Add("SH", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr SLvr = Add("SL", DicomVrKind.Binary, 4, false, '\0');
        public static readonly DicomVr SQvr = Add("SQ", DicomVrKind.Sequence, 0, true, '\0');
        public static readonly DicomVr SSvr = Add("SS", DicomVrKind.Binary, 2, false, '\0');
        public static readonly DicomVr STvr = Add("ST", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr TMvr = Add("TM", DicomVrKind.Text, 0, false, ' ');
        public static readonly DicomVr UCvr = Add("UC", DicomVrKind.Text, 0, true, ' ');
        public static readonly DicomVr UIvr = Add("UI", DicomVrKind.Text, 0, false, '\0');
        public static readonly DicomVr ULvr = Add("UL", DicomVrKind.Binary, 4, false, '\0');
        public static readonly DicomVr UNvr = Add("UN", DicomVrKind.Bytes, 1, true, '\0');
        public static readonly DicomVr URvr = Add("UR", DicomVrKind.Text, 0, true, ' ');
        public static readonly DicomVr USvr = Add("US", DicomVrKind.Binary, 2, false, '\0');
        public static readonly DicomVr UTvr = Add("UT", DicomVrKind.Text, 0, true, ' ');

        private DicomVr(string name, DicomVrKind kind, int unitSize, bool longLength, char padChar)
        {
            Name = name;
            Kind = kind;
            UnitSize = unitSize;
            LongLength = longLength;
            PadChar = padChar;
        }

        public string Name { get; }

        public DicomVrKind Kind { get; }

        /// <summary>Bytes per value of a binary VR (swapped as a unit in big endian).</summary>
        public int UnitSize { get; }

        /// <summary>True where explicit VR encoding uses two reserved bytes and a 32-bit length.</summary>
        public bool LongLength { get; }

        public char PadChar { get; }

        public static DicomVr GetVR(string name)
        {
            DicomVr vr;
            return byName.TryGetValue(name, out vr) ? vr : null;
        }

        public override string ToString()
        {
            return Name;
        }

        private static DicomVr Add(string name, DicomVrKind kind, int unitSize, bool longLength, char padChar)
        {
            var vr = new DicomVr(name, kind, unitSize, longLength, padChar);
            byName[name] = vr;
            return vr;
        }
    }
}
