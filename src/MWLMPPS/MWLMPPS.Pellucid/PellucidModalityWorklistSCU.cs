/*
 * Modality worklist find SCU whose new presentation context offers only the transfer syntaxes
 * switched on by three flags, all false by default. The flags are read only inside
 * SetPresentationContexts, so they must be set before it runs.
 */
using Pellucid.Dicom;

using Pellucid.Dicom.Network;

using Pellucid.Dicom.Network.Scu;

namespace MWLMPPS.Pellucid
{
    public class PellucidModalityWorklistSCU : ModalityWorklistScu
    {
        public bool ImplicitVrLittleEndian { set { _implictVrLittleEndian = value; } }

        public bool ExplictVrLittleEndian { set { _explictVrLittleEndian = value; } }

        public bool ExplictVrBigEndian { set { _explictVrBigEndian = value; } }

        public bool _implictVrLittleEndian = false;
        public bool _explictVrLittleEndian = false;
        public bool _explictVrBigEndian = false;

        public PellucidModalityWorklistSCU() { }

        protected override void SetPresentationContexts()
        {
            byte pcid = AssociationParameters.FindAbstractSyntax(FindSopClass);

            // A zero id means no context exists yet for the find SOP class; if one already exists,
            // nothing is added and the flags are ignored.
            if (0 == pcid)
            {
                pcid = AssociationParameters.AddPresentationContext(FindSopClass);

                // Syntaxes are added in the order explicit little endian, implicit little endian,
                // explicit big endian; with all flags false, the new context gets none.
                if (_explictVrLittleEndian)
                {
                    AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ExplicitVrLittleEndian);
                }

                if (_implictVrLittleEndian)
                {
                    AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ImplicitVrLittleEndian);
                }

                if (_explictVrBigEndian)
                {
                    AssociationParameters.AddTransferSyntax(pcid, TransferSyntax.ExplicitVrBigEndian);
                }
            }
        }
    }
}
