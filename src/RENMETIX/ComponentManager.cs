using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RENMETIX
{

/// <summary>
/// Marks a component type; ComponentTypeCache finds every concrete one.
/// </summary>
public interface IComponent
{
}

/// <summary>
/// The untyped side of ComponentCollection, so the manager keeps one collection of each component
/// type in one dictionary.
/// </summary>
public interface IComponentCollection
{
}

/// <summary>
/// Holds all components of one type; the name is the component type's name.
/// </summary>
public sealed class ComponentCollection<T> : IComponentCollection where T : IComponent
{
  private string name;

  public ComponentCollection()
  {
    Name = typeof(T).Name;
  }

  string Name { set { name = value; } }

  private PackedHandleDict<ulong, T> components = new PackedHandleDict<ulong, T>(4);
  private ObjectCloner objectCloner = new ObjectCloner(includePrivateFields: false);
  /// <summary>
  /// Clones only the save data: the fields marked [Save], or all fields of a type marked so.
  /// </summary>
  private ObjectCloner saveDataObjectCloner = new ObjectCloner(includePrivateFields: false, targetAttributes: new Type[] { typeof(Save) });
}

public sealed class ComponentManager
{
  public const int VERSION = 1;

  private World world;

  public ComponentManager(World world)
  {
    World = world;

    // One collection is created per discovered component type, built by reflection because the
    // type is only known at runtime.
    foreach (Type componentType in AssemblyProcessorManager.GetProcessor<ComponentTypeCache>().GetComponentTypes())
    {
      IComponentCollection componentCollection = (IComponentCollection)Activator.CreateInstance(typeof(ComponentCollection<>).MakeGenericType(componentType));
      componentCollections[componentType] = componentCollection;
    }
  }

  private Dictionary<Type, IComponentCollection> componentCollections = new Dictionary<Type, IComponentCollection>();
  World World { set { world = value; } }
}

/// <summary>
/// Collects every concrete IComponent type; the list is resorted by name after each assembly so the
/// order does not depend on assembly load order.
/// </summary>
[NoStrip]
public class ComponentTypeCache : AssemblyProcessor
{
  private List<Type> componentTypes = new List<Type>();

  public override void ProcessAssembly(Assembly assembly, Type[] types)
  {
    foreach (Type type in types)
    {
      if (!typeof(IComponent).IsAssignableFrom(type)) continue;
      if (type == typeof(IComponent)) continue;
      if (type.IsAbstract) continue;
      componentTypes.Add(type);
    }
    componentTypes = componentTypes.OrderBy(x => x.Name).ToList();
  }

  public List<Type> GetComponentTypes()
  {
    return componentTypes;
  }
}

}
