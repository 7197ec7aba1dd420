// Replacement for the toolkit's namespaces the suite imports without using a type of them
// (Pellucid.Configuration, Pellucid.Dicom.Common, Pellucid.Dicom.Network.Scp.QueryRetrieve,
// Pellucid.Dicom.Network.Messages, Pellucid.Dicom.Network.Messages.Services).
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

namespace Pellucid.Dicom.Network.Messages
{
    internal static class MessagesNamespace
    {
    }
}

namespace Pellucid.Dicom.Network.Messages.Services
{
    internal static class ServicesNamespace
    {
    }
}
