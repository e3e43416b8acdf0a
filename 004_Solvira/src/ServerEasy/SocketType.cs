namespace ServerEasy
{
    /// <summary>
    /// Transport of a ServerEasy connection.
    /// </summary>
    public enum SocketType
    {
        TCP,
        WebSocket
    }
}
