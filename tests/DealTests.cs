/*
 * Checks how mainGame builds its 64-card deck and deals from it. Each test uses a fresh game, and
 * the game's private deck is read by reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using card.io.veldebex;
using Stubs;
using UnityEngine;
using Xunit;

public class DealTests
{
    /// <summary>
    /// Entering a new World on its own temporary file before adding the component keeps each game's
    /// state apart from other tests.
    /// </summary>
    static mainGame NewGame()
    {
        new World(Path.GetTempFileName()).Enter();
        return new GameObject("game").AddComponent<mainGame>();
    }

    static List<string> Deck(mainGame game)
    {
        return (List<string>)typeof(mainGame).GetField("cardDeck", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
    }

    [Fact]
    public void DeckHoldsTwoAlphabetsNineExtraLettersAndThreeSpecials()
    {
        mainGame game = NewGame();
        game.setCardDeck();
        List<string> deck = Deck(game);
        // 26 + 26 letters, 9 extra letters and 3 specials make 64; A is among the extras, B is
        // not.
        Assert.Equal(64, deck.Count);
        Assert.Equal(3, deck.Count(c => c == "A"));
        Assert.Equal(2, deck.Count(c => c == "B"));
        Assert.Equal(3, deck.Count(c => c == "special"));
    }

    [Fact]
    public void CreatePlayerCardDrawsNineteenLettersFromTheDeck()
    {
        mainGame game = NewGame();
        game.setCardDeck();
        List<string> before = new List<string>(Deck(game));
        game.createPlayerCard();
        Assert.Equal(19, game.playerLetter.Count);
        // 64 − 19 = 45; the loop checks that every drawn copy of a letter was moved out of the
        // deck, none lost or made.
        Assert.Equal(45, Deck(game).Count);
        foreach (var letter in game.playerLetter.GroupBy(c => c))
        {
            Assert.Equal(before.Count(c => c == letter.Key), letter.Count() + Deck(game).Count(c => c == letter.Key));
        }
    }

    [Fact]
    public void MultiSetCardGivesEachPlayerTheirNineAndTheFirstDiscard()
    {
        // Nineteen entries: player1's nine, player2's nine, then the first discard S.
        string deal = "A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,";
        mainGame player1 = NewGame();
        player1.setCardDeck();
        PlayerPrefs.SetString("playerName", "player1");
        player1.multiSetCard(deal);
        Assert.Equal("A,B,C,D,E,F,G,H,I", string.Join(",", player1.playerLetter));
        Assert.Equal("S", player1.firstDiscard);
        Assert.Equal(45, Deck(player1).Count);
        Assert.Equal(1, Deck(player1).Count(c => c == "B"));

        mainGame player2 = NewGame();
        player2.setCardDeck();
        PlayerPrefs.SetString("playerName", "player2");
        player2.multiSetCard(deal);
        Assert.Equal("J,K,L,M,N,O,P,Q,R", string.Join(",", player2.playerLetter));
        Assert.Equal("S", player2.firstDiscard);
        // Only player1's call removes the dealt cards from its own deck; player2's copy keeps all
        // 64.
        Assert.Equal(64, Deck(player2).Count);
    }
}
