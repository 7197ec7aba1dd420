// Replacement for Pellucid.Dicom.Network (ClearCanvas API shape): DIMSE status codes and their states.
namespace Pellucid.Dicom.Network
{
    public enum DicomState
    {
        Success,
        Cancel,
        Pending,
        Warning,
        Failure
    }

    public class DicomStatus
    {
        public static readonly DicomStatus Success = new DicomStatus(0x0000, DicomState.Success, "Success");
        public static readonly DicomStatus Pending = new DicomStatus(0xFF00, DicomState.Pending, "Pending");
        public static readonly DicomStatus Cancel = new DicomStatus(0xFE00, DicomState.Cancel, "Cancel");
        public static readonly DicomStatus ProcessingFailure = new DicomStatus(0x0110, DicomState.Failure, "Processing failure");

        public DicomStatus(ushort code, DicomState status, string description)
        {
            Code = code;
            Status = status;
            Description = description;
        }

        public ushort Code { get; }

        public DicomState Status { get; }

        public string Description { get; }

        /// <summary>The state a status code stands for (PS3.7 Annex C).</summary>
        public static DicomStatus Lookup(ushort code)
        {
            if (code == 0x0000)
            {
                return Success;
            }
            if (code == 0xFF00 || code == 0xFF01)
            {
                return new DicomStatus(code, DicomState.Pending, "Pending");
            }
            if (code == 0xFE00)
            {
                return Cancel;
            }
            if (code == 0x0001 || code == 0x0107 || code == 0x0116 || (code & 0xF000) == 0xB000)
            {
                return new DicomStatus(code, DicomState.Warning, "Warning");
            }
            return new DicomStatus(code, DicomState.Failure, "Failure");
        }

        public override string ToString()
        {
            return string.Format("{0} (0x{1:X4})", Description, Code);
        }
    }
}
