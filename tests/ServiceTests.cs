/*
 * Signs players in through the login page with scripted accounts. It then checks what the rank
 * server stored, the leaderboard built from that, and an invite link opened on a second device.
 * Waits use Until on a condition, because the sign-in finishes some time after the click.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Sign-in, the rank server's leaderboard and invite links, against the stand-in servers.</summary>
[Collection("servers")]
public class ServiceTests
{
    readonly ServersFixture servers;

    public ServiceTests(ServersFixture servers)
    {
        this.servers = servers;
    }

    /// <summary>
    /// The leaderboard test also uses this query to give a player a score; a score of 0 is sent
    /// where only the stored record is read.
    /// </summary>
    string Rank(string id, string score)
    {
        using (var http = new HttpClient())
        {
            return http.GetStringAsync("http://127.0.0.1:" + servers.Servers.HttpPort + "/getplayer-rank?id=" + id + "&score=" + score).Result;
        }
    }

    Host FacebookLogin(string id, string name)
    {
        // The --account options make the sign-in succeed with the given id and name.
        Host host = Device.Start(servers, "--scene", "loginPage", "--account-id", id, "--account-name", name);
        Assert.Equal("ok", host.Run("click Canvas/login/fbBtn"));
        host.Until(() => host.World.SceneName == "levelSelectPage");
        return host;
    }

    [Fact]
    public void FacebookLoginStoresRegistersAndOpensLevelSelect()
    {
        Host host = FacebookLogin("fb301", "Ann Lee");
        Assert.Equal("fb301", host.Pref("fb_id"));
        Assert.Equal("Ann Lee", host.Pref("displayName"));
        Assert.Contains("fb301", host.Pref("picUrl"));
        host.Run("wait 0.1");
        Assert.Contains("playerName \"Ann Lee\"", host.Run("show"));
        // The sign-in registered the player on the rank server under its display name.
        Assert.Contains("\"name\":\"Ann Lee\"", Rank("fb301", "0"));
        // Quotes, # and & must reach the server whole inside the request, and they come back
        // JSON-escaped.
        FacebookLogin("fb305", "Jo \"JJ\" #1 & Co");
        Assert.Contains("\"name\":\"Jo \\\"JJ\\\" #1 & Co\"", Rank("fb305", "0"));

        // Without account options the sign-in fails: the page stays, its button is shown and the
        // loader is hidden.
        host = Device.Start(servers, "--scene", "loginPage");
        host.Run("click Canvas/login/fbBtn");
        host.Run("wait 0.2");
        Assert.NotNull(host.Find("Canvas/login/fbBtn"));
        Assert.Null(host.Find("Canvas/loader"));
        Assert.Equal("loginPage", host.World.SceneName);
    }

    [Fact]
    public void GoogleLoginWelcomesStoresRegistersAndLoadsThePicture()
    {
        // A card image from the build output serves as the account picture; a texture 140 pixels
        // high shows it was loaded.
        string picture = "file://" + Path.Combine(System.AppContext.BaseDirectory, "Resources", "card", "Card_A.png");
        Host host = Device.Start(servers, "--scene", "loginPage", "--account-id", "g302", "--account-name", "Bo", "--account-picture", picture);
        Image profilePic = host.Find("Canvas/login/profilePic").GetComponent<Image>();
        host.Run("wait 0.1");
        host.Run("click Canvas/login/googleBtn");
        host.Until(() => host.World.SceneName == "levelSelectPage");
        Assert.Equal("g302", host.Pref("fb_id"));
        Assert.Equal("Bo", host.Pref("displayName"));
        Assert.Equal(picture, host.Pref("picUrl"));
        Assert.Equal(140, profilePic.sprite.texture.height);
        Assert.Contains("\"name\":\"Bo\"", Rank("g302", "0"));

        host = Device.Start(servers, "--scene", "loginPage");
        Text info = host.Find("Canvas/login/infoText").GetComponent<Text>();
        host.Run("click Canvas/login/googleBtn");
        host.Until(() => info.text == "Canceled");
    }

    [Fact]
    public void LeaderboardListsEachPlayersRankNameAndScore()
    {
        FacebookLogin("lb303", "Cy");
        Host host = FacebookLogin("lb304", "Di");
        // Cy gets 180 and Di 120, so Cy must rank exactly one place above Di.
        Rank("lb303", "180");
        Rank("lb304", "120");
        host.Run("click Canvas/backBtn");
        host.Run("wait 0.1");
        host.Run("click Canvas/menu/leaderboardBtn");
        host.Run("wait 0.2");
        string page = host.Run("show");
        Assert.Contains("playerScore \"120\"", page);
        // Each board entry spans three lines: rank, name, then score. The last match is taken
        // because a name can appear more than once on the page, and the rank is the first quoted
        // text.
        string[] rows = page.Split('\n');
        int cy = System.Array.FindLastIndex(rows, r => r.Contains("playerName \"Cy\""));
        int di = System.Array.FindLastIndex(rows, r => r.Contains("playerName \"Di\""));
        Assert.Contains("score \"180\"", rows[cy + 1]);
        Assert.Contains("score \"120\"", rows[di + 1]);
        int cyRank = int.Parse(rows[cy - 1].Split('"')[1]), diRank = int.Parse(rows[di - 1].Split('"')[1]);
        Assert.Equal(cyRank + 1, diRank);
        // Di is the signed-in player, so its own rank is also shown on its own.
        Assert.Contains("playerRank \"" + diRank + "\"", page);
    }

    [Fact]
    public void InviteSharesALinkThatOpensTheRoomOnAnotherDevice()
    {
        Host inviter = Device.Start(servers, "--scene", "levelSelectPage");
        var screen = new StringWriter();
        // The share link is written to the world's output, which is captured here so the link can
        // be read back.
        inviter.World.Out = screen;
        inviter.Run("wait 0.1");
        inviter.Run("click Canvas/inviteBtn");
        string room = inviter.Pref("personalGame");
        Assert.StartsWith("room", room);
        string link = screen.ToString().Split(' ').First(w => w.Contains("?link="));
        // The link carries the room name followed by the level, 3.
        Assert.Contains("/" + room + "3&", link);
        inviter.Run("wait 0.1");
        Assert.Equal("mainGame", inviter.World.SceneName);
        inviter.Run("quit");

        // The friend has no account and no relay, yet the link alone sets its room, level and
        // fromDynamic and opens the game scene.
        Host friend = Device.Start(servers, "--scene", "loginPage", "--relay", "127.0.0.1:1");
        friend.Run("link " + link);
        friend.Until(() => friend.World.SceneName == "mainGame");
        Assert.Equal(room, friend.Pref("personalGame"));
        Assert.Equal(3f, friend.PrefFloat("currentLevel"));
        Assert.Equal("true", friend.Pref("fromDynamic"));
    }
}
