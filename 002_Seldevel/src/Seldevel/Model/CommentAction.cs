/*
 * Comment edits; Insert and ADD alias Create (2), and DELETE aliases Delete (3).
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum CommentAction
    {
        None, Update, Create, Delete,
        Insert = Create, ADD = Create, DELETE = Delete
    }
}
