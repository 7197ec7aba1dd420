// Replacement for Pellucid.Dicom (ClearCanvas API shape): a data set (attribute collection), its sequences and items.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pellucid.Dicom
{
    public interface IDicomAttributeProvider
    {
        DicomAttribute this[uint tag] { get; set; }

        DicomAttribute this[DicomTag tag] { get; set; }

        bool TryGetAttribute(uint tag, out DicomAttribute attribute);
    }

    public class DicomAttributeCollection : IDicomAttributeProvider, IEnumerable<DicomAttribute>
    {
        private readonly SortedDictionary<uint, DicomAttribute> attributes = new SortedDictionary<uint, DicomAttribute>();

        /// <summary>The attribute of a tag; one with no value is added when the tag is not there yet.</summary>
        public DicomAttribute this[uint tag]
        {
            get { return this[DicomTag.GetTag(tag)]; }
            set { attributes[tag] = value; }
        }

        public DicomAttribute this[DicomTag tag]
        {
            get
            {
                DicomAttribute attribute;
                if (!attributes.TryGetValue(tag.TagValue, out attribute))
                {
                    attribute = tag.VR == DicomVr.SQvr ? new DicomAttributeSQ(tag) : new DicomAttribute(tag);
                    attributes[tag.TagValue] = attribute;
                }
                return attribute;
            }
            set { attributes[tag.TagValue] = value; }
        }

        public int Count
        {
            get { return attributes.Count; }
        }

        public bool Contains(uint tag)
        {
            return attributes.ContainsKey(tag);
        }

        public bool TryGetAttribute(uint tag, out DicomAttribute attribute)
        {
            return attributes.TryGetValue(tag, out attribute);
        }

        public bool RemoveAttribute(uint tag)
        {
            return attributes.Remove(tag);
        }

        public string DumpString
        {
            get
            {
                var text = new StringBuilder();
                Dump(text, string.Empty);
                return text.ToString();
            }
        }

        public IEnumerator<DicomAttribute> GetEnumerator()
        {
            return attributes.Values.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Dump(StringBuilder text, string indent)
        {
            foreach (DicomAttribute attribute in attributes.Values)
            {
                string name = System.Text.RegularExpressions.Regex.Replace(attribute.Tag.Name, "(?<=[a-z])(?=[A-Z])", " ");
                text.AppendFormat("{0}({1:X4},{2:X4}) {3} {4} [{5}]", indent, attribute.Tag.Group, attribute.Tag.Element, attribute.Tag.VR, name, attribute.Tag.VR.Kind == DicomVrKind.Sequence ? string.Empty : attribute.ToString()).AppendLine();
                var sequence = attribute as DicomAttributeSQ;
                if (sequence != null)
                {
                    foreach (DicomSequenceItem item in (DicomSequenceItem[])sequence.Values)
                    {
                        text.AppendLine(indent + "  > item");
                        item.Dump(text, indent + "    ");
                    }
                }
            }
        }
    }

    public class DicomSequenceItem : DicomAttributeCollection
    {
    }

    public class DicomAttributeSQ : DicomAttribute
    {
        private readonly List<DicomSequenceItem> items = new List<DicomSequenceItem>();

        public DicomAttributeSQ(DicomTag tag)
            : base(tag)
        {
        }

        public DicomAttributeSQ(uint tag)
            : base(DicomTag.GetTag(tag))
        {
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public DicomSequenceItem this[int index]
        {
            get { return items[index]; }
        }

        public override object Values
        {
            get { return items.ToArray(); }
        }

        public void AddSequenceItem(DicomSequenceItem item)
        {
            items.Add(item);
        }

        public override void SetEmptyValue()
        {
            items.Clear();
        }

        public override bool TryGetString(int i, out string value)
        {
            value = null;
            return false;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
