// Two players, each a host with its own PlayerPrefs file, against the stand-in servers: matchmaking,
// an invite, turns and an opponent who leaves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using card.io.veldebex;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test signs in two or three players, brings them together on one level or through an invite,
/// and plays on real-time waits. Every started host is kept in a list so Dispose can quit those
/// still running. Meet has Ann press play a second before Bo, which makes Ann player1, and Match
/// adds the 12.5 s that the match screen, point screen and deal take. Each player's picture is as
/// wide as its account id, so a screen shows whose picture it loaded.
/// </summary>
[Collection("servers")]
public class TwoPlayerTests : IDisposable
{
    readonly ServersFixture servers;
    readonly List<Host> hosts = new List<Host>();

    public TwoPlayerTests(ServersFixture servers)
    {
        this.servers = servers;
    }

    public void Dispose()
    {
        // Hosts that a test already quit are skipped, so quit is not sent twice.
        foreach (Host h in hosts.Where(h => !h.Done))
        {
            h.Run("quit");
        }
    }

    // ---- helpers ----

    /// <summary>A file URL to a picture of the given width (the header is all a texture reads).</summary>
    static string Picture(int width)
    {
        byte[] png = new byte[24];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
        // Under PNG, IHDR bytes 16–19 hold the width big-endian and 20–23 the height. Only the low
        // two width bytes are written, so 240 gives 0 and 240 and widths above 65535 would lose
        // their upper bits; the height is always 60.
        png[18] = (byte)(width >> 8);
        png[19] = (byte)width;
        png[23] = 60;
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, png);
        return new Uri(file).AbsoluteUri;
    }

    Host Start(params string[] options)
    {
        Host h = Device.Start(servers, options);
        // A StringWriter keeps the host's printed output, from which the invite test reads its
        // link.
        h.World.Out = new StringWriter();
        hosts.Add(h);
        return h;
    }

    /// <summary>Signs in at loginPage (the sign-in answers on a worker thread) and lands on levelSelectPage.</summary>
    Host Player(string name, int id)
    {
        Host h = Start("--scene", "loginPage", "--account-id", id.ToString(), "--account-name", name, "--account-picture", Picture(id));
        Ok(h, "click Canvas/login/googleBtn");
        h.Until(() => h.World.SceneName == "levelSelectPage");
        return h;
    }

    static void Ok(Host h, string command)
    {
        Assert.Equal("ok", h.Run(command));
    }

    /// <summary>
    /// Ann (id 240) and Bo (id 250) drag the strip to level 5 and press play, one after the other.
    /// (Not level 3: other tests leave players alone in level-3 rooms.)
    /// </summary>
    void Meet(out Host a, out Host b)
    {
        a = Player("Ann", 240);
        b = Player("Bo", 250);
        // −80 is two levels past 3, so both play level 5.
        Ok(a, "drag Canvas/levels -80 0");
        Ok(b, "drag Canvas/levels -80 0");
        Ok(a, "click Canvas/playBtn");
        Device.Wait(1, a, b);
        Ok(b, "click Canvas/playBtn");
        Device.Wait(1, a, b);
    }

    /// <summary>Two players at a dealt table, player1 (Ann) to play.</summary>
    void Match(out Host a, out Host b)
    {
        Meet(out a, out b);
        Device.Wait(12.5f, a, b);
    }

    static T Get<T>(Host h, string path) where T : Component
    {
        GameObject go = h.Find(path);
        Assert.NotNull(go);
        return go.GetComponent<T>();
    }

    static string Text(Host h, string path) => Get<Text>(h, path).text;

    static string Sprite(Host h, string path) => Get<Image>(h, path).sprite.name;

    static int Cards(Host h, string container) => h.Find("Canvas/game/" + container).transform.childCount;

    /// <summary>The top of the discard pile.</summary>
    static string Top(Host h)
    {
        Transform pile = h.Find("Canvas/game/discardPile").transform;
        return pile.GetChild(pile.childCount - 1).GetComponent<Image>().sprite.name;
    }

    static List<string> Deck(Host h)
    {
        h.World.Enter();
        var deck = (List<string>)typeof(mainGame).GetField("cardDeck", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Find("Canvas/game").GetComponent<mainGame>());
        // The list is sorted so that two decks compare by content, whatever order each holds.
        return deck.OrderBy(c => c).ToList();
    }

    /// <summary>The 64 cards of a new deck (mainGame.setCardDeck).</summary>
    static List<string> FullDeck() =>
        "ABCDEFGHIJKLMNOPQRSTUVWXYZABCDEFGHIJKLMNOPQRSTUVWXYZAEHINORST".Select(c => c.ToString()).Concat(new[] { "special", "special", "special" }).OrderBy(c => c).ToList();

    const string Hand = "Canvas/game/playerCardCont/playerCard";

    // ---- matchmaking ----

    [Fact]
    public void PlayersOnTheSameLevelMeetAndAreDealtOneTable()
    {
        Meet(out Host a, out Host b);
        Assert.Equal("player1", a.Pref("playerName"));
        Assert.Equal("player2", b.Pref("playerName"));
        // Each side lists itself first and the opponent second.
        Assert.Equal(new[] { "Ann", "Bo" }, new[] { Text(a, "Canvas/matchScreen/player1Text"), Text(a, "Canvas/matchScreen/player2Text") });
        Assert.Equal(new[] { "Bo", "Ann" }, new[] { Text(b, "Canvas/matchScreen/player1Text"), Text(b, "Canvas/matchScreen/player2Text") });
        // Each opponent picture is as wide as the other player's id.
        Assert.Equal(250, Get<Image>(a, "Canvas/matchScreen/oppProfilePic").sprite.texture.width);
        Assert.Equal(240, Get<Image>(b, "Canvas/matchScreen/oppProfilePic").sprite.texture.width);

        // After Meet, both show the point screen at 3 s. b is a second behind and still shows it
        // at 6.5 s, while a's is gone by 8 s along with the match screen.
        Device.Wait(3, a, b);
        Assert.NotNull(a.Find("Canvas/pointScreen"));
        Assert.NotNull(b.Find("Canvas/pointScreen"));
        Device.Wait(3.5f, a, b);
        Assert.NotNull(b.Find("Canvas/pointScreen"));
        Device.Wait(1.5f, a, b);
        Assert.Null(a.Find("Canvas/pointScreen"));
        Assert.Null(a.Find("Canvas/matchScreen"));

        Device.Wait(3.5f, a, b);
        Assert.Equal(9, Cards(a, "playerCardCont"));
        Assert.Equal(9, Cards(b, "playerCardCont"));
        Assert.Equal(Sprite(a, "Canvas/game/discardPile/discard1"), Sprite(b, "Canvas/game/discardPile/discard1"));
        // 64 − 9 − 9 − 1 = 45, and the deck, both hands and the first discard together make the
        // full deck again.
        Assert.Equal(45, Deck(a).Count);
        Assert.Equal(Deck(a), Deck(b));
        var hands = Enumerable.Range(0, 9).Select(i => Sprite(a, Hand + i)).Concat(Enumerable.Range(0, 9).Select(i => Sprite(b, Hand + i)))
            .Append(Sprite(a, "Canvas/game/discardPile/discard1")).Select(s => s.Substring(5));
        Assert.Equal(Deck(a).Concat(hands).OrderBy(c => c), FullDeck());
    }

    [Fact]
    public void PlayersWhoLeaveTheMatchScreenMeetAgainWhenTheyPlayAgain()
    {
        Meet(out Host a, out Host b);
        foreach (Host h in new[] { a, b })
        {
            Ok(h, "click Canvas/matchScreen/backBtn");
            Device.Wait(1, a, b);
            Assert.Equal("splashScreen", h.World.SceneName);
        }
        foreach (Host h in new[] { a, b })
        {
            // PhotonNetwork.InRoom is static, so each host's world is entered before reading it.
            h.World.Enter();
            Assert.False(PhotonNetwork.InRoom);
        }

        foreach (Host h in new[] { a, b })
        {
            Ok(h, "click Canvas/home/playBtn");
            Device.Wait(0.1f, h);
            Ok(h, "drag Canvas/levels -80 0");
            Ok(h, "click Canvas/playBtn");
            Device.Wait(1, a, b);
        }
        // Ann again plays first, so the roles come back the same.
        Assert.Equal(new[] { "player1", "player2" }, new[] { a.Pref("playerName"), b.Pref("playerName") });
        Assert.Equal("Ann", Text(b, "Canvas/matchScreen/player2Text"));
        Device.Wait(12.5f, a, b);
        Assert.Equal(9, Cards(a, "playerCardCont"));
        Assert.Equal(9, Cards(b, "playerCardCont"));
    }

    [Fact]
    public void PlayersOnOtherLevelsDoNotMeetAndLeaveAfterThreeMinutesAlone()
    {
        Host a = Player("Ann", 240), b = Player("Bo", 250);
        Ok(a, "drag Canvas/levels -120 0");
        Ok(b, "drag Canvas/levels -160 0");
        // −120 gives level 6 and −160 level 7, so the two never share a room.
        Assert.Equal(7, b.PrefFloat("currentLevel"));
        Ok(a, "click Canvas/playBtn");
        Ok(b, "click Canvas/playBtn");
        Device.Wait(5, a, b);
        Assert.Equal("Level 7", Text(b, "Canvas/matchScreen/levelText"));
        foreach (Host h in new[] { a, b })
        {
            Assert.Equal("player1", h.Pref("playerName"));
            Assert.Equal("Searching", Text(h, "Canvas/matchScreen/player2Text"));
        }

        // At 175 s a is still waiting; by 181 s both have given up after three minutes alone and
        // left the room.
        Device.Wait(170, a, b);
        Assert.Equal("mainGame", a.World.SceneName);
        Device.Wait(6, a, b);
        foreach (Host h in new[] { a, b })
        {
            Assert.Equal("splashScreen", h.World.SceneName);
            h.World.Enter();
            Assert.False(PhotonNetwork.InRoom);
        }
    }

    [Fact]
    public void AFriendWithTheInviteLinkJoinsTheInvitersRoomUntilItIsGoneThenInvitesToOwnRoom()
    {
        Host a = Player("Ann", 240);
        Ok(a, "click Canvas/inviteBtn");
        string link = a.World.Out.ToString().Split(' ').First(w => w.StartsWith("https://"));
        Device.Wait(1, a);
        Host b = Start("--scene", "loginPage");
        Ok(b, "link " + link);
        b.Until(() => b.World.SceneName == "mainGame");
        Device.Wait(1, a, b);
        // The friend never signed in, joins as player2 and is shown to Ann under that name.
        Assert.Equal("player2", b.Pref("playerName"));
        Assert.Equal("Ann", Text(b, "Canvas/matchScreen/player2Text"));
        Assert.Equal("player2", Text(a, "Canvas/matchScreen/player2Text"));
        Ok(b, "click Canvas/matchScreen/backBtn");
        Device.Wait(1, a, b);
        Ok(b, "click Canvas/home/playBtn");
        Device.Wait(0.1f, b);
        // Back home, b invites instead; its new room needs no join, so no no-room popup appears
        // and b is player1.
        Ok(b, "click Canvas/inviteBtn");
        Device.Wait(1, a, b);
        Assert.Null(b.Find("Canvas/noRoom"));
        Assert.Equal("player1", b.Pref("playerName"));

        // With both players quit the inviter's room is gone, so a third device following the old
        // link gets the no-room popup.
        Assert.Equal("bye", a.Run("quit"));
        Assert.Equal("bye", b.Run("quit"));
        Host c = Start("--scene", "loginPage");
        Ok(c, "link " + link);
        c.Until(() => c.Find("Canvas/noRoom") != null);
        Ok(c, "click Canvas/noRoom/homeBtn");
        Device.Wait(0.1f, c);
        Assert.Equal("splashScreen", c.World.SceneName);
    }

    // ---- turns ----

    static void Turn(string player, params Host[] hosts)
    {
        foreach (Host h in hosts)
        {
            Assert.Equal(player, h.Pref("currentPlayer"));
        }
    }

    [Fact]
    public void PlayersDrawSelectAndDiscardInTurns()
    {
        Match(out Host a, out Host b);
        Turn("player1", a, b);
        // b clicks out of turn and nothing happens; a draws one card, which leaves 44 in both
        // decks and 10 cards in a's hand as b sees it.
        Ok(b, "click Canvas/game/closedCardPile");
        Ok(a, "click Canvas/game/closedCardPile");
        Device.Wait(1, a, b);
        Assert.Equal(9, Cards(b, "playerCardCont"));
        Assert.Equal(10, Cards(a, "playerCardCont"));
        Assert.Equal(10, Cards(b, "oppCardCont"));
        Assert.Equal(44, Deck(a).Count);
        Assert.Equal(Deck(a), Deck(b));

        Transform card = a.Find(Hand + "3").transform;
        Ok(a, "click " + Hand + "3");
        Device.Wait(0.5f, a, b);
        // A selected card rises to y −105 and drops back to −125 when clicked again; the drop
        // button is there only while the card is selected.
        Assert.Equal(-105f, card.localPosition.y, 1);
        Ok(a, "click " + Hand + "3");
        Device.Wait(0.5f, a, b);
        Assert.Equal(-125f, card.localPosition.y, 1);
        Assert.Null(a.Find(Hand + "3/dropBtn"));
        Ok(a, "click " + Hand + "3");
        string dropped = Sprite(a, Hand + "3");
        Ok(a, "click " + Hand + "3/dropBtn");
        Device.Wait(1, a, b);
        Assert.Equal(9, Cards(a, "playerCardCont"));
        Assert.Equal(dropped, Top(a));
        Assert.Equal(dropped, Top(b));
        Turn("player2", a, b);

        string under = Sprite(b, "Canvas/game/discardPile/discard1");
        // discard2 is the top, a's dropped card; taking it puts it in b's slot 9 and shows the
        // first discard again.
        Ok(b, "click Canvas/game/discardPile/discard2");
        Device.Wait(1, a, b);
        Assert.Equal(dropped, Sprite(b, Hand + "9"));
        Assert.Equal(under, Top(a));
        Ok(b, "click " + Hand + "0");
        string swiped = Sprite(b, Hand + "0");
        // An upward swipe discards the selected card, as the drop button does.
        Ok(b, "drag Canvas/game/swipeArea 0 100");
        Device.Wait(1, a, b);
        Assert.Equal(9, Cards(b, "playerCardCont"));
        Assert.Equal(swiped, Top(b));
        Assert.Equal(swiped, Top(a));
        Turn("player1", a, b);
    }

    [Fact]
    public void ATurnTimerThatRunsOutPassesTheTurnOrDiscardsTheDrawnCard()
    {
        Match(out Host a, out Host b);
        string top = Top(b);
        // 31 s without a draw passes the turn and leaves both the pile and a's hand unchanged.
        Device.Wait(31, a, b);
        Turn("player2", a, b);
        Assert.Equal(top, Top(b));
        Assert.Equal(9, Cards(a, "playerCardCont"));

        Ok(b, "click Canvas/game/closedCardPile");
        Device.Wait(1, a, b);
        string drawn = Sprite(b, Hand + "9");
        // If time runs out after a draw, the drawn card is discarded for the player.
        Device.Wait(30, a, b);
        Assert.Equal(9, Cards(b, "playerCardCont"));
        Assert.Equal(drawn, Top(b));
        Assert.Equal(drawn, Top(a));
        Turn("player1", a, b);
    }

    // ---- an opponent who leaves ----

    [Fact]
    public void WhenTheOpponentQuitsTheTurnCheckShowsTheWinOnce()
    {
        Match(out Host a, out Host b);
        float played = float.Parse(a.Pref("gamePlayed")), won = float.Parse(a.Pref("gameWon"));
        string[] achievement = a.Pref("achievement").Split(',');
        achievement[2] = float.Parse(achievement[2]) + 1 + "";  // a win at level 5
        Turn("player1", a, b);
        Assert.Equal("bye", b.Run("quit"));

        // The quit is noticed only between 25 and 35 s after it, when a's turn is checked.
        Device.Wait(25, a);
        Assert.Null(a.Find("Canvas/winnerPop"));
        Device.Wait(10, a);
        Assert.NotNull(a.Find("Canvas/winnerPop"));
        Device.Wait(31, a);
        // 202 points is the winning total; the game counts once as played and once as won, and the
        // level-5 achievement goes up by one.
        Assert.Equal(202f, a.PrefFloat("points"));
        Assert.Equal(played + 1, float.Parse(a.Pref("gamePlayed")));
        Assert.Equal(won + 1, float.Parse(a.Pref("gameWon")));
        Assert.Equal(string.Join(",", achievement), a.Pref("achievement"));
        Ok(a, "click Canvas/winnerPop/homeBtn");
        Device.Wait(0.5f, a);
        Assert.Equal("splashScreen", a.World.SceneName);
    }
}
