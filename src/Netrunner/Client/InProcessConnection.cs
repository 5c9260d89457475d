/*
 * Links two in-memory endpoints: Send appends to the other end's queue, and RetrieveMessages
 * drains this end's own queue in send order.
 */
using System.Collections.Generic;

namespace Netrunner.Client
{
    /// <summary>
    /// One end of a connection inside this process: what one end sends, the other end retrieves.
    /// </summary>
    public class InProcessConnection : IClientConnection
    {
        private readonly List<string> mReceived = new List<string>();
        private InProcessConnection mOtherEnd;
        private bool mConnected = true;

        /// <summary>
        /// Each end must come from CreatePair, because a separately built instance has no other
        /// end.
        /// </summary>
        public static (InProcessConnection, InProcessConnection) CreatePair()
        {
            var a = new InProcessConnection();
            var b = new InProcessConnection();
            a.mOtherEnd = b;
            b.mOtherEnd = a;
            return (a, b);
        }

        public void Send(string str)
        {
            // Disconnect does not stop delivery; it only changes what IsConnected reports.
            mOtherEnd.mReceived.Add(str);
        }

        public List<string> RetrieveMessages()
        {
            // The queue is copied and then cleared, so anything sent later waits for the next
            // call.
            var messages = new List<string>(mReceived);
            mReceived.Clear();
            return messages;
        }

        public bool IsConnected()
        {
            // Either end disconnecting makes both ends report false.
            return mConnected && mOtherEnd.mConnected;
        }

        public void Disconnect()
        {
            mConnected = false;
        }
    }
}
