/*
 * Holds worklist query settings and a timer interval beside a DicomNode, stored or fetched through
 * one ref method keyed on MODULE_WRITE.
 */
namespace MWLMPPS
{
    public class MWLNode
    {
        public MWLNodeStruct _objMWLNodeStruct;
        public struct MWLNodeStruct
        {
            public DicomNode dicomNode;
            public string StudyDate;
            public string StationName;
            public string ModalityType;
            public double TimerInterval;
        }
        /// <summary>
        /// Reading before any write returns a default struct: null strings, a null DicomNode and a
        /// zero interval.
        /// </summary>
        public void ModuleWriteReadMWLNodeStruct(ref MWLNodeStruct mwlNodeStruct, GenericClass.DicomModuleReadWrite dicomReadWrite)
        {
            if(dicomReadWrite == GenericClass.DicomModuleReadWrite.MODULE_WRITE)
            {
                _objMWLNodeStruct = mwlNodeStruct;
            }
            else
            {
                mwlNodeStruct = _objMWLNodeStruct;
            }
        }

    }
}
