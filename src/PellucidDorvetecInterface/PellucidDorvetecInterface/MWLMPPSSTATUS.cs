/*
 * Sends DICOM Modality Worklist queries and Modality Performed Procedure Step updates for a
 * WinForms front end, showing errors in message boxes instead of throwing. ToSendMWLRequest reads
 * the worklist node settings, runs the query and keeps the returned items in the static
 * _objMWLItemlist. ToSendMPPSStatus and ToSetNSetStatus then look up an item in that same list by
 * accession number, so a worklist must be fetched before any status can be sent. Both status
 * methods configure the shared static _objMPPSscu from the MPPS node settings and send only when
 * the node's flag for that status is on.
 */
using System;
using System.Windows.Forms;

using MWLMPPS;

namespace PellucidDorvetecInterface
{
    public class MWLANDMPPSSTATUS
    {
        /// <summary>
        /// One MPPS client shared by every status call; its settings and error callback are
        /// overwritten on each call and persist between calls.
        /// </summary>
        public static MPPSScu _objMPPSscu = new MPPSScu();//MPPS
        /// <summary>
        /// Latest worklist result, replaced by each ToSendMWLRequest that reaches the fetch and
        /// searched by both status methods.
        /// </summary>
        public static MWLItemCollection _objMWLItemlist = new MWLItemCollection();//Generate MWLItems

        public delegate MWLItem delFillMWLItems();

        /// <summary>
        /// Receives the fetched items; the worklist SCU is wired to it through a lambda in
        /// ToSendMWLRequest.
        /// </summary>
        public delegate void deldgvMWLWorklistLoadone(MWLItemCollection mwlitemCollection, ref string Error);//Custom Dynamic Delegate to Invoke the loadMWL.
        public static deldgvMWLWorklistLoadone _objToLoadMWLItems;//Declare delegate 
        public static delFillMWLItems _objdelFillMWLItems;


        /// <summary>
        /// Returns the static list rather than a new one, so when no transfer syntax is chosen or
        /// an exception is caught, the caller gets the previous result, which is an empty
        /// collection before the first fetch.
        /// </summary>
        public static MWLItemCollection ToSendMWLRequest(bool ExplictVrLittleEndian, bool ImplicitVrLittleEndian,
                                      bool ExplictVrBigEndian, GenericClass.FetchDataFrom dataFrom, GenericClass.FetchDataUsing fetchDataUsing)
        {
            try
            {
                // At least one of the three transfer syntaxes must be selected before any
                // configuration is read or any request is sent.
                if (ExplictVrLittleEndian || ImplicitVrLittleEndian || ExplictVrBigEndian)
                {
                    string modalityAETTle = string.Empty;
                    string errormessage = string.Empty;

                    MWLItem _objMWLItem = new MWLItem();
                    ModalityWorklistSCU _objmodilityworkscu = new ModalityWorklistSCU();
                    DicomConfigWrapper _objDicomConfigRead = new DicomConfigWrapper();
                    MWLNode _objMwlNode = new MWLNode();
                    MWLItemCollection mwlitemslist = new MWLItemCollection();
                    MWLNode.MWLNodeStruct mwlnode = new MWLNode.MWLNodeStruct();
                    // The lambda reads _objToLoadMWLItems each time it runs, so that field may be
                    // assigned later but must not be null when the SCU invokes the callback.
                    _objmodilityworkscu._deldgvloadMWLItemsCollection = (MWLItemCollection items, ref string error) => _objToLoadMWLItems(items, ref error);

                    //Read  AEtitlename
                    _objMwlNode = _objDicomConfigRead.ReadMWLNodeConfigValues(string.Empty, ref errormessage);

                    //Read values MWLNode values
                    if (_objMwlNode != null)
                    {
                        // Copies the stored node settings into mwlnode. If the config read returns
                        // null this block is skipped and the fetch still runs, with no node
                        // settings or transfer syntax flags copied onto the new SCU.
                        _objMwlNode.ModuleWriteReadMWLNodeStruct(ref mwlnode, GenericClass.DicomModuleReadWrite.Read);

                        _objmodilityworkscu.MWLNodeStruct = mwlnode;
                        _objmodilityworkscu.ExplictVrLittleEndian = ExplictVrLittleEndian;
                        _objmodilityworkscu.ImplicitVrLittleEndian = ImplicitVrLittleEndian;
                        _objmodilityworkscu.ExplictVrBigEndian = ExplictVrBigEndian;
                    }

                    //Send MWL Request to Modality Sending
                    _objMWLItemlist = _objmodilityworkscu.FetchModalityWorklist(_objMWLItem, dataFrom, fetchDataUsing);
                }
                else
                {
                    MessageBox.Show("Please select any transfer Syntax values", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:ToSendMWLRequest:" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            // The fetch assigns its result straight into the static list, so after a successful
            // query this returns the new items.
            return _objMWLItemlist;

        }


        /// <summary>
        /// Finds the worklist item whose accession number matches and sends an MPPS message for it:
        /// N-CREATE for "In Progress", N-SET for "Completed" or "Discontinued".
        /// </summary>
        public static void ToSendMPPSStatus(bool ExplictVrLittleEndian, bool ImplicitVrLittleEndian,
                                            bool ExplictVrBigEndian, string MPPSStatus, string AccessionNumber)
        {

            try
            {
                if (ExplictVrLittleEndian || ImplicitVrLittleEndian || ExplictVrBigEndian)
                {
                    //Status To be updated
                    string mppsstatus = string.Empty;
                    string Accessionnumber = string.Empty;
                    // mppsstatus holds the accession number used for the lookup below; the status
                    // to send stays in MPPSStatus.
                    mppsstatus = AccessionNumber;
                    string errormessage = string.Empty;


                    MWLItem _objmwlItem = null;
                    DicomConfigWrapper _objDicomConfigRead = new DicomConfigWrapper();
                    MPPSNode _objmppsNodewrite = new MPPSNode();
                    MPPSNode.MPPSStruct _mppsNodeStruct = new MPPSNode.MPPSStruct();

                    //Read  AEtitlename
                    _objmppsNodewrite = _objDicomConfigRead.ReadMPPSNodeConfigValues(string.Empty, ref errormessage);

                    //Read MPPSNode values
                    if (_objmppsNodewrite != null)
                    {
                        _objmppsNodewrite.ModuleReadWriteMPPSStruct(ref _mppsNodeStruct, GenericClass.DicomModuleReadWrite.Read);

                        // These values stay on the shared client; if the config read returns null,
                        // whatever the previous call set is used.
                        _objMPPSscu.MPPSNodeStruct = _mppsNodeStruct;
                        _objMPPSscu.ImplicitVrLittleEndian = ImplicitVrLittleEndian;
                        _objMPPSscu.ExplictVrLittleEndian = ExplictVrLittleEndian;
                        _objMPPSscu.ExplictVrBigEndian = ExplictVrBigEndian;
                    }

                    if (_objMWLItemlist != null)
                    {
                        // Exact, case-sensitive string comparison; the first matching item wins
                        // and later duplicates are ignored. An empty list leaves _objmwlItem null.
                        foreach (MWLItem item in _objMWLItemlist)
                        {
                            if (item.ImageServiceRequestProp.AccessionNumber == mppsstatus)
                            {
                                _objmwlItem = item;
                                break;
                            }

                        }
                    }
                    else
                    {
                        _objmwlItem = null;
                    }
                    _objMPPSscu.Status = MPPSStatus;
                    // Replaces any earlier callback, so the client reports through
                    // MPPSErrorMessage.
                    _objMPPSscu._delMPPSErrorMessage = new MPPSScu.MPPSErrorMessage(MPPSErrorMessage);
                    if (_objmwlItem != null)
                    {
                        // Each status is sent only if its flag in the MPPS node settings is on,
                        // and "In Progress" needs either of its two flags. The strings must match
                        // exactly, so "completed" or any other value sends nothing and shows no
                        // message; likewise "Discontinued" with DiscontinuedMessage false is
                        // skipped silently.
                        if (((MPPSStatus == "Completed") && (_mppsNodeStruct.CompleteMessage)) ||
                            ((MPPSStatus == "Discontinued") && (_mppsNodeStruct.DiscontinuedMessage)) ||
                            ((MPPSStatus == "In Progress") && ((_mppsNodeStruct.InProgFirstImageAcq) || (_mppsNodeStruct.InProgPatietReg))))
                        {
                            // The first step of a procedure creates the MPPS instance with
                            // N-CREATE, while the later states update it with N-SET.
                            if (MPPSStatus == "In Progress")
                            {
                                _objMPPSscu.SendNCreate(_objmwlItem, ref errormessage);
                            }
                            else
                            {
                                _objMPPSscu.SendNSet(_objmwlItem, ref errormessage);
                            }
                        }
                    }
                    else
                    {
                        // Reached when no item matched the accession number or the stored list is
                        // null.
                        MessageBox.Show("Please provide necessary details", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("Please select any transfer Syntax values", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("MPPS Dicom File Sending Failed with Error:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

        }

        /// <summary>
        /// Uses the same lookup and flag checks as ToSendMPPSStatus, but every permitted status,
        /// "In Progress" included, goes out as N-SET, which updates an MPPS instance that already
        /// exists rather than creating one.
        /// </summary>
        public static void ToSetNSetStatus(bool ExplictVrLittleEndian, bool ImplicitVrLittleEndian,
                                           bool ExplictVrBigEndian, string MPPSStatus, string AccessionNumber)
        {

            try
            {
                if (ExplictVrLittleEndian || ImplicitVrLittleEndian || ExplictVrBigEndian)
                {
                    //Status To be updated
                    string mppsstatus = AccessionNumber;
                    string Accessionnumber = string.Empty;

                    string errormessage = string.Empty;

                    MWLItem _objMWLItem = null;
                    DicomConfigWrapper _objDicomConfigRead = new DicomConfigWrapper();
                    MPPSNode _objmppsNodewrite = new MPPSNode();
                    MPPSNode.MPPSStruct _mppsNodeStruct = new MPPSNode.MPPSStruct();

                    //Read  AEtitlename
                    _objmppsNodewrite = _objDicomConfigRead.ReadMPPSNodeConfigValues(string.Empty, ref errormessage);

                    //Read MPPSNode values
                    if (_objmppsNodewrite != null)
                    {
                        _objmppsNodewrite.ModuleReadWriteMPPSStruct(ref _mppsNodeStruct, GenericClass.DicomModuleReadWrite.Read);

                        _objMPPSscu.MPPSNodeStruct = _mppsNodeStruct;
                        _objMPPSscu.ImplicitVrLittleEndian = ImplicitVrLittleEndian;
                        _objMPPSscu.ExplictVrLittleEndian = ExplictVrLittleEndian;
                        _objMPPSscu.ExplictVrBigEndian = ExplictVrBigEndian;
                    }

                    if (_objMWLItemlist != null)
                    {
                        foreach (MWLItem item in _objMWLItemlist)
                        {
                            // Same exact, first-match accession number lookup as in
                            // ToSendMPPSStatus.
                            if (item.ImageServiceRequestProp.AccessionNumber == mppsstatus)
                            {
                                _objMWLItem = item;
                                break;
                            }

                        }
                    }
                    else
                    {
                        _objMWLItem = null;
                    }
                    _objMPPSscu.Status = MPPSStatus;
                    _objMPPSscu._delMPPSErrorMessage = new MPPSScu.MPPSErrorMessage(MPPSErrorMessage);
                    if (_objMWLItem != null)
                    {
                        if (((MPPSStatus == "Completed") && (_mppsNodeStruct.CompleteMessage)) ||
                            ((MPPSStatus == "Discontinued") && (_mppsNodeStruct.DiscontinuedMessage)) ||
                            ((MPPSStatus == "In Progress") && ((_mppsNodeStruct.InProgFirstImageAcq) || (_mppsNodeStruct.InProgPatietReg))))
                        {
                            _objMPPSscu.SendNSet(_objMWLItem, ref errormessage);

                        }
                    }
                    else
                    {
                        MessageBox.Show("Please provide necessary details", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("Please select any transfer Syntax values", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("MPPS Dicom File Sending Failed with Error:" + ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

        }

        /// <summary>
        /// Callback given to the MPPS client; for a name "N-SET" and status "Success" it shows
        /// "N-SET is Success".
        /// </summary>
        private static void MPPSErrorMessage(string mppsName, ref string mppsStatus)
        {

            MessageBox.Show(mppsName + " is " + mppsStatus, "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }

    }
}
