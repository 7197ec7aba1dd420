// Stands in for Telerik's RadGridView (Telerik UI for WPF, not served): a data grid, here the WPF DataGrid,
// under Telerik's XAML namespace.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
    }
}
