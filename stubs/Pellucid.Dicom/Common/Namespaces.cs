// Replacement for the toolkit's namespaces the suite imports without using a type of them
// (Pellucid.Configuration, Pellucid.Dicom.Common, Pellucid.Dicom.Network.Scp.QueryRetrieve).
namespace Pellucid.Configuration
{
    internal static class ConfigurationNamespace
    {
    }
}

namespace Pellucid.Dicom.Common
{
    internal static class CommonNamespace
    {
    }
}

namespace Pellucid.Dicom.Network.Scp.QueryRetrieve
{
    internal static class QueryRetrieveNamespace
    {
    }
}
