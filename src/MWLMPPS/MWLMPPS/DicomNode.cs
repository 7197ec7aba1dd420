/*
 * Keeps one DICOM node's connection settings in a struct field, stored or fetched through one ref
 * method.
 */
using System;

namespace MWLMPPS
{
    public class DicomNode
    {
        public DicomNodeStruct _objDicomNodeStruct;
        public struct DicomNodeStruct
        {
            public String AliasName;
            public String AETitle;
            public String HostAddress;
            public int PortNumber;
            public String CallingAETitle;
        }

        /// <summary>
        /// Only MODULE_WRITE stores; every other mode overwrites the caller's variable with the
        /// stored copy.
        /// </summary>
        public void ModuleReadWriteDicomNodeStruct(ref DicomNodeStruct dicomNodeStruct, GenericClass.DicomModuleReadWrite moduleReadWrite)
        {
            if(moduleReadWrite == GenericClass.DicomModuleReadWrite.MODULE_WRITE)
            {
                _objDicomNodeStruct = dicomNodeStruct;
            }
            else
            {
                dicomNodeStruct = _objDicomNodeStruct;
            }
        }
    }
}
