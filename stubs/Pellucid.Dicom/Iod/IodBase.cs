// Replacement for Pellucid.Dicom.Iod (ClearCanvas API shape): typed views over a data set (IODs, modules) and over
// sequence items, and the list of the items of a sequence.
using System;
using System.Globalization;

namespace Pellucid.Dicom.Iod
{
    public abstract class IodBase
    {
        protected IodBase()
            : this(new DicomAttributeCollection())
        {
        }

        protected IodBase(IDicomAttributeProvider dicomAttributeProvider)
        {
            DicomAttributeProvider = dicomAttributeProvider ?? new DicomAttributeCollection();
        }

        public IDicomAttributeProvider DicomAttributeProvider { get; }

        /// <summary>Adds the attribute with no value (a return key in a query).</summary>
        public void SetAttributeNull(uint tag)
        {
            DicomAttributeProvider[tag].SetEmptyValue();
        }

        /// <summary>A module view over the same data set.</summary>
        public T GetModuleIod<T>() where T : IodBase
        {
            return (T)Activator.CreateInstance(typeof(T), DicomAttributeProvider);
        }

        protected string GetText(uint tag)
        {
            return DicomAttributeProvider[tag].GetString(0, string.Empty);
        }

        protected void SetText(uint tag, string value)
        {
            DicomAttributeProvider[tag].SetStringValue(value);
        }

        protected DateTime? GetDate(uint tag)
        {
            DateTime value;
            return DicomAttributeProvider[tag].TryGetDateTime(0, out value) ? value : (DateTime?)null;
        }

        protected void SetDate(uint tag, DateTime? value)
        {
            if (value.HasValue)
            {
                DicomAttributeProvider[tag].SetDateTime(0, value.Value);
            }
            else
            {
                SetAttributeNull(tag);
            }
        }

        protected SequenceIodList<T> GetList<T>(uint tag) where T : SequenceIodBase, new()
        {
            return new SequenceIodList<T>(DicomAttributeProvider[tag] as DicomAttributeSQ);
        }

        protected static string Code(Enum value, string noneName)
        {
            string name = value.ToString();
            return name == noneName ? string.Empty : name.ToUpper(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A view over one item of a sequence.</summary>
    public abstract class SequenceIodBase : IodBase
    {
        protected SequenceIodBase()
            : this(new DicomSequenceItem())
        {
        }

        protected SequenceIodBase(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        public DicomSequenceItem DicomSequenceItem
        {
            get { return (DicomSequenceItem)DicomAttributeProvider; }
        }
    }

    /// <summary>
    /// This stub gives the list only Count, the indexer and Add, with no enumeration, insertion or
    /// removal, whereas the library's SequenceIodList&lt;T&gt; implements IList&lt;T&gt;.
    /// </summary>
    public class SequenceIodList<T> where T : SequenceIodBase, new()
    {
        private readonly DicomAttributeSQ sequence;

        public SequenceIodList(DicomAttributeSQ dicomAttributeSQ)
        {
            sequence = dicomAttributeSQ;
        }

        public int Count
        {
            get { return sequence.Count; }
        }

        public T this[int index]
        {
            get { return (T)Activator.CreateInstance(typeof(T), sequence[index]); }
        }

        public void Add(T item)
        {
            sequence.AddSequenceItem(item.DicomSequenceItem);
        }
    }

    public enum PatientsSex
    {
        None,
        M,
        F,
        O,
        Other = O
    }

    public enum PregnancyStatus
    {
        None,
        NotPregnant,
        PossiblyPregnant,
        DefinitelyPregnant,
        Unknown
    }

    public enum RequestedProcedurePriority
    {
        None,
        Stat,
        High,
        Routine,
        Medium,
        Low
    }
}
