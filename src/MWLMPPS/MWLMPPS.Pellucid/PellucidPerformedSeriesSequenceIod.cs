using System;

using System.Text;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Iod.Sequences;
using Pellucid.Dicom.Iod.Macros;
using Pellucid.Dicom.Definitions;

namespace MWLMPPS.Pellucid
{
    /// <summary>
    /// Adds the Archive Requested attribute to the base performed-series sequence item.
    /// </summary>
    public class PellucidPerformedSeriesSequenceIod:PerformedSeriesSequenceIod
    {
        public PellucidPerformedSeriesSequenceIod()
        {
        }


        /// <summary>
        /// Wraps an existing sequence item so reads and writes go to that item.
        /// </summary>
        public PellucidPerformedSeriesSequenceIod(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        /// <summary>
        /// Gets or sets the value of ArchiveRequested in the underlying collection. Type 3.
        /// </summary>
        /// <value>An indication that the outputs from this series are desired to be stored on an Archive System.
        /// Enumerated values:
        /// Y=Yes | N=No
        /// </value>
        public string ArchiveRequested
        {
            get { return base.DicomAttributeProvider[DicomTags.ArchiveRequested].GetString(0, String.Empty); }
            // A null value throws NullReferenceException from ToString before anything is written.
            set { base.DicomAttributeProvider[DicomTags.ArchiveRequested].SetString(0, value.ToString()); }
        }
    }

}
