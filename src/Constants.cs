namespace MagnuM
{
    /// <summary>
    /// Values of the alarm server's protocol.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Pads a key part that is shorter than its place in the key.
        /// </summary>
        public const string FillingKeyVoids = "0";

        /// <summary>
        /// Each message on the wire is framed by these; neither is a base64 character.
        /// </summary>
        public const string ServerMessagePrefix = "<";
        public const string ServerMessageSuffix = ">";
    }
}
