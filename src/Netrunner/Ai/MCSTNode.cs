using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using Netrunner.Protocol;

namespace Netrunner.Ai
{
    /// <summary>
    /// One decision in the search tree: the session reached by submitting Response from the
    /// parent's session, and the statistics the search gathers for it.
    /// </summary>
    public class MCSTNode
    {
        public int Id;
        public GameSession Session;
        /// <summary>
        /// Null at the root, which stands for the starting session itself.
        /// </summary>
        public DecisionResponse Response;
        public PlayerSide DecidingPlayer;
        public MCSTNode Parent;
        public List<MCSTNode> Children = new List<MCSTNode>();
        public double Value;
        public double TotalValue;
        public double Visits;
        public bool Succeeded;

        public MCSTNode(int id, GameSession session, DecisionResponse response, PlayerSide decidingPlayer, MCSTNode parent)
        {
            Id = id;
            Session = session;
            Response = response;
            DecidingPlayer = decidingPlayer;
            Parent = parent;
        }

        /// <summary>
        /// The root is at depth 0.
        /// </summary>
        public int Depth
        {
            get { return Parent == null ? 0 : Parent.Depth + 1; }
        }

        public int TotalDescendants
        {
            get { return Children.Count + Children.Sum(child => child.TotalDescendants); }
        }

        /// <summary>
        /// The path of child positions from the root, e.g. "0.2.1" for the second child of the
        /// root's third child.
        /// </summary>
        public string Address
        {
            get { return Parent == null ? "0" : Parent.Address + "." + Parent.Children.IndexOf(this); }
        }

        /// <summary>
        /// Sum of the squared differences between each child's value and the value at the same
        /// position in the given list.
        /// </summary>
        public double GetChildrenSquareDeviationFrom(List<double> average)
        {
            double deviation = 0;
            for (int i = 0; i < Children.Count && i < average.Count; i++)
            {
                deviation += (Children[i].Value - average[i]) * (Children[i].Value - average[i]);
            }
            return deviation;
        }

        public override string ToString()
        {
            string move = Parent == null ? "Root" : MonteCarloSearchTree.GetResponseAsString(Response, Parent.Session, DecidingPlayer);
            return "[" + Id + " " + move + " " + Value.ToString("F2") + " (" + Visits + " visits)" + (Succeeded ? " !" : "") + "]";
        }
    }
}
