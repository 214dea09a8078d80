using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OutpostServer;
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Model.Admin;
using UnityEngine;
using Xunit;

namespace Outpost.Tests
{
    /// <summary>
    /// One start of the game, as Player's Main does it, for a test that runs isolated (<c>if (Isolated.Run(this)) return;</c>):
    /// its own PersistentDataPath (PlayerPrefs and caches), the backend stand-in in-process on a loopback port (or none
    /// listening there), the AdminModel pointed at that port, the scenes registered and scene 0 loaded. Frames are then
    /// run with the RunUntil helpers, bounded in real time. Dispose stops the backend and deletes the folders it made.
    /// </summary>
    public sealed class OutpostRun : IDisposable
    {
        private readonly bool ownsDataPath;
        private readonly List<string> log = new List<string>();

        private OutpostRun(string dataPath, int port, string usersFile)
        {
            // Only a folder this run made is deleted on Dispose; a folder passed in is kept, so a
            // later start can reuse it.
            ownsDataPath = dataPath == null;
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "outpost-run-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            // A port of 0 or less takes a free loopback port.
            Port = port > 0 ? port : FreePort();
            UsersFile = usersFile;
        }

        /// <summary>Where PlayerPrefs and caches of this run live (a second run may be given the same folder).</summary>
        public string DataPath { get; }

        /// <summary>The loopback port the client's AdminModel points at.</summary>
        public int Port { get; }

        /// <summary>Where the backend keeps its users between runs (null: in memory).</summary>
        public string UsersFile { get; }

        /// <summary>The backend listening on Port, or null.</summary>
        public Backend Backend { get; private set; }

        /// <summary>Set by BootstrapManager.BootstrapComplete / BootstrapError.</summary>
        public bool BootstrapCompleted { get; private set; }
        public BootstrapStep? BootstrapErrorStep { get; private set; }

        /// <summary>Every line the game logged, with its type.</summary>
        public IReadOnlyList<string> Log => log;

        /// <summary>
        /// Starts the game. backend: start the backend on the port first. dataPath: reuse a data folder (a second start);
        /// null makes a new temp one. port: 0 takes a free one. usersFile: the backend keeps users there (null: memory).
        /// </summary>
        public static OutpostRun Start(bool backend = true, string dataPath = null, int port = 0, string usersFile = null)
        {
            var run = new OutpostRun(dataPath, port, usersFile);
            try
            {
                // Subscribed before Host.Start, so the lines logged while starting are captured
                // too.
                Host.Logged += run.OnLogged;
                Host.PersistentDataPath = run.DataPath;
                if (backend)
                {
                    run.StartBackend();
                }

                // The AdminModel is pointed at the port before Host.Start, so the game's first
                // requests already go to this run's backend.
                var adminModel = Resources.Load<AdminModel>("Data/Admin/AdminModel");
                // FromJsonOverwrite replaces only the fields in the JSON. The list holds one
                // environment and index 0 selects it.
                JsonUtility.FromJsonOverwrite("{\"environments\":[{\"uri\":\"http://127.0.0.1:" + run.Port + "\"}],\"currentEnvironmentIndex\":0}", adminModel);

                Player.Program.RegisterScenes();
                Host.Start();
                // Bootstrap results are read from the frames that the RunUntil helpers run after
                // this.
                BootstrapManager.BootstrapComplete += run.OnBootstrapComplete;
                BootstrapManager.BootstrapError += run.OnBootstrapError;
            }
            catch
            {
                // Undoes a partial start (handlers, backend, temp folder) before the exception
                // propagates.
                run.Dispose();
                throw;
            }

            return run;
        }

        /// <summary>Starts the backend on this run's port (after a start without one, or a stop), with its own data folder or another.</summary>
        public Backend StartBackend(string dataFolder = null)
        {
            // The old backend is stopped first, so two backends never listen on the same port.
            StopBackend();
            Backend = Backend.Start(new BackendOptions { HttpPort = Port, UsersFile = UsersFile, DataFolder = dataFolder });
            return Backend;
        }

        public void StopBackend()
        {
            Backend?.Stop();
            Backend = null;
        }

        /// <summary>Runs frames until the condition holds; fails the test (with the log's tail) after timeoutSeconds of real time.</summary>
        public void RunUntil(Func<bool> condition, string what, float timeoutSeconds = 15f)
        {
            // Host.RunUntil returns false when the real-time limit passes before the condition
            // holds.
            if (!Host.RunUntil(condition, timeoutSeconds))
            {
                Assert.Fail($"timed out after {timeoutSeconds}s waiting for {what}; log tail:\n{Tail(40)}");
            }
        }

        /// <summary>Runs frames until bootstrap completes; fails on a (new) bootstrap error or a timeout.</summary>
        public void RunUntilBootstrapped(float timeoutSeconds = 15f)
        {
            // Cleared so that an error from an earlier bootstrap does not end this wait at once.
            // BootstrapCompleted is not cleared, so a call after completion returns straight away.
            BootstrapErrorStep = null;
            RunUntil(() => BootstrapCompleted || BootstrapErrorStep != null, "bootstrap", timeoutSeconds);
            // The wait ends on completion or on an error; this tells the two apart.
            Assert.True(BootstrapCompleted, $"bootstrap error on step {BootstrapErrorStep}; log tail:\n{Tail(40)}");
        }

        /// <summary>Runs frames for a while of game time (timers, tweens, coroutines).</summary>
        public void RunFor(float seconds) => Host.StepFrames(Mathf.CeilToInt(seconds * 60f));

        /// <summary>The live object of that type in the loaded scenes, or null.</summary>
        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>Every live object of that type in the loaded scenes.</summary>
        public static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

        /// <summary>
        /// With fewer lines than asked, Math.Max makes the skip 0 and the whole log is returned.
        /// For example, 100 lines with Tail(40) skips 60.
        /// </summary>
        public string Tail(int lines) => string.Join("\n", log.Skip(Math.Max(0, log.Count - lines)));

        public void Dispose()
        {
            BootstrapManager.BootstrapComplete -= OnBootstrapComplete;
            BootstrapManager.BootstrapError -= OnBootstrapError;
            try
            {
                // Quitting runs inside try, so the handlers, the backend and the folder are still
                // cleaned up if it throws.
                Host.Quit();
            }
            finally
            {
                Host.Logged -= OnLogged;
                StopBackend();
                if (ownsDataPath)
                {
                    try
                    {
                        // A file still held open leaves the folder behind instead of throwing out
                        // of Dispose.
                        Directory.Delete(DataPath, true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>A loopback port free now (nothing listens there until a backend is started on it).</summary>
        public static int FreePort()
        {
            // Port 0 lets the OS pick any free loopback port. The listener is stopped at once so a
            // backend can bind that port later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void OnLogged(LogType type, string message)
        {
            lock (log)
            {
                // Plain Log lines are stored as they are; any other type is prefixed, e.g. "Error:
                // ...".
                log.Add(type == LogType.Log ? message : type + ": " + message);
            }
        }

        private void OnBootstrapComplete() => BootstrapCompleted = true;

        /// <summary>
        /// Only the step is kept; RunUntilBootstrapped reports it with the log tail.
        /// </summary>
        private void OnBootstrapError(BootstrapStep step, string error) => BootstrapErrorStep = step;
    }
}
