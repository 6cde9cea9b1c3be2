/*
 * Adds Entity extension methods backed by the EntityManager from Core: testing for a component,
 * checking that an entity exists, and reading component data with defaults when the component is
 * absent.
 */
using ProjectM.Network;
using Unity.Entities;

namespace FAiTP
{
    internal static class VExtensions
    {
        private static EntityManager EntityManager => Core.EntityManager;

        public static bool Has<T>(this Entity entity)
        {
            return EntityManager.HasComponent<T>(entity);
        }

        public static bool Exists(this Entity entity)
        {
            // Entity.Null short-circuits to false before the EntityManager is asked.
            if (entity != Entity.Null)
                return EntityManager.Exists(entity);
            return false;
        }

        public static T Read<T>(this Entity entity) where T : struct
        {
            // A missing component yields default(T), which looks the same as a zeroed component;
            // call Has first when the difference matters.
            if (!EntityManager.TryGetComponentData<T>(entity, out T component))
                return default(T);
            return component;
        }

        public static NetworkId GetNetworkId(this Entity entity)
        {
            if (EntityManager.TryGetComponentData<NetworkId>(entity, out NetworkId networkId))
                return networkId;
            // Entities without a NetworkId component return NetworkId.Empty.
            return NetworkId.Empty;
        }
    }
}
