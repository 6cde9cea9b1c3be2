/*
 * Sends text to the server as the player's chat message, the way the game's client does: an entity carrying
 * the client chat event, tagged so that the game's network system sends it and then destroys it.
 */
using ProjectM.Network;
using Unity.Collections;
using Unity.Entities;

namespace FAiTP.Utilities;

internal static class CommandSender
{
    public static void Send(string text)
    {
        EntityManager entityManager = Core.EntityManager;
        Entity message = entityManager.CreateEntity(
            ComponentType.ReadWrite<ChatMessageEvent>(),
            ComponentType.ReadWrite<SendNetworkEventTag>());
        entityManager.SetComponentData(message, new ChatMessageEvent
        {
            MessageText = new FixedString512Bytes(text),
            MessageType = ChatMessageType.Local
        });
    }
}
