/*
 * Exposes one event through which unhandled exceptions are reported to subscribers.
 */
using System.Reflection;
using Caching;

namespace Seldevel.ExceptionManagement
{
    [Obfuscation(ApplyToMembers = true)]
    public interface IBoundaryExceptionService
    {
        public event ExceptionReportHandler OnUnHandledException;
    }
}
