/*
 * Sends DICOM Modality Performed Procedure Step messages. SendNCreate and SendNSet each build a
 * request IOD from an MWLItem through GetSetDicomTags, stamp the uppercased _status as the step
 * status, and read the remote node's AE titles, host and port from _mppsNodeStruct.node. They then
 * copy the three transfer-syntax flags onto scu and call MppsConnect. The resulting DicomState
 * text comes back through the ref error string. Exception messages, and messages scu reports
 * through its before-release callback, reach the caller only through _delMPPSErrorMessage. Set
 * MPPSNodeStruct, Status and the transfer-syntax properties before sending, because both sends
 * read them.
 */
using System;
using Pellucid.Dicom.Network;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Network.Scu;
using Pellucid.Dicom.Iod.Modules;
using Pellucid.Dicom.Iod.Iods;
using Pellucid.Dicom.Iod.Macros;
using Pellucid.Dicom.Iod.Sequences;
using System.Windows.Forms;
using MWLMPPS.Pellucid;
using Pellucid.ImageViewer.StudyManagement;
namespace MWLMPPS
{
    public class MPPSScu
    {
        private WriteToLog _writeToLog = null;
        public WriteToLog WriteDataToLog
        {
            get
            {
                return this._writeToLog;
            }
            set
            {
                this._writeToLog = value;
            }
        }
        public event EventHandler<MWLEventArgs> OnComplete;
        public event EventHandler<MWLEventArgs> OnError;
        /// <summary>
        /// Disposed at the end of each SendNCreate or SendNSet that reaches MppsConnect without an
        /// exception.
        /// </summary>
        public PelluciudMPPSScu scu = new PelluciudMPPSScu();
        public MPPSNode.MPPSStruct _mppsNodeStruct = new MPPSNode.MPPSStruct();
        /// <summary>
        /// Written uppercased into PerformedProcedureStepStatus; for example, "completed" is sent
        /// as "COMPLETED".
        /// </summary>
        public string _status = string.Empty;
        /// <summary>
        /// Transfer-syntax flags, all false by default, copied onto scu before each MppsConnect.
        /// </summary>
        public bool _implictVrLittleEndian = false;
        public bool _explictVrLittleEndian = false;
        public bool _explictVrBigEndian = false;

        /// <summary>
        /// Receives an operation name and a message by ref. It is invoked without a null check from
        /// both catch blocks and from MPPSBeforeReleaseMessage, so it must be assigned before
        /// sending.
        /// </summary>
        public MPPSErrorMessage _delMPPSErrorMessage;
        public MPPSScu()
        {
        }
        public MPPSNode.MPPSStruct MPPSNodeStruct
        {
            set
            {
                this._mppsNodeStruct = value;
            }
        }
        public bool ImplicitVrLittleEndian
        {
            set
            {
                this._implictVrLittleEndian = value;
            }
        }
        public bool ExplictVrLittleEndian
        {
            set
            {
                this._explictVrLittleEndian = value;
            }
        }
        public bool ExplictVrBigEndian
        {
            set
            {
                this._explictVrBigEndian = value;
            }
        }
        public string Status
        {
            set
            {
                this._status = value;
            }
        }
        public void SendNCreate(MWLItem mwlItem, ref string error)
        {
            try
            {
                DicomNode node = new DicomNode();
                DicomNode.DicomNodeStruct node_DicomNode = new DicomNode.DicomNodeStruct();
                // MWLItemsStrutFillMethod returns the item unchanged, so the caller's values drive
                // the request parameters.
                mwlItem = this.MWLItemsStrutFillMethod(mwlItem, this._mppsNodeStruct);
                MWLNode.MWLNodeStruct mwlNode = new MWLNode.MWLNodeStruct();
                GenericClass.FetchDataUsing fetchDataUsing = GenericClass.FetchDataUsing.SopInstanceUID;
                GenericClass.NameofScu name = GenericClass.NameofScu.MPPS_NCreate;
                QueryParameters qps = GetSetDicomTags.GetRequestParameters(mwlItem, fetchDataUsing, name);
                PellucidModalityPerformedProcedureStepIod info = GetSetDicomTags.GetRequestMPPSIod(qps, mwlNode, name);
                // Overrides whatever step status the IOD builder set with the uppercased _status;
                // an empty _status writes an empty status.
                info.PellucidPerformedProcedureStepInformation.DicomAttributeProvider[DicomTags.PerformedProcedureStepStatus].SetStringValue(_status.ToUpper());
                node = _mppsNodeStruct.node;
                // node_DicomNode is passed by ref, and its CallingAETitle, AETitle, HostAddress
                // and PortNumber then address the association.
                node.ModuleReadWriteDicomNodeStruct(ref node_DicomNode, GenericClass.DicomModuleReadWrite.Read);
                // Lets scu report a status before the association is released;
                // MPPSBeforeReleaseMessage forwards it to _delMPPSErrorMessage.
                scu._delMPPSBeforeReleaseMessage = MPPSBeforeReleaseMessage;
                scu.ImplicitVrLittleEndian = this._implictVrLittleEndian;
                scu.ExplictVrLittleEndian = this._explictVrLittleEndian;
                scu.ExplictVrBigEndian = this._explictVrBigEndian;
                // The create IOD goes in the fifth argument with null in the sixth; SendNSet
                // passes them the other way round.
                DicomState url = scu.MppsConnect(node_DicomNode.CallingAETitle, node_DicomNode.AETitle, node_DicomNode.HostAddress, node_DicomNode.PortNumber, info, null);
                // On this path error holds the DicomState name returned by MppsConnect, not an
                // exception message.
                error = url.ToString();
                scu.Dispose();
            }
            catch (Exception ex)
            {
                // Any exception, from building the IOD or from MppsConnect, leaves its message in
                // error and hands it to the callback tagged "N-Create".
                error = ex.Message;
                _delMPPSErrorMessage("N-Create", ref error);
            }
        }
        public void SendNSet(MWLItem mwlItem, ref string error)
        {
            try
            {
                DicomNode node = new DicomNode();
                DicomNode.DicomNodeStruct node_DicomNode = new DicomNode.DicomNodeStruct();
                mwlItem = this.MWLItemsStrutFillMethod(mwlItem, this._mppsNodeStruct);
                MWLNode.MWLNodeStruct mwlNode = new MWLNode.MWLNodeStruct();
                GenericClass.FetchDataUsing fetchDataUsing = GenericClass.FetchDataUsing.SopInstanceUID;
                GenericClass.NameofScu name = GenericClass.NameofScu.MPPS_NCreate;
                QueryParameters qps = GetSetDicomTags.GetRequestParameters(mwlItem, fetchDataUsing, name);
                // Follows SendNCreate step for step, but builds a PellucidMPPSNSetIod, whose step
                // information carries the status to update.
                PellucidMPPSNSetIod info = GetSetDicomTags.GetRequestSetMPPSIod(qps, mwlNode, name);
                info.PellucidPerformedProcedureStepInformation.DicomAttributeProvider[DicomTags.PerformedProcedureStepStatus].SetStringValue(_status.ToUpper());
                node = _mppsNodeStruct.node;
                node.ModuleReadWriteDicomNodeStruct(ref node_DicomNode, GenericClass.DicomModuleReadWrite.Read);
                scu._delMPPSBeforeReleaseMessage = MPPSBeforeReleaseMessage;
                scu.ImplicitVrLittleEndian = this._implictVrLittleEndian;
                scu.ExplictVrLittleEndian = this._explictVrLittleEndian;
                scu.ExplictVrBigEndian = this._explictVrBigEndian;
                // The set IOD goes last with null for the create IOD, the reverse of SendNCreate.
                DicomState url = scu.MppsConnect(node_DicomNode.CallingAETitle, node_DicomNode.AETitle, node_DicomNode.HostAddress, node_DicomNode.PortNumber, null, info);
                error = url.ToString();
                scu.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Failures are tagged "N-Set" so the callback can tell them from N-Create
                // failures.
                _delMPPSErrorMessage("N-Set", ref error);
            }
        }
        /// <summary>
        /// Callback wired into scu: copies the status into a local string and passes it with the
        /// operation name to _delMPPSErrorMessage.
        /// </summary>
        public void MPPSBeforeReleaseMessage(string mppsName, string mppsStatus)
        {
            string error = string.Empty;
            error = mppsStatus;
            _delMPPSErrorMessage(mppsName, ref error);
        }
        protected void RaiseMPPSErrorEvent(MWLEventArgs e)
        {
        }
        protected void RaiseMPPSCompleteEvent(MWLEventArgs e)
        {

        }
        /// <summary>
        /// Returns mwlItem as given; mppsNodeStruct is not read.
        /// </summary>
        public MWLItem MWLItemsStrutFillMethod(MWLItem mwlItem, MPPSNode.MPPSStruct mppsNodeStruct)
        {
            return mwlItem;
        }

        /// <summary>
        /// The message is passed by ref, so a handler can rewrite the text held by the sender's
        /// local variable.
        /// </summary>
        public delegate void MPPSErrorMessage(string sendmppsname, ref String Error);
        public delegate void WriteToLog(String Message);
    }
}
