// Stands in for Telerik's RadDocument (Telerik UI for WPF documents, not served): a rich-text document, here a WPF FlowDocument.
using System.Windows.Documents;

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument : FlowDocument
    {
    }
}
