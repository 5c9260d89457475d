/*
 * The four server kinds; HQ is 0 and so the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Netrunner.Engine;

namespace Netrunner.Protocol
{
	public enum ServerType { HQ, RnD, Archives, Remote }
}
