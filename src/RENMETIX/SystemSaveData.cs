using System;

namespace RENMETIX
{
    /// <summary>
    /// A system that saves and loads data of type T; one serializer is registered for each of these
    /// interfaces the system implements.
    /// </summary>
    public interface IHasSystemSaveData<T>
    {
        T save();
        /// <summary>
        /// version is the SystemSaveData version the data was written with.
        /// </summary>
        void load(T saveData, int version);
    }

    /// <summary>
    /// Required on every save data type; version is stored with the data and handed back to load.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SystemSaveData : NoStrip
    {
        public readonly int version;

        public SystemSaveData(int version)
        {
            this.version = version;
        }
    }
}
