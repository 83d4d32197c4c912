using System;
using System.Linq;
using RENMETIX;

/// <summary>
/// The start: the main menu, the first context a player meets. The launch options and debug keys
/// are read before its world is built.
/// </summary>
public class MainMenuSystemManagerBehaviour : SystemManagerBehaviour
{
    protected override void OnEnable()
    {
        // The first command-line argument is the program's own name. A mistyped option is reported.
        ConfigParser.tryParse<AppCFG>(Environment.GetCommandLineArgs().Skip(1).ToArray(), false);
        if (AppCFG.help)
        {
            ConfigParser.Log(ConfigParser.getHelpText<AppCFG>());
        }
        DebugInput.initialize();
        base.OnEnable();
    }

    protected override void SetupSystemManager(SystemManager systemManager)
    {
        systemManager.AddSystemsWithAttribute<AddSystemToMainMenu>();
    }
}
