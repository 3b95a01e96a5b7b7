// Stand-in for the Azure Relay hybrid-connection library. A listener address sb://host:port/name
// (a local namespace from the auth stand-in) becomes a TCP listener on host:port; each accepted
// socket is a HybridConnectionStream.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Microsoft.Azure.Relay
{
    public class RelayException : Exception
    {
        public RelayException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class TokenProvider
    {
        public string Token { get; }

        private TokenProvider(string token) { Token = token; }

        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string sharedAccessSignature)
        {
            if (string.IsNullOrWhiteSpace(sharedAccessSignature))
                throw new ArgumentException("A shared access signature is required.", nameof(sharedAccessSignature));
            return new TokenProvider(sharedAccessSignature);
        }
    }

    public class HybridConnectionListener
    {
        private readonly Uri address;
        private TcpListener listener;

        /// <summary>
        /// The token is used only for the null check, whereas the real listener uses it to
        /// authenticate with the Relay service.
        /// </summary>
        public HybridConnectionListener(Uri address, TokenProvider tokenProvider)
        {
            if (tokenProvider == null) throw new ArgumentNullException(nameof(tokenProvider));
            this.address = address;
        }

        public event EventHandler Connecting;
        public event EventHandler Offline;
        public event EventHandler Online;

        public Task OpenAsync()
        {
            Connecting?.Invoke(this, EventArgs.Empty);
            try
            {
                // Unlike the real listener, which connects out to the Relay service, this opens a
                // local TCP listener. A host other than localhost must be an IP literal, or Parse
                // fails and surfaces as RelayException.
                var host = address.Host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(address.Host);
                listener = new TcpListener(host, address.Port);
                listener.Start();
            }
            catch (Exception ex)
            {
                throw new RelayException("Could not open " + address + ": " + ex.Message, ex);
            }
            Online?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(0);
        }

        public Task CloseAsync()
        {
            listener?.Stop();
            listener = null;
            Offline?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(0);
        }

        public async Task<HybridConnectionStream> AcceptConnectionAsync()
        {
            var l = listener ?? throw new RelayException("The listener is not open.");
            var client = await l.AcceptTcpClientAsync();
            return new HybridConnectionStream(client);
        }
    }

    /// <summary>A connected client's duplex stream.</summary>
    public class HybridConnectionStream : Stream
    {
        private readonly TcpClient client;
        private readonly NetworkStream inner;

        internal HybridConnectionStream(TcpClient client)
        {
            this.client = client;
            inner = client.GetStream();
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken token) => inner.ReadAsync(buffer, offset, count, token);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing) { inner.Dispose(); client.Close(); }
            base.Dispose(disposing);
        }
    }
}
