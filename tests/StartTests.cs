/*
 * Checks one run from load through leave and rejoin. The config written at load holds default
 * values, and joining builds the canvas with the request popup hidden. A request adds a row for
 * that player, and rejoining builds the popup anew, without the old rows.
 */
using Xunit;

namespace FAiTP.Tests;

public class StartTests
{
    [Fact]
    public void LoadWritesDefaultsJoinBuildsThePopupAndLeaveResets()
    {
        var client = Host.Client;
        Assert.Contains("Language = en", Host.ConfigAtStart);
        Assert.Contains("Enabled = true", Host.ConfigAtStart);
        Assert.Contains("MaxRows = 6", Host.ConfigAtStart);
        Assert.Contains("Pinned = false", Host.ConfigAtStart);

        Host.Fresh();
        Assert.NotNull(client.Find("FAiTP_Canvas"));
        Assert.Null(client.Find("STP_RequestPopup")); // built, hidden until a request comes
        client.Server(Host.Request("Alice"));
        Assert.NotNull(client.Find("Row_Alice"));

        client.Leave();
        Assert.Null(client.Find("STP_RequestPopup"));
        client.Join();
        Assert.Contains(client.Lines, l => l.Contains("request popup ready"));
        client.Server(Host.Request("Bob"));
        Assert.NotNull(client.Find("Row_Bob"));
        Assert.Null(client.Find("Row_Alice"));
    }
}
