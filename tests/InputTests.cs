/*
 * Drives ClickService and DragService through the mouse of the shared client, one step at a time:
 * press, move, release, tap and frame. A click must begin and end on the same button and must
 * survive a handler that throws. A drag must save only on release, must end inside a frame when
 * the pointer only taps, and may be cancelled only by its owning window. Each test calls
 * Host.Fresh first, because the client and its state carry over between tests.
 */
using FAiTP.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FAiTP.Tests;

public class ClickServiceTests
{
    private static GameClient Client => Host.Client;

    [Fact]
    public void AReleaseOffThePressedButtonDoesNothing()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        Vector2 accept = Host.RectOf("Accept").center;
        Client.MoveMouse(accept.x, accept.y);
        Client.Press(true);
        // The release happens away from the Accept button that was pressed, so no command goes out
        // and Alice's row stays.
        Client.MoveMouse(100f, 100f);
        Client.Press(false);
        Assert.Empty(Client.Sent);
        Assert.NotNull(Client.Find("Row_Alice"));
    }

    [Fact]
    public void AClickInsideOneFrameFiresAndTheNextClickStillWorks()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        Client.Server(Host.Request("Bob"));
        Vector2 accept = Host.RectOf("Accept").center;
        // Tap presses and releases in one frame. Accepting Alice leaves Bob's row, so the next
        // ClickOn("Deny") hits Bob's Deny, and both commands must appear in that order.
        Client.Tap(accept.x, accept.y);
        Host.ClickOn("Deny");
        Assert.Equal(new[] { ".tt tpa Alice", ".tt tpd Bob" }, Client.Sent);
    }

    [Fact]
    public void ANonInteractableButtonHidesTheHit()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        // Only the interactable flag changes here; the button keeps its rect and image, so the
        // empty Sent list comes from that flag alone.
        Client.Find("Accept").GetComponent<Button>().interactable = false;
        Host.ClickOn("Accept");
        Assert.Empty(Client.Sent);
    }

    [Fact]
    public void AThrowingHandlerIsLoggedAndTheNextClickStillWorks()
    {
        Host.Fresh();
        var boom = new GameObject("Boom");
        var rect = boom.AddComponent<RectTransform>();
        rect.SetParent(Client.Find("FAiTP_Canvas").transform, false);
        var image = boom.AddComponent<Image>();
        // The handler throws on every call. The log line, and a later Accept that still sends,
        // show that the exception stops only this click.
        ClickService.Register(rect, image, "Boom", () => throw new System.InvalidOperationException("boom"));
        Host.ClickOn("Boom");
        Assert.Contains(Client.Lines, l => l.Contains("Button 'Boom' handler failed"));

        Client.Server(Host.Request("Alice"));
        Host.ClickOn("Accept");
        Assert.Equal(new[] { ".tt tpa Alice" }, Client.Sent);
        // Boom hangs under the popup canvas of the shared client, so it is destroyed here to keep
        // it out of the raycasts of later tests.
        Object.Destroy(boom);
    }
}

public class DragServiceTests
{
    private static GameClient Client => Host.Client;

    [Fact]
    public void TheEndCallbackRunsOnlyOnRelease()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        Vector2 header = Host.RectOf("Header").center;
        Client.MoveMouse(header.x, header.y);
        Client.Press(true);
        Client.MoveMouse(header.x - 100f, header.y);
        Assert.True(DragService.Dragging);
        Assert.DoesNotContain(Client.Lines, l => l.Contains("drag ended"));
        // Moving 100 pixels while the button is held starts a drag, but the config still holds the
        // X of 0 that Host.Fresh saved, so nothing is saved before release.
        Assert.Contains("X = 0", Host.ConfigText);

        Client.Press(false);
        Assert.Contains(Client.Lines, l => l.Contains("drag ended"));
        // The saved X has moved by the 100-pixel leftward drag, from 0 to -100.
        Assert.Contains("X = -100", Host.ConfigText);
    }

    [Fact]
    public void ATapOnTheHandleEndsTheDragInThatFrame()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        Rect before = Host.RectOf("STP_RequestPopup");
        Vector2 header = Host.RectOf("Header").center;
        Client.Tap(header.x, header.y);
        Assert.False(DragService.Dragging);
        // After the tap, a drag from (100,100) to (200,200) leaves the window where it was, so the
        // tap left no drag running.
        Client.Drag(100f, 100f, 200f, 200f);
        Assert.Equal(before, Host.RectOf("STP_RequestPopup"));
    }

    [Fact]
    public void OnlyTheOwningWindowCancelsAndCancelSkipsTheEnd()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        var window = Client.Find("STP_RequestPopup").GetComponent<RectTransform>();
        Vector2 header = Host.RectOf("Header").center;
        Client.MoveMouse(header.x, header.y);
        Client.Press(true);
        // The header is not the window that owns the drag, so this Cancel is ignored and dragging
        // goes on.
        DragService.Cancel(Client.Find("Header").GetComponent<RectTransform>());
        Assert.True(DragService.Dragging);

        DragService.Cancel(window);
        Rect before = Host.RectOf("STP_RequestPopup");
        Client.MoveMouse(header.x - 100f, header.y);
        // After the owner cancels, moving and releasing neither moves the window nor logs "drag
        // ended", so a cancel skips the end callback.
        Client.Press(false);
        Assert.False(DragService.Dragging);
        Assert.Equal(before, Host.RectOf("STP_RequestPopup"));
        Assert.DoesNotContain(Client.Lines, l => l.Contains("drag ended"));
    }
}
