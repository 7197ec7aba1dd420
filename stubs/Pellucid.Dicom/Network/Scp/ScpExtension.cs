// Replacement for Pellucid.Dicom.Network.Scp (ClearCanvas API shape): what an SCP extension declares: the SOP classes
// and transfer syntaxes it supports, and the extension point a server loads it from.
using System.Collections.Generic;

namespace Pellucid.Dicom.Network.Scp
{
    public interface IDicomServerContext
    {
        string AETitle { get; }

        int Port { get; }
    }

    public class DicomScpExtensionPoint<TContext>
    {
    }

    public class SupportedSop
    {
        public SopClass SopClass { get; set; }

        public IList<TransferSyntax> SyntaxList { get; } = new List<TransferSyntax>();
    }

    public abstract class ScpExtensionBase
    {
        public abstract IList<SupportedSop> GetSupportedSopClasses();
    }

    public static class ScpHelper
    {
        /// <summary>Each SOP class with the uncompressed transfer syntaxes.</summary>
        public static IList<SupportedSop> GetSupportedSops(List<SopClass> sopClasses)
        {
            var list = new List<SupportedSop>();
            foreach (SopClass sopClass in sopClasses)
            {
                var sop = new SupportedSop { SopClass = sopClass };
                sop.SyntaxList.Add(TransferSyntax.ExplicitVrLittleEndian);
                sop.SyntaxList.Add(TransferSyntax.ImplicitVrLittleEndian);
                list.Add(sop);
            }
            return list;
        }
    }
}
