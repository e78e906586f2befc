namespace Events2
{
    /// <summary>
    /// Describes events use to moderate alert notification scrolling and scheduling
    /// </summary>
    /// <param name="args">Details about why the alert has been silenced or acknowledged</param>
    public delegate void AlertStateChangedHandler(AlertState args);
}
