/*
 * Labels for special abilities, and the kinds an ability can be, from Triggered to Basic.
 */
using Netrunner.Ai;
using Netrunner.Protocol;

namespace Netrunner.Engine
{
	public enum AbilityTag
	{
		Icebreaking,
		Pump,
		Basic_ShakeTag,
		Basic_TagTrash,
		Dev_Wish
	}

	public enum AbilityType
	{
		Triggered,
		StaticTrigger,
		Paid,
		Subroutine,
		Play,
		Basic
	}
}
