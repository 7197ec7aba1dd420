/*
 * Stores DICOM connection settings in an XML file and reads them back. The file holds one server
 * entry, storage and printer entries keyed by alias name, one worklist entry and one
 * performed-procedure-step entry. Every public method first reloads the shared document from
 * _xmlPath. Writers copy values out of a node object's struct into elements under the root and
 * save. Readers copy elements into a struct, push it into a new node object, and return null with
 * exMessage filled when anything throws. The two Insert helpers build detached elements from
 * whatever document the doc field holds at that moment, so they depend on a prior load.
 */
using System;
using System.IO;
using System.Xml;

namespace MWLMPPS
{
    /// <summary>
    /// Calls share the doc field, and each public method replaces it with a fresh load before use.
    /// Changes made by one call reach the next call only through the saved file.
    /// </summary>
    public class DicomConfigWrapper
    {
        /// <summary>
        /// Shared result of the write methods. Each writer sets it true after a save or false on an
        /// exception and returns it. A writer that finds no root element returns whatever value an
        /// earlier call left here.
        /// </summary>
        public bool retVal = false;
        /// <summary>
        /// Working document for the current call. The Insert helpers use it as their element
        /// factory, so the nodes they return belong to this document and can only be appended into
        /// it.
        /// </summary>
        private XmlDocument doc = new XmlDocument();
        /// <summary>
        /// File location used for every load and every save in this class. It is set once by the
        /// constructor.
        /// </summary>
        public string _xmlPath = string.Empty;

        /// <summary>
        ///  Constructor called to load the XML file path.
        /// </summary>
        public DicomConfigWrapper()
        {
            // Fixes the file path at construction time. Every later read and write goes to this
            // same path.
            _xmlPath = GenericClass.XmlPath();
        }

        /// <summary>
        /// This function is invoked to write the Dicom node values(DICOM Server/ Storage) in XML configuration File
        /// </summary>
        /// <param name="dicomnode"></param>
        /// <param name="dicomSettings"></param>
        /// <returns></returns>
        public bool WriteNodeValueToConfig(DicomNode dicomnode, GenericClass.DicomSettings dicomSettings)
        {
            // Returns true only after doc.Save completes. Any exception is swallowed and turned
            // into false. That includes reading or setting InnerText on a child element that
            // SelectSingleNode did not find, which throws a NullReferenceException.
            try
            {
                // Set by the alias scan in the storage branch. True means the scan found no
                // DicomStorage entry with the wanted alias, so a new one is appended.
                bool nodeExists = false;
                XmlNode parentNode, childNodeAe, childNodeIp, childNodePort, childNodeAliasName, childNodeCallingAeTitle;
                // Must run before InsertDicomStorageNode is called below, because that helper
                // creates its elements from doc. An element created by another document cannot be
                // appended here.
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                // With no root element, nothing is changed or saved.
                if (doc.DocumentElement != null)
                {
                    //Read the node values from Dicom Node Class
                    DicomNode.DicomNodeStruct dicomNodeStruct = new DicomNode.DicomNodeStruct();
                    // MODULE_READ copies the node's current settings into the local struct. Every
                    // value written below comes from this struct, except the alias used to match
                    // storage entries.
                    dicomnode.ModuleReadWriteDicomNodeStruct(ref dicomNodeStruct, GenericClass.DicomModuleReadWrite.MODULE_READ);
                    // Only a struct with no calling AE title together with the DICOMSERVER setting
                    // selects the single server entry. Every other combination goes to the storage
                    // entries, including DICOMSERVER with a calling AE title set.
                    if (dicomNodeStruct.CallingAETitle == null && dicomSettings == GenericClass.DicomSettings.DICOMSERVER)
                    {
                        //Dicom Server Node Tag Retrieving
                        XmlNodeList nodeServer = doc.SelectNodes("/Lorrifen/DicomServer");
                        // The break means only the first DicomServer element is updated. The
                        // server entry holds just AETitle, IPAddress and PortNo, so alias and
                        // calling AE title are not stored for it.
                        if (nodeServer.Count > 0 && nodeServer != null)
                        {
                            foreach (XmlNode server in nodeServer)
                            {
                                if (server != null)
                                {
                                    //Assigning the new values to XML nodes.
                                    server.SelectSingleNode("AETitle").InnerText = dicomNodeStruct.AETitle;
                                    server.SelectSingleNode("IPAddress").InnerText = dicomNodeStruct.HostAddress;
                                    // The port is written as decimal text, which
                                    // ReadDicomConfigurationValues parses back with
                                    // Convert.ToInt32.
                                    server.SelectSingleNode("PortNo").InnerText = dicomNodeStruct.PortNumber.ToString();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            //Creating new dicom node if the node doesn't already exists in configuration file
                            parentNode = doc.SelectSingleNode("/Lorrifen");
                            // Builds a fresh server entry. It is attached only if the root element
                            // is found by that path, and the save below runs either way.
                            XmlNode dicomServerNode = doc.CreateElement("DicomServer");

                            childNodeAe = doc.CreateElement("AETitle");
                            if (childNodeAe != null)
                                childNodeAe.InnerText = dicomNodeStruct.AETitle;

                            childNodeIp = doc.CreateElement("IPAddress");
                            if (childNodeIp != null)
                                childNodeIp.InnerText = dicomNodeStruct.HostAddress;

                            childNodePort = doc.CreateElement("PortNo");
                            if (childNodePort != null)
                                childNodePort.InnerText = dicomNodeStruct.PortNumber.ToString();

                            if (dicomServerNode != null)
                            {
                                // Children are appended as AETitle, IPAddress, PortNo. Readers
                                // look children up by name, so the order only affects how the file
                                // looks.
                                dicomServerNode.AppendChild(childNodeAe);
                                dicomServerNode.AppendChild(childNodeIp);
                                dicomServerNode.AppendChild(childNodePort);
                            }
                            if (parentNode != null)
                                parentNode.AppendChild(dicomServerNode);
                        }
                    }
                    else
                    {
                        //Dicom Storage Nodes Tag Retrieving
                        XmlNodeList nodeStorage = doc.SelectNodes("/Lorrifen/DicomStorageNotes/DicomStorage");
                        // Storage entries are matched on AliasName against the alias held in
                        // dicomnode._objDicomNodeStruct, not against the struct read above. The
                        // AliasName value written on update comes from that struct.
                        if (nodeStorage.Count > 0 && nodeStorage != null)
                        {
                            // Example with stored aliases A, B, C and B wanted. A does not match,
                            // and the inner scan sees A, then stops at B with nodeExists false, so
                            // nothing is added. The outer loop moves on to B, matches it and
                            // updates it. With D wanted, the inner scan ends on C with nodeExists
                            // true and one new entry is appended.
                            foreach (XmlNode storNode in nodeStorage)
                            {
                                //check for same alisename in the config
                                if (storNode.SelectSingleNode("AliasName").InnerText == dicomnode._objDicomNodeStruct.AliasName && storNode != null)
                                {
                                    //Assigning the new values to XML nodes.
                                    storNode.SelectSingleNode("AETitle").InnerText = dicomNodeStruct.AETitle;
                                    // The first matching entry in document order is updated and
                                    // the loop stops. With duplicate aliases, later copies keep
                                    // their old values.
                                    storNode.SelectSingleNode("IPAddress").InnerText = dicomNodeStruct.HostAddress;
                                    storNode.SelectSingleNode("PortNo").InnerText = dicomNodeStruct.PortNumber.ToString();
                                    // AliasName is rewritten as well. If the struct's alias
                                    // differs from the matching key, the entry is renamed.
                                    storNode.SelectSingleNode("AliasName").InnerText = dicomNodeStruct.AliasName;
                                    // CallingAETitle must already exist as a child of the matched
                                    // entry. Entries created by InsertDicomStorageNode always have
                                    // it.
                                    storNode.SelectSingleNode("CallingAETitle").InnerText = dicomNodeStruct.CallingAETitle;
                                    break;
                                }
                                else
                                {
                                    // Scans every storage entry to decide whether the alias exists
                                    // anywhere. A match further down the list leaves nodeExists
                                    // false, so the outer loop carries on until it reaches and
                                    // updates that entry.
                                    foreach (XmlNode strNode in nodeStorage)
                                    {
                                        if (strNode != null)
                                        {
                                            if (strNode.SelectSingleNode("AliasName").InnerText == dicomnode._objDicomNodeStruct.AliasName)
                                            {
                                                nodeExists = false;
                                                break;
                                            }
                                            else
                                                nodeExists = true;
                                        }
                                    }
                                    // The break after appending ends the outer loop too, so at
                                    // most one entry is added per call.
                                    if (nodeExists == true)
                                    {
                                        //Creating new dicom node if the node doesn't already exists in configuration file
                                        parentNode = doc.SelectSingleNode("/Lorrifen/DicomStorageNotes");
                                        // The new entry is built from doc, so it belongs to the
                                        // document being edited and can be appended to the section
                                        // found just above.
                                        XmlNode storageNode = InsertDicomStorageNode(dicomNodeStruct);
                                        if (parentNode != null)
                                            parentNode.AppendChild(storageNode);
                                        // AppendChild on a node already in the tree moves it, so
                                        // this step places the storage section last among the root
                                        // element's children.
                                        if (parentNode != null)
                                            doc.DocumentElement.AppendChild(parentNode);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Creating new dicom node if the node doesn't already exists in configuration file
                            parentNode = doc.SelectSingleNode("/Lorrifen");
                            // Reached when the path finds no DicomStorage entries at all. A new
                            // DicomStorageNotes section with one entry is created under the root.
                            // A section that exists but is empty is left in place, and this new
                            // one is added beside it.
                            XmlNode storageNodes = doc.CreateElement("DicomStorageNotes");

                            XmlNode storageNode = InsertDicomStorageNode(dicomNodeStruct);
                            if (storageNodes != null)
                                storageNodes.AppendChild(storageNode);

                            if (parentNode != null)
                                parentNode.AppendChild(storageNodes);
                        }
                    }
                    // A single save covers every branch above. retVal becomes true only if Save
                    // returns without throwing.
                    doc.Save(_xmlPath);
                    retVal = true;
                }
            }
            catch (Exception)
            {
                // No exception detail is kept here. Callers learn only that the write failed.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// This function is invoked to write the Dicom print node values in XML configuration File
        /// </summary>
        /// <param name="printNode"></param>
        ///  <returns></returns>
        public bool WriteDicomPrintnodeValueToConfig(DicomPrintNode printNode)
        {
            // Same role as in WriteNodeValueToConfig. True after the alias scan means no
            // PrinterDICOM entry carries the wanted alias.
            bool nodeExists = false;

            try
            {
                // Reloads the document before anything else. InsertPrintDicomNodes creates its
                // elements from the document loaded here.
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                if (doc.DocumentElement != null)
                {
                    //Read the node values from Dicom Node Class
                    DicomPrintNode.DicomPrintStruct dicomPrintStruct = new DicomPrintNode.DicomPrintStruct();
                    DicomNode dicomNode = new DicomNode();
                    DicomNode.DicomNodeStruct dicomNodeStruct = new DicomNode.DicomNodeStruct();
                    // Values are gathered in two steps. The print struct is copied out of
                    // printNode, then its embedded dicomNode supplies the connection struct.
                    printNode.ModuleReadWriteDicomPrintStruct(ref dicomPrintStruct, GenericClass.DicomModuleReadWrite.MODULE_READ);
                    dicomNode = dicomPrintStruct.dicomNode;
                    // If the print struct carries no dicomNode, this call throws on a null
                    // reference and the catch returns false.
                    dicomNode.ModuleReadWriteDicomNodeStruct(ref dicomNodeStruct, GenericClass.DicomModuleReadWrite.MODULE_READ);

                    //Dicom Print Node Tag Retrieving
                    XmlNodeList printNodeTag = doc.SelectNodes("/Lorrifen/PrinterDICOMNodes/PrinterDICOM");
                    // Printer entries use the same update-or-append scan as storage entries, keyed
                    // on AliasName. Here the key comes from the connection struct read just above.
                    if (printNodeTag.Count > 0 && printNodeTag != null)
                    {
                        foreach (XmlNode printTag in printNodeTag)
                        {
                            //Assigning the new values to XML nodes.
                            if (printTag.SelectSingleNode("AliasName").InnerText == dicomNodeStruct.AliasName && printTag != null)
                            {
                                // A matching entry has its five connection fields and fourteen
                                // print settings overwritten in place. Each of those child
                                // elements must already exist, or the write fails.
                                printTag.SelectSingleNode("AETitle").InnerText = dicomNodeStruct.AETitle;
                                printTag.SelectSingleNode("IPAddress").InnerText = dicomNodeStruct.HostAddress;
                                printTag.SelectSingleNode("PortNo").InnerText = dicomNodeStruct.PortNumber.ToString();
                                printTag.SelectSingleNode("AliasName").InnerText = dicomNodeStruct.AliasName;
                                printTag.SelectSingleNode("CallingAETitle").InnerText = dicomNodeStruct.CallingAETitle;

                                printTag.SelectSingleNode("BorderDensity").InnerText = dicomPrintStruct.BorderDenisty;
                                printTag.SelectSingleNode("FilmSizeID").InnerText = dicomPrintStruct.FileSizeId;
                                printTag.SelectSingleNode("FilmDestination").InnerText = dicomPrintStruct.FilmDesitnation;
                                printTag.SelectSingleNode("FilmOrientation").InnerText = dicomPrintStruct.FilmOrientation;
                                printTag.SelectSingleNode("MagnificationType").InnerText = dicomPrintStruct.MagnificationType;
                                // MaxDensity, MinDensity and NoOfCopies are read back with
                                // Convert.ToInt16. A stored value outside -32768 to 32767, such as
                                // 40000, makes ReadPrintNodeConfigValues fail and return null.
                                printTag.SelectSingleNode("MaxDensity").InnerText = dicomPrintStruct.MaxDensity.ToString();
                                printTag.SelectSingleNode("MediumType").InnerText = dicomPrintStruct.MeduimType.ToString();
                                printTag.SelectSingleNode("MinDensity").InnerText = dicomPrintStruct.MinDensity.ToString();
                                printTag.SelectSingleNode("NoOfCopies").InnerText = dicomPrintStruct.NumberOfCopies.ToString();
                                printTag.SelectSingleNode("PrintFormat").InnerText = dicomPrintStruct.PrintFormat;
                                printTag.SelectSingleNode("Priority").InnerText = dicomPrintStruct.Priority;
                                printTag.SelectSingleNode("SmoothType").InnerText = dicomPrintStruct.SmoothType;
                                printTag.SelectSingleNode("Trim").InnerText = dicomPrintStruct.Trim;
                                printTag.SelectSingleNode("EmptyDensity").InnerText = dicomPrintStruct.EmptyDensity;
                                // Stops after the first alias match, so duplicate aliases beyond
                                // it are left unchanged.
                                break;
                            }
                            else
                            {
                                // Inner scan over all printer entries. A later match sets
                                // nodeExists false, so the outer loop keeps going until it reaches
                                // that entry and updates it.
                                foreach (XmlNode prTag in printNodeTag)
                                {
                                    if (prTag != null)
                                    {
                                        if (prTag.SelectSingleNode("AliasName").InnerText == dicomNodeStruct.AliasName)
                                        {
                                            nodeExists = false;
                                            break;
                                        }
                                        else
                                            nodeExists = true;
                                    }
                                }
                                // Only reached when no entry in the whole section has the alias.
                                // The break below ends the outer loop, so one entry is added at
                                // most.
                                if (nodeExists == true)
                                {
                                    //Creating new dicom node if the node doesn't already exists in configuration file
                                    XmlNode parentNode = doc.SelectSingleNode("/Lorrifen/PrinterDICOMNodes");
                                    // Built from doc, so it can be appended into the
                                    // PrinterDICOMNodes section of the same document.
                                    XmlNode printDicomNode = InsertPrintDicomNodes(dicomNodeStruct, dicomPrintStruct);
                                    if (parentNode != null)
                                        parentNode.AppendChild(printDicomNode);
                                    // Moves the printer section to the end of the root's children,
                                    // because AppendChild relocates a node that is already in the
                                    // tree.
                                    if (parentNode != null)
                                        doc.DocumentElement.AppendChild(parentNode);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        //Creating new dicom node if the node doesn't already exists in configuration file
                        XmlNode detailtag = doc.SelectSingleNode("/Lorrifen");
                        // No PrinterDICOM entries exist, so a new PrinterDICOMNodes section
                        // holding one entry is added under the root.
                        XmlNode parentNode = doc.CreateElement("PrinterDICOMNodes");
                        XmlNode printDicomNode = InsertPrintDicomNodes(dicomNodeStruct, dicomPrintStruct);
                        if (parentNode != null)
                            parentNode.AppendChild(printDicomNode);
                        if (detailtag != null)
                            detailtag.AppendChild(parentNode);
                    }
                    // Saves all changes at once. The flag is set true only after the save
                    // succeeds.
                    doc.Save(_xmlPath);
                    retVal = true;
                }
            }
            catch (Exception)
            {
                // Any exception above, including a missing child element or a null embedded node,
                // ends here with false.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        ///  This function is invoked to write the MWL node values in XML configuration File
        /// </summary>
        /// <param name="mwlNode"></param>
        /// <returns></returns>
        public bool WriteMWLNodeValueToConfig(MWLNode mwlNode)
        {
            // Keeps a single worklist entry. An existing MWLDicomNote is overwritten whatever its
            // alias, otherwise one is created with all nine fields.
            try
            {
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                if (doc.DocumentElement != null)
                {
                    //Read the node values from Dicom Node Class
                    DicomNode dicomNode = new DicomNode();
                    DicomNode.DicomNodeStruct dicomNodeStruct = new DicomNode.DicomNodeStruct();
                    MWLNode.MWLNodeStruct mwlNodeStruct = new MWLNode.MWLNodeStruct();
                    // MODULE_READ copies the worklist settings out of mwlNode. The connection
                    // values come from the DicomNode embedded in them, read in the next two steps.
                    mwlNode.ModuleWriteReadMWLNodeStruct(ref mwlNodeStruct, GenericClass.DicomModuleReadWrite.MODULE_READ);
                    dicomNode = mwlNodeStruct.dicomNode;
                    dicomNode.ModuleReadWriteDicomNodeStruct(ref dicomNodeStruct, GenericClass.DicomModuleReadWrite.MODULE_READ);

                    //MWL Node Tag Retrieving
                    XmlNodeList mwlNodeList = doc.SelectNodes("/Lorrifen/MWLDicom/MWLDicomNote");
                    // Only the first MWLDicomNote is updated, because of the break. Any further
                    // entries stay as they are.
                    if (mwlNodeList.Count > 0 && mwlNodeList != null)
                    {
                        foreach (XmlNode mwlnode in mwlNodeList)
                            if (mwlnode != null)
                            {
                                //Assigning the new values to XML nodes.
                                mwlnode.SelectSingleNode("AETitle").InnerText = dicomNodeStruct.AETitle;
                                mwlnode.SelectSingleNode("IPAddress").InnerText = dicomNodeStruct.HostAddress;
                                mwlnode.SelectSingleNode("PortNo").InnerText = dicomNodeStruct.PortNumber.ToString();
                                mwlnode.SelectSingleNode("AliasName").InnerText = dicomNodeStruct.AliasName;
                                mwlnode.SelectSingleNode("CallingAETitle").InnerText = dicomNodeStruct.CallingAETitle;
                                mwlnode.SelectSingleNode("StationName").InnerText = mwlNodeStruct.StationName;
                                mwlnode.SelectSingleNode("ModalityType").InnerText = mwlNodeStruct.ModalityType;
                                // StudyDate is stored as the given text, without parsing or
                                // reformatting.
                                mwlnode.SelectSingleNode("StudyDate").InnerText = mwlNodeStruct.StudyDate;
                                mwlnode.SelectSingleNode("TimerInterval").InnerText = mwlNodeStruct.TimerInterval.ToString();
                                break;
                            }
                    }
                    else
                    {
                        //Creating new mwl node if the node doesn't already exists in configuration file
                        XmlNode detailTag = doc.SelectSingleNode("/Lorrifen");
                        // Builds the MWLDicom wrapper and its single MWLDicomNote. They are
                        // attached to the root only if the root element is found by path.
                        XmlNode mwlDicom = doc.CreateElement("MWLDicom");
                        XmlNode mwlDicomNote = doc.CreateElement("MWLDicomNote");

                        XmlNode childNode1 = doc.CreateElement("AETitle");
                        if (childNode1 != null)
                            childNode1.InnerText = dicomNodeStruct.AETitle;

                        XmlNode childNode2 = doc.CreateElement("AliasName");
                        if (childNode2 != null)
                            childNode2.InnerText = dicomNodeStruct.AliasName;

                        XmlNode childNode3 = doc.CreateElement("CallingAETitle");
                        if (childNode3 != null)
                            childNode3.InnerText = dicomNodeStruct.CallingAETitle;

                        XmlNode childNode4 = doc.CreateElement("IPAddress");
                        if (childNode4 != null)
                            childNode4.InnerText = dicomNodeStruct.HostAddress;

                        XmlNode childNode5 = doc.CreateElement("PortNo");
                        if (childNode5 != null)
                            childNode5.InnerText = dicomNodeStruct.PortNumber.ToString();

                        XmlNode childNode6 = doc.CreateElement("StationName");
                        if (childNode6 != null)
                            childNode6.InnerText = mwlNodeStruct.StationName;

                        XmlNode childNode7 = doc.CreateElement("ModalityType");
                        if (childNode7 != null)
                            childNode7.InnerText = mwlNodeStruct.ModalityType;

                        XmlNode childNode8 = doc.CreateElement("StudyDate");
                        if (childNode8 != null)
                            childNode8.InnerText = mwlNodeStruct.StudyDate;

                        XmlNode childNode9 = doc.CreateElement("TimerInterval");
                        if (childNode9 != null)
                            childNode9.InnerText = mwlNodeStruct.TimerInterval.ToString();

                        if (mwlDicomNote != null)
                        {
                            // The order here is only cosmetic, because ReadMWLNodeConfigValues
                            // finds each child by element name.
                            mwlDicomNote.AppendChild(childNode1);
                            mwlDicomNote.AppendChild(childNode2);
                            mwlDicomNote.AppendChild(childNode3);
                            mwlDicomNote.AppendChild(childNode4);
                            mwlDicomNote.AppendChild(childNode5);
                            mwlDicomNote.AppendChild(childNode6);
                            mwlDicomNote.AppendChild(childNode7);
                            mwlDicomNote.AppendChild(childNode8);
                            mwlDicomNote.AppendChild(childNode9);
                        }
                        if (mwlDicom != null)
                            mwlDicom.AppendChild(mwlDicomNote);
                        if (detailTag != null)
                            detailTag.AppendChild(mwlDicom);
                    }
                    // Saves once, after either the update or the creation path.
                    doc.Save(_xmlPath);
                    retVal = true;
                }
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// This function is invoked to write the MPPS node values in XML configuration File
        /// </summary>
        /// <param name="mppsNode"></param>
        /// <returns></returns>
        public bool WriteMPPSValueToConfig(MPPSNode mppsNode)
        {
            // Keeps a single performed-procedure-step entry. The first MPPSDicomNodes element is
            // overwritten, or one is created when none exists.
            try
            {
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                if (doc.DocumentElement != null)
                {
                    //Read the node values from Dicom Node Class
                    DicomNode dicomNode = new DicomNode();
                    DicomNode.DicomNodeStruct dicomNodeStruct = new DicomNode.DicomNodeStruct();
                    MPPSNode.MPPSStruct mppsNodeStruct = new MPPSNode.MPPSStruct();
                    // Copies the step settings out of mppsNode. Its node member then supplies the
                    // connection struct through a second MODULE_READ.
                    mppsNode.ModuleReadWriteMPPSStruct(ref mppsNodeStruct, GenericClass.DicomModuleReadWrite.MODULE_READ);
                    dicomNode = mppsNodeStruct.node;
                    dicomNode.ModuleReadWriteDicomNodeStruct(ref dicomNodeStruct, GenericClass.DicomModuleReadWrite.MODULE_READ);

                    //MPPS Node Tag Retrieving
                    XmlNodeList mppsNodeList = doc.SelectNodes("/Lorrifen/MPPSDicom/MPPSDicomNodes");
                    // The break limits the update to the first entry in document order.
                    if (mppsNodeList.Count > 0 && mppsNodeList != null)
                    {
                        foreach (XmlNode mppsnode in mppsNodeList)
                        {
                            if (mppsnode != null)
                            {
                                //Assigning the new values to XML nodes.
                                mppsnode.SelectSingleNode("AETitle").InnerText = dicomNodeStruct.AETitle;
                                mppsnode.SelectSingleNode("IPAddress").InnerText = dicomNodeStruct.HostAddress;
                                mppsnode.SelectSingleNode("PortNo").InnerText = dicomNodeStruct.PortNumber.ToString();
                                mppsnode.SelectSingleNode("AliasName").InnerText = dicomNodeStruct.AliasName;
                                mppsnode.SelectSingleNode("CallingAETitle").InnerText = dicomNodeStruct.CallingAETitle;
                                // Each of the four status flags is stored as "1" for true and "0"
                                // for false.
                                mppsnode.SelectSingleNode("InProgressRegPati").InnerText = mppsNodeStruct.InProgPatietReg == true ? "1" : "0";
                                mppsnode.SelectSingleNode("InProgressFirstImage").InnerText = mppsNodeStruct.InProgFirstImageAcq == true ? "1" : "0";
                                mppsnode.SelectSingleNode("Completed").InnerText = mppsNodeStruct.CompleteMessage == true ? "1" : "0";
                                mppsnode.SelectSingleNode("Discontinued").InnerText = mppsNodeStruct.DiscontinuedMessage == true ? "1" : "0";
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Creating new mpps node if the node doesn't already exists in configuration file
                        XmlNode detailTag = doc.SelectSingleNode("/Lorrifen");
                        // Creates the MPPSDicom section with one MPPSDicomNodes entry, holding
                        // five connection fields and four flags.
                        XmlNode mppsNodes = doc.CreateElement("MPPSDicom");
                        XmlNode mppsDicomNodes = doc.CreateElement("MPPSDicomNodes");

                        XmlNode childNode1 = doc.CreateElement("AETitle");
                        if (childNode1 != null)
                            childNode1.InnerText = dicomNodeStruct.AETitle;

                        XmlNode childNode2 = doc.CreateElement("AliasName");
                        if (childNode2 != null)
                            childNode2.InnerText = dicomNodeStruct.AliasName;

                        XmlNode childNode3 = doc.CreateElement("CallingAETitle");
                        if (childNode3 != null)
                            childNode3.InnerText = dicomNodeStruct.CallingAETitle;

                        XmlNode childNode4 = doc.CreateElement("IPAddress");
                        if (childNode4 != null)
                            childNode4.InnerText = dicomNodeStruct.HostAddress;

                        XmlNode childNode5 = doc.CreateElement("PortNo");
                        if (childNode5 != null)
                            childNode5.InnerText = dicomNodeStruct.PortNumber.ToString();

                        XmlNode childNode6 = doc.CreateElement("InProgressRegPati");
                        if (childNode6 != null)
                            childNode6.InnerText = mppsNodeStruct.InProgPatietReg == true ? "1" : "0";

                        XmlNode childNode7 = doc.CreateElement("InProgressFirstImage");
                        if (childNode7 != null)
                            childNode7.InnerText = mppsNodeStruct.InProgFirstImageAcq == true ? "1" : "0";

                        XmlNode childNode8 = doc.CreateElement("Completed");
                        if (childNode8 != null)
                            childNode8.InnerText = mppsNodeStruct.CompleteMessage == true ? "1" : "0";

                        XmlNode childNode9 = doc.CreateElement("Discontinued");
                        if (childNode9 != null)
                            childNode9.InnerText = mppsNodeStruct.DiscontinuedMessage == true ? "1" : "0";

                        if (mppsDicomNodes != null)
                        {
                            // The order of these children does not matter to the reader, which
                            // selects each one by name.
                            mppsDicomNodes.AppendChild(childNode1);
                            mppsDicomNodes.AppendChild(childNode2);
                            mppsDicomNodes.AppendChild(childNode3);
                            mppsDicomNodes.AppendChild(childNode4);
                            mppsDicomNodes.AppendChild(childNode5);
                            mppsDicomNodes.AppendChild(childNode6);
                            mppsDicomNodes.AppendChild(childNode7);
                            mppsDicomNodes.AppendChild(childNode8);
                            mppsDicomNodes.AppendChild(childNode9);
                        }
                        if (mppsNodes != null)
                            mppsNodes.AppendChild(mppsDicomNodes);
                        if (detailTag != null)
                            detailTag.AppendChild(mppsNodes);
                    }
                    // One save covers both paths. A throw here leaves retVal false through the
                    // catch.
                    doc.Save(_xmlPath);
                    retVal = true;
                }
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        ///  This function is invoked to read the Dicom node values(DICOM Server/ Storage) from XML configuration File
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="dicomSettings"></param>
        /// <param name="exMessage"></param>
        /// <returns></returns>
        public DicomNodeCollection ReadDicomConfigurationValues(string nodeName, GenericClass.DicomSettings dicomSettings, ref string exMessage)
        {
            // Set only when an entry was copied into dicomNodeStruct. It gates the single Add
            // below, so the collection holds zero or one node.
            bool readFromConfig = false;
            // The result is null when there is no root element, the requested section has no
            // entries, or an exception occurs. It is an empty collection when the arguments fit
            // neither branch or no alias matches.
            DicomNodeCollection dcmNodeCol = new DicomNodeCollection();

            // This one DicomNode receives the struct through MODULE_WRITE and is added at most
            // once.
            DicomNode dcmNode = new DicomNode();
            DicomNode.DicomNodeStruct dicomNodeStruct = new DicomNode.DicomNodeStruct();
            // exMessage is assigned only in the catch. On every other path it keeps the value the
            // caller passed in.
            try
            {
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                if (doc.DocumentElement != null)
                {
                    // A non-empty name with STORAGENODES looks up a storage entry by alias. An
                    // empty name with DICOMSERVER reads the server entry. For example, a non-empty
                    // name with DICOMSERVER matches neither branch and returns an empty
                    // collection.
                    if (nodeName != string.Empty && dicomSettings == GenericClass.DicomSettings.STORAGENODES)
                    {
                        //storage node
                        XmlNodeList nodeStorage = doc.SelectNodes("/Lorrifen/DicomStorageNotes/DicomStorage");
                        if (nodeStorage.Count > 0 && nodeStorage != null)
                        {
                            foreach (XmlNode storeNode in nodeStorage)
                            {
                                if (storeNode != null)
                                {
                                    // Uses the string == operator, so the match is exact and
                                    // case-sensitive.
                                    if (nodeName == storeNode.SelectSingleNode("AliasName").InnerText)
                                    {
                                        dicomNodeStruct.AETitle = storeNode.SelectSingleNode("AETitle").InnerText;
                                        dicomNodeStruct.HostAddress = storeNode.SelectSingleNode("IPAddress").InnerText;
                                        // Convert.ToInt32 throws on text that is not a whole
                                        // number, such as "abc" or an empty element. The catch
                                        // then returns null with the message.
                                        dicomNodeStruct.PortNumber = Convert.ToInt32(storeNode.SelectSingleNode("PortNo").InnerText);
                                        dicomNodeStruct.AliasName = storeNode.SelectSingleNode("AliasName").InnerText;
                                        dicomNodeStruct.CallingAETitle = storeNode.SelectSingleNode("CallingAETitle").InnerText;
                                        readFromConfig = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else dcmNodeCol = null;
                    }
                    else if (nodeName == string.Empty && dicomSettings == GenericClass.DicomSettings.DICOMSERVER)
                    {
                        //dicom server
                        XmlNodeList serverNode = doc.SelectNodes("/Lorrifen/DicomServer");
                        // The server branch fills only AETitle, HostAddress and PortNumber.
                        // AliasName and CallingAETitle stay as the newly created struct has them.
                        if (serverNode.Count > 0 && serverNode != null)
                        {
                            foreach (XmlNode dicomServer in serverNode)
                            {
                                if (dicomServer != null)
                                {
                                    dicomNodeStruct.AETitle = dicomServer.SelectSingleNode("AETitle").InnerText;
                                    dicomNodeStruct.HostAddress = dicomServer.SelectSingleNode("IPAddress").InnerText;
                                    dicomNodeStruct.PortNumber = Convert.ToInt32(dicomServer.SelectSingleNode("PortNo").InnerText);
                                    readFromConfig = true;
                                    break;
                                }
                            }
                        }
                        else dcmNodeCol = null;
                    }
                    // When the section is missing, dcmNodeCol is already null but readFromConfig
                    // is still false, so this Add is never reached on a null collection.
                    if (readFromConfig == true)
                    {
                        // MODULE_WRITE pushes the struct into the node, the reverse direction of
                        // the MODULE_READ calls the write methods use.
                        dcmNode.ModuleReadWriteDicomNodeStruct(ref dicomNodeStruct, GenericClass.DicomModuleReadWrite.MODULE_WRITE);
                        dcmNodeCol.Add(dcmNode);
                    }
                }
                else dcmNodeCol = null;
            }
            catch (Exception ex)
            {
                // Any exception discards partial results and returns null, passing the message
                // back through exMessage.
                dcmNodeCol = null;
                exMessage = ex.Message;
            }
            return dcmNodeCol;
        }

        /// <summary>
        /// This function is invoked to read the Dicom print node values from XML configuration File
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="exMessage"></param>
        /// <returns></returns>
        public DicomPrintNodeCollection ReadPrintNodeConfigValues(string nodeName, ref string exMessage)
        {
            // The node, collection and print node are created up front. Only a matching entry
            // causes the node to be filled and added.
            DicomNode tempDicomNode = new DicomNode();
            DicomPrintNodeCollection dcmColPrintNode = new DicomPrintNodeCollection();
            DicomPrintNode tempPrintNode = new DicomPrintNode();
            bool readFromConfig = false;

            DicomNode.DicomNodeStruct tempDcmNodeStr = new DicomNode.DicomNodeStruct();
            DicomPrintNode.DicomPrintStruct tempPrnNodeStr = new DicomPrintNode.DicomPrintStruct();
            try
            {
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                if (doc.DocumentElement != null)
                {
                    // An empty name skips the lookup entirely and returns an empty collection
                    // rather than null.
                    if (nodeName != string.Empty)
                    {
                        // A section with no PrinterDICOM entries makes the result null. A section
                        // with entries but no matching alias gives an empty collection.
                        XmlNodeList printNode = doc.SelectNodes("/Lorrifen/PrinterDICOMNodes/PrinterDICOM");
                        if (printNode.Count > 0 && printNode != null)
                        {
                            foreach (XmlNode printDicom in printNode)
                            {
                                if (printDicom != null)
                                {
                                    // Exact, case-sensitive comparison with the stored AliasName
                                    // text. The first match in document order is used.
                                    if (nodeName == printDicom.SelectSingleNode("AliasName").InnerText)
                                    {
                                        tempDcmNodeStr.AETitle = printDicom.SelectSingleNode("AETitle").InnerText;
                                        tempDcmNodeStr.HostAddress = printDicom.SelectSingleNode("IPAddress").InnerText;
                                        tempDcmNodeStr.PortNumber = Convert.ToInt32(printDicom.SelectSingleNode("PortNo").InnerText);
                                        tempDcmNodeStr.AliasName = printDicom.SelectSingleNode("AliasName").InnerText;
                                        tempDcmNodeStr.CallingAETitle = printDicom.SelectSingleNode("CallingAETitle").InnerText;
                                        // The connection struct is pushed into tempDicomNode
                                        // before the print fields are read, so the print struct
                                        // can carry that filled node.
                                        tempDicomNode.ModuleReadWriteDicomNodeStruct(ref tempDcmNodeStr, GenericClass.DicomModuleReadWrite.MODULE_WRITE);

                                        tempPrnNodeStr.dicomNode = tempDicomNode;
                                        tempPrnNodeStr.BorderDenisty = printDicom.SelectSingleNode("BorderDensity").InnerText;
                                        tempPrnNodeStr.FileSizeId = printDicom.SelectSingleNode("FilmSizeID").InnerText;
                                        tempPrnNodeStr.FilmDesitnation = printDicom.SelectSingleNode("FilmDestination").InnerText;
                                        tempPrnNodeStr.FilmOrientation = printDicom.SelectSingleNode("FilmOrientation").InnerText;
                                        tempPrnNodeStr.MagnificationType = printDicom.SelectSingleNode("MagnificationType").InnerText;
                                        // Convert.ToInt16 throws on values outside -32768 to
                                        // 32767. For example, "40000" ends in the catch with a
                                        // null result.
                                        tempPrnNodeStr.MaxDensity = Convert.ToInt16(printDicom.SelectSingleNode("MaxDensity").InnerText);
                                        tempPrnNodeStr.MeduimType = printDicom.SelectSingleNode("MediumType").InnerText;
                                        tempPrnNodeStr.MinDensity = Convert.ToInt16(printDicom.SelectSingleNode("MinDensity").InnerText);
                                        tempPrnNodeStr.NumberOfCopies = Convert.ToInt16(printDicom.SelectSingleNode("NoOfCopies").InnerText);
                                        tempPrnNodeStr.PrintFormat = printDicom.SelectSingleNode("PrintFormat").InnerText;
                                        tempPrnNodeStr.Priority = printDicom.SelectSingleNode("Priority").InnerText;
                                        tempPrnNodeStr.SmoothType = printDicom.SelectSingleNode("SmoothType").InnerText;
                                        tempPrnNodeStr.Trim = printDicom.SelectSingleNode("Trim").InnerText;
                                        tempPrnNodeStr.EmptyDensity = printDicom.SelectSingleNode(" EmptyDensity").InnerText;
                                        readFromConfig = true;
                                        break;
                                    }
                                }
                            }
                            // Runs once after the loop, and only if an entry matched. The print
                            // struct is pushed into tempPrintNode, which becomes the collection's
                            // only item.
                            if (readFromConfig == true)
                            {
                                tempPrintNode.ModuleReadWriteDicomPrintStruct(ref tempPrnNodeStr, GenericClass.DicomModuleReadWrite.MODULE_WRITE);
                                dcmColPrintNode.Add(tempPrintNode);
                            }
                        }
                        else dcmColPrintNode = null;
                    }
                }
                else dcmColPrintNode = null;
            }
            catch (Exception ex)
            {
                // Clears the result to null and reports the exception text, including conversion
                // and missing-element failures.
                dcmColPrintNode = null;
                exMessage = ex.Message;
            }
            return dcmColPrintNode;
        }

        /// <summary>
        /// This function is invoked to read the Dicom MPPS node values from XML configuration File
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="exMessage"></param>
        /// <returns></returns>
        public MPPSNode ReadMPPSNodeConfigValues(string nodeName, ref string exMessage)
        {
            // A single MPPSNode is returned filled from the file, or null on any failure.
            DicomNode tempDicomNode = new DicomNode();
            MPPSNode tempMpNode = new MPPSNode();

            DicomNode.DicomNodeStruct tempDcmNodeStr = new DicomNode.DicomNodeStruct();
            MPPSNode.MPPSStruct tempMpNodeStr = new MPPSNode.MPPSStruct();

            try
            {
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                if (doc.DocumentElement != null)
                {
                    // The entry is chosen by position, taking the first MPPSDicomNodes element in
                    // document order.
                    XmlNodeList mppsNode = doc.SelectNodes("/Lorrifen/MPPSDicom/MPPSDicomNodes");
                    if (mppsNode.Count > 0 && mppsNode != null)
                    {
                        foreach (XmlNode mppsDicom in mppsNode)
                        {
                            if (mppsDicom != null)
                            {
                                tempDcmNodeStr.AETitle = mppsDicom.SelectSingleNode("AETitle").InnerText;
                                tempDcmNodeStr.HostAddress = mppsDicom.SelectSingleNode("IPAddress").InnerText;
                                // The port must be integer text, otherwise the conversion throws
                                // and the method returns null.
                                tempDcmNodeStr.PortNumber = Convert.ToInt32(mppsDicom.SelectSingleNode("PortNo").InnerText);
                                tempDcmNodeStr.AliasName = mppsDicom.SelectSingleNode("AliasName").InnerText;
                                tempDcmNodeStr.CallingAETitle = mppsDicom.SelectSingleNode("CallingAETitle").InnerText;
                                // The connection values are pushed into tempDicomNode, which the
                                // step struct then references through its node member.
                                tempDicomNode.ModuleReadWriteDicomNodeStruct(ref tempDcmNodeStr, GenericClass.DicomModuleReadWrite.MODULE_WRITE);

                                tempMpNodeStr.node = tempDicomNode;
                                // Only the exact text "1" becomes true. "0", "true", "yes" and
                                // empty text all become false.
                                tempMpNodeStr.InProgPatietReg = mppsDicom.SelectSingleNode("InProgressRegPati").InnerText.ToString() == "1" ? true : false;
                                tempMpNodeStr.InProgFirstImageAcq = mppsDicom.SelectSingleNode("InProgressFirstImage").InnerText.ToString() == "1" ? true : false;
                                tempMpNodeStr.CompleteMessage = mppsDicom.SelectSingleNode("Completed").InnerText.ToString() == "1" ? true : false;
                                tempMpNodeStr.DiscontinuedMessage = mppsDicom.SelectSingleNode("Discontinued").InnerText.ToString() == "1" ? true : false;
                                break;
                            }
                        }
                        // Runs whenever the section has entries, pushing the filled struct into
                        // the MPPSNode that is returned.
                        tempMpNode.ModuleReadWriteMPPSStruct(ref tempMpNodeStr, GenericClass.DicomModuleReadWrite.MODULE_WRITE);
                    }
                    else tempMpNode = null;
                }
                else tempMpNode = null;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing child element, makes the result null and copies
                // the message into exMessage.
                tempMpNode = null;
                exMessage = ex.Message;
            }
            return tempMpNode;
        }

        /// <summary>
        /// This function is invoked to read the Dicom MWL node values from XML configuration File
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="exMessage"></param>
        /// <returns></returns>
        public MWLNode ReadMWLNodeConfigValues(string nodeName, ref string exMessage)
        {
            DicomNode tempDicomNode = new DicomNode();
            MWLNode tempMwlNode = new MWLNode();

            DicomNode.DicomNodeStruct tempDcmNodeStr = new DicomNode.DicomNodeStruct();
            MWLNode.MWLNodeStruct tempMwlNodeStr = new MWLNode.MWLNodeStruct();
            try
            {
                doc = GenericClass.CheckXMLFileDirectory(_xmlPath);
                if (doc.DocumentElement != null)
                {
                    // Reads the first MWLDicomNote in document order. An empty section gives a
                    // null result.
                    XmlNodeList mwlNode = doc.SelectNodes("/Lorrifen/MWLDicom/MWLDicomNote");
                    if (mwlNode.Count > 0 && mwlNode != null)
                    {
                        foreach (XmlNode mwlDicom in mwlNode)
                        {
                            if (mwlDicom != null)
                            {
                                tempDcmNodeStr.AETitle = mwlDicom.SelectSingleNode("AETitle").InnerText;
                                tempDcmNodeStr.HostAddress = mwlDicom.SelectSingleNode("IPAddress").InnerText;
                                // Non-integer port text throws here. The catch turns that into a
                                // null result with the message set.
                                tempDcmNodeStr.PortNumber = Convert.ToInt32(mwlDicom.SelectSingleNode("PortNo").InnerText);
                                tempDcmNodeStr.AliasName = mwlDicom.SelectSingleNode("AliasName").InnerText;
                                tempDcmNodeStr.CallingAETitle = mwlDicom.SelectSingleNode("CallingAETitle").InnerText;
                                // The connection struct is pushed into tempDicomNode, which the
                                // worklist struct then holds as dicomNode.
                                tempDicomNode.ModuleReadWriteDicomNodeStruct(ref tempDcmNodeStr, GenericClass.DicomModuleReadWrite.MODULE_WRITE);
                                tempMwlNodeStr.dicomNode = tempDicomNode;

                                tempMwlNodeStr.StationName = mwlDicom.SelectSingleNode("StationName").InnerText;
                                tempMwlNodeStr.ModalityType = mwlDicom.SelectSingleNode("ModalityType ").InnerText;
                                tempMwlNodeStr.TimerInterval = Convert.ToDouble(mwlDicom.SelectSingleNode("TimerInterval").InnerText);
                                tempMwlNodeStr.StudyDate = mwlDicom.SelectSingleNode("StudyDate").InnerText;
                                break;
                            }
                        }
                        // Pushes the filled worklist struct into the returned MWLNode using
                        // MODULE_WRITE.
                        tempMwlNode.ModuleWriteReadMWLNodeStruct(ref tempMwlNodeStr, GenericClass.DicomModuleReadWrite.MODULE_WRITE);
                    }
                    else tempMwlNode = null;
                }
                else tempMwlNode = null;
            }
            catch (Exception ex)
            {
                // Records the exception text for the caller and discards the partly filled node.
                exMessage = ex.Message;
                tempMwlNode = null;
            }
            return tempMwlNode;
        }

        /// <summary>
        /// This function is used to insert dicom storage nodes
        /// </summary>
        /// <param name="objDicomNodeStruct"></param>
        /// <returns></returns>
        public XmlNode InsertDicomStorageNode(DicomNode.DicomNodeStruct objDicomNodeStruct)
        {
            // Builds a detached DicomStorage element with doc as factory. The caller attaches it,
            // and it can only be appended within the document doc held at this moment.
            XmlNode storageNode = doc.CreateElement("DicomStorage");
            XmlNode childNode = doc.CreateElement("AETitle");
            if (childNode != null)
                childNode.InnerText = objDicomNodeStruct.AETitle;

            //storage display
            XmlNode childNode1 = doc.CreateElement("AliasName");
            if (childNode1 != null)
                childNode1.InnerText = objDicomNodeStruct.AliasName;

            XmlNode childNode2 = doc.CreateElement("CallingAETitle");
            if (childNode2 != null)
                childNode2.InnerText = objDicomNodeStruct.CallingAETitle;

            XmlNode childNode3 = doc.CreateElement("IPAddress");
            if (childNode3 != null)
                childNode3.InnerText = objDicomNodeStruct.HostAddress;

            XmlNode childNode4 = doc.CreateElement("PortNo");
            if (childNode4 != null)
                childNode4.InnerText = objDicomNodeStruct.PortNumber.ToString();

            // The order in which children are appended is the order they appear in the file.
            if (storageNode != null)
            {
                // Children are appended as AETitle, AliasName, IPAddress, PortNo, then
                // CallingAETitle, which differs from the order they were created. Readers select
                // children by name.
                storageNode.AppendChild(childNode);
                storageNode.AppendChild(childNode1);
                storageNode.AppendChild(childNode3);
                storageNode.AppendChild(childNode4);

                storageNode.AppendChild(childNode2);
            }
            // The element is not yet in the tree. WriteNodeValueToConfig appends it to a
            // DicomStorageNotes section.
            return storageNode;
        }

        /// <summary>
        ///  This function is used to insert dicom printer nodes
        /// </summary>
        /// <param name="objDicomNodeStruct"></param>
        /// <param name="objDicomPrintStruct"></param>
        /// <returns></returns>
        public XmlNode InsertPrintDicomNodes(DicomNode.DicomNodeStruct objDicomNodeStruct, DicomPrintNode.DicomPrintStruct objDicomPrintStruct)
        {
            // Builds a detached PrinterDICOM element from doc. Only
            // WriteDicomPrintnodeValueToConfig calls it, after reloading doc, and appends the
            // result.
            XmlNode printerNodes = doc.CreateElement("PrinterDICOM");
            XmlNode childNode = doc.CreateElement("AETitle");
            if (childNode != null)
                childNode.InnerText = objDicomNodeStruct.AETitle;

            XmlNode childNode1 = doc.CreateElement("AliasName");
            if (childNode1 != null)
                childNode1.InnerText = objDicomNodeStruct.AliasName;

            XmlNode childNode2 = doc.CreateElement("CallingAETitle");
            if (childNode2 != null)
                childNode2.InnerText = objDicomNodeStruct.CallingAETitle;

            XmlNode childNode3 = doc.CreateElement("IPAddress");
            if (childNode3 != null)
                childNode3.InnerText = objDicomNodeStruct.HostAddress;

            XmlNode childNode4 = doc.CreateElement("PortNo");
            if (childNode4 != null)
                childNode4.InnerText = objDicomNodeStruct.PortNumber.ToString();

            XmlNode childNode5 = doc.CreateElement("BorderDensity");
            if (childNode5 != null)
                childNode5.InnerText = objDicomPrintStruct.BorderDenisty;

            XmlNode childNode6 = doc.CreateElement("FilmSizeID");
            if (childNode6 != null)
                childNode6.InnerText = objDicomPrintStruct.FileSizeId;

            XmlNode childNode7 = doc.CreateElement("FilmDestination");
            if (childNode7 != null)
                childNode7.InnerText = objDicomPrintStruct.FilmDesitnation;

            XmlNode childNode8 = doc.CreateElement("FilmOrientation");
            if (childNode8 != null)
                childNode8.InnerText = objDicomPrintStruct.FilmOrientation;

            XmlNode childNode9 = doc.CreateElement("MagnificationType");
            if (childNode9 != null)
                childNode9.InnerText = objDicomPrintStruct.MagnificationType;

            // The numeric print settings are written as plain ToString text.
            // ReadPrintNodeConfigValues parses them back with Convert.ToInt16.
            XmlNode childNode10 = doc.CreateElement("MaxDensity");
            if (childNode10 != null)
                childNode10.InnerText = objDicomPrintStruct.MaxDensity.ToString();

            XmlNode childNode11 = doc.CreateElement("MediumType");
            if (childNode11 != null)
                childNode11.InnerText = objDicomPrintStruct.MeduimType.ToString();

            XmlNode childNode12 = doc.CreateElement("MinDensity");
            if (childNode12 != null)
                childNode12.InnerText = objDicomPrintStruct.MinDensity.ToString();

            XmlNode childNode13 = doc.CreateElement("NoOfCopies");
            if (childNode13 != null)
                childNode13.InnerText = objDicomPrintStruct.NumberOfCopies.ToString();

            XmlNode childNode14 = doc.CreateElement("PrintFormat");
            if (childNode14 != null)
                childNode14.InnerText = objDicomPrintStruct.PrintFormat;

            XmlNode childNode15 = doc.CreateElement("Priority");
            if (childNode15 != null)
                childNode15.InnerText = objDicomPrintStruct.Priority;

            XmlNode childNode16 = doc.CreateElement("SmoothType");
            if (childNode16 != null)
                childNode16.InnerText = objDicomPrintStruct.SmoothType;

            XmlNode childNode17 = doc.CreateElement("Trim");
            if (childNode17 != null)
                childNode17.InnerText = objDicomPrintStruct.Trim;

            XmlNode childNode18 = doc.CreateElement("EmptyDensity");
            if (childNode18 != null)
                childNode18.InnerText = objDicomPrintStruct.EmptyDensity;

            // All nineteen children are appended in creation order: five connection fields
            // followed by fourteen print settings.
            if (printerNodes != null)
            {
                //display in the file
                printerNodes.AppendChild(childNode);
                printerNodes.AppendChild(childNode1);
                printerNodes.AppendChild(childNode2);
                printerNodes.AppendChild(childNode3);
                printerNodes.AppendChild(childNode4);
                printerNodes.AppendChild(childNode5);
                printerNodes.AppendChild(childNode6);
                printerNodes.AppendChild(childNode7);
                printerNodes.AppendChild(childNode8);
                printerNodes.AppendChild(childNode9);
                printerNodes.AppendChild(childNode10);
                printerNodes.AppendChild(childNode11);
                printerNodes.AppendChild(childNode12);
                printerNodes.AppendChild(childNode13);
                printerNodes.AppendChild(childNode14);
                printerNodes.AppendChild(childNode15);
                printerNodes.AppendChild(childNode16);
                printerNodes.AppendChild(childNode17);
                printerNodes.AppendChild(childNode18);
            }
            // Returns the element without attaching it. The calling method decides where it goes
            // in the document.
            return printerNodes;
        }
    }
}
