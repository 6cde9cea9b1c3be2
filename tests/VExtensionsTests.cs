/*
 * Checks the entity helper extensions Exists, Has, Read and GetNetworkId against entities made
 * with the client world's EntityManager.
 */
using ProjectM.Network;
using Unity.Collections;
using Unity.Entities;
using Xunit;

namespace FAiTP.Tests;

public class VExtensionsTests
{
    [Fact]
    public void ReadsAComponentOfAnEntity()
    {
        Host.Fresh();
        EntityManager em = Host.Client.ClientWorld.EntityManager;
        Entity e = em.CreateEntity(ComponentType.ReadWrite<ChatMessageServerEvent>());
        em.SetComponentData(e, new ChatMessageServerEvent { MessageText = new FixedString512Bytes("hello") });
        Assert.True(e.Exists());
        Assert.True(e.Has<ChatMessageServerEvent>());
        Assert.Equal("hello", e.Read<ChatMessageServerEvent>().MessageText.ToString());
    }

    [Fact]
    public void MissingPartsReadAsDefaultsAndNullDoesNotExist()
    {
        Host.Fresh();
        EntityManager em = Host.Client.ClientWorld.EntityManager;
        Entity plain = em.CreateEntity();
        Entity withId = em.CreateEntity(ComponentType.ReadWrite<NetworkId>());
        Assert.False(plain.Has<ChatMessageServerEvent>());
        // Reading a component the entity lacks yields the component's default instead of failing.
        Assert.Equal(default, plain.Read<ChatMessageServerEvent>().MessageType);
        // An entity without NetworkId gives NetworkId.Empty, while one holding an unset NetworkId
        // gives default(NetworkId).
        Assert.Equal(NetworkId.Empty, plain.GetNetworkId());
        Assert.Equal(default(NetworkId), withId.GetNetworkId());
        // Entity.Null reports that it does not exist.
        Assert.False(Entity.Null.Exists());
    }
}
