/*
 * Carries the text of an error sent to the client.
 */
namespace Netrunner.Protocol
{
    public class ErrorMessage
    {
        public string Text;
    }
}
