/*
 * Runs the query/retrieve service. StartListening opens a DicomListener on a port and records it
 * in a map keyed by port, which StopListening uses to stop the listener and drop it. Each incoming
 * message reaches OnMessage, which reads the Query/Retrieve Level and sends C-FIND to OnFind,
 * C-MOVE to OnMove and anything else straight back as a failure. OnFind and OnMove prepare a
 * success final response first, replace it with one built by Failure when the extension throws,
 * and send that final response last.
 */
using System;
using System.Collections.Generic;
using Pellucid.Common.Dicom;
using Pellucid.Dicom;
using Pellucid.Dicom.Iod;
using Pellucid.Dicom.Network;
using Pellucid.Dicom.Network.Scp;

namespace Pellucid.Query_Retrieve
{
    /// <summary>
    /// The query/retrieve SCP: listens on a port and hands C-FIND (patient and study root) and C-MOVE requests to
    /// QRScpExtension, answering each with its responses.
    /// </summary>
    public static class DicomServerBase
    {
        /// <summary>
        /// Cleared at the start of every StartListening call and set only once the listener has
        /// started and been registered, so it reflects the latest call alone, not whether any
        /// listener is running.
        /// </summary>
        public static bool _started;

        private static readonly DicomStatus UnableToProcess = new DicomStatus(0xC000, DicomState.Failure, "Unable to process");
        /// <summary>
        /// Start and stop touch this map only under a lock, and a second start on the same port
        /// overwrites the entry.
        /// </summary>
        private static readonly Dictionary<int, DicomListener> listeners = new Dictionary<int, DicomListener>();

        public static void StartListening(string aeTitle, int port)
        {
            _started = false;
            try
            {
                // If building or starting the listener throws, nothing is registered, _started
                // stays false, and the error is only logged, not rethrown to the caller.
                var listener = new DicomListener(aeTitle, port, new QRScpExtension().GetSupportedSopClasses(), OnMessage);
                listener.Start();
                lock (listeners)
                {
                    listeners[port] = listener;
                }
                _started = true;
            }
            catch (Exception ex)
            {
                Platform.Log(LogLevel.Error, "Query retrieve SCP could not listen on {0}: {1}", port, ex.Message);
            }
        }

        public static void StopListening(int port)
        {
            lock (listeners)
            {
                DicomListener listener;
                if (listeners.TryGetValue(port, out listener))
                {
                    listener.Stop();
                    listeners.Remove(port);
                }
            }
        }

        private static void OnMessage(DicomAssociation association, byte pcid, DicomMessage message)
        {
            // The fallback gives an empty level when the tag has no value, and an empty level
            // takes the study branch in both OnFind and OnMove.
            string level = message.DataSet[DicomTags.QueryRetrieveLevel].GetString(0, string.Empty);
            if (message.CommandField == DicomCommandField.CFindRequest)
            {
                OnFind(association, pcid, message, level);
            }
            else if (message.CommandField == DicomCommandField.CMoveRequest)
            {
                OnMove(association, pcid, message, level);
            }
            else
            {
                // Setting bit 0x8000 turns a request command field into its response, for example
                // 0x0030 (C-ECHO-RQ) becomes 0x8030 (C-ECHO-RSP).
                association.SendMessage(pcid, message.CreateResponse((DicomCommandField)((ushort)message.CommandField | 0x8000), new DicomStatus(0x0211, DicomState.Failure, "Unrecognized operation")));
            }
        }

        private static void OnFind(DicomAssociation association, byte pcid, DicomMessage message, string level)
        {
            DicomMessage final = message.CreateResponse(DicomCommandField.CFindResponse, DicomStatus.Success);
            try
            {
                var matches = new List<QueryIodBase>();
                // Only an exact "PATIENT" uses the patient query; STUDY, SERIES, IMAGE and an
                // empty level all use the study query.
                if (level == "PATIENT")
                {
                    matches.AddRange(QRScpExtension.CheckPatientQueryStatusTag(message.DataSet));
                }
                else
                {
                    matches.AddRange(QRScpExtension.CheckStudyQueryStatusTag(message.DataSet));
                }
                foreach (QueryIodBase match in matches)
                {
                    // Assumes each match's provider is a DicomAttributeCollection; otherwise the
                    // cast throws, and the catch turns the final response into a failure.
                    var identifier = (DicomAttributeCollection)match.DicomAttributeProvider;
                    identifier[DicomTags.QueryRetrieveLevel].SetStringValue(level);
                    // Each match goes out as its own Pending response, with the match as
                    // identifier, before the final response.
                    var pending = new DicomMessage(message.CreateResponse(DicomCommandField.CFindResponse, DicomStatus.Pending).CommandSet, identifier);
                    association.SendMessage(pcid, pending);
                }
            }
            catch (Exception ex)
            {
                Platform.Log(LogLevel.Error, "C-FIND failed: {0}", ex.Message);
                // Pending responses already sent stay sent, so the peer can see some matches
                // followed by a failure.
                final = Failure(message, DicomCommandField.CFindResponse, ex);
            }
            association.SendMessage(pcid, final);
        }

        private static void OnMove(DicomAssociation association, byte pcid, DicomMessage message, string level)
        {
            DicomMessage final = message.CreateResponse(DicomCommandField.CMoveResponse, DicomStatus.Success);
            try
            {
                var server = new DicomServer(association);
                // PATIENT and SERIES have their own move; every other level, including STUDY,
                // IMAGE and empty, is moved as a study.
                if (level == "PATIENT")
                {
                    QRScpExtension.QRScpPatientMoveFile(server, message.DataSet, message);
                }
                else if (level == "SERIES")
                {
                    QRScpExtension.QRScpSeriesMoveFile(server, message.DataSet, message);
                }
                else
                {
                    QRScpExtension.QRScpStudyMoveFile(server, message.DataSet, message);
                }
            }
            catch (Exception ex)
            {
                Platform.Log(LogLevel.Error, "C-MOVE to {0} failed: {1}", message.MoveDestination, ex.Message);
                final = Failure(message, DicomCommandField.CMoveResponse, ex);
            }
            association.SendMessage(pcid, final);
        }

        private static DicomMessage Failure(DicomMessage message, DicomCommandField field, Exception ex)
        {
            DicomMessage response = message.CreateResponse(field, UnableToProcess);
            // The Error Comment is cut to 64 characters, so a 100-character exception message
            // keeps only its first 64.
            response.CommandSet[DicomTags.ErrorComment].SetStringValue(ex.Message.Length > 64 ? ex.Message.Substring(0, 64) : ex.Message);
            return response;
        }
    }

    /// <summary>The association a query/retrieve request came on, as the extension's move methods see it.</summary>
    public class DicomServer
    {
        public DicomServer(DicomAssociation association)
        {
            AssociationParams = association.Parameters;
        }

        public AssociationParameters AssociationParams { get; }
    }
}
