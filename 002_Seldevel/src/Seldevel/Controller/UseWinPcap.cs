/*
 * Tri-state choice with Never 0, IfAvailable 1 and Always 2, so an unset value means Never.
 */
using System.Reflection;

namespace Seldevel.Controller;

[Obfuscation(ApplyToMembers = true)]
public enum UseWinPcap
{
    Never,
    IfAvailable,
    Always
};
