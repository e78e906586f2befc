using System;

namespace MagHubShared.Helpers
{
    /// <summary>
    /// Names the hub derives from client IDs.
    /// </summary>
    public static class IDs
    {
        /// <summary>
        /// The Magneto of a machine is named after its machine ID: lower case, letters and digits
        /// only, so it can stand as a host name label (as the hub's certificate names it).
        /// </summary>
        public static string GetMagnetoNameFromMachineID(string machineID)
        {
            if (machineID == null)
                throw new ArgumentNullException(nameof(machineID));
            var chars = new System.Text.StringBuilder(machineID.Length);
            foreach (char c in machineID)
            {
                if (char.IsLetterOrDigit(c))
                    chars.Append(char.ToLowerInvariant(c));
            }
            string name = chars.ToString();
            return name.Length > 63 ? name.Substring(0, 63) : name;
        }
    }
}
