/*
 * Holds one print job's settings for a DICOM node in a single DicomPrintStruct, which callers
 * store or fetch through one method whose enum argument picks the direction.
 */
namespace MWLMPPS
{
    public class DicomPrintNode
    {
        #region structure
        public struct DicomPrintStruct
        {
            public DicomNode dicomNode;
            public string Priority;
            public string FilmDesitnation;
            public string MeduimType;
            public int NumberOfCopies;
            public string PrintFormat;
            public string FileSizeId;
            public int MinDensity;
            public string EmptyDensity;
            public string FilmOrientation;
            public int MaxDensity;
            public string MagnificationType;
            public string Trim;
            public string SmoothType;
            public string BorderDenisty;
        }
        #endregion

        #region Globel Declaration

        public DicomPrintStruct _objDicomPrintStruct;
        #endregion

        #region Constructor
        public DicomPrintNode()
        {
        }
        #endregion

        #region Methods

        public void ModuleReadWriteDicomPrintStruct(ref DicomPrintStruct dicomPrint, GenericClass.DicomModuleReadWrite readWriteOpt)
        {
            if (readWriteOpt == GenericClass.DicomModuleReadWrite.MODULE_WRITE)
            {
                // Copies the whole struct, so later reassigning fields of the caller's variable
                // leaves the stored settings unchanged.
                _objDicomPrintStruct = dicomPrint;
            }
            else
            {
                // Any option other than MODULE_WRITE reads, overwriting the caller's variable;
                // before any write the caller receives the default struct, with null strings and
                // zero counts.
                dicomPrint = _objDicomPrintStruct;
            }
        }
        #endregion

    }
}
