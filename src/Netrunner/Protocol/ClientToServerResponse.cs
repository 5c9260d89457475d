/*
 * Carries a decision response tagged with its id and a type string.
 */
namespace Netrunner.Protocol
{
    public class ClientToServerResponse
    {
        public int ResponseId;
        public string Type;
        public object Response;
    }
}
