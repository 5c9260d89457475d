/*
 * Why a player is asked to choose cards; None is the default.
 */
using Netrunner.Ai;
using Netrunner.Engine;

namespace Netrunner.Protocol
{
	public enum ChooseCardsRequestReason
	{
		None,
		InstallTrash,
		EffectCost,
		Search,
		ChooseTargets,
		EotDiscard
	}
}
