// Replacement for Pellucid.Dicom (ClearCanvas API shape): a tag with its VR, looked up in the dictionary.
using System;

namespace Pellucid.Dicom
{
    public class DicomTag
    {
        public DicomTag(uint tag, string name, DicomVr vr)
        {
            TagValue = tag;
            Name = name;
            VR = vr;
        }

        public DicomTag(ushort group, ushort element)
        {
            DicomTag known = GetTag(((uint)group << 16) | element);
            TagValue = known.TagValue;
            Name = known.Name;
            VR = known.VR;
        }

        public uint TagValue { get; }

        public ushort Group
        {
            get { return (ushort)(TagValue >> 16); }
        }

        public ushort Element
        {
            get { return (ushort)(TagValue & 0xFFFF); }
        }

        public string Name { get; }

        public DicomVr VR { get; }

        /// <summary>The dictionary entry of a tag; an unknown tag gets VR UN (UL for group lengths).</summary>
        public static DicomTag GetTag(uint tag)
        {
            DicomTag known = DicomTagDictionary.Find(tag);
            if (known != null)
            {
                return known;
            }
            return new DicomTag(tag, "Unknown", (tag & 0xFFFF) == 0 ? DicomVr.ULvr : DicomVr.UNvr);
        }

        public override string ToString()
        {
            return String.Format("({0:X4},{1:X4}) {2}", Group, Element, Name);
        }

        public override bool Equals(object obj)
        {
            var other = obj as DicomTag;
            return other != null && other.TagValue == TagValue;
        }

        public override int GetHashCode()
        {
            return (int)TagValue;
        }
    }
}
