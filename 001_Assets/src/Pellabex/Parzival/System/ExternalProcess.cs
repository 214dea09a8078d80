/*
 * Starts an external program in the constructor and routes its output: standard error lines are
 * logged as errors, standard output lines starting with "data:" are collected as a JSON payload,
 * and other lines are logged. On exit, Complete is raised with the payload parsed by MiniJSON, or
 * null when nothing was collected. With dataRequired set, an exit with no payload dispatches
 * nothing. A payload line arriving after the exit then triggers Complete from the output handler
 * instead, with the exited and completeDispatched flags shared between both handlers.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Pellabex.Parzival.System
{
    public class ExternalProcess
    {
        public delegate void CompleteEventHandler(ExternalProcess source, object data);
        
        private readonly bool dataRequired;
        private readonly Process process;

        private bool exited;
        private bool completeDispatched;
        /// <summary>
        /// Payload from every "data:" line, joined with no separator: lines "data:[1," and
        /// "data:2]" give "[1,2]".
        /// </summary>
        private string data = string.Empty;

        public event CompleteEventHandler Complete;

        public ExternalProcess(string workingDirectory, string filename, string arguments, bool dataRequired = false)
        {
            this.dataRequired = dataRequired;

            var startInfo = new ProcessStartInfo(filename, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory
            };

            process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            process.ErrorDataReceived += ProcessOnErrorDataReceived;
            process.OutputDataReceived += ProcessOnOutputDataReceived;
            process.Exited += ProcessOnExited;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        private void ProcessOnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null) return;
            Debug.LogError(e.Data);
        }

        private void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null) return;

            if (e.Data.IndexOf("data:") == 0)
            {
                data += e.Data.Substring(5);
                if (!dataRequired) return;
                // With dataRequired, this handles a payload line that arrives after the exit
                // handler found no data; completeDispatched keeps this path to a single dispatch.
                if (!exited || completeDispatched) return;
                completeDispatched = true;

                var callback = Complete;
                if (callback == null) return;
                callback(this, string.IsNullOrEmpty(data) ? null : MiniJSON.Json.Deserialize(data));
            }
            else
            {
                Debug.LogFormat("[ExternalProcess.ProcessOnOutputDataReceived] {0}", e.Data);
            }
        }

        private void ProcessOnExited(object sender, global::System.EventArgs e)
        {
            // Waits for the process to finish before exited is set and the collected data is
            // checked.
            process.WaitForExit();
            exited = true;

            Process proc = sender as Process;
            proc.ErrorDataReceived -= ProcessOnErrorDataReceived;

            if (dataRequired)
            {
                if (data != string.Empty) DispatchComplete();
            }
            else
            {
                DispatchComplete();
            }
        }

        private void DispatchComplete()
        {
            process.OutputDataReceived -= ProcessOnOutputDataReceived;
            process.Exited -= ProcessOnExited;

            completeDispatched = true;

            var callback = Complete;
            if (callback == null) return;
            callback(this, string.IsNullOrEmpty(data) ? null : MiniJSON.Json.Deserialize(data));
        }
    }
}
