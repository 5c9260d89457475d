/*
 * Signals a concession; it carries no data of its own.
 */
namespace Netrunner.Protocol
{
    public class ConcedeMessage
    {
    }
}
