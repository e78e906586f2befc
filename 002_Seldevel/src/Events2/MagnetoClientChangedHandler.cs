namespace Events2
{
    /// <summary>
    /// Represents a function that accepts no parameters.
    /// </summary>
    public delegate void MagnetoClientChangedHandler();
}
