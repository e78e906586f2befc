using Seldevel.Network;

namespace A
{
    /// <summary>
    /// Reads a stored IP mask back into the rule alerts match with.
    /// </summary>
    public static class IpMaskParser
    {
        public static IpMaskRule A(string maskText)
        {
            return IpMaskRule.Create(maskText);
        }
    }
}
