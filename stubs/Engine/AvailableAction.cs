// Stand-in for the game's rules engine and server: an action a player may take (the plain game, no card abilities).
namespace Netrunner.Engine
{
    /// <summary>
    /// An action with the cards and server it names; a corp install with no Server makes a new
    /// remote server.
    /// </summary>
    public partial class AvailableAction
    {
        public PlayerActionType Type { get; set; }
        public CardInstance Card1 { get; set; }
        public CardInstance Card2 { get; set; }
        public Server Server { get; set; }

        public override string ToString()
        {
            string text = Type.ToString();
            if (Card1 != null)
                text += " " + Card1.Info.Title;
            if (Card2 != null)
                text += " with " + Card2.Info.Title;
            if (Server != null)
                text += " on " + Server;
            else if (Type == PlayerActionType.InstallCorp)
                text += " on a new remote server";
            return text;
        }
    }
}
