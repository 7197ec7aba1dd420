// Replacement for Pellucid.Dicom (ClearCanvas API shape): a Part-10 file: 128-byte preamble, "DICM", the file meta
// group (explicit VR little endian) and the data set in the transfer syntax the meta group names.
using System;
using System.IO;
using System.Text;

namespace Pellucid.Dicom
{
    public class DicomFile
    {
        private static readonly TransferSyntax MetaSyntax = TransferSyntax.ExplicitVrLittleEndian;

        public DicomFile()
            : this(null)
        {
        }

        public DicomFile(string filename)
            : this(filename, new DicomAttributeCollection(), new DicomAttributeCollection())
        {
        }

        public DicomFile(string filename, DicomAttributeCollection metaInfo, DicomAttributeCollection dataSet)
        {
            Filename = filename;
            MetaInfo = metaInfo;
            DataSet = dataSet;
        }

        public string Filename { get; set; }

        public DicomAttributeCollection MetaInfo { get; }

        public DicomAttributeCollection DataSet { get; }

        public string MediaStorageSopClassUid
        {
            get { return MetaInfo[DicomTags.MediaStorageSopClassUid].GetString(0, string.Empty); }
            set { MetaInfo[DicomTags.MediaStorageSopClassUid].SetStringValue(value); }
        }

        public string MediaStorageSopInstanceUid
        {
            get { return MetaInfo[DicomTags.MediaStorageSopInstanceUid].GetString(0, string.Empty); }
            set { MetaInfo[DicomTags.MediaStorageSopInstanceUid].SetStringValue(value); }
        }

        /// <summary>The transfer syntax of the data set; explicit VR little endian when the meta group names none.</summary>
        public TransferSyntax TransferSyntax
        {
            get { return TransferSyntax.GetTransferSyntax(MetaInfo[DicomTags.TransferSyntaxUid].GetString(0, string.Empty)) ?? TransferSyntax.ExplicitVrLittleEndian; }
            set { MetaInfo[DicomTags.TransferSyntaxUid].SetStringValue(value.UidString); }
        }

        public void Load()
        {
            Load(Filename);
        }

        /// <summary>Reads a Part-10 file. Throws when the file has no DICM prefix or a transfer syntax this library cannot decode.</summary>
        public void Load(string filename)
        {
            Filename = filename;
            byte[] data = File.ReadAllBytes(filename);
            if (data.Length < 132 || Encoding.ASCII.GetString(data, 128, 4) != "DICM")
            {
                throw new DicomException("Not a DICOM Part-10 file: " + filename);
            }
            int offset = DicomCodec.Read(data, 132, data.Length, MetaInfo, MetaSyntax, 0x00030000);
            string uid = MetaInfo[DicomTags.TransferSyntaxUid].GetString(0, string.Empty);
            TransferSyntax syntax = TransferSyntax.GetTransferSyntax(uid);
            if (syntax == null)
            {
                throw new DicomException("Unsupported transfer syntax " + uid + " in " + filename);
            }
            DicomCodec.Read(data, offset, data.Length, DataSet, syntax);
        }

        public void Save()
        {
            Save(Filename);
        }

        /// <summary>Writes the file; the meta group gets its group length, version and implementation entries, and the
        /// SOP class/instance from the data set where it has none.</summary>
        public void Save(string filename)
        {
            Filename = filename;
            if (MediaStorageSopClassUid.Length == 0)
            {
                MediaStorageSopClassUid = DataSet[DicomTags.SopClassUid].GetString(0, string.Empty);
            }
            if (MediaStorageSopInstanceUid.Length == 0)
            {
                MediaStorageSopInstanceUid = DataSet[DicomTags.SopInstanceUid].GetString(0, string.Empty);
            }
            TransferSyntax syntax = TransferSyntax;
            TransferSyntax = syntax;
            MetaInfo[DicomTags.FileMetaInformationVersion].SetRawData(new byte[] { 0, 1 });
            var parameters = new Network.AssociationParameters(null, null, null);
            if (!MetaInfo.Contains(DicomTags.ImplementationClassUid))
            {
                MetaInfo[DicomTags.ImplementationClassUid].SetStringValue(parameters.ImplementationClassUid);
                MetaInfo[DicomTags.ImplementationVersionName].SetStringValue(parameters.ImplementationVersion);
            }
            MetaInfo.RemoveAttribute(DicomTags.FileMetaInformationGroupLength);
            byte[] meta = DicomCodec.Encode(MetaInfo, MetaSyntax);
            var groupLength = new DicomAttributeCollection();
            groupLength[DicomTags.FileMetaInformationGroupLength].SetUInt32(0, (uint)meta.Length);
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                stream.Write(new byte[128], 0, 128);
                stream.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
                DicomCodec.Write(stream, groupLength, MetaSyntax);
                stream.Write(meta, 0, meta.Length);
                DicomCodec.Write(stream, DataSet, syntax);
            }
        }
    }

    public class DicomException : Exception
    {
        public DicomException(string message)
            : base(message)
        {
        }
    }
}
