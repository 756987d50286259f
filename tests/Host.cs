/*
 * Runs the mod inside a test. It writes the mod's config, loads the scene and adds the plug-in
 * component, then plays the app over a loopback TCP socket on the mod's port. Requests go out as
 * one JSON line each, and a background thread parses every incoming line into a queue that WaitFor
 * searches while RunUntil advances frames. Messages are never removed from the queue, so a later
 * wait can match an earlier message. Tests run one at a time because every Host binds the same
 * port and shares the static scene state.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using BepInEx;
using ConnectorLib.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriroTia;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PriroTia.Tests
{
    /// <summary>
    /// Plays the host (loads MainScene, adds the plug-in as BepInEx would, runs frames) and the
    /// app (listens on the mod's port, sends requests, keeps every message the mod sends).
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Game time per simulated frame; Frames(2.0f) steps about forty times.
        /// </summary>
        public const float FRAME = 0.05f;

        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, NetworkClient.PORT);
        private readonly GameObject m_manager;
        /// <summary>
        /// The reader thread fills this and the test thread searches it, hence the concurrent
        /// queue.
        /// </summary>
        private readonly ConcurrentQueue<JObject> m_received = new ConcurrentQueue<JObject>();
        private TcpClient m_app;
        private StreamWriter m_writer;
        /// <summary>
        /// This is incremented before use, so the first request carries id 1.
        /// </summary>
        private uint m_nextId;

        public PriroTiaMod Mod { get; }
        public GameManager Game => GameManager.Instance;

        /// <summary>The settings are lines of the .cfg file; by default the mod connects without seeing the app.</summary>
        public Host(string settings = "[Advanced]\nAlwaysAttemptConnection = true", bool accept = true)
        {
            // The config file and listener are in place before the component is added, so the
            // settings are already on disk and a connection attempt finds a listener.
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, PriroTiaMod.GUID + ".cfg"), settings);
            m_listener.Start();
            MainScene.Load();
            m_manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(m_manager);
            Mod = m_manager.AddComponent<PriroTiaMod>();
            if (accept) Accept();
        }

        public void Accept(double seconds = 5)
        {
            // Frames keep running while the accept is pending so the mod can progress. If no
            // client arrives in time, RunUntil throws TimeoutException, which tests use to show
            // the mod did not connect.
            Task<TcpClient> pending = m_listener.AcceptTcpClientAsync();
            RunUntil(() => pending.IsCompleted, seconds);
            m_app = pending.Result;
            m_writer = new StreamWriter(m_app.GetStream()) { AutoFlush = true };
            var reader = new StreamReader(m_app.GetStream());
            new Thread(() =>
            {
                // Each line is parsed as one JSON object. The loop ends when the stream closes,
                // and IO or dispose errors from closing the socket end the thread quietly.
                try { string line; while ((line = reader.ReadLine()) != null) m_received.Enqueue(JObject.Parse(line)); }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The app goes away.</summary>
        public void CloseApp()
        {
            m_app.Close();
        }

        public void Frames(float seconds)
        {
            for (float t = 0; t < seconds; t += FRAME) Engine.RunFrame(FRAME);
        }

        public void RunUntil(Func<bool> done, double seconds = 5)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is checked before each frame, so one that is already true runs no
            // frames. The deadline uses wall-clock time, and the short sleep gives the reader
            // thread time to work.
            while (!done())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException();
                Engine.RunFrame(FRAME);
                Thread.Sleep(2);
            }
        }

        public JObject WaitFor(Func<JObject, bool> match)
        {
            // Every message seen since the start counts, so this returns the earliest match, even
            // one an earlier wait already returned.
            RunUntil(() => m_received.Any(match));
            return m_received.First(match);
        }

        /// <summary>Sends a request as the app does and returns the mod's first answer to it.</summary>
        public JObject Request(string code, string viewer = null, long? duration = null)
        {
            uint id = ++m_nextId;
            m_writer.WriteLine(JsonConvert.SerializeObject(new EffectRequest { id = id, code = code, viewer = viewer, duration = duration }));
            // Only the first message with this id is returned. Later ones with the same id, such
            // as Finished, stay in the queue for Finished to find.
            return WaitFor(m => (uint?)m["id"] == id);
        }

        public JObject Finished(JObject response)
        {
            // Matching on status as well as id skips the first response to the same request.
            return WaitFor(m => (uint?)m["id"] == (uint)response["id"] && (string)m["status"] == "Finished");
        }

        public void Dispose()
        {
            // Destroying the manager removes the plug-in. Closing the socket and stopping the
            // listener free the port for the next Host.
            Object.Destroy(m_manager);
            m_app?.Close();
            m_listener.Stop();
        }
    }
}
