/*
 * Registers systems for a World and drives their lifecycle. Systems are added singly or by
 * attribute from SystemManagerTypeCache. Each one is named and profiled and gets its events and
 * save data registered, then OnAddedToWorld runs. It then joins each callback list whose method
 * its class declares. PostProcess closes registration and sorts the DrawEditor list by name, which
 * DrawEditors then walks. Shutdown removes systems in reverse add order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RENMETIX.Profiling;

namespace RENMETIX
{

public sealed class SystemManager
{
  public SystemManager(World world)
  {
    World = world;

    // "DrawEditor" is the only callback list, and each name here must match a method name declared
    // on System.
    foreach (var str in new List<string> { "DrawEditor" })
    {
      systemCallbackLists[str] = new List<System>();
    }
  }

  /// <summary>
  /// Systems reach the World through this getter via their systemManager reference.
  /// </summary>
  public World World { get; private set; }

  public class System
  {
    public SystemManager systemManager;
    public ProfilerMarker profileMarker;
    /// <summary>
    /// InternalAddSystem sets this to the simple name of the runtime type.
    /// </summary>
    internal string name;

    public virtual void OnAddedToWorld()
    {
    }

    public virtual void OnRemovedFromWorld()
    {
    }

    public virtual void DrawEditor(EditorGUI gui)
    {
    }

    public string GetName()
    {
      return name;
    }

    public World World
    {
      get { return systemManager.World; }
    }

    public override string ToString()
    {
      return name;
    }

    /// <summary>
    /// Handlers run in the order systems were added, so this system updates after T exactly when T
    /// was added before it. Throws, as Get does, when T has not been added yet.
    /// </summary>
    public void MustUpdateAfter<T>() where T : System
    {
      systemManager.Get<T>();
    }
  }

  private class Markers
  {
    /// <summary>
    /// These markers are static, so every SystemManager reports under the same names.
    /// </summary>
    public static readonly ProfilerMarker DrawEditors = new ProfilerMarker("SystemManager.DrawEditors");
    public static readonly ProfilerMarker Shutdown = new ProfilerMarker("SystemManager.Shutdown");
    public static readonly ProfilerMarker Serialize = new ProfilerMarker("SystemManager.Serialize");
    public static readonly ProfilerMarker Deserialize = new ProfilerMarker("SystemManager.Deserialize");
    public static readonly ProfilerMarker DrawEditor = new ProfilerMarker("SystemManager.DrawEditor");
  }

  /// <summary>
  /// Returns the same instance typed as T, so a caller can add a system and keep it in one
  /// expression.
  /// </summary>
  public T Add<T>(T system) where T : System
  {
    InternalAddSystem(system);
    return system;
  }

  public T Get<T>() where T : System
  {
    // Lookup is by the exact runtime type, so asking for a base class of an added system throws.
    Type type = typeof(T);
    System system;
    // The exception message lists every added system, one " + TypeName" line each.
    if (!systemDict.TryGetValue(type, out system))
    {
      string availableSystems = $"Could not find system of type: {type.Name}\n\nAvailable systems:";
      foreach (var sys in systemList)
      {
        availableSystems += $"\n + {sys.GetType().Name}";
      }
      throw new Exception(availableSystems);
    }

    return (T)system;
  }

  public void Serialize(Stream stream)
  {
    using var _ = Markers.Serialize.Auto();
    saveLoadManager.save(stream);
  }

  public void load(Stream stream, Dictionary<HashId, byte[]> serializedSections)
  {
    using var _ = Markers.Deserialize.Auto();

    this.saveLoadManager.load(stream);

    // The event fires only after saveLoadManager.load returns.
    this.World.Events.Trigger(new OnSystemManagerLoadComplete());
  }

  public void Shutdown()
  {
    using var _ = Markers.Shutdown.Auto();

    // Remove systems in reverse order they were added.
    for (var i = systemList.Count - 1; i >= 0; i--)
    {
      // Example: if A was added before B, B's OnRemovedFromWorld runs first.
      var system = systemList[i];

      {
        system.profileMarker.Begin();
        system.OnRemovedFromWorld();
        system.profileMarker.End();
      }
    }
    // The lookups are cleared only after the loop, so Get still finds every system during
    // OnRemovedFromWorld. hasRunPostProcess is not reset here.
    systemList.Clear();
    systemDict.Clear();

    foreach (var callbackList in systemCallbackLists.Values)
    {
      callbackList.Clear();
    }
  }

  public SystemManager AddSystemsWithAttribute<T>() where T : Attribute
  {
    foreach (var systemType in AssemblyProcessorManager.GetProcessor<SystemManagerTypeCache>().GetSystemTypes())
    {
      // Systems already present are skipped rather than throwing, and the type order follows the
      // type cache.
      if (systemDict.ContainsKey(systemType))
      {
        continue;
      }
      else if (systemType.GetCustomAttributes(typeof(T), true).Length == 0)
      {
        continue;
      }

      // Activator.CreateInstance needs a public parameterless constructor on the system type.
      System newSystem = (System)Activator.CreateInstance(systemType);
      this.InternalAddSystem(newSystem);
    }
    return this;
  }

  public void InternalAddSystem(System system)
  {
    if (hasRunPostProcess)
    {
      throw new Exception("Systems can not be added after SystemManager.postProcess() has been called.");
    }

    var type = system.GetType();

    if (systemDict.ContainsKey(type))
    {
      throw new Exception("Adding duplicate system of type: " + type.Name);
    }

    // The system is registered before OnAddedToWorld, so it can call Get on itself or on earlier
    // systems there. systemList keeps add order for Shutdown.
    this.systemDict[type] = system;
    this.systemList.Add(system);

    system.name = type.Name;
    system.profileMarker = new RENMETIX.Profiling.ProfilerMarker(system.name);

    system.systemManager = this;

    this.World.Events.RegisterEventHandlers(system, system.profileMarker);
    this.saveLoadManager.registerSystem(system);

    {
      system.profileMarker.Begin();
      system.OnAddedToWorld();
      system.profileMarker.End();
    }

    // save the system to callback lists
    foreach (var keyValuePair in this.systemCallbackLists)
    {
      // Runs after OnAddedToWorld and before OnSystemAddedToWorld is triggered.
      TryAddSystemToCallbackList(system, keyValuePair.Key, keyValuePair.Value);
    }

    this.World.Events.Trigger(new OnSystemAddedToWorld{ system = system });
  }

  static private void TryAddSystemToCallbackList(System system, string methodName, List<System> systemList)
  {
    // Walks up from the runtime type, stopping before System, and DeclaredOnly means only a
    // subclass's own method counts. So a system that never declares DrawEditor stays off that
    // list, while one inheriting it from an intermediate class is found there.
    for (var type = system.GetType(); type != typeof(System); type = type.BaseType)
    {
      var callbackMethod = type.GetMethod(methodName, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

      if (callbackMethod != null)
      {
        systemList.Add(system);
        return;
      }
    }
  }

  public void PostProcess()
  {
    if (hasRunPostProcess)
    {
      throw new Exception("SystemManager.PostProcess() has already been called.");
    }

    // The flag is set before the event fires, so OnSystemManagerPostProcess handlers cannot add
    // systems.
    hasRunPostProcess = true;

    // Until this one-time sort the list is in add order; string.Compare here is culture-sensitive.
    this.systemCallbackLists["DrawEditor"].Sort((System a, System b) =>
    {
      return string.Compare(a.name, b.name);
    });

    this.World.Events.Trigger(new OnSystemManagerPostProcess());
  }

  public void DrawEditors(string filter, EditorGUI gui)
  {
    using var marker = Markers.DrawEditor.Auto();
    foreach (var system in this.systemCallbackLists["DrawEditor"])
    {
      // A null or empty filter shows every system; otherwise the match is a case-insensitive
      // substring, so "phys" matches "PhysicsSystem".
      if (!String.IsNullOrEmpty(filter) &&
        system.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)
      {
        continue;
      }

      if (gui.TreeNode(system.name))
      {
        using (gui.AutoIndent())
        {
          // Profiling covers only the system's own drawing, not the tree node.
          system.profileMarker.Begin();
          system.DrawEditor(gui);
          system.profileMarker.End();
        }

        gui.TreePop();
      }
    }
  }

  private bool hasRunPostProcess = false;

  /// <summary>
  /// Keyed by callback method name; each list holds the systems whose classes declare that method.
  /// </summary>
  private Dictionary<string, List<System>> systemCallbackLists = new Dictionary<string, List<System>>();

  private List<System> systemList = new List<System>();
  private Dictionary<Type, System> systemDict = new Dictionary<Type, System>();
  private SystemSaveLoadManager saveLoadManager = new SystemSaveLoadManager();
}

[NoStrip]
public class SystemManagerTypeCache : AssemblyProcessor
{
  private List<Type> systemTypes = new List<Type>();

  public List<Type> GetSystemTypes()
  {
    return systemTypes;
  }

  /// <summary>
  /// Every non-abstract type assignable to System is included, System itself too, and repeated
  /// calls append.
  /// </summary>
  public override void ProcessAssembly(Assembly assembly, Type[] types)
  {
    foreach (Type type in types)
    {
      if (!typeof(SystemManager.System).IsAssignableFrom(type)) continue;
      if (type.IsAbstract) continue;
      systemTypes.Add(type);
    }
  }
}

} // namespace RENMETIX
