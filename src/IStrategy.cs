using Netrunner.Protocol;

/// <summary>
/// Strategy pattern for Client's decision handling.
/// </summary>
public interface IStrategy
{
    /// <summary>
    /// Turns one decision request into its response.
    /// </summary>
    DecisionResponse GetResponse(DecisionRequest req);
}
