using System;

namespace FenleNo.Core.Services
{
    /// <summary>Thrown when the backend's HTTP port is already taken before the backend is started.</summary>
    public sealed class BackendPortBusyException : Exception
    {
        /// <summary>
        /// This is the http_port read from config.toml, or the default when none is set.
        /// </summary>
        public int Port { get; }

        public BackendPortBusyException(int port)
            : base($"Port {port} is already in use.")
        {
            Port = port;
        }
    }
}
