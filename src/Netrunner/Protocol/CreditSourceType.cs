/*
 * Where spent credits come from: the pool, temporary credits, or a card.
 */
using Netrunner.Ai;

namespace Netrunner.Protocol
{
	public enum CreditSourceType
	{
		Pool,
		Temp,
		Card
	}
}
