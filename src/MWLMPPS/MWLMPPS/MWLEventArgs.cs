using System;

namespace MWLMPPS
{
    /// <summary>
    /// Arguments of the worklist and MPPS error and completion events
    /// </summary>
    public class MWLEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of the worklist completion event
    /// </summary>
    public class MWLItemsEvents : EventArgs
    {
    }
}
