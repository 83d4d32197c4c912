/*
 * Parses command-line style args into fields of a config object using reflection. tryParse first
 * builds one FieldParser per field of T, with the longest names first. Every field must carry
 * ConfigOption and have a type listed in typeParsers. Each trimmed arg is offered to the parsers
 * in order, and the first one that accepts it wins. The type parsers split "name=value", convert
 * the value and set the field on config. getHelpText gathers the same parsers, unsorted, to build
 * an aligned listing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace RENMETIX
{

public static class ConfigParser
{
  /// <summary>
  /// Receives the whole trimmed arg with its name still attached, the field to set and the object
  /// to write it into, and returns false when the value is bad.
  /// </summary>
  private delegate bool TypeParserDelegate(string arg, FieldInfo field, object config);
  /// <summary>
  /// Maps an exact field type to its parser and is filled once by the static constructor, so a
  /// field of any other type, such as short or an enum, makes gathering fail.
  /// </summary>
  private static Dictionary<Type, TypeParserDelegate> typeParsers;

  private sealed class FieldParser
  {
    public readonly string argName;
    public readonly string dashedArgName;
    public readonly string helpText;
    public readonly FieldInfo field;
    public readonly TypeParserDelegate typeParser;

    public FieldParser(string argName, string helpText, FieldInfo field, TypeParserDelegate typeParser)
    {
      this.argName = argName;
      // Precomputed so tryParse accepts both "port" and "-port" forms without building strings per
      // arg.
      this.dashedArgName = "-" + argName;
      this.helpText = helpText;
      this.field = field;
      this.typeParser = typeParser;
    }

    /// <summary>
    /// The arg must be the option's name, with or without its dash, alone or followed by '='.
    /// </summary>
    public bool tryParse(string arg, object config)
    {
      // Example with argName "port": "port", "-port", "port=80" and "-port=80" all match, while
      // "portal=1" does not, because the name must be followed by '=' or end the arg.
      if (arg != argName && arg != dashedArgName && !arg.StartsWith(argName + "=") && !arg.StartsWith(dashedArgName + "="))
        return false;
      // A matching name with a bad value returns false here, so the caller treats the arg as
      // unmatched and keeps offering it to the remaining parsers.
      if (!typeParser(arg, field, config))
        return false;
      return true;
    }
  }

  /// <summary>
  /// If gathering fails because of a missing attribute, an unsupported type or a duplicate name,
  /// this returns false before reading any arg. Otherwise every arg is processed even after an
  /// error, so all invalid args get logged, and fields set by earlier valid args stay set.
  /// </summary>
  public static bool tryParse<T>(string[] args, bool ignoreInvalidArgs, T config = null) where T : class
  {
    List<FieldParser> fieldParsers = new List<FieldParser>();
    if (!tryGatherFieldParsers<T>(fieldParsers, true))
    {
      return false;
    }

    bool success = true;
    for (int argumentIndex = 0; argumentIndex < args.Length; ++argumentIndex)
    {
      string arg = args[argumentIndex];
      // Padded args still match after trimming, and blank args are skipped without counting as
      // invalid.
      arg = arg.Trim();
      if (string.IsNullOrWhiteSpace(arg)) continue;

      bool validArg = false;
      foreach (FieldParser fieldParser in fieldParsers)
      {
        if (fieldParser.tryParse(arg, config))
        {
          validArg = true;
          break;
        }
      }

      // With ignoreInvalidArgs, both unknown args and args whose value failed to convert are
      // dropped, though the converter path may already have logged an error.
      if (!validArg && !ignoreInvalidArgs)
      {
        LogError($"Invalid arg '{arg}'");
        success = false;
      }
    }

    return success;
  }

  public static void Log(string message)
  {
    // In the editor, output goes through Dbg, and a standalone build writes to standard output.
    if (UnityEngine.Application.isEditor)
    {
      Dbg.Log(message);
    }
    else
    {
      Console.WriteLine(message);
    }
  }

  public static void LogError(string message)
  {
    // Outside the editor, errors also go to standard output rather than standard error.
    if (UnityEngine.Application.isEditor)
    {
      Dbg.LogError(message);
    }
    else
    {
      Console.WriteLine(message);
    }
  }

  /// <summary>
  /// Sorting longest name first makes "verbose2" be tried before "verbose".
  /// </summary>
  private static bool tryGatherFieldParsers<T>(List<FieldParser> fieldParsers, bool sortByArgLength) where T : class
  {
    // NonPublic and Static are included, so every field returned here, private and static ones
    // too, must carry ConfigOption or gathering fails.
    const BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic |
      BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

    // Arg names are compared case-sensitively, just as tryParse compares args.
    HashSet<string> argumentNames = new HashSet<string>();

    var fields = typeof(T).GetFields(bindingFlags);
    foreach (FieldInfo field in fields)
    {
      // One bad field aborts the whole gather, so the caller's list is left partly filled, and
      // both callers then ignore it.
      if (!tryCreateFieldParser(field, out var fieldParser))
      {
        return false;
      }

      if (argumentNames.Contains(fieldParser.argName))
      {
        LogError($"Multiple options using the arg name '{fieldParser.argName}' detected.");
        return false;
      }

      argumentNames.Add(fieldParser.argName);
      fieldParsers.Add(fieldParser);
    }

    if (sortByArgLength)
    {
      // Orders by descending name length; names of equal length keep no guaranteed order, since
      // List.Sort is unstable.
      fieldParsers.Sort((FieldParser a, FieldParser b) =>
      {
        return b.argName.Length - a.argName.Length;
      });
    }

    return true;
  }

  private static bool tryCreateFieldParser(FieldInfo field, out FieldParser parser)
  {
    ConfigOption option = field.GetCustomAttribute<ConfigOption>();
    if (option == null)
    {
      LogError($"Field {field.Name} is missing 'Option' attribute.");
      parser = null;
      return false;
    }

    TypeParserDelegate typeParser;
    // The lookup uses the exact field type, and on failure the log lists each supported type name
    // on its own line.
    if (!typeParsers.TryGetValue(field.FieldType, out typeParser))
    {
      string supportedFieldTypeNames = "";
      foreach (Type supportedType in typeParsers.Keys)
      {
        supportedFieldTypeNames += supportedType.Name + "\n";
      }

      LogError($"Unhandled type '{field.FieldType.Name}' field {field.Name}. Valid types:\n\n{supportedFieldTypeNames}");
      parser = null;
      return false;
    }

    parser = new FieldParser(option.argName, option.helpText, field, typeParser);
    return true;
  }

  private static bool tryParseArgValue(string arg, out string argValue)
  {
    // Exactly one '=' is required: "name=a=b" gives three parts and fails, "name" gives one part,
    // and "name=" gives an empty value.
    string[] parts = arg.Split('=');
    if (parts.Length != 2)
    {
      argValue = null;
      return false;
    }

    argValue = parts[1];

    return true;
  }

  private static bool tryParseNumeric(string arg, FieldInfo field, object config)
  {
    // Numeric fields need an explicit value, so a bare "-port" is logged as an error.
    if (!tryParseArgValue(arg, out string inputStr))
    {
      LogError($"Invalid arg format: {arg}");
      return false;
    }

    object convertedValue = null;
    try
    {
      // Uses the converter for the declared type; for a nullable field such as int?, an empty
      // value converts to null, which the check below rejects.
      convertedValue = TypeDescriptor.GetConverter(field.FieldType).ConvertFromString(inputStr);
    }
    catch (Exception e)
    {
      // Malformed or out-of-range text, such as "abc" or "-1" for a uint field, lands here, and
      // the full exception is logged.
      LogError(e.ToString());
      return false;
    }

    if (convertedValue == null)
    {
      LogError($"Could not convert '{inputStr}' to type '{field.FieldType.Name}'");
      return false;
    }

    field.SetValue(config, convertedValue);
    return true;
  }

  private static bool tryParseBool(string arg, FieldInfo field, object config)
  {
    // A bare flag such as "-verbose" sets true, and so does any arg without exactly one '=', such
    // as "verbose=a=b".
    if (!tryParseArgValue(arg, out string inputStr))
    {
      field.SetValue(config, true);
      return true;
    }

    TypeConverter converter = TypeDescriptor.GetConverter(field.FieldType);

    object convertedValue = null;
    try
    {
      // An explicit value goes through the bool converter, so "verbose=false" sets false, while
      // "verbose=0" throws and is logged.
      convertedValue = converter.ConvertFromString(inputStr);
    }
    catch (Exception e)
    {
      LogError(e.ToString());
      return false;
    }

    if (convertedValue == null)
    {
      LogError($"Could not convert '{inputStr}' to type '{field.FieldType.Name}'");
      return false;
    }

    field.SetValue(config, convertedValue);
    return true;
  }

  private static bool tryParseString(string arg, FieldInfo field, object config)
  {
    // The value is taken verbatim after '=', so "name=" stores an empty string.
    if (!tryParseArgValue(arg, out string inputStr))
    {
      LogError($"Invalid arg format: {arg}");
      return false;
    }

    field.SetValue(config, inputStr);
    return true;
  }

  public static string getHelpText<T>() where T : class
  {
    List<FieldParser> fieldParsers = new List<FieldParser>();
    // Left unsorted, so the listing follows reflection field order; any gathering error yields an
    // empty string.
    if (tryGatherFieldParsers<T>(fieldParsers, false))
    {
      int maxArgNameLength = 0;
      foreach(var fieldParser in fieldParsers)
      {
        maxArgNameLength = Math.Max(maxArgNameLength, fieldParser.argName.Length);
      }

      const int kMinSpaces = 5;
      // Example with names "port" and "verbose": the longest name has 7 characters, so the line
      // width is 12. "-port" gets 8 spaces and "-verbose" gets 5, which puts every help text in
      // one column.
      int spacesPerLine = maxArgNameLength + kMinSpaces;

      string text = "Available Commands:";
      foreach(var fieldParser in fieldParsers)
      {
        text += "\n-" + fieldParser.argName;
        for (int i = 0; i < spacesPerLine - fieldParser.argName.Length; ++i)
        {
          text += " ";
        }
        text += fieldParser.helpText;
      }

      return text;
    }

    return "";
  }

  /// <summary>
  /// Runs before ConfigParser is first used, so typeParsers is filled before tryCreateFieldParser
  /// reads it.
  /// </summary>
  static ConfigParser()
  {
    typeParsers = new Dictionary<Type, TypeParserDelegate>
    {
      { typeof(ulong), tryParseNumeric },
      { typeof(ulong?), tryParseNumeric },
      { typeof(long), tryParseNumeric },
      { typeof(long?), tryParseNumeric },
      { typeof(int), tryParseNumeric },
      { typeof(int?), tryParseNumeric },
      { typeof(uint), tryParseNumeric },
      { typeof(uint?), tryParseNumeric },
      { typeof(float), tryParseNumeric },
      { typeof(float?), tryParseNumeric },
      { typeof(double), tryParseNumeric },
      { typeof(double?), tryParseNumeric },
      { typeof(bool), tryParseBool },
      { typeof(bool?), tryParseBool },
      { typeof(string), tryParseString },
    };
  }
}

/// <summary>
/// argName is matched with or without a leading dash, and getHelpText prints helpText after the
/// padded name.
/// </summary>
public class ConfigOption : Attribute
{
  public readonly string argName;
  public readonly string helpText;

  public ConfigOption(string argName, string helpText)
  {
    this.argName = argName;
    this.helpText = helpText;
  }
}

}
