using System;
using System.IO;
using System.Threading;
using RENMETIX;
using Xunit;

[Collection("Static state")]
public class OSUtilTests
{
    [Fact]
    public void ExplorerIsStartedToSelectThePathInQuotes()
    {
        string stubs = AppContext.BaseDirectory;
        // Walk up from the build output until a folder holds the stub explorer.exe.
        while (!File.Exists(Path.Combine(stubs, "stubs", "explorer.exe")))
        {
            stubs = Path.GetDirectoryName(stubs);
        }
        string path = Environment.GetEnvironmentVariable("PATH");
        string directory = Directory.GetCurrentDirectory();
        string scratch = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        try
        {
            // The stub goes first on PATH, so the call launches it rather than a real file
            // explorer.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + Path.PathSeparator + path);
            // The log is read from the working directory, so the stub writes it where it was
            // started.
            Directory.SetCurrentDirectory(scratch);
            OSUtil.openInFileExplorer("/saves/my \"cool\" factory");

            string log = Path.Combine(scratch, "explorer.log");
            // The process is not awaited; poll up to 100 times 100 ms, 10 s in all, until the log
            // ends in a newline.
            for (int wait = 0; wait < 100 && !(File.Exists(log) && File.ReadAllText(log).EndsWith("\n")); wait++)
            {
                Thread.Sleep(100);
            }
            // The quotes embedded in the path do not reach the logged arguments.
            Assert.Equal("/select, /saves/my cool factory\n", File.ReadAllText(log));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.SetCurrentDirectory(directory);
            Directory.Delete(scratch, true);
        }
    }

    [Fact]
    public void OneGpuOffWindows()
    {
        Assert.Equal(1, OSUtil.getGpuCount());
    }
}
