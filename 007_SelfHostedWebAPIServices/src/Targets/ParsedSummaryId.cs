using System;
using Identifiers;
using SharedWebAPI.Models;

namespace Targets
{
    /// <summary>
    /// A web summary ID taken apart: a summary's is SUMMARY_ID_PREFIX + its encoded unique ID,
    /// an agent's is AgentPrefix + the agent's unique ID.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public struct ParsedSummaryId
    {
        public const string AgentPrefix = "agt_";
        public const string SentinelConfigPrefix = "cfg_";
        public const string SessionIDSeparator = ":";

        public string UniqueID { get; }
        public SummaryFormat SummaryFormat { get; }

        public ParsedSummaryId(string uniqueID, SummaryFormat format)
        {
            UniqueID = uniqueID;
            SummaryFormat = format;
        }

        public ParsedSummaryId(long id, SummaryFormat format) : this(id.ToString(), format)
        {
        }

        public SummaryFormat GetSummaryFormat() => SummaryFormat;

        public string Format()
        {
            return SummaryFormat == SummaryFormat.Agent
                ? AgentPrefix + UniqueID
                : WebConstants.SUMMARY_ID_PREFIX + IdCodec.Encode(UniqueID);
        }

        public string Encode() => Format();

        public override string ToString() => Format();

        public static bool TryParse(string webId, ref ParsedSummaryId parsed)
        {
            if (string.IsNullOrEmpty(webId))
                return false;
            if (webId.StartsWith(WebConstants.SUMMARY_ID_PREFIX, StringComparison.Ordinal))
            {
                parsed = new ParsedSummaryId(IdCodec.Decrypt(webId.Substring(WebConstants.SUMMARY_ID_PREFIX.Length)), SummaryFormat.Summary);
                return true;
            }
            if (webId.StartsWith(AgentPrefix, StringComparison.Ordinal))
            {
                parsed = new ParsedSummaryId(webId.Substring(AgentPrefix.Length), SummaryFormat.Agent);
                return true;
            }
            return false;
        }

        public static ParsedSummaryId Parse(string webId)
        {
            ParsedSummaryId parsed = default;
            if (!TryParse(webId, ref parsed))
                throw new FormatException("Not a summary ID: " + webId);
            return parsed;
        }

        /// <summary>The web session ID under which a sentinel's configuration link is opened.</summary>
        public static string BuildFullSentinelConfigSessionID(string configLinkID)
        {
            return string.IsNullOrEmpty(configLinkID) ? configLinkID : SentinelConfigPrefix + configLinkID;
        }
    }
}
