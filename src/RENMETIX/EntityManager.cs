/*
 * Keeps its World, a map from ulong entity ids to Prototype values, an ObjectCloner and a counter
 * for the next id.
 */
using System.Collections.Generic;

namespace RENMETIX
{
public sealed class EntityManager
{
  public const int VERSION = 1;

  private World world;

  public EntityManager(World world)
  {
    World = world;
  }

  private ObjectCloner cloner = new ObjectCloner(includePrivateFields: false);
  private Dictionary<ulong, Prototype> entities = new Dictionary<ulong, Prototype>();
  private ulong nextEntityId;

  World World { set { world = value; } }
}

}
