using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ConnectorLib.JSON;
using Newtonsoft.Json;

namespace PriroTia
{
    /// <summary>
    /// The mod's connection to the PriroTia app on this machine: one JSON message per line each
    /// way. Requests are read on the client's own thread and handed to the plug-in, which runs
    /// them on the main thread; the link is made again whenever it drops.
    /// </summary>
    public class NetworkClient : IDisposable
    {
        #region Fields

        /// <summary>Where the app listens; the app stand-in listens on the same port.</summary>
        public const string HOST = "127.0.0.1";
        public const int PORT = 51337;

        /// <summary>The app's process; unless AlwaysAttemptConnection is on, the mod connects only while it runs.</summary>
        public const string APP_PROCESS_NAME = "PriroTia";
        public const string NO_APP = "No PriroTia app on this machine";

        /// <summary>How long to wait before connecting again.</summary>
        private const int RETRY_MILLISECONDS = 2000;

        private readonly PriroTiaMod m_mod;
        private readonly object m_sendLock = new object();
        private readonly AutoResetEvent m_wake = new AutoResetEvent(false);
        private TcpClient m_tcp;
        private StreamWriter m_writer;
        private volatile bool m_disposed;
        private volatile bool m_reconnectNow;

        #endregion
        #region Properties

        public bool Connected { get; private set; }
        public bool AppDetected { get; private set; }
        /// <summary>The last change of the connection, shown as a message when it changes.</summary>
        public string Status { get; private set; } = "Connecting to PriroTia";
        public string LastError { get; private set; }
        public string Address => $"{HOST}:{PORT}";

        #endregion
        #region Constructors

        public NetworkClient(PriroTiaMod mod)
        {
            m_mod = mod;
        }

        #endregion
        #region Methods

        public void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "PriroTia client" }.Start();
        }

        /// <summary>Sends a message to the app; false when there is no link or the write fails.</summary>
        public bool Send(object message)
        {
            string json = JsonConvert.SerializeObject(message);
            lock (m_sendLock)
            {
                if (m_writer == null)
                    return false;
                try
                {
                    m_writer.WriteLine(json);
                    return true;
                }
                catch (Exception e)
                {
                    LastError = e.Message;
                    return false;
                }
            }
        }

        /// <summary>Drops the link and connects again at once.</summary>
        public void Reconnect()
        {
            m_reconnectNow = true;
            Drop();
        }

        public void Dispose()
        {
            m_disposed = true;
            Drop();
        }

        private void Drop()
        {
            lock (m_sendLock)
            {
                m_tcp?.Close();
            }
            m_wake.Set();
        }

        private void Run()
        {
            while (!m_disposed)
            {
                AppDetected = DetectApp();
                if (!AppDetected && !m_mod.ModConfig.AlwaysAttemptConnection.Value)
                {
                    SetStatus(NO_APP);
                    m_wake.WaitOne(RETRY_MILLISECONDS);
                    continue;
                }
                try
                {
                    using (var tcp = new TcpClient())
                    {
                        tcp.Connect(HOST, PORT);
                        NetworkStream stream = tcp.GetStream();
                        lock (m_sendLock)
                        {
                            if (m_disposed)
                                return;
                            m_tcp = tcp;
                            m_writer = new StreamWriter(stream) { AutoFlush = true };
                        }
                        Connected = true;
                        SetStatus("Connected to PriroTia");
                        m_mod.GameStateManager.RequestStateResend();
                        var reader = new StreamReader(stream);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Trim().Length == 0)
                                continue;
                            var request = JsonConvert.DeserializeObject<EffectRequest>(line);
                            m_mod.Post(() => m_mod.Dispatch(request));
                        }
                    }
                }
                catch (Exception e)
                {
                    LastError = e.Message;
                }
                lock (m_sendLock)
                {
                    m_tcp = null;
                    m_writer = null;
                }
                if (Connected)
                    SetStatus("Lost the connection to PriroTia");
                Connected = false;
                if (!m_reconnectNow)
                    m_wake.WaitOne(RETRY_MILLISECONDS);
                m_reconnectNow = false;
            }
        }

        private void SetStatus(string status)
        {
            if (status == Status)
                return;
            Status = status;
            m_mod.Post(() => m_mod.ShowGameUiMessage(status));
        }

        private static bool DetectApp()
        {
            Process[] found = Process.GetProcessesByName(APP_PROCESS_NAME);
            foreach (Process process in found)
                process.Dispose();
            return found.Length > 0;
        }

        #endregion
    }
}
