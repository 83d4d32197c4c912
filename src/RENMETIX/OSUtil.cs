using System;
using System.Diagnostics;
using System.IO;

namespace RENMETIX {
    // Utility functions related to the current operating system.
    public static class OSUtil {
        // Opens the given path in the file explorer.
        public static void openInFileExplorer(string path) {
            // Quotes are stripped from the path so it cannot end the quoted argument early.
            StartExternalProcess.Start("explorer.exe /select, " + '"' + (path ?? "").Replace("\"", "") + '"', Directory.GetCurrentDirectory(), false);
        }

        // Gets the number of GPUs we have available (disregarding the actual card itself, only queries whether multi-GPU is even a thing).
        public static int getGpuCount() {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer) {
                // Output is one header line followed by one line per video controller, so the line
                // count minus one gives the GPU count.
                ProcessStartInfo startInfo = new ProcessStartInfo("cmd", "/c wmic path win32_videocontroller get caption");
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                using Process cmdProcess = new Process();
                cmdProcess.StartInfo = startInfo;
                cmdProcess.Start();

                String output = cmdProcess.StandardOutput.ReadToEnd();
                return (output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length - 1);
            } else {
                // Platforms other than Windows always report a single GPU.
                return 1;
            }
        }
    }
}
