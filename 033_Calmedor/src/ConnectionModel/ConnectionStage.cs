namespace ConnectionModel
{
    /// <summary>
    /// Whether a RAS dial may still be repeated once: the first dial is, a repeated one is not.
    /// </summary>
    internal enum ConnectionStage
    {
        None,
        Dialing
    }
}
