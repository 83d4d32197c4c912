/*
 * Holds a reference to its World, set once by the constructor.
 */
namespace RENMETIX
{
public sealed class ArchetypeManager
{
    private World world;

    public ArchetypeManager(World world)
    {
        World = world;
    }

    World World { set { world = value; } }
}

} // namespace RENMETIX
