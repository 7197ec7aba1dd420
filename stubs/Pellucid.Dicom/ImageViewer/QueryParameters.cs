// Replacement for Pellucid.ImageViewer.StudyManagement (ClearCanvas API shape): query keys by name.
using System.Collections.Generic;

namespace Pellucid.ImageViewer.StudyManagement
{
    public class QueryParameters : Dictionary<string, string>
    {
    }
}
