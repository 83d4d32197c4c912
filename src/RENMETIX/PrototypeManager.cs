using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENMETIX
{
/// <summary>
/// A template that entities are made from, kept by the PrototypeManager.
/// </summary>
public class Prototype
{
}

/// <summary>
/// Each concrete creator is made by the PrototypeManager of every new World and adds its
/// prototypes to it.
/// </summary>
public abstract class PrototypeCreator
{
  public abstract void CreatePrototypes(PrototypeManager prototypeManager);
}

/// <summary>
/// Collects concrete PrototypeCreator types from scanned assemblies.
/// </summary>
[NoStrip]
public sealed class PrototypeCreatorTypeCache : AssemblyProcessor
{
  private List<Type> prototypeCreatorTypes = new List<Type>();

  public override void ProcessAssembly(Assembly assembly, Type[] types)
  {
    foreach (var type in types)
    {
      if (type.IsAbstract) continue;
      if (type == typeof(PrototypeCreator)) continue;
      if (!typeof(PrototypeCreator).IsAssignableFrom(type)) continue;

      // Creators are only instantiated through reflection, so without NoStrip their constructors
      // could be stripped and creation would fail at startup.
      Dbg.ReleaseAssert(
        type.GetCustomAttribute<NoStrip>() != null, 
        $"{type.Name} must have the [NoStrip] attribute."
      );

      prototypeCreatorTypes.Add(type);
    }
  }

  public List<Type> GetPrototypeCreatorTypes()
  {
    return prototypeCreatorTypes;
  }
}

public sealed class PrototypeManager
{
  private const int VERSION = 1;

  private World world;

  public PrototypeManager(World world)
  {
    World = world;

    //
    // Instantiate prototype creators to add prototypes to the world.
    //
    foreach (Type prototypeCreatorType in AssemblyProcessorManager.GetProcessor<PrototypeCreatorTypeCache>().GetPrototypeCreatorTypes())
    {
      // Each creator needs a public parameterless constructor; creators run in discovery order and
      // add prototypes to this manager.
      PrototypeCreator prototypeCreator = (PrototypeCreator)Activator.CreateInstance(prototypeCreatorType);
      prototypeCreator.CreatePrototypes(this);
    }
  }

  World World { set { world = value; } }

  private Dictionary<HashId, Prototype> prototypes = new Dictionary<HashId, Prototype>();
  private SerializationValidator serializationValidator = new SerializationValidator();
}

} // namespace RENMETIX
