using System;
using System.IO;
using Xunit;

/// <summary>
/// Tests that touch static state or the working directory (AppCFG, DebugInput, Input, Time, PATH,
/// the console, the start component) run one at a time, in this collection.
/// </summary>
[CollectionDefinition("Static state")]
public class StaticState
{
    /// <summary> What the action writes to the console, standard output and error together. </summary>
    public static string ConsoleOf(Action action)
    {
        TextWriter output = Console.Out, error = Console.Error;
        var captured = new StringWriter();
        Console.SetOut(captured);
        Console.SetError(captured);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
        return captured.ToString();
    }
}
