// Replacement for Pellucid.Dicom.Iod (ClearCanvas API shape): a list of sequence item wrappers kept in a sequence attribute.
using System;
using System.Collections.ObjectModel;

namespace Pellucid.Dicom.Iod
{
    public class SequenceItemList<T> : Collection<T>
    {
        private readonly DicomAttributeSQ sequence;
        private readonly Func<T, DicomSequenceItem> itemOf;

        public SequenceItemList(DicomAttributeSQ sequence, Func<T, DicomSequenceItem> itemOf)
        {
            this.sequence = sequence;
            this.itemOf = itemOf;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            sequence.AddSequenceItem(itemOf(item));
        }
    }
}
