// Replacement for fo-dicom 4 (namespace Dicom): the data set, its sequences, tags, UIDs and date ranges, held in
// the Pellucid.Dicom core's attribute collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Core = Pellucid.Dicom;

namespace Dicom
{
    public class DicomDataset
    {
        public DicomDataset()
            : this(new Core.DicomAttributeCollection())
        {
        }

        internal DicomDataset(Core.DicomAttributeCollection attributes)
        {
            Attributes = attributes;
        }

        internal Core.DicomAttributeCollection Attributes { get; }

        /// <summary>Sets the value of a tag, adding the tag when missing; null or "" leaves it empty (a return key).</summary>
        public DicomDataset AddOrUpdate(DicomTag tag, string value)
        {
            Attributes[tag.Value].SetStringValue(value);
            return this;
        }

        /// <summary>Adds a sequence holding the given items.</summary>
        public DicomDataset Add(DicomTag tag, params DicomDataset[] items)
        {
            var sequence = new Core.DicomAttributeSQ(tag.Value);
            foreach (DicomDataset item in items)
            {
                var sequenceItem = new Core.DicomSequenceItem();
                foreach (Core.DicomAttribute attribute in item.Attributes)
                {
                    sequenceItem[attribute.Tag] = attribute;
                }
                sequence.AddSequenceItem(sequenceItem);
            }
            // Replaces any element already stored under the tag, whereas fo-dicom's Add throws a
            // DicomDataException when the data set already holds that tag.
            Attributes[tag.Value] = sequence;
            return this;
        }

        /// <summary>The first value of a tag as string or DateTime (DA, TM, DT), or the default when it has none.</summary>
        public T GetSingleValueOrDefault<T>(DicomTag tag, T defaultValue)
        {
            Core.DicomAttribute attribute;
            if (!Attributes.TryGetAttribute(tag.Value, out attribute) || attribute.IsEmpty)
            {
                return defaultValue;
            }
            if (typeof(T) == typeof(DateTime))
            {
                DateTime value;
                return attribute.TryGetDateTime(0, out value) ? (T)(object)value : defaultValue;
            }
            string text;
            if (!attribute.TryGetString(0, out text))
            {
                return defaultValue;
            }
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>The items of a sequence; throws when the data set holds no such sequence.</summary>
        public DicomSequence GetSequence(DicomTag tag)
        {
            Core.DicomAttribute attribute;
            var sequence = Attributes.TryGetAttribute(tag.Value, out attribute) ? attribute as Core.DicomAttributeSQ : null;
            if (sequence == null)
            {
                // Throws KeyNotFoundException for a missing or non-sequence element, where
                // fo-dicom throws DicomDataException.
                throw new KeyNotFoundException("Sequence " + tag + " not found in the data set");
            }
            return new DicomSequence(sequence);
        }

        public override string ToString()
        {
            return Attributes.DumpString;
        }
    }

    public class DicomSequence : IEnumerable<DicomDataset>
    {
        private readonly Core.DicomAttributeSQ sequence;

        internal DicomSequence(Core.DicomAttributeSQ sequence)
        {
            this.sequence = sequence;
        }

        public IEnumerator<DicomDataset> GetEnumerator()
        {
            foreach (Core.DicomSequenceItem item in (Core.DicomSequenceItem[])sequence.Values)
            {
                yield return new DicomDataset(item);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class DicomTag
    {
        public static readonly DicomTag SpecificCharacterSet = new DicomTag(0x0008, 0x0005);
        public static readonly DicomTag StudyDate = new DicomTag(0x0008, 0x0020);
        public static readonly DicomTag StudyTime = new DicomTag(0x0008, 0x0030);
        public static readonly DicomTag AccessionNumber = new DicomTag(0x0008, 0x0050);
        public static readonly DicomTag QueryRetrieveLevel = new DicomTag(0x0008, 0x0052);
        public static readonly DicomTag Modality = new DicomTag(0x0008, 0x0060);
        public static readonly DicomTag ReferringPhysicianName = new DicomTag(0x0008, 0x0090);
        public static readonly DicomTag StudyDescription = new DicomTag(0x0008, 0x1030);
        public static readonly DicomTag PatientName = new DicomTag(0x0010, 0x0010);
        public static readonly DicomTag PatientID = new DicomTag(0x0010, 0x0020);
        public static readonly DicomTag PatientBirthDate = new DicomTag(0x0010, 0x0030);
        public static readonly DicomTag PatientSex = new DicomTag(0x0010, 0x0040);
        public static readonly DicomTag PatientWeight = new DicomTag(0x0010, 0x1030);
        public static readonly DicomTag StudyInstanceUID = new DicomTag(0x0020, 0x000D);
        public static readonly DicomTag StudyID = new DicomTag(0x0020, 0x0010);
        public static readonly DicomTag RequestedProcedureDescription = new DicomTag(0x0032, 0x1060);
        public static readonly DicomTag ScheduledStationAETitle = new DicomTag(0x0040, 0x0001);
        public static readonly DicomTag ScheduledProcedureStepStartDate = new DicomTag(0x0040, 0x0002);
        public static readonly DicomTag ScheduledProcedureStepStartTime = new DicomTag(0x0040, 0x0003);
        public static readonly DicomTag ScheduledPerformingPhysicianName = new DicomTag(0x0040, 0x0006);
        public static readonly DicomTag ScheduledProcedureStepDescription = new DicomTag(0x0040, 0x0007);
        public static readonly DicomTag ScheduledProcedureStepID = new DicomTag(0x0040, 0x0009);
        public static readonly DicomTag ScheduledProcedureStepSequence = new DicomTag(0x0040, 0x0100);
        public static readonly DicomTag RequestedProcedureID = new DicomTag(0x0040, 0x1001);

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        public ushort Group { get; }

        public ushort Element { get; }

        internal uint Value
        {
            get { return ((uint)Group << 16) | Element; }
        }

        public override string ToString()
        {
            return Core.DicomTag.GetTag(Value).ToString();
        }
    }

    public sealed class DicomUID
    {
        public static readonly DicomUID Verification = new DicomUID("1.2.840.10008.1.1", "Verification SOP Class");
        public static readonly DicomUID StudyRootQueryRetrieveInformationModelFind = new DicomUID("1.2.840.10008.5.1.4.1.2.2.1", "Study Root Query/Retrieve Information Model - FIND");
        public static readonly DicomUID ModalityWorklistInformationModelFind = new DicomUID("1.2.840.10008.5.1.4.31", "Modality Worklist Information Model - FIND");

        public DicomUID(string uid, string name)
        {
            UID = uid;
            Name = name;
        }

        public string UID { get; }

        public string Name { get; }

        public override string ToString()
        {
            return UID;
        }
    }

    /// <summary>A range of dates (and times) for range matching.</summary>
    public sealed class DicomDateRange
    {
        public DicomDateRange(DateTime minimum, DateTime maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public DateTime Minimum { get; }

        public DateTime Maximum { get; }
    }
}
