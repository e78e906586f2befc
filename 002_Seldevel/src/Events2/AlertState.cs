namespace Events2;

public enum AlertState
{
    None,

    Silenced,

    Acknowledged
}
