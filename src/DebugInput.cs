/*
 * Gates Unity key queries behind a flag that initialize sets only when enable_debug_keys.txt
 * exists, resolved against the working directory; until then both queries return false.
 */
using System.IO;
using UnityEngine;

public static class DebugInput
{
    private static bool areDebugKeysEnabled = false;

    public static void initialize()
    {
        areDebugKeysEnabled = File.Exists("enable_debug_keys.txt");
        if (areDebugKeysEnabled)
        {
            Debug.Log("Debug Keys Enabed: true");
        }
    }

    public static bool GetKey(KeyCode key)
    {
        return areDebugKeysEnabled && Input.GetKey(key);
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return areDebugKeysEnabled && Input.GetKeyDown(key);
    }

}
