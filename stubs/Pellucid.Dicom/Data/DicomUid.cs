// Replacement for Pellucid.Dicom (ClearCanvas API shape): UIDs, person names, SOP classes and transfer syntaxes.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Pellucid.Dicom
{
    public class DicomUid
    {
        public DicomUid(string uid, string description)
        {
            UID = uid;
            Description = description;
        }

        public string UID { get; }

        public string Description { get; }

        /// <summary>A new UID under the 2.25 root (the decimal form of a random UUID).</summary>
        public static DicomUid GenerateUid()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            Array.Resize(ref bytes, bytes.Length + 1);
            return new DicomUid("2.25." + new BigInteger(bytes), "Instance UID");
        }

        public override string ToString()
        {
            return UID;
        }
    }

    /// <summary>A PN value: family^given^middle^prefix^suffix.</summary>
    public class PersonName
    {
        private readonly string value;

        public PersonName(string personsName)
        {
            value = personsName ?? string.Empty;
        }

        public string LastName
        {
            get { return Component(0); }
        }

        public string FirstName
        {
            get { return Component(1); }
        }

        public string MiddleName
        {
            get { return Component(2); }
        }

        public override string ToString()
        {
            return value;
        }

        private string Component(int i)
        {
            string[] parts = value.Split('=')[0].Split('^');
            return i < parts.Length ? parts[i] : string.Empty;
        }
    }

    public partial class SopClass
    {
        // Filled by Register from the field initializers of every partial file, in whichever order they run.
        private static Dictionary<string, SopClass> byUid;

        public static readonly SopClass VerificationSopClass = Register("Verification SOP Class", "1.2.840.10008.1.1");

        public SopClass(string name, string uid)
        {
            Name = name;
            Uid = uid;
        }

        public string Name { get; }

        public string Uid { get; }

        public DicomUid DicomUid
        {
            get { return new DicomUid(Uid, Name); }
        }

        /// <summary>The known SOP class of a UID, or a new one named by the UID.</summary>
        public static SopClass GetSopClass(string uid)
        {
            SopClass sop;
            return byUid.TryGetValue(uid, out sop) ? sop : new SopClass(uid, uid);
        }

        public override string ToString()
        {
            return Name;
        }

        protected static SopClass Register(string name, string uid)
        {
            var sop = new SopClass(name, uid);
            byUid = byUid ?? new Dictionary<string, SopClass>();
            byUid[uid] = sop;
            return sop;
        }
    }

    public partial class TransferSyntax
    {
        // Filled by Register from the field initializers of every partial file, in whichever order they run.
        private static Dictionary<string, TransferSyntax> byUid;

        public static readonly TransferSyntax ImplicitVrLittleEndian = Register("Implicit VR Little Endian", "1.2.840.10008.1.2", false, true);
        public static readonly TransferSyntax ExplicitVrLittleEndian = Register("Explicit VR Little Endian", "1.2.840.10008.1.2.1", true, true);
        public static readonly TransferSyntax ExplicitVrBigEndian = Register("Explicit VR Big Endian", "1.2.840.10008.1.2.2", true, false);

        private TransferSyntax(string name, string uid, bool explicitVr, bool littleEndian)
        {
            Name = name;
            UidString = uid;
            ExplicitVr = explicitVr;
            LittleEndian = littleEndian;
        }

        public string Name { get; }

        public string UidString { get; }

        public bool ExplicitVr { get; }

        public bool LittleEndian { get; }

        /// <summary>The transfer syntax of a UID, or null when it is not one this library encodes.</summary>
        public static TransferSyntax GetTransferSyntax(string uid)
        {
            TransferSyntax syntax;
            return byUid.TryGetValue(uid ?? string.Empty, out syntax) ? syntax : null;
        }

        public override string ToString()
        {
            return Name;
        }

        private static TransferSyntax Register(string name, string uid, bool explicitVr, bool littleEndian)
        {
            var syntax = new TransferSyntax(name, uid, explicitVr, littleEndian);
            byUid = byUid ?? new Dictionary<string, TransferSyntax>();
            byUid[uid] = syntax;
            return syntax;
        }
    }
}
