// A whole round: arranging the hand, the special card, show or surrender, and the scoring rules.
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using card.io.veldebex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays rounds between hosts on the shared servers. Table puts two devices in one private room and
/// deals fixed hands, while Score puts one device on the game scene and feeds its score page both
/// hands directly. The "servers" collection shares one fixture across its classes and keeps their
/// tests from running in parallel. Players start at 101 points, as the score checks show (142 −
/// 41), so no single result here reaches the 0 or 202 that ends a game.
/// </summary>
[Collection("servers")]
public class RoundTests
{
    // player1's hand, player2's hand, the first discard (the layout multiSetCard reads).
    const string Deal = "C,A,T,D,O,G,S,U,N,Z,Q,X,H,E,N,K,J,special,B";
    const string Hand = "Canvas/game/playerCardCont/playerCard";
    readonly ServersFixture servers;

    public RoundTests(ServersFixture servers)
    {
        this.servers = servers;
    }

    static GameObject Obj(Host h, string path)
    {
        // Entering the host's world first makes the lookup hit this host. The path's first part
        // names a root object and the rest is found under it, so "Canvas/game" finds "game" under
        // the root Canvas. Score reaches the score page this way before activating it.
        h.World.Enter();
        int slash = path.IndexOf('/');
        Transform t = h.World.Roots.First(r => r.name == path.Substring(0, slash)).transform.Find(path.Substring(slash + 1));
        return t == null ? null : t.gameObject;
    }

    static mainGame Game(Host h) => Obj(h, "Canvas/game").GetComponent<mainGame>();
    static scorePage Page(Host h) => Obj(h, "Canvas/scorePage").GetComponent<scorePage>();
    static string Text(Host h, string path) => Obj(h, path).GetComponent<Text>().text;
    static Image Img(Host h, string path) => Obj(h, path).GetComponent<Image>();
    static bool On(Host h, string path) => h.Find(path) != null;
    static bool Interactable(Host h, string path) => Obj(h, path).GetComponent<Button>().interactable;

    static void Click(Host h, string path)
    {
        Assert.Equal("ok", h.Run("click " + path));
    }

    static bool WinnerShown(Host h)
    {
        // winnerPop is private, so it is read by reflection; activeInHierarchy stays false while
        // any parent is hidden.
        var pop = (GameObject)typeof(scorePage).GetField("winnerPop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Page(h));
        return pop.activeInHierarchy;
    }

    /// <summary>Which of a side's nine cards on the score page are masked, as 0/1 digits.</summary>
    static string Masks(Host h, string side)
    {
        // A 1 marks a masked card: "000111111" means the first three cards are unmasked and the
        // last six masked.
        return string.Concat(Enumerable.Range(0, 9).Select(i => On(h, "Canvas/scorePage/" + side + i + "/specialMask") ? 1 : 0));
    }

    /// <summary>The letters of the hand in slot order, each card at its slot's x.</summary>
    static string Letters(Host h)
    {
        Transform cont = Obj(h, "Canvas/game/playerCardCont").transform;
        return string.Join(" ", Enumerable.Range(0, cont.childCount).Select(i =>
        {
            Transform card = cont.Find("playerCard" + i);
            // Slot i sits at x = −460 + 105·i, so slot 0 is at −460 and slot 8 at 380; a card off
            // its slot fails here.
            Assert.Equal(-460 + 105 * i, card.localPosition.x, 1);
            // Sprite names are "Card_" followed by the letter, so dropping five characters leaves
            // "A" or "special".
            return card.GetComponent<Image>().sprite.name.Substring(5);
        }));
    }

    /// <summary>
    /// Two players from the level page into one private room (a room name of its own, so no
    /// other test's table is joined), then dealt the known hands: the deal is set on both sides
    /// through mainGame.multiSetCard, as the handshake does, before the cards are turned.
    /// </summary>
    (Host, Host) Table(string fbId = "")
    {
        // A fresh GUID per table keeps rooms apart when tests run one after another on the same
        // servers.
        string room = "round" + Guid.NewGuid().ToString("N");
        Host a = Device.Start(servers, "--scene", "levelSelectPage"), b = Device.Start(servers, "--scene", "levelSelectPage");
        if (fbId != "")
        {
            a.SetPref("fb_id", fbId);
        }
        // a presses play before b, which is why a ends up player1 and b player2.
        foreach (Host h in new[] { a, b })
        {
            h.SetPref("personalGame", room);
            h.Run("wait 0.1");
            Click(h, "Canvas/playBtn");
            Device.Wait(0.5f, a, b);
        }
        // Allows up to 90 frames for the connecting overlay to leave both screens; if the room
        // never formed, the player-name checks below fail.
        for (int i = 0; i < 90 && (On(a, "Canvas/matchScreen/connectingOverlay") || On(b, "Canvas/matchScreen/connectingOverlay")); i++)
        {
            Device.Wait(Host.FrameTime, a, b);
        }
        Assert.Equal("player1", a.Pref("playerName"));
        Assert.Equal("player2", b.Pref("playerName"));
        // Both sides get the same string, and each keeps the nine cards that its own playerName
        // picks out.
        Game(a).multiSetCard(Deal);
        Game(b).multiSetCard(Deal);
        // Twelve seconds covers the match and point screens and the dealing before the hands are
        // read.
        Device.Wait(12, a, b);
        Assert.Equal("C A T D O G S U N", Letters(a));
        Assert.Equal("Z Q X H E N K J special", Letters(b));
        return (a, b);
    }

    [Fact]
    public void ArrangingGroupsMakesTheLifeSetAndDragsACard()
    {
        Host b = Table().Item2;
        Assert.False(Interactable(b, "Canvas/game/groupBtn"));
        foreach (int i in new[] { 3, 4, 5 })
        {
            Click(b, Hand + i);
        }
        // Slots 3 to 5 hold H, E and N; grouping moves them to the front of the hand.
        Click(b, "Canvas/game/groupBtn");
        b.Run("wait 0.7");
        Assert.Equal("H E N Z Q X K J special", Letters(b));
        Transform bar = b.Find("Canvas/game/groupImg0").transform;
        Assert.Equal(-512, bar.localPosition.x, 1);
        // The bar starts at −512 and is stretched 3.12 times to span the three grouped cards.
        Assert.Equal(3.12f, bar.localScale.x, 2);

        Click(b, Hand + 6);
        Click(b, Hand + 8);
        Click(b, Hand + 7);
        Assert.False(Interactable(b, "Canvas/game/lifeBtn"));  // three, but one is the special card
        Click(b, Hand + 8);
        Assert.False(Interactable(b, "Canvas/game/lifeBtn"));  // two
        Click(b, Hand + 3);
        Assert.True(Interactable(b, "Canvas/game/lifeBtn"));
        // K (slot 6), J (slot 7) and Z (slot 3) form the life set, which goes ahead of the HEN
        // group.
        Click(b, "Canvas/game/lifeBtn");
        b.Run("wait 0.7");
        Assert.Equal("K J Z H E N Q X special", Letters(b));
        Assert.Equal(-512, b.Find("Canvas/game/groupImg0").transform.localPosition.x, 1);
        // The second bar sits 315 to the right of the first: three slots of 105.
        Assert.Equal(-197, b.Find("Canvas/game/groupImg1").transform.localPosition.x, 1);

        // −210 is two slots of 105, so the special card moves from slot 8 to slot 6.
        Assert.Equal("ok", b.Run("drag " + Hand + "8 -210 0"));
        b.Run("wait 1");
        Assert.Equal("K J Z H E N special Q X", Letters(b));

        Assert.Equal("ok", b.Run("drag " + Hand + "1 230 0"));  // the last step crosses into slot 4
        b.Run("wait 0.4");  // the cards it passed have slid; the hand is laid out again at 0.5 s
        Assert.Equal(-145, Obj(b, Hand + "3").transform.localPosition.x, 1);
        b.Run("wait 0.5");
        Assert.Equal("K Z H E J N special Q X", Letters(b));
    }

    [Fact]
    public void TheSpecialCardTakesALetterAndIsDiscardedAsSpecial()
    {
        var (a, b) = Table();
        Click(a, "Canvas/game/closedCardPile");
        Device.Wait(0.5f, a, b);
        // The drawn card is the tenth, in slot 9; discarding it passes the turn to b.
        Click(a, Hand + 9);
        Click(a, Hand + "9/dropBtn");
        Device.Wait(0.5f, a, b);
        Click(b, "Canvas/game/closedCardPile");
        Device.Wait(0.5f, a, b);

        Click(b, Hand + 8);
        Click(b, Hand + "8/changeBtn");
        Assert.True(On(b, "Canvas/letterPanel"));
        Click(b, "Canvas/letterPanel/Y");
        Assert.Equal("Y", Text(b, "Canvas/letterPanel/displayText"));
        Click(b, "Canvas/letterPanel/okBtn");
        Assert.False(On(b, "Canvas/letterPanel"));
        Assert.Equal("Card_Y", Img(b, Hand + 8).sprite.name);
        Assert.True(On(b, Hand + "8/specialMask"));

        Click(b, Hand + "8/dropBtn");
        Device.Wait(1, a, b);
        // discard1 is the first discard and discard2 is a's drop, so b's drop lands in discard3.
        Assert.Equal("Card_Y", Img(b, "Canvas/game/discardPile/discard3").sprite.name);
        // The opponent sees the card as special, not as the letter chosen for it.
        Assert.Equal("Card_special", Img(a, "Canvas/game/discardPile/discard3").sprite.name);
    }

    [Fact]
    public void ShowingScoresBothSidesAndTheNextRoundIsDealt()
    {
        string fbId = "round" + Guid.NewGuid().ToString("N");
        string http = "http://127.0.0.1:" + servers.Servers.HttpPort + "/";
        using var web = new HttpClient();
        // The account must exist on the rank server before the round, so the new score can be
        // stored under it.
        web.GetStringAsync(http + "user-register?data=" + Uri.EscapeDataString("{\"fb_id\":\"" + fbId + "\",\"f_name\":\"Ann\",\"score\":\"0\"}")).Wait();
        var (a, b) = Table(fbId);
        foreach (int i in new[] { 3, 4, 5, 3, 4, 5 })
        {
            Click(b, Hand + i);
            // Slots 3 to 5 are clicked twice: once HEN is grouped and moved to the front, Z, Q and
            // X sit in those slots.
            if (Game(b).selectedCard.Count == 3)
            {
                Click(b, "Canvas/game/groupBtn");  // HEN, then ZQX
            }
        }
        Click(a, "Canvas/game/closedCardPile");
        // The drawn tenth card in slot 9 is left out of every set.
        foreach (int i in new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 })
        {
            Click(a, Hand + i);
            if (i == 2)
            {
                Click(a, "Canvas/game/lifeBtn");  // CAT, then the groups DOG and SUN
            }
            else if (i % 3 == 2)
            {
                Click(a, "Canvas/game/groupBtn");
            }
        }
        Device.Wait(0.5f, a, b);
        Click(a, "Canvas/game/ioButton");
        Device.Wait(1, a, b);

        // Clean hand: player1 wins player2's leftovers ZQX, K, J and the special card: 41.
        Assert.Equal("You Win", Text(a, "Canvas/scorePage/coinPop/winLoseText"));
        Assert.Equal("+41", Text(a, "Canvas/scorePage/coinPop/coinText"));
        Assert.Equal("You Lost", Text(b, "Canvas/scorePage/coinPop/winLoseText"));
        Assert.Equal("-41", Text(b, "Canvas/scorePage/coinPop/coinText"));
        // 101 + 41 = 142 and 101 − 41 = 60; a's new score also reaches the rank server.
        Assert.Equal(142f, a.PrefFloat("points"));
        Assert.Equal(60f, b.PrefFloat("points"));
        Assert.Equal(("1", "1", "1", "0"), (a.Pref("roundPlayed"), a.Pref("roundWon"), b.Pref("roundPlayed"), b.Pref("roundWon")));
        Assert.Contains("\"score\":142,", web.GetStringAsync(http + "getplayer-rank?id=" + fbId + "&score=0").Result);

        foreach (string word in new[] { "CAT", "DOG", "SUN", "HEN" })
        {
            Assert.True(On(a, "Canvas/scorePage/" + word));
        }
        Assert.Equal(new[] { Color.green, Color.green, Color.green }, new[] { 0, 1, 2 }.Select(i => Img(a, "Canvas/scorePage/groupImg" + i).color));
        // Of player2's groups, HEN counts and ZQX does not, so ZQX is red and its cards are masked
        // along with K, J and the special card.
        Assert.Equal(new[] { Color.green, Color.red }, new[] { 0, 1 }.Select(i => Img(a, "Canvas/scorePage/oppGroupImg" + i).color));
        Assert.Equal("000111111", Masks(a, "oppCard"));
        Assert.Equal("000111111", Masks(b, "playerCard"));
        Assert.Equal("000000000", Masks(a, "playerCard"));
        Assert.Equal(Color.red, Img(b, "Canvas/scorePage/groupImg1").color);

        Click(a, "Canvas/scorePage/HEN");
        Assert.Equal("HEN", Text(a, "Canvas/scorePage/meaningPop/word"));
        Assert.Equal("noun", Text(a, "Canvas/scorePage/meaningPop/wordType"));
        Assert.NotEqual("", Text(a, "Canvas/scorePage/meaningPop/wordMeaning"));

        Device.Wait(28, a, b);  // player2 restarted the round at 5 s; the countdown still runs
        Assert.True(On(a, "Canvas/scorePage") && On(b, "Canvas/scorePage"));
        Assert.Equal(0, Obj(a, "Canvas/game/playerCardCont").transform.childCount);
        Device.Wait(7, a, b);
        Assert.False(On(a, "Canvas/scorePage") || On(b, "Canvas/scorePage"));
        // By then the next round is dealt: the counter reads 2, both hands show nine faces with no
        // card back, and both sides share one first discard.
        Assert.Equal("Round 2", Text(a, "Canvas/game/roundText"));
        Assert.DoesNotContain("cardBack", Letters(a) + " " + Letters(b));
        Assert.Equal(9, Letters(b).Split(' ').Length);
        Assert.Equal(Game(a).firstDiscard, Game(b).firstDiscard);
    }

    [Fact]
    public void SurrenderEndsTheRoundOnBothSidesEvenOutOfTurn()
    {
        var (a, b) = Table();
        // It is player1's turn, yet player2's surrender still ends the round: 101 + 20 = 121 and
        // 101 − 20 = 81.
        Assert.Equal("player1", b.Pref("currentPlayer"));
        Click(b, "Canvas/game/surrenderBtn");
        Device.Wait(1, a, b);
        Assert.Equal("+20", Text(a, "Canvas/scorePage/coinPop/coinText"));
        Assert.Equal("-20", Text(b, "Canvas/scorePage/coinPop/coinText"));
        Assert.Equal((121f, 81f), (a.PrefFloat("points"), b.PrefFloat("points")));
        Assert.Equal(("1", "1", "1", "0"), (a.Pref("roundPlayed"), a.Pref("roundWon"), b.Pref("roundPlayed"), b.Pref("roundWon")));
    }

    [Fact]
    public void ALifeBrokenByADiscardIsScoredAsNoLife()
    {
        var (a, b) = Table();
        Click(a, "Canvas/game/closedCardPile");
        foreach (int i in new[] { 0, 1, 2 })
        {
            Click(a, Hand + i);
        }
        Click(a, "Canvas/game/lifeBtn");  // CAT
        Device.Wait(0.5f, a, b);
        // Discarding C, which is part of the CAT life, leaves a with no life.
        Click(a, Hand + 0);
        Click(a, Hand + "0/dropBtn");
        Device.Wait(1, a, b);
        Assert.Equal("Card_C", Img(a, "Canvas/game/discardPile/discard2").sprite.name);
        Assert.False(On(a, "Canvas/game/discardPile/discard2/dropBtn"));

        Click(b, "Canvas/game/closedCardPile");
        Device.Wait(0.5f, a, b);
        Click(b, Hand + 9);
        Click(b, Hand + "9/dropBtn");
        Device.Wait(1, a, b);
        Click(a, "Canvas/game/closedCardPile");
        Device.Wait(0.5f, a, b);
        Click(a, "Canvas/game/ioButton");
        Device.Wait(1, a, b);
        // Showing without a life costs 100.
        Assert.Equal("-100", Text(a, "Canvas/scorePage/coinPop/coinText"));
    }

    /// <summary>One device on the game scene (no relay), its score page shown and given both hands.</summary>
    Host Score(bool clicker, float points, string my, string myPos, string opp, string oppPos, string surrender, string life, params string[] options)
    {
        // With the relay at port 1 no room forms, so the device stays alone on the game scene.
        Host h = Device.Start(servers, new[] { "--scene", "levelSelectPage", "--relay", "127.0.0.1:1" }.Concat(options).ToArray());
        h.Run("wait 0.1");
        Click(h, "Canvas/playBtn");
        h.Run("wait 0.1");
        h.SetPref("playerName", "player1");
        PlayerPrefs.SetFloat("points", points);
        // player1 marks this device as the one that ended the round; an empty value means the
        // opponent ended it.
        Game(h).ioClickPlayer = clicker ? "player1" : "";
        Page(h).gameObject.SetActive(true);
        // getAllWordInfo takes the opponent's cards and positions first, then this side's. A
        // position string lists set sizes in order, so "333" is three sets of three and "3" is one
        // set with six cards left over.
        Page(h).getAllWordInfo(opp.Split(',').ToList(), oppPos, my.Split(',').ToList(), myPos, surrender, life);
        h.Run("wait 0.5");
        return h;
    }

    const string Clean = "C,A,T,D,O,G,S,U,N", Left41 = "H,E,N,Z,Q,X,K,J,special", Clean2 = "H,E,N,B,E,E,S,U,N";

    /// <summary>
    /// The ender loses 20 for surrendering, 100 for showing without a life and 50 for showing with
    /// leftovers, and a clean show wins the opponent's leftovers (41 here). The other side gets the
    /// opposite, except in row seven, where the clean opponent takes 8 for this side's leftover D,
    /// O, G, S, U and N.
    /// </summary>
    [Theory]
    [InlineData(true, "true", "true", Clean, "333", Left41, "33", -20)]
    [InlineData(true, "false", "false", Clean, "333", Left41, "33", -100)]
    [InlineData(true, "false", "true", Clean, "3", Left41, "33", -50)]
    [InlineData(true, "false", "true", Clean, "333", Left41, "33", 41)]
    [InlineData(false, "true", "true", Clean, "3", Clean2, "333", 20)]
    [InlineData(false, "false", "false", Clean, "3", Clean2, "333", 100)]
    [InlineData(false, "false", "true", Clean, "3", Clean2, "333", -8)]
    [InlineData(false, "false", "true", Clean, "333", Left41, "33", 50)]
    public void EachSideIsScoredByWhoEndedTheRoundAndHow(bool clicker, string surrender, string life, string my, string myPos, string opp, string oppPos, int change)
    {
        // From 101, even ±100 leaves 1 or 201, so no row ends the game, as the winner and
        // gamePlayed checks expect.
        Host h = Score(clicker, 101, my, myPos, opp, oppPos, surrender, life);
        Assert.Equal(101 + change, h.PrefFloat("points"));
        Assert.Equal(change > 0 ? "You Win" : "You Lost", Text(h, "Canvas/scorePage/coinPop/winLoseText"));
        Assert.Equal((change > 0 ? "+" : "-") + Math.Abs(change), Text(h, "Canvas/scorePage/coinPop/coinText"));
        Assert.Equal(("1", change > 0 ? "1" : "0"), (h.Pref("roundPlayed"), h.Pref("roundWon")));
        Assert.False(WinnerShown(h));
        Assert.Equal("0", h.Pref("gamePlayed"));
    }

    [Fact]
    public void AWordBothPlayersFormIsStillScored()
    {
        Host h = Score(true, 101, Clean, "3", Clean, "3", "false", "true");
        // CAT is green on both sides; the −50 comes from the six cards left after this side's one
        // set.
        Assert.Equal("-50", Text(h, "Canvas/scorePage/coinPop/coinText"));
        Assert.Equal((Color.green, Color.green), (Img(h, "Canvas/scorePage/groupImg0").color, Img(h, "Canvas/scorePage/oppGroupImg0").color));
    }

    [Fact]
    public void ARoundIsScoredWhenTheDictionaryCannotBeReached()
    {
        Host h = Score(true, 101, Clean, "333", Left41, "33", "false", "true", "--dictionary-url", "http://127.0.0.1:1/find-word");
        // With the dictionary unreachable, CAT turns red and the clean hand is scored as a show
        // with leftovers.
        Assert.Equal("-50", Text(h, "Canvas/scorePage/coinPop/coinText"));
        Assert.Equal(Color.red, Img(h, "Canvas/scorePage/groupImg0").color);
    }

    [Fact]
    public void TheNextResultsShowOnlyTheirOwnMeaningButtons()
    {
        Host h = Score(true, 101, Clean, "333", Left41, "33", "false", "true");
        Assert.True(On(h, "Canvas/scorePage/DOG"));
        Page(h).gameObject.SetActive(false);
        Page(h).gameObject.SetActive(true);
        // Reopening the page with new hands must drop the earlier meaning buttons, such as DOG,
        // and add the new ones, such as BEE.
        Page(h).getAllWordInfo(Left41.Split(',').ToList(), "33", Clean2.Split(',').ToList(), "333", "false", "true");
        h.Run("wait 0.5");
        Assert.False(On(h, "Canvas/scorePage/DOG"));
        Assert.True(On(h, "Canvas/scorePage/BEE"));
    }

    [Theory]
    [InlineData(100, true, "0")]
    [InlineData(102, false, "1")]
    public void ZeroPointsLosesTheGameAndTwoHundredTwoWinsIt(int points, bool clicker, string won)
    {
        // 100 − 100 = 0 loses the game; 102 + 100 = 202 wins it and counts toward achievement 0.
        Host h = Score(clicker, points, Clean, "3", Clean2, "333", "false", "false");
        Assert.True(WinnerShown(h));
        Assert.Equal(("1", won), (h.Pref("gamePlayed"), h.Pref("gameWon")));
        Assert.Equal(won, h.Pref("achievement").Split(',')[0]);  // a win at level 3
    }
}
