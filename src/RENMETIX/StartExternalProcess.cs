using System.Diagnostics;

namespace RENMETIX {
    // Starts programs outside the game.
    public static class StartExternalProcess {
        // Starts the program named before the first space of commandLine, with the rest as its
        // arguments, in workingDirectory; waits for it to exit when waitForExit is set.
        public static void Start(string commandLine, string workingDirectory, bool waitForExit) {
            int split = commandLine.IndexOf(' ');
            ProcessStartInfo startInfo = new ProcessStartInfo(split < 0 ? commandLine : commandLine.Substring(0, split), split < 0 ? "" : commandLine.Substring(split + 1));
            startInfo.WorkingDirectory = workingDirectory;
            startInfo.UseShellExecute = false;
            using (Process process = Process.Start(startInfo)) {
                if (waitForExit) {
                    process.WaitForExit();
                }
            }
        }
    }
}
