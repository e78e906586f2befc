using System;
using System.Reflection;

namespace Seldevel.Controller
{
    /// <summary>
    /// Special exception that is thrown if a controller beahaves incorrectly, can be catched but the call is invalid.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class DeletedMissingRouteDataException : Exception
    {
        public DeletedMissingRouteDataException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
