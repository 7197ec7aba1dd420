// Replacement for Pellucid.Dicom.Iod.Macros (ClearCanvas API shape): the code sequence macro.
namespace Pellucid.Dicom.Iod.Macros
{
    public class CodeSequenceMacro : SequenceIodBase
    {
        public CodeSequenceMacro()
        {
        }

        public CodeSequenceMacro(DicomSequenceItem dicomSequenceItem)
            : base(dicomSequenceItem)
        {
        }

        public string CodeValue
        {
            get { return GetText(DicomTags.CodeValue); }
            set { SetText(DicomTags.CodeValue, value); }
        }

        public string CodingSchemeDesignator
        {
            get { return GetText(DicomTags.CodingSchemeDesignator); }
            set { SetText(DicomTags.CodingSchemeDesignator, value); }
        }

        public string CodingSchemeVersion
        {
            get { return GetText(DicomTags.CodingSchemeVersion); }
            set { SetText(DicomTags.CodingSchemeVersion, value); }
        }

        public string CodeMeaning
        {
            get { return GetText(DicomTags.CodeMeaning); }
            set { SetText(DicomTags.CodeMeaning, value); }
        }

        public string ContextGroupExtensionFlag
        {
            get { return GetText(0x0008010B); }
            set { SetText(0x0008010B, value); }
        }

        public string ContextGroupExtensionCreatorUid
        {
            get { return GetText(0x0008010D); }
            set { SetText(0x0008010D, value); }
        }
    }
}
