using Netrunner.Engine;

namespace Netrunner.Ai
{
    /// <summary>
    /// The run the runner plans to make next; Server is null when none is planned.
    /// </summary>
    public class RunPlanning
    {
        public Server Server;
        public double Potential;
        /// <summary>
        /// The run is made to make the corp spend (rez ice), not for what lies in the server.
        /// </summary>
        public bool IsRunToTax;
    }
}
