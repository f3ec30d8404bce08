// Stand-in for the outside library Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling,
// written from its callers: only the interface the code implements.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    /// <summary>
    /// Decides whether an exception is transient, i.e. whether the failed operation may be retried.
    /// </summary>
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }
}
