/*
 * Tests three services that turn server chat replies into client state, driving each through the
 * Host test client. A request call such as BeginAwaiting, Begin or RequestLimit opens a window.
 * Client.Server then feeds reply lines, and Client.Wait advances time so a timeout can close the
 * window. The player list tests expect bullet lines after a header to be captured, repeated names
 * differing only in case to be dropped, and the first non-bullet line to end the capture. Castle
 * tests cover header, entry and end lines and localized text, and admin tests cover the sent
 * commands, reply parsing and the five-second timeout.
 */
using FAiTP.Services;
using FAiTP.Utilities;
using Xunit;

namespace FAiTP.Tests;

public class OnlinePlayerListTests
{
    private static GameClient Client => Host.Client;

    /// <summary>
    /// Sends each line as its own server message in the given order, so a header always arrives
    /// before the bullet lines that follow it.
    /// </summary>
    private static void Reply(params string[] lines)
    {
        foreach (string line in lines) Client.Server(line);
    }

    [Fact]
    public void TheReplyBecomesTheListAfterTheWindow()
    {
        Host.Fresh();
        OnlinePlayerListService.BeginAwaiting();
        // Bullets •, - and * are all accepted, and "* alice" repeats Alice in a different case, so
        // only two names remain.
        Reply("<b>Online Players (2):</b>", "• Alice", "- Bob", "* alice");
        // VisiblePlayers already shows the captured names while the window is still open.
        Assert.Equal(new[] { "Alice", "Bob" }, OnlinePlayerListService.VisiblePlayers);
        // After two seconds the window has closed and the names are committed to ServerPlayers.
        Client.Wait(2f);
        Assert.False(OnlinePlayerListService.AwaitingList);
        Assert.Equal(new[] { "Alice", "Bob" }, OnlinePlayerListService.ServerPlayers);
    }

    [Fact]
    public void NoOtherPlayersReplyGivesAnEmptyAnsweredList()
    {
        Host.Fresh();
        OnlinePlayerListService.BeginAwaiting();
        // A reply saying no other players are online still counts as an answer, so
        // HasServerResponse is true with an empty list.
        Reply("Online Players (0):", "Других игроков онлайн нет.");
        Client.Wait(2f);
        Assert.True(OnlinePlayerListService.HasServerResponse);
        Assert.Empty(OnlinePlayerListService.ServerPlayers);
    }

    [Fact]
    public void ALineThatIsNoBulletEndsTheCapture()
    {
        Host.Fresh();
        OnlinePlayerListService.BeginAwaiting();
        // Capture stops at "Welcome to the server", so the later "• Bob" is not taken even though
        // it is a bullet line.
        Reply("Online Players (2):", "• Alice", "Welcome to the server", "• Bob");
        Client.Wait(2f);
        Assert.Equal(new[] { "Alice" }, OnlinePlayerListService.ServerPlayers);
    }

    [Fact]
    public void LinesWhileNotAskedAreIgnored()
    {
        Host.Fresh();
        // Without BeginAwaiting these lines change nothing, and TryParseLine itself returns false
        // for the header.
        Reply("Online Players (1):", "• Alice");
        Assert.False(OnlinePlayerListService.TryParseLine("Online Players (1):"));
        Assert.Empty(OnlinePlayerListService.ServerPlayers);
    }

    [Fact]
    public void WhileNothingHasArrivedThePreviousListShowsThenTheWaitGivesUp()
    {
        Host.Fresh();
        OnlinePlayerListService.BeginAwaiting();
        Reply("Online Players (1):", "• Alice");
        Client.Wait(2f);
        // A second request gets no reply; one second in, VisiblePlayers still shows the earlier
        // Alice list, and after 3.5 seconds in total the wait has been given up.
        OnlinePlayerListService.BeginAwaiting();
        Client.Wait(1f);
        Assert.Equal(new[] { "Alice" }, OnlinePlayerListService.VisiblePlayers);
        Client.Wait(2.5f);
        Assert.False(OnlinePlayerListService.AwaitingList);
    }
}

public class CastleTests
{
    private static GameClient Client => Host.Client;

    [Fact]
    public void HeaderEntriesAndEndLineCommitTheList()
    {
        Host.Fresh();
        DuskCastleService.Begin();
        Client.Server("Dusk castles (target=3):");
        // Fields are split on |, and the double space in "North  Ridge" comes back as a single
        // space in Region.
        Client.Server("• 3 | Alice | North  Ridge | 12 | 1 | 1");
        Client.Server("• 5 | Bob | South | 4 | 0 | 0");
        // This third entry repeats plot 3 with only four fields and is not kept, leaving the two
        // entries the end line counts.
        Client.Server("• 3 | Copy | West | 1");
        // The end line commits the list at once with no wait, so Awaiting is already false.
        Client.Server("Dusk castles end (2):");
        Assert.False(DuskCastleService.Awaiting);
        Assert.Equal(3, DuskCastleService.Target);
        var castles = DuskCastleService.Visible;
        Assert.Equal(2, castles.Count);
        Assert.True(castles[0].Selected && castles[0].Own);
        Assert.Equal("North Ridge", castles[0].Region);
        Assert.False(castles[1].Selected || castles[1].Own);
    }

    [Fact]
    public void TimeoutCommitsWhatCame()
    {
        Host.Fresh();
        DuskCastleService.Begin();
        // A target of -1 is accepted; with no end line, the two-second wait commits the single
        // entry that came.
        Client.Server("Dusk castles (target=-1):");
        Client.Server("• 7 | Alice | East | 9");
        Client.Wait(2f);
        Assert.False(DuskCastleService.Awaiting);
        Assert.Equal(7, Assert.Single(DuskCastleService.Visible).Plot);
    }

    [Fact]
    public void TitleAndDetailsFollowTheLanguage()
    {
        Host.Fresh();
        // The blank Owner shows as ? in Details, and with Own false the last part reads clan.
        var castle = new DuskCastleService.CastleEntry { Plot = 4, Owner = " ", Region = "North", Cells = 12, Own = false };
        Assert.Equal("Plot 4 · North", castle.Title);
        Assert.Equal("? · 12 free cells · clan", castle.Details);
        // Switching General Language to ru changes both strings at once, and an empty Region drops
        // the · part from the title.
        Host.Set("General", "Language", "ru");
        castle.Region = "";
        Assert.Equal("Участок 4", castle.Title);
        Assert.Equal("? · 12 св. клеток · клан", castle.Details);
    }
}

public class AdminInfoTests
{
    private static GameClient Client => Host.Client;

    [Fact]
    public void AdminStatusAndLimitRepliesAreTaken()
    {
        Host.Fresh();
        AdminInfoService.RequestAdminStatus();
        // The padded name is trimmed before it goes into the command.
        AdminInfoService.RequestLimit(" Player1 ");
        // After one frame both commands have been sent, in request order.
        Client.Frame();
        Assert.Equal(new[] { ".tt whoami", ".tt get maxteleports Player1" }, Client.Sent);
        // Colour tags, extra spaces and upper case YES are all accepted as an admin reply.
        Client.Server("<color=red>Admin:   YES </color>");
        Client.Server("Максимум телепортов для Player1: 12.");
        Assert.True(AdminInfoService.IsAdmin);
        Assert.Equal(("Player1", 12), (AdminInfoService.LimitPlayer, AdminInfoService.LimitValue));
        Assert.False(AdminInfoService.LimitPending);
    }

    [Fact]
    public void AnOverflowingLimitEndsTheWaitAndKeepsThePreviousValue()
    {
        Host.Fresh();
        AdminInfoService.RequestLimit("Player1");
        Client.Server("Максимум телепортов для Player1: 12");
        AdminInfoService.RequestLimit("Player2");
        // This value is too large to parse, so the reply ends the wait but leaves Player1 and 12
        // in place.
        Client.Server("Максимум телепортов для Player2: 99999999999");
        Assert.False(AdminInfoService.LimitPending);
        Assert.Equal(("Player1", 12), (AdminInfoService.LimitPlayer, AdminInfoService.LimitValue));
    }

    [Fact]
    public void AnEmptyPlayerNameSendsNothing()
    {
        Host.Fresh();
        AdminInfoService.RequestLimit("   ");
        Client.Frame();
        Assert.Empty(Client.Sent);
        Assert.False(AdminInfoService.LimitPending);
    }

    [Fact]
    public void NoReplyWithinFiveSecondsEndsTheWait()
    {
        Host.Fresh();
        AdminInfoService.RequestAdminStatus();
        AdminInfoService.RequestLimit("Player1");
        // After 4.9 seconds the limit is still pending, and 0.2 more passes five seconds; once the
        // wait has timed out, a late "Admin: yes" no longer sets IsAdmin.
        Client.Wait(4.9f);
        Assert.True(AdminInfoService.LimitPending);
        Client.Wait(0.2f);
        Assert.False(AdminInfoService.LimitPending);
        Client.Server("Admin: yes");
        Assert.False(AdminInfoService.IsAdmin);
    }
}
