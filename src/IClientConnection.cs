using System.Collections.Generic;

/// <summary>
/// Arbitrary duplex connection between a client and a server over which text messages can be sent.
/// </summary>
public interface IClientConnection
{
    // It falls to the client to serialize and deserialize messages as text.
    void Send(string str);

    /// <summary>
    /// Returns the text messages received since the last call; the client deserializes them.
    /// </summary>
    List<string> RetrieveMessages();

    bool IsConnected();

    void Disconnect();
}
