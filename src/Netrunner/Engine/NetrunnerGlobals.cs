/*
 * Holds shared static version values: a string constant plus client and server Version objects,
 * both major 0, minor 5.
 */
using System;

namespace Netrunner.Engine
{
    public static class NetrunnerGlobals
    {
        public const string LatestComprehensiveRulesForComments = "v24.03";

        public static readonly Version ClientVersion = new Version(0, 5);
        public static readonly Version ServerVersion = new Version(0, 5);
    }
}
