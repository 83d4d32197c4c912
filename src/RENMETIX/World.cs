/*
 * Builds one world by creating its event manager and then the component, system, archetype,
 * prototype and entity managers, passing itself to each. Only Events and Systems are readable from
 * outside. Events exists before any manager is constructed.
 */
namespace RENMETIX
{
public class World
{
    private PrototypeManager prototypes;
    private EntityManager entities;
    private ComponentManager components;
    private ArchetypeManager archetypes;

    public World()
    {
        Events = new SystemEventManager();
        Components = new ComponentManager(this);
        Systems = new SystemManager(this);
        Archetypes = new ArchetypeManager(this);
        Prototypes = new PrototypeManager(this);
        Entities = new EntityManager(this);
    }

    public void Shutdown()
    {
        // Shuts down only the systems, removing them in reverse add order.
        Systems.Shutdown();
    }

    public SystemEventManager Events { get; private set; }
    PrototypeManager Prototypes { set { prototypes = value; } }
    public SystemManager Systems { get; private set; }
    EntityManager Entities { set { entities = value; } }
    ComponentManager Components { set { components = value; } }
    ArchetypeManager Archetypes { set { archetypes = value; } }
}

} // namespace RENMETIX
