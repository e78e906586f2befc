/*
 * Declares the persisted squad model: squads, the sessions tied to them by SquadDbID, and
 * summaries whose entries link a session id and host id back to a summary and squad. Enums cover
 * session persistence and lifecycle. Squad and session properties carry Remoting.Member numbers,
 * while the summary interfaces leave their members unnumbered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Seldevel.Persistence {
  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISessionPersistenceUpdateArgs {
    [Remoting.Member(1)]
    SessionPersistenceUpdateType UpdateType { get; set; }
    [Remoting.Member(2)]
    string SessionID { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISquad {
    [Remoting.Member(1)]
    int DbID { get; set; }
    [Remoting.Member(2)]
    Guid Guid { get; set; }
    [Remoting.Member(3)]
    DateTime CreatedTimestamp { get; set; }
    [Remoting.Member(4)]
    string Description { get; set; }
    [Remoting.Member(5)]
    bool IsCurrentlyRunning { get; set; }
    [Remoting.Member(6)]
    bool IsNewlyCreated { get; set; }
    /// <summary>
    /// Deletable, HasDefaultDescription and IsSentinelSquad are get-only and unnumbered, unlike the
    /// six settable properties above them.
    /// </summary>
    bool Deletable { get; }
    bool HasDefaultDescription { get; }
    bool IsSentinelSquad { get; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISquadSession {
    [Remoting.Member(1)]
    int DbID { get; set; }
    [Remoting.Member(2)]
    string SessionID { get; set; }
    [Remoting.Member(3)]
    int SquadDbID { get; set; }
    [Remoting.Member(4)]
    string ConfigID { get; set; }
    [Remoting.Member(5)]
    int TraceInterval { get; set; }
    /// <summary>
    /// RunningState is a plain int here, the same form ISquadService.SetSessionStateAsync accepts.
    /// </summary>
    [Remoting.Member(6)]
    int RunningState { get; set; }
    [Remoting.Member(7)]
    string SentinelID { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISquadSummary {
    int DbID { get; set; }
    bool IsAllTargets { get; set; }
    Guid Guid { get; set; }
    int SquadDbID { get; set; }
    string Description { get; set; }
    List<ISquadSummaryEntry> Entries { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISquadSummaryEntry {
    int DbID { get; set; }
    int SummaryDbID { get; set; }
    int SquadDbID { get; set; }
    string SessionID { get; set; }
    int HostID { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public enum SessionPersistenceMode {
    /// <summary>
    /// PersistLocally is 0, so an unset mode keeps the session. The Display labels read Kept and
    /// Will Discard.
    /// </summary>
    [Display(Name = "Kept")] PersistLocally = 0,
    [Display(Name = "Will Discard")] AdHoc = 1,
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public enum SessionPersistenceUpdateType {
    NewSessionPersisted = 0,
    SessionDeleted = 1,
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public enum SessionState {
    /// <summary>
    /// Active is 0 and therefore the default value; Unknown is 4, the last value.
    /// </summary>
    Active = 0,
    Pause = 1,
    Archived = 2,
    [Display(Name = "Will Delete")] WillDelete = 3,
    Unknown = 4,
  }
}
