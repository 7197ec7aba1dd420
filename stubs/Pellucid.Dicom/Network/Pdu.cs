// Replacement for Pellucid.Dicom.Network (ClearCanvas API shape): the upper-layer PDUs of PS3.8 (A-ASSOCIATE-RQ/AC/RJ,
// P-DATA-TF, A-RELEASE-RQ/RP, A-ABORT), read from and written to a stream for either side of an association.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Pellucid.Dicom.Network
{
    public enum PduType : byte
    {
        AssociateRequest = 0x01,
        AssociateAccept = 0x02,
        AssociateReject = 0x03,
        DataTransfer = 0x04,
        ReleaseRequest = 0x05,
        ReleaseResponse = 0x06,
        Abort = 0x07
    }

    /// <summary>One presentation data value: a fragment of a command or data set.</summary>
    public class Pdv
    {
        public Pdv(byte pcid, bool command, bool last, byte[] value)
        {
            PresentationContextId = pcid;
            IsCommand = command;
            IsLastFragment = last;
            Value = value;
        }

        public byte PresentationContextId { get; }

        public bool IsCommand { get; }

        public bool IsLastFragment { get; }

        public byte[] Value { get; }
    }

    public class RawPdu
    {
        public RawPdu(PduType type, byte[] body)
        {
            Type = type;
            Body = body;
        }

        public PduType Type { get; }

        public byte[] Body { get; }
    }

    public static class Pdu
    {
        public static RawPdu Read(Stream stream)
        {
            byte[] header = ReadExactly(stream, 6);
            int length = (header[2] << 24) | (header[3] << 16) | (header[4] << 8) | header[5];
            return new RawPdu((PduType)header[0], ReadExactly(stream, length));
        }

        public static void WriteAssociateRequest(Stream stream, AssociationParameters parameters)
        {
            WriteAssociate(stream, parameters, true);
        }

        public static void WriteAssociateAccept(Stream stream, AssociationParameters parameters)
        {
            WriteAssociate(stream, parameters, false);
        }

        public static void WriteAssociateReject(Stream stream, byte result, byte source, byte reason)
        {
            Write(stream, PduType.AssociateReject, new byte[] { 0, result, source, reason });
        }

        public static void WriteReleaseRequest(Stream stream)
        {
            Write(stream, PduType.ReleaseRequest, new byte[4]);
        }

        public static void WriteReleaseResponse(Stream stream)
        {
            Write(stream, PduType.ReleaseResponse, new byte[4]);
        }

        public static void WriteAbort(Stream stream, byte source, byte reason)
        {
            Write(stream, PduType.Abort, new byte[] { 0, 0, source, reason });
        }

        public static void WriteDataTransfer(Stream stream, IList<Pdv> pdvs)
        {
            var body = new MemoryStream();
            foreach (Pdv pdv in pdvs)
            {
                WriteUInt32(body, (uint)pdv.Value.Length + 2);
                body.WriteByte(pdv.PresentationContextId);
                body.WriteByte((byte)((pdv.IsCommand ? 1 : 0) | (pdv.IsLastFragment ? 2 : 0)));
                body.Write(pdv.Value, 0, pdv.Value.Length);
            }
            Write(stream, PduType.DataTransfer, body.ToArray());
        }

        public static List<Pdv> ParseDataTransfer(byte[] body)
        {
            var pdvs = new List<Pdv>();
            int position = 0;
            while (position + 6 <= body.Length)
            {
                int length = (body[position] << 24) | (body[position + 1] << 16) | (body[position + 2] << 8) | body[position + 3];
                var value = new byte[length - 2];
                Buffer.BlockCopy(body, position + 6, value, 0, length - 2);
                byte header = body[position + 5];
                pdvs.Add(new Pdv(body[position + 4], (header & 1) != 0, (header & 2) != 0, value));
                position += 4 + length;
            }
            return pdvs;
        }

        /// <summary>Reads an A-ASSOCIATE-RQ or -AC body into the parameters. From an RQ the proposed contexts are
        /// added; from an AC the result and transfer syntax of each proposed context are set.</summary>
        public static void ParseAssociate(byte[] body, AssociationParameters parameters, bool request)
        {
            parameters.CalledAE = Encoding.ASCII.GetString(body, 4, 16).Trim();
            parameters.CallingAE = Encoding.ASCII.GetString(body, 20, 16).Trim();
            int position = 68;
            while (position + 4 <= body.Length)
            {
                byte type = body[position];
                int length = (body[position + 2] << 8) | body[position + 3];
                int start = position + 4;
                if (type == 0x20 || type == 0x21)
                {
                    ParsePresentationContext(body, start, start + length, parameters, request);
                }
                else if (type == 0x50)
                {
                    ParseUserInformation(body, start, start + length, parameters);
                }
                position = start + length;
            }
        }

        private static void ParsePresentationContext(byte[] body, int start, int end, AssociationParameters parameters, bool request)
        {
            byte id = body[start];
            byte result = body[start + 2];
            DicomPresContext context = request ? null : parameters.GetPresentationContext(id);
            int position = start + 4;
            while (position + 4 <= end)
            {
                byte type = body[position];
                int length = (body[position + 2] << 8) | body[position + 3];
                string uid = Encoding.ASCII.GetString(body, position + 4, length).TrimEnd('\0', ' ');
                if (type == 0x30 && request)
                {
                    context = parameters.AddPresentationContext(id, SopClass.GetSopClass(uid));
                }
                else if (type == 0x40 && context != null)
                {
                    TransferSyntax syntax = TransferSyntax.GetTransferSyntax(uid);
                    if (!request)
                    {
                        context.AcceptedTransferSyntax = syntax;
                    }
                    else if (syntax != null)
                    {
                        context.ProposedTransferSyntaxes.Add(syntax);
                    }
                    else
                    {
                        context.OtherTransferSyntaxUids.Add(uid);
                    }
                }
                position += 4 + length;
            }
            if (!request && context != null)
            {
                context.Result = (DicomPresContextResult)result;
            }
        }

        private static void ParseUserInformation(byte[] body, int start, int end, AssociationParameters parameters)
        {
            int position = start;
            while (position + 4 <= end)
            {
                byte type = body[position];
                int length = (body[position + 2] << 8) | body[position + 3];
                if (type == 0x51 && length == 4)
                {
                    parameters.RemoteMaxPduLength = (uint)((body[position + 4] << 24) | (body[position + 5] << 16) | (body[position + 6] << 8) | body[position + 7]);
                }
                else if (type == 0x52)
                {
                    parameters.RemoteImplementationClassUid = Encoding.ASCII.GetString(body, position + 4, length).TrimEnd('\0', ' ');
                }
                else if (type == 0x55)
                {
                    parameters.RemoteImplementationVersion = Encoding.ASCII.GetString(body, position + 4, length).Trim();
                }
                position += 4 + length;
            }
        }

        private static void WriteAssociate(Stream stream, AssociationParameters parameters, bool request)
        {
            var body = new MemoryStream();
            WriteUInt16(body, 1);
            WriteUInt16(body, 0);
            body.Write(AeTitle(parameters.CalledAE), 0, 16);
            body.Write(AeTitle(parameters.CallingAE), 0, 16);
            body.Write(new byte[32], 0, 32);
            WriteItem(body, 0x10, Encoding.ASCII.GetBytes(AssociationParameters.ApplicationContextName));
            foreach (DicomPresContext context in parameters.GetPresentationContexts())
            {
                var item = new MemoryStream();
                item.WriteByte(context.ID);
                item.WriteByte(0);
                item.WriteByte(request ? (byte)0 : (byte)context.Result);
                item.WriteByte(0);
                if (request)
                {
                    WriteItem(item, 0x30, Encoding.ASCII.GetBytes(context.AbstractSyntax.Uid));
                    foreach (TransferSyntax syntax in context.ProposedTransferSyntaxes)
                    {
                        WriteItem(item, 0x40, Encoding.ASCII.GetBytes(syntax.UidString));
                    }
                }
                else
                {
                    TransferSyntax accepted = context.AcceptedTransferSyntax ?? TransferSyntax.ImplicitVrLittleEndian;
                    WriteItem(item, 0x40, Encoding.ASCII.GetBytes(accepted.UidString));
                }
                WriteItem(body, request ? (byte)0x20 : (byte)0x21, item.ToArray());
            }
            var user = new MemoryStream();
            var maxLength = new MemoryStream();
            WriteUInt32(maxLength, parameters.LocalMaxPduLength);
            WriteItem(user, 0x51, maxLength.ToArray());
            WriteItem(user, 0x52, Encoding.ASCII.GetBytes(parameters.ImplementationClassUid));
            WriteItem(user, 0x55, Encoding.ASCII.GetBytes(parameters.ImplementationVersion));
            WriteItem(body, 0x50, user.ToArray());
            Write(stream, request ? PduType.AssociateRequest : PduType.AssociateAccept, body.ToArray());
        }

        private static byte[] AeTitle(string title)
        {
            return Encoding.ASCII.GetBytes((title ?? string.Empty).PadRight(16).Substring(0, 16));
        }

        private static void WriteItem(Stream stream, byte type, byte[] value)
        {
            stream.WriteByte(type);
            stream.WriteByte(0);
            WriteUInt16(stream, (ushort)value.Length);
            stream.Write(value, 0, value.Length);
        }

        private static void Write(Stream stream, PduType type, byte[] body)
        {
            var pdu = new MemoryStream();
            pdu.WriteByte((byte)type);
            pdu.WriteByte(0);
            WriteUInt32(pdu, (uint)body.Length);
            pdu.Write(body, 0, body.Length);
            byte[] bytes = pdu.ToArray();
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static void WriteUInt16(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        private static void WriteUInt32(Stream stream, uint value)
        {
            WriteUInt16(stream, (ushort)(value >> 16));
            WriteUInt16(stream, (ushort)value);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0)
                {
                    throw new DicomNetworkException("The peer closed the connection");
                }
                done += read;
            }
            return buffer;
        }
    }
}
