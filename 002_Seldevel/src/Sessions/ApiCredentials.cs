/*
 * Holds a primary and a secondary API key, each marked with the Setting attribute, and reports
 * whether both are present.
 */
using Seldevel.Common;
using Seldevel.Settings;

namespace Sessions {
    public class ApiCredentials {
        private string primaryKey;
        private string secondaryKey;

        [Setting("", ProductOS.NotSpecified, true)]
        public string PrimaryKey {
            get { return this.primaryKey; }
            set { this.primaryKey = value; }
        }
        [Setting("", ProductOS.NotSpecified, true)]
        public string SecondaryKey {
            get { return this.secondaryKey; }
            set { this.secondaryKey = value; }
        }

        public bool HasBothKeys() {
            // Null, empty or whitespace-only keys count as missing, so a primary key of " " gives
            // false whatever the secondary key holds.
            return string.IsNullOrWhiteSpace(this.PrimaryKey) == false &&
                    string.IsNullOrWhiteSpace(this.SecondaryKey) == false;
        }
    }
}
