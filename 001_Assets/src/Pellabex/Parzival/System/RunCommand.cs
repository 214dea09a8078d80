/*
 * Runs an external program, started in the constructor, and collects each line of its standard
 * output and standard error into two buffers. When the process exits, ExitStatus is set. The
 * completion callback then receives the exit code, the output text and the error text, after which
 * all process handlers are detached.
 */
using System.Text;
using System.Diagnostics;
using EventArgs = System.EventArgs;

namespace Pellabex.Parzival.System
{
    public class RunCommand
    {
        public delegate void CompleteCallback(int exitStatus, string stdin, string stdout);

        public int ExitStatus { get; private set; }
        public readonly StringBuilder Stdout = new StringBuilder();
        public readonly StringBuilder Stderr = new StringBuilder();

        private CompleteCallback complete;
        private readonly Process process;
        
        public RunCommand(string workingDirectory, string filename, string arguments, CompleteCallback complete)
        {
            this.complete = complete;
            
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
            // A null line marks the end of the redirected stream and adds nothing.
            if (e.Data == null) return;
            // Each line is stored with a trailing newline, so lines "a" and "b" produce "a\nb\n".
            Stderr.Append(e.Data + "\n");
        }

        private void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null) return;
            Stdout.Append(e.Data + "\n");
        }

        private void ProcessOnExited(object sender, EventArgs e)
        {
            ExitStatus = process.ExitCode;
            DispatchComplete();
        }

        private void DispatchComplete()
        {
            if (complete != null)
            {
                // Arguments are passed in order: exit code, standard output text, standard error
                // text.
                complete.Invoke(process.ExitCode, Stdout.ToString(), Stderr.ToString());
            }
            // Handlers are detached after the callback so no further lines or exit events reach
            // this instance.
            process.Exited -= ProcessOnExited;
            process.ErrorDataReceived -= ProcessOnErrorDataReceived;
            process.OutputDataReceived -= ProcessOnOutputDataReceived;
        }
    }
}
