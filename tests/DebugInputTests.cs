using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// This test changes static input state and a file in the working directory, so it must not run
/// alongside other static-state tests.
/// </summary>
[Collection("Static state")]
public class DebugInputTests
{
    [Fact]
    public void DebugKeysAreReadOnlyWithTheMarkerFile()
    {
        Input.heldKeys.Add(KeyCode.F1);
        try
        {
            File.Delete("enable_debug_keys.txt");
            // The marker file is only checked by initialize, so every change to it is followed by
            // a fresh initialize.
            DebugInput.initialize();
            Assert.False(DebugInput.GetKey(KeyCode.F1));

            File.WriteAllText("enable_debug_keys.txt", "");
            Assert.Contains("Debug Keys Enabed: true", StaticState.ConsoleOf(DebugInput.initialize));
            Assert.True(DebugInput.GetKey(KeyCode.F1));
        }
        finally
        {
            File.Delete("enable_debug_keys.txt");
            Input.heldKeys.Clear();
            // Reinitialise without the file so later tests see debug keys off.
            DebugInput.initialize();
        }
    }
}
