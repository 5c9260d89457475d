namespace Netrunner.Ai
{
    /// <summary>
    /// Limits which zones of a server a hint allows.
    /// </summary>
    public enum ZoneRestriction
    {
        Unrestricted,                     // Available in all zones
        OnlyUpgrades,                    // Restricted to upgrade zones
        OnlyIce,                         // Restricted to ice zones
        UpgradesOneAssetOrAgenda         // Restricted to upgrades plus one asset or agenda
    }        
}
