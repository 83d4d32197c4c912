namespace RENMETIX
{
    /// <summary>
    /// Marks a type as an event that SystemEventManager dispatches to [EventHandler] methods taking
    /// that type.
    /// </summary>
    public interface IEvent
    {
    }

    public struct OnFixedUpdate : IEvent
    {
    }

    /// <summary>
    /// dt is the frame's time in seconds.
    /// </summary>
    public struct OnUpdate : IEvent
    {
        public float dt;
    }

    public struct OnLateUpdate : IEvent
    {
        public float dt;
    }

    public struct OnApplicationQuit : IEvent
    {
    }

    /// <summary>
    /// Triggered once all systems are added and the manager is sealed.
    /// </summary>
    public struct OnSystemManagerPostProcess : IEvent
    {
    }

    /// <summary>
    /// Triggered after every system has loaded its save data.
    /// </summary>
    public struct OnSystemManagerLoadComplete : IEvent
    {
    }

    /// <summary>
    /// Triggered after a system is added and its OnAddedToWorld has run.
    /// </summary>
    public struct OnSystemAddedToWorld : IEvent
    {
        public SystemManager.System system;
    }
}
