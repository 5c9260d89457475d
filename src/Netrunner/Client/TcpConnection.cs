using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Netrunner.Client
{
    /// <summary>
    /// A connection over TCP carrying one text message per line. Reads never block: each
    /// RetrieveMessages takes what has arrived and keeps a partial last line for the next call.
    /// </summary>
    public class TcpConnection : IClientConnection
    {
        private readonly TcpClient mClient;
        private readonly NetworkStream mStream;
        private readonly Decoder mDecoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder mPending = new StringBuilder();
        private readonly byte[] mBytes = new byte[8192];
        private readonly char[] mChars = new char[8192];

        public TcpConnection(string host, int port) : this(new TcpClient(host, port))
        {
        }

        public TcpConnection(TcpClient client)
        {
            mClient = client;
            mStream = client.GetStream();
        }

        /// <summary>
        /// A connection the other end has closed is closed here too, and the message is dropped.
        /// </summary>
        public void Send(string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str + "\n");
            try
            {
                mStream.Write(bytes, 0, bytes.Length);
            }
            catch (IOException)
            {
                mClient.Close();
            }
        }

        public List<string> RetrieveMessages()
        {
            while (mClient.Connected && mStream.DataAvailable)
            {
                int count = mStream.Read(mBytes, 0, mBytes.Length);
                mPending.Append(mChars, 0, mDecoder.GetChars(mBytes, 0, count, mChars, 0));
            }

            var messages = new List<string>();
            string text = mPending.ToString();
            int lineEnd = text.LastIndexOf('\n');
            if (lineEnd >= 0)
            {
                messages.AddRange(text.Substring(0, lineEnd).Split('\n'));
                mPending.Remove(0, lineEnd + 1);
            }
            return messages;
        }

        public bool IsConnected()
        {
            return mClient.Connected;
        }

        public void Disconnect()
        {
            mClient.Close();
        }
    }
}
