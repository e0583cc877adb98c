/*
 * Plays the numpad and right-hand games with their own key tables, where entry i of a table is the
 * key for card i. A helper clears chosen pairs by looking up the partner card in the private deal.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace KeyMemoryGame.Tests;

public class OtherGameTests
{
    private class Numpad : NumpadGameForm
    {
        // As a real key press: the focused card's dialog keys first, then KeyDown.
        public void Press(Keys key)
        {
            // Sends a key-down message (0x0100) to the focused card. If PreProcessMessage does not
            // handle it, the key goes to the form's OnKeyDown.
            Control target = ActiveControl ?? this;
            var msg = Message.Create(target.Handle, 0x0100, (System.IntPtr)key, System.IntPtr.Zero);
            if (!target.PreProcessMessage(ref msg)) OnKeyDown(new KeyEventArgs(key));
        }
    }

    private class RightHand : RightGameForm
    {
        public void Press(Keys key)
        {
            var msg = new Message();
            ProcessCmdKey(ref msg, key);
        }
    }

    /// <summary>
    /// Sixteen keys in the numpad's four rows of four, so card 13 is Decimal and card 14 is Enter.
    /// </summary>
    private static readonly Keys[] NumpadKeys =
    {
        Keys.NumPad7, Keys.NumPad8, Keys.NumPad9, Keys.Divide, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6, Keys.Multiply,
        Keys.NumPad1, Keys.NumPad2, Keys.NumPad3, Keys.Subtract, Keys.NumPad0, Keys.Decimal, Keys.Enter, Keys.Add
    };

    /// <summary>
    /// Twenty-eight keys in rows of 8, 7, 7 and 6, so card 8 is Y, card 13 is Oemtilde and card 27
    /// is Oem102.
    /// </summary>
    private static readonly Keys[] RightHandKeys =
    {
        Keys.D6, Keys.D7, Keys.D8, Keys.D9, Keys.D0, Keys.OemMinus, Keys.Oem7, Keys.Oem5,
        Keys.Y, Keys.U, Keys.I, Keys.O, Keys.P, Keys.Oemtilde, Keys.OemOpenBrackets,
        Keys.H, Keys.J, Keys.K, Keys.L, Keys.Oemplus, Keys.Oem1, Keys.Oem6,
        Keys.N, Keys.M, Keys.Oemcomma, Keys.OemPeriod, Keys.OemQuestion, Keys.Oem102
    };

    /// <summary>Plays the pair of each given card with the key of each of its two cards.</summary>
    private static void FindPairsOf(Form game, Keys[] keys, System.Action<Keys> press, params int[] cardsToPlay)
    {
        var cards = Ui.Cards(game);
        var values = Ui.Field<int[]>(game, "cardValues");
        foreach (int card in cardsToPlay)
        {
            // Skips a card already cleared, for example when two requested cards turn out to be
            // one pair.
            if (!cards[card].Enabled) continue;
            int[] pair = Ui.PairOf(game, values[card]);
            press(keys[pair[0]]);
            press(keys[pair[1]]);
            Assert.All(pair, i => Assert.Equal(Color.DarkGreen, cards[i].BackColor));
            Ui.Settle(game);
        }
    }

    // The constructor presses NumLock through keybd_event, so the game opens only with the
    // user32 stand-in beside the exe.
    [Fact]
    public void NumpadGameOpensAndFindsPairsWithEnterAndDecimal() => Ui.Run(() =>
    {
        SettingsManager.EnableCustomSound = false;
        var game = new Numpad();
        game.Show();
        // Focuses a card so that Press goes through a button first, as a real key would.
        game.ActiveControl = Ui.Cards(game)[0];
        Assert.Equal(16, Ui.Cards(game).Length);
        FindPairsOf(game, NumpadKeys, game.Press, 13, 14);
    });

    [Fact]
    public void RightHandGameFindsPairsWithOemKeysButNotWithShift() => Ui.Run(() =>
    {
        SettingsManager.EnableCustomSound = false;
        var game = new RightHand();
        game.Show();
        var cards = Ui.Cards(game);
        Assert.Equal(28, cards.Length);

        // Y with Shift held must not open card 8, which stays in the face-down colour.
        game.Press(Keys.Shift | Keys.Y);
        Assert.Equal(Color.FromArgb(60, 60, 60), cards[8].BackColor);
        FindPairsOf(game, RightHandKeys, game.Press, 13, 27);
    });
}
