using System;
using System.Linq;
using System.Reflection;
using RENMETIX;
using Xunit;

[Collection("Static state")]
public class LaunchOptionTests : IDisposable
{
    /// <summary>
    /// AppCFG fields are static and parsing overwrites them; each test instance snapshots them here
    /// and Dispose puts them back.
    /// </summary>
    readonly (FieldInfo field, object value)[] saved =
        typeof(AppCFG).GetFields().Select(field => (field, field.GetValue(null))).ToArray();

    public void Dispose()
    {
        foreach (var (field, value) in saved)
        {
            field.SetValue(null, value);
        }
    }

    [Fact]
    public void OptionsAreSetFromTheirArguments()
    {
        // A bare flag sets its bool to true, and "=false" sets it to false.
        Assert.True(ConfigParser.tryParse<AppCFG>(new[] { "-savefile=my_cool_factory", "-mapseed=51746", "-is_host",
            "-pause_server_when_empty=false", "-enable_ore_vein_debugging_empty_space" }, false));
        Assert.Equal("my_cool_factory", AppCFG.savefile);
        Assert.Equal(51746ul, AppCFG.mapseed);
        Assert.True(AppCFG.is_host);
        Assert.False(AppCFG.pause_server_when_empty);
        Assert.True(AppCFG.enable_ore_vein_debugging_empty_space);
        // Setting the longer option must not also set the option whose name is its prefix.
        Assert.False(AppCFG.enable_ore_vein_debugging);
    }

    [Fact]
    public void AnUnknownOptionOrABadValueFails()
    {
        // An unknown option or a value that does not parse makes tryParse return false.
        Assert.False(ConfigParser.tryParse<AppCFG>(new[] { "-no_such_option" }, false));
        Assert.False(ConfigParser.tryParse<AppCFG>(new[] { "-mapseed=abc" }, false));
    }

    [Fact]
    public void HelpListsEveryOptionInDeclarationOrder()
    {
        var lines = ConfigParser.getHelpText<AppCFG>().Split('\n');
        // One header line plus one line per option, with no trailing newline; adding or removing
        // an AppCFG option changes 38.
        Assert.Equal(38, lines.Length);
        Assert.Equal("Available Commands:", lines[0]);
        Assert.StartsWith("-help ", lines[1]);
        Assert.StartsWith("-savefile ", lines[2]);
        Assert.StartsWith("-reduce_server_cpu_usage_when_empty ", lines[37]);
    }
}
