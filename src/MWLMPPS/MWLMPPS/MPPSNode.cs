/*
 * Holds MPPS settings, a DicomNode plus four flags, stored or fetched through one ref method.
 */
namespace MWLMPPS
{
    public class MPPSNode
    {
        public MPPSStruct _objMPPSStruct;
        public struct MPPSStruct
        {
            /// <summary>
            /// DicomNode is a class, so copying this struct shares the same DicomNode instance
            /// rather than duplicating it.
            /// </summary>
            public DicomNode node;
            public bool InProgPatietReg;
            public bool InProgFirstImageAcq;
            public bool CompleteMessage;
            public bool DiscontinuedMessage;
        }

        public void ModuleReadWriteMPPSStruct(ref MPPSStruct mppsStruct, GenericClass.DicomModuleReadWrite readWriteopt)
        {
            if(readWriteopt == GenericClass.DicomModuleReadWrite.MODULE_WRITE)
            {
                _objMPPSStruct = mppsStruct;
            }
            else
            {
                mppsStruct = _objMPPSStruct;
            }
        }

    }
}
