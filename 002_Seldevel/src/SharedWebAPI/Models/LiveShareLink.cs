/*
 * Stored record of one shared live-view link, holding its identifiers, recipient, owner, validity
 * window and a JSON snapshot of what is displayed. DbId is the key.
 */
using App.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SharedWebAPI.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class LiveShareLink
    {
        [Key]
        public long             DbId                 { get; set; }
        public string           ShareId              { get; set; }
        public string           SecurePW             { get; set; }
        public string           Description          { get; set; }
        public string           Notes                { get; set; }
        /// <summary>
        /// Set to true whenever a new instance is constructed, independently of ExpirationDate.
        /// </summary>
        public bool             Active               { get; set; } = true;
        public DateTime         CreationDate         { get; set; }
        /// <summary>
        /// Null means no expiration date is stored for the link.
        /// </summary>
        public DateTime?        ExpirationDate       { get; set; }
        public string           SummaryID            { get; set; }
        public string           TargetID             { get; set; }
        public string           IncidentID           { get; set; }
        public Trend            IncidentPrivilege    { get; set; }
        public string           ShareWithName        { get; set; }
        public string           ShareWithEmail       { get; set; }
        public string           Account              { get; set; }
        public string           CreatedByUser        { get; set; }
        /// <summary>
        /// Held as raw JSON text; nothing in this class parses or checks it.
        /// </summary>
        public string           DisplaySnapshotJson  { get; set; }
    }
}
