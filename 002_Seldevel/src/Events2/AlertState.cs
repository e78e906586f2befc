/*
 * Four alert states: Action equals Alert (3), while Clear and Okay equal None (0).
 */
namespace Events2;

public enum AlertState
{
    None,

    Silenced,

    Acknowledged,

    Alert,

    Action = Alert,

    Clear = None,

    Okay = None
}
