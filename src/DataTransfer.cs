/*
 * Keeps one TCP connection to the alarm server, opened by ConnectAsync or Reconnect through
 * OpenAsync. OpenAsync swaps in the new client and stream together under m_sendLock. Each opened
 * client gets its own background ReadFrames loop, which decodes UTF-8 into a buffer, cuts whole
 * frames out with NextFrame and posts each one to the UI thread. SendMessageAsync and Close share
 * the same lock, so a write and a teardown of the stream cannot overlap. StartPing repeats an
 * empty frame on a timer until StopPing or Disconnect.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MagnuM.Core.DataTransfer))]

namespace MagnuM.Core
{
    /// <summary>
    /// One TCP connection to the alarm server. Each message goes out framed by
    /// Constants.ServerMessagePrefix and ServerMessageSuffix; each whole frame that comes in is
    /// raised, frame and all, on the UI thread.
    /// </summary>
    public class DataTransfer : IDataTransfer
    {
        /// <summary>
        /// Used both as the delay before the first ping and as the period after it; an empty
        /// message still goes out as the frame "&lt;&gt;".
        /// </summary>
        private static readonly TimeSpan PingInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Guards m_client and m_stream as a pair: OpenAsync, Close and SendMessageAsync touch them
        /// only while holding it, so a sender sees both set or both null.
        /// </summary>
        private readonly object m_sendLock = new object();
        private TcpClient m_client;
        private NetworkStream m_stream;
        private Timer m_ping;
        private string m_host;
        private int m_port;

        public event Action<string> MessageRecived;
        public event Action Connected;
        public event Action Disconnected;
        public event Action OnReconnect;
        public event Action<string> Error;

        public async Task<bool> ConnectAsync(string url, int port)
        {
            // Kept so that Reconnect can open the same endpoint again without arguments.
            m_host = url;
            m_port = port;
            // On failure OpenAsync has already raised Error, so Connected is not raised and no
            // reader starts.
            if (!await OpenAsync())
                return false;

            // The reader is handed this exact client so that it can later tell whether it still
            // belongs to the connection in use.
            StartReading(m_client);
            Connected?.Invoke();
            return true;
        }

        private async Task<bool> OpenAsync()
        {
            var client = new TcpClient();
            try
            {
                // The attempt runs on a local client, and the fields are replaced only after it
                // succeeds, so a failed attempt leaves them as they were.
                await client.ConnectAsync(m_host, m_port);
            }
            catch (Exception ex)
            {
                client.Dispose();
                Error?.Invoke(ex.Message);
                return false;
            }

            lock (m_sendLock)
            {
                m_client = client;
                m_stream = client.GetStream();
            }
            return true;
        }

        public void Disconnect()
        {
            StopPing();
            Close();
        }

        private void Close()
        {
            lock (m_sendLock)
            {
                // Disposing the client ends the pending read of its reader; since m_client no
                // longer points at it, that reader raises no Disconnected.
                m_client?.Dispose();
                m_client = null;
                m_stream = null;
            }
        }

        public async void Reconnect()
        {
            // Closing first makes the old reader see a different m_client and stay silent;
            // OnReconnect is raised in place of Connected, before the new reader starts.
            Close();
            if (!await OpenAsync())
                return;

            OnReconnect?.Invoke();
            StartReading(m_client);
        }

        /// <summary>
        /// A message that cannot go out is reported through Error.
        /// </summary>
        public Task SendMessageAsync(string message)
        {
            // The frame is built outside the lock; for example, "ABC" becomes the UTF-8 bytes of
            // "<ABC>".
            var frame = Encoding.UTF8.GetBytes(Constants.ServerMessagePrefix + message + Constants.ServerMessageSuffix);
            try
            {
                lock (m_sendLock)
                {
                    // A send while disconnected is reported through Error like any failed write
                    // instead of being thrown. The write itself is synchronous, and the returned
                    // task is already complete either way.
                    if (m_stream == null)
                        throw new InvalidOperationException("not connected");
                    m_stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex.Message);
            }
            return Task.CompletedTask;
        }

        public void StartPing()
        {
            // Restarting disposes any earlier timer, so at most one ping timer runs at a time.
            StopPing();
            // The callback runs on a thread-pool thread; the lock in SendMessageAsync keeps its
            // frames whole among the app's own.
            m_ping = new Timer(_ => SendMessageAsync(string.Empty), null, PingInterval, PingInterval);
        }

        public void StopPing()
        {
            m_ping?.Dispose();
            m_ping = null;
        }

        private void StartReading(TcpClient client)
        {
            Task.Run(() => ReadFrames(client));
        }

        private async Task ReadFrames(TcpClient client)
        {
            var received = new StringBuilder();
            var buffer = new byte[4096];
            // One decoder is used across reads, so a multi-byte character split between two reads
            // is completed on the next read. chars is sized by GetMaxCharCount, so one full buffer
            // always fits.
            var decoder = Encoding.UTF8.GetDecoder();
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            try
            {
                var stream = client.GetStream();
                int count;
                // A read of zero bytes means the server closed the connection; the loop ends and
                // falls through to the Disconnected check.
                while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    received.Append(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
                    // Any tail after the last whole frame stays in received for the next read.
                    RaiseWholeFrames(received);
                }
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is System.IO.IOException || ex is InvalidOperationException)
            {
            }

            // Only the connection in use reports its end; one closed on purpose does not.
            if (client == m_client)
                Device.BeginInvokeOnMainThread(() => Disconnected?.Invoke());
        }

        private void RaiseWholeFrames(StringBuilder received)
        {
            string frame;
            while ((frame = NextFrame(received)) != null)
            {
                // frame is declared outside the loop and is overwritten by the next NextFrame call
                // (finally with null), so each posted lambda needs its own copy.
                var whole = frame;
                Device.BeginInvokeOnMainThread(() => Raise(whole));
            }
        }

        /// <summary>
        /// Takes the first whole frame, prefix and suffix included, out of what was received;
        /// null while there is none.
        /// </summary>
        public static string NextFrame(StringBuilder received)
        {
            // Example: received "x<AB><C" gives start 1 and end 4; the first 5 characters "x<AB>"
            // are removed and "<AB>" is returned. The next call finds no ">" after "<" and returns
            // null, leaving "<C".
            var text = received.ToString();
            var start = text.IndexOf(Constants.ServerMessagePrefix, StringComparison.Ordinal);
            // The suffix is searched for only after the prefix. For ">x<A>", start is 2 and end is
            // 4, all 5 characters are removed and "<A>" is returned.
            var end = start < 0 ? -1 : text.IndexOf(Constants.ServerMessageSuffix, start + Constants.ServerMessagePrefix.Length, StringComparison.Ordinal);
            if (end < 0)
                return null;

            received.Remove(0, end + Constants.ServerMessageSuffix.Length);
            return text.Substring(start, end + Constants.ServerMessageSuffix.Length - start);
        }

        /// <summary>
        /// A frame its reader cannot use (one it cannot decrypt, say) is reported through Error.
        /// </summary>
        private void Raise(string frame)
        {
            try
            {
                // An exception from a handler is turned into Error here, so it does not escape the
                // UI-thread callback.
                MessageRecived?.Invoke(frame);
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex.Message);
            }
        }
    }
}
