namespace Sessions
{
    internal sealed class FnvHash
    {
        /// <summary>
        /// Default hash code for null value of string.
        /// </summary>
        const uint NullHash = 0;
        /// <summary>
        /// 32-bit Fowler–Noll–Vo (FNV-1a) offset basis (2166136261).
        /// </summary>
        const uint OffsetBasis = unchecked(2166136261U);
        /// <summary>
        /// 32-bit Fowler–Noll–Vo (FNV-1a) prime.
        /// </summary>
        const uint Prime = 16777619U;
        #region Methods

        internal static uint ComputeHash(string value)
        {
            uint hash = NullHash;

            if (value != null)
            {
                hash = OffsetBasis;
                for (int i = 0; i < value.Length; ++i)
                {
                    hash = unchecked(((value[i] ^ hash) * Prime));
                }
            }

            return hash;
        }
        #endregion
    }
}
