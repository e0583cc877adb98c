/*
 * Drives the function-key game through its key handling and checks the cards' colours and enabled
 * state. A subclass feeds keys in directly, and Ui reads the private deal to find where each pair
 * lies. Ui.Settle waits out input locks between moves. Most tests turn custom sound off first
 * because the SettingsManager switch is static and shared across tests.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace KeyMemoryGame.Tests;

/// <summary>The rules that the three games share, played on the function-key game.</summary>
public class FunctionKeyGameTests
{
    /// <summary>
    /// Subclasses the game only to reach the protected ProcessCmdKey. The key travels as keyData,
    /// with an empty Message beside it.
    /// </summary>
    internal class Game : FunctionKeyGameForm
    {
        public void Press(Keys key)
        {
            var msg = new Message();
            ProcessCmdKey(ref msg, key);
        }

        /// <summary>
        /// Function keys have consecutive Keys values, so card 0 is F1 and card 11 is F12.
        /// </summary>
        public void PressCard(int index) => Press(Keys.F1 + index);
    }

    /// <summary>
    /// The colours the tests expect for a face-down card and a face-up card; a cleared card is
    /// Color.DarkGreen.
    /// </summary>
    private static readonly Color Closed = Color.FromArgb(60, 60, 60);
    private static readonly Color Open = Color.FromArgb(0, 122, 204);

    internal static Game Start()
    {
        var game = new Game();
        game.Show();
        return game;
    }

    [Fact]
    public void PairFoundByKeyIsClearedAndItsCardsStayInert() => Ui.Run(() =>
    {
        SettingsManager.EnableCustomSound = false;
        var game = Start();
        var cards = Ui.Cards(game);
        int[] first = Ui.PairOf(game, 0), second = Ui.PairOf(game, 1);

        game.PressCard(first[0]);
        Assert.Equal(Open, cards[first[0]].BackColor);
        // Pressing the open card a second time must not count as the pair's second pick. If it
        // did, this would be a miss and the next press could not turn the pair green.
        game.PressCard(first[0]);
        game.PressCard(first[1]);
        Assert.All(first, i => Assert.Equal(Color.DarkGreen, cards[i].BackColor));
        Assert.All(first, i => Assert.False(cards[i].Enabled));
        // Waits until isInputLocked is false, so the next presses are not swallowed by a pause.
        Ui.Settle(game);

        // A cleared card pressed again neither lights up nor becomes the first pick of the next pair.
        game.PressCard(first[0]);
        Assert.Equal(Color.DarkGreen, cards[first[0]].BackColor);
        game.PressCard(second[0]);
        game.PressCard(second[1]);
        Assert.All(second, i => Assert.Equal(Color.DarkGreen, cards[i].BackColor));
    });

    [Fact]
    public void MissTurnsBothCardsBackAfterThePause() => Ui.Run(() =>
    {
        SettingsManager.EnableCustomSound = false;
        var game = Start();
        var cards = Ui.Cards(game);
        // One card from each of three different values, so a and b are sure to miss.
        int a = Ui.PairOf(game, 0)[0], b = Ui.PairOf(game, 1)[0], c = Ui.PairOf(game, 2)[0];

        game.PressCard(a);
        game.PressCard(b);
        // This press comes while the miss is still showing, so it must be ignored and c stays
        // closed.
        game.PressCard(c);
        Assert.Equal(Open, cards[a].BackColor);
        Assert.Equal(Open, cards[b].BackColor);
        Assert.Equal(Closed, cards[c].BackColor);

        Ui.Settle(game);
        Assert.All(new[] { a, b }, i => Assert.Equal(Closed, cards[i].BackColor));
        // Every card, including a and b, must take input again after the pause.
        Assert.All(cards, card => Assert.True(card.Enabled));
    });

    [Fact]
    public void EscapeCloses() => Ui.Run(() =>
    {
        var game = Start();
        game.Press(Keys.Escape);
        Assert.True(game.IsDisposed);
    });

    [Theory]
    [InlineData("Yes")]
    [InlineData("No")]
    public void ClearingEveryPairOffersAnotherGame(string answer) => Ui.Run(() =>
    {
        SettingsManager.EnableCustomSound = false;
        var game = Start();
        var cards = Ui.Cards(game);
        var firstDeal = Ui.Field<int[]>(game, "cardValues");
        // The timer is armed before play because the end-of-game box is modal. Its Tick fires from
        // the box's own message loop while the code that showed it waits.
        var caption = Ui.AnswerMessageBox(answer);

        // Values 0 to 5 make up the twelve cards. Each pair is found and then settled before the
        // next one.
        for (int value = 0; value < 6; value++)
        {
            foreach (int i in Ui.PairOf(game, value)) game.PressCard(i);
            Ui.Settle(game);
        }

        Assert.Equal("おめでとうございます", caption());
        if (answer == "No")
        {
            Assert.True(game.IsDisposed);
            return;
        }
        // Requires a new cardValues array, so the old array reshuffled in place would fail this
        // check.
        Assert.NotSame(firstDeal, Ui.Field<int[]>(game, "cardValues"));
        Assert.All(cards, card => Assert.True(card.Enabled && card.BackColor == Closed));
        // The first press after the new deal must open a card, so input is not left locked.
        game.PressCard(0);
        Assert.Equal(Open, cards[0].BackColor);
    });
}
