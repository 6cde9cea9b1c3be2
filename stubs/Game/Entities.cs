// Stand-in for Unity Entities and Collections, and for the game's network chat components: a world whose
// EntityManager really stores components per entity and answers queries.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        public bool Equals(Entity other) => Index == other.Index && Version == other.Version;
        public override bool Equals(object obj) => obj is Entity other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Index, Version);
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
    }

    public struct ComponentType
    {
        internal Type Type;
        public static ComponentType ReadOnly<T>() => new() { Type = typeof(T) };
        /// <summary>
        /// ReadOnly and ReadWrite give the same value here: the access mode is dropped, and queries
        /// match on type alone.
        /// </summary>
        public static ComponentType ReadWrite<T>() => new() { Type = typeof(T) };
    }

    public sealed class World : IDisposable
    {
        public static readonly List<World> s_AllWorlds = new();
        internal readonly Dictionary<Entity, Dictionary<Type, object>> store = new();
        internal int lastIndex;

        public World(string name)
        {
            Name = name;
            IsCreated = true;
            s_AllWorlds.Add(this);
        }

        public string Name { get; }
        public bool IsCreated { get; private set; }
        public EntityManager EntityManager => new(this);

        public void Dispose()
        {
            IsCreated = false;
            store.Clear();
            s_AllWorlds.Remove(this);
        }
    }

    public readonly struct EntityManager
    {
        private readonly World _world;
        internal EntityManager(World world) => _world = world;

        public Entity CreateEntity(params ComponentType[] types)
        {
            // Indexes only grow and Version is always 1, whereas Unity reuses freed indexes with a
            // higher version.
            var entity = new Entity { Index = ++_world.lastIndex, Version = 1 };
            _world.store[entity] = types.ToDictionary(t => t.Type, t => Activator.CreateInstance(t.Type));
            return entity;
        }

        public void DestroyEntity(Entity entity) => _world.store.Remove(entity);
        public bool Exists(Entity entity) => _world.store.ContainsKey(entity);
        public bool HasComponent<T>(Entity entity) => _world.store.TryGetValue(entity, out var parts) && parts.ContainsKey(typeof(T));

        public bool TryGetComponentData<T>(Entity entity, out T componentData) where T : struct
        {
            componentData = default;
            if (!_world.store.TryGetValue(entity, out var parts) || !parts.TryGetValue(typeof(T), out object value)) return false;
            componentData = (T)value;
            return true;
        }

        public void SetComponentData<T>(Entity entity, T componentData) where T : struct
        {
            if (!HasComponent<T>(entity)) throw new ArgumentException($"Entity {entity.Index} has no {typeof(T).Name}.");
            _world.store[entity][typeof(T)] = componentData;
        }

        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new(_world, types.Select(t => t.Type).ToArray());
    }

    public sealed class EntityQuery
    {
        private readonly World _world;
        private readonly Type[] _types;
        internal EntityQuery(World world, Type[] types) { _world = world; _types = types; }

        public NativeArray<Entity> ToEntityArray(Allocator allocator) =>
            new(_world.store.Where(e => _types.All(e.Value.ContainsKey)).Select(e => e.Key).OrderBy(e => e.Index).ToArray());
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;
        internal NativeArray(T[] items) => _items = items;
        public int Length => _items.Length;
        public T this[int index] => _items[index];
        /// <summary>
        /// Dispose only empties this copy, whereas Unity frees the buffer, and with safety checks
        /// on, later use throws.
        /// </summary>
        public void Dispose() => _items = Array.Empty<T>();
    }

    public struct FixedString512Bytes
    {
        private readonly string _value;
        public FixedString512Bytes(string source) => _value = source;
        public override string ToString() => _value ?? string.Empty;
    }
}

namespace ProjectM.Network
{
    public struct NetworkId
    {
        private int _index;
        public static NetworkId Empty => new() { _index = -1 };
    }

    public enum ServerChatMessageType { Local, Global, System }

    /// <summary>A chat line that the server sent to this client; it lives for one frame.</summary>
    public struct ChatMessageServerEvent
    {
        public FixedString512Bytes MessageText;
        public ServerChatMessageType MessageType;
    }

    public enum ChatMessageType { Local, Global }

    /// <summary>A chat line that this client sends to the server.</summary>
    public struct ChatMessageEvent
    {
        public FixedString512Bytes MessageText;
        public ChatMessageType MessageType;
    }

    /// <summary>Marks a client event entity for the network system to send.</summary>
    public struct SendNetworkEventTag { }
}
