using System;

namespace Seldevel.ImportExport
{
    /// <summary>
    /// A trace file whose checksum is missing or does not match the one expected for it.
    /// </summary>
    public class CrcValidationFailedException : Exception
    {
        public CrcValidationFailedException(bool hasCrc)
        {
            HasCrc = hasCrc;
        }

        /// <summary>The file carried a checksum (it did not match); false when it had none.</summary>
        public bool HasCrc { get; }
    }
}
