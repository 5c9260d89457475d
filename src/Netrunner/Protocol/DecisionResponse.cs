/*
 * Serves as the empty base type for every decision response.
 */
namespace Netrunner.Protocol
{
    public class DecisionResponse
    {
    }
}
