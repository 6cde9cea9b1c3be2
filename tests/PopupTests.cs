/*
 * Plays server chat lines into the shared client, then checks the request popup through the text,
 * rects and config that result. A request builds a row with a name and a countdown, and Accept or
 * Deny sends a ".tt" command and removes the row. Rows beyond MaxRows wait in a queue, and the
 * popup closes when its last row goes. Pin, drag position, Enabled and Language are read from the
 * config, and the window rect is saved there too.
 */
using System.Linq;
using FAiTP.Services;
using TMPro;
using Xunit;

namespace FAiTP.Tests;

public class PopupTests
{
    private static GameClient Client => Host.Client;
    private static string Text(string name) => Client.Find(name).GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void RequestShowsARowAndAcceptSendsTpa()
    {
        Host.Fresh();
        // The colour tags around the name are stripped, so the Name label shows only "Alice".
        Client.Server("<color=yellow>Alice</color> has requested to teleport to you, you have 30 seconds to respond");
        Assert.Equal("Teleport request", Text("Title"));
        Assert.Equal("Alice", Text("Name"));
        Client.Wait(0.5f);
        // With 29.5 seconds left the timer reads "30s"; further down, 28.5 seconds reads "29s".
        Assert.Equal("30s", Text("Timer"));

        Host.ClickOn("Accept");
        Assert.Equal(new[] { ".tt tpa Alice" }, Client.Sent);
        // Accepting the only row closes the whole popup, not just that row.
        Assert.Null(Client.Find("STP_RequestPopup"));
    }

    [Fact]
    public void DenySendsTpdAndRemovesTheRow()
    {
        Host.Fresh();
        Client.Server(Host.Request("Bob"));
        Host.ClickOn("Deny");
        Assert.Equal(new[] { ".tt tpd Bob" }, Client.Sent);
        Assert.Null(Client.Find("Row_Bob"));
    }

    [Fact]
    public void RowsCountDownAndExpire()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice", 30));
        Client.Server(Host.Request("Bob", 10));
        Client.Wait(1.5f);
        Assert.Equal("29s", Text("Timer"));
        Client.Wait(9f);
        // At 10.5 seconds Bob's 10-second row has expired while Alice's remains. At 30.5 seconds
        // the popup is gone, and expiry never sends a command.
        Assert.Null(Client.Find("Row_Bob"));
        Assert.NotNull(Client.Find("Row_Alice"));
        Client.Wait(20f);
        Assert.Null(Client.Find("STP_RequestPopup"));
        Assert.Empty(Client.Sent);
    }

    [Fact]
    public void TheSamePlayerAgainRefreshesTheTimerInsteadOfAddingARow()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice", 10));
        Client.Wait(5f);
        Client.Server(Host.Request("alice", 30));
        Client.Wait(10f);
        // "alice" matches the row "Row_Alice" regardless of case. At 15 seconds the first
        // 10-second timer would have run out, so the single surviving row shows that the timer was
        // reset to 30.
        Assert.Equal(1, Client.Find("Rows").transform.childCount);
        Assert.NotNull(Client.Find("Row_Alice"));
    }

    [Fact]
    public void RowsPastMaxRowsWaitInTheQueue()
    {
        Host.Fresh();
        Host.Set("RequestPopup", "MaxRows", 2);
        foreach (string name in new[] { "A", "B", "C" }) Client.Server(Host.Request(name));
        Assert.Null(Client.Find("Row_C"));
        Assert.Equal("+1 more in queue", Text("QueueTxt"));
        // Two visible rows give a height of 26 + 2 × 33 + 12 + 14 = 118 pixels.
        Assert.Equal(26f + 2 * 33f + 12f + 14f, Host.RectOf("STP_RequestPopup").height);

        Host.ClickOn("Accept");
        Client.Frame();
        // After A is accepted, C takes the free slot only on the next frame, so Frame runs before
        // the check.
        Assert.NotNull(Client.Find("Row_C"));
        Assert.Equal("", Text("QueueTxt"));
    }

    [Fact]
    public void CloseHidesWithoutSending()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        Host.ClickOn("CloseBtn");
        Assert.Null(Client.Find("STP_RequestPopup"));
        // Close removes the popup but sends neither tpa nor tpd.
        Assert.Empty(Client.Sent);
    }

    [Fact]
    public void PinTogglesItsLabelStopsDraggingAndIsSaved()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        Host.ClickOn("PinBtn");
        Assert.Equal("Pinned", Text("PinTxt"));
        Assert.Contains("Pinned = true", Host.ConfigText);

        var before = Host.RectOf("STP_RequestPopup");
        var header = Host.RectOf("Header").center;
        Client.Drag(header.x - 80f, header.y, 300f, 300f);
        // While the popup is pinned, dragging from inside the header leaves the window rect
        // unchanged.
        Assert.Equal(before, Host.RectOf("STP_RequestPopup"));

        Host.ClickOn("PinBtn");
        Assert.Equal("Pin", Text("PinTxt"));
        Assert.Contains("Pinned = false", Host.ConfigText);
    }

    [Fact]
    public void DraggingTheHeaderMovesTheWindowWithinTheScreenAndSavesIt()
    {
        Host.Fresh();
        Client.Server(Host.Request("Alice"));
        var header = Host.RectOf("Header").center;
        Client.Drag(header.x, header.y, -500f, header.y - 327f);
        var window = Host.RectOf("STP_RequestPopup");
        Assert.Equal(0f, window.xMin); // clamped to the screen's left edge
        Assert.Equal(540f - 27f, window.yMax);
        // The drag would carry the window past the left edge, so it is clamped to xMin 0. The
        // saved X of -800 and Y of -27 restore the same rect after Leave and Join.
        Assert.Contains("X = -800", Host.ConfigText);
        Assert.Contains("Y = -27", Host.ConfigText);

        Client.Leave();
        Client.Join();
        Client.Server(Host.Request("Bob"));
        Assert.Equal(window, Host.RectOf("STP_RequestPopup"));
    }

    [Fact]
    public void ADisabledPopupIgnoresRequests()
    {
        Host.Fresh();
        Host.Set("RequestPopup", "Enabled", false);
        Client.Server(Host.Request("Alice"));
        Assert.Null(Client.Find("STP_RequestPopup"));
        // When the popup is disabled, TryHandleMessage returns false and no popup is created.
        Assert.False(TeleportRequestPopup.TryHandleMessage(Host.Request("Alice")));
    }

    [Fact]
    public void RussianRequestAndLabels()
    {
        Host.Fresh();
        Host.Set("General", "Language", "ru");
        Client.Leave();
        // Rejoining after switching to "ru" makes the popup build with Russian labels and parse
        // the Russian request line, which gives a 20-second timer shown as "20 с".
        Client.Join();
        Client.Server("Запрос на телепорт от Борис: у вас 20 сек");
        Assert.Equal("Запрос телепорта", Text("Title"));
        Assert.Equal("Принять", Text("AcceptTxt"));
        Assert.Equal("Отклонить", Text("DenyTxt"));
        Client.Wait(0.5f);
        Assert.Equal("20 с", Text("Timer"));
        Host.ClickOn("Accept");
        Assert.Equal(".tt tpa Борис", Client.Sent.Single());
    }
}
