namespace Netrunner.Protocol
{
    /// <summary>
    /// Next Decision has arrived. Client should finish up animations related to earlier GameState(s),
    /// showing a settled game board and potentially briefly waiting before continuing.
    /// </summary>
    public class ServerToClientRequest
    {
        public PlayerSide Side;
        /// <summary>
        /// Type names what kind of object Request holds, because a plain object field does not
        /// carry its own type when serialized.
        /// </summary>
        public string Type;
        public object Request;
    }
}
