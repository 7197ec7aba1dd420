// Replacement for the Pellucid toolkit: namespaces the worklist/MPPS callers import but call nothing from.
namespace Pellucid.ImageViewer.StudyManagement.Dicom
{
    internal static class WorklistImports
    {
    }
}

namespace Pellucid.Dicom.Definitions
{
    internal static class WorklistImports
    {
    }
}

namespace Pellucid.Configuration
{
    internal static class WorklistImports
    {
    }
}

namespace Pellucid.Common.Dicom
{
    internal static class WorklistImports
    {
    }
}
