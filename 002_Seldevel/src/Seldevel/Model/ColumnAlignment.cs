/*
 * Horizontal column alignment: Left 0, Center 1, Right 2.
 */
using System.Reflection;

namespace Seldevel.Model
{
    [Obfuscation(ApplyToMembers = true)]
    public enum ColumnAlignment
    {
        Left, Center, Right
    }
}
