/*
 * A sound-based memory-matching game on a 4x4 grid laid out like a numeric keypad, where sixteen
 * cards hide eight tones, two cards per tone. The constructor switches NumLock on, builds the
 * buttons and then shuffles the tone values. Keypad presses and mouse clicks both reach
 * HandleInput with the same card index, because targetKeys, keyNames and cardButtons share their
 * ordering. HandleInput keeps the first pick in firstSelectedIdx and locks input while a pair is
 * judged. When every card is cleared, CheckGameClear offers a replay through ResetGame, which
 * reshuffles the cards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace KeyMemoryGame;

public class NumpadGameForm : Form
{
    private const int KEYEVENTF_EXTENDEDKEY = 0x0001;
    private const int KEYEVENTF_KEYUP = 0x0002;

    /// <summary>
    /// Synthesizes keyboard events; EnsureNumLockIsOn uses it to toggle NumLock.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

    // テンキー配置に合わせたラベルと仮想キーコードのマッピング
    // 数字キー(0-9)の代わりに Numpad の仮想キーコードを指定
    private string[] keyNames = { "7", "8", "9", "/", "4", "5", "6", "*", "1", "2", "3", "-", "0", ".", "Ent", "+" };
    /// <summary>
    /// Entry i names the key for card i, so Array.IndexOf on a key code gives the card index, e.g.
    /// Keys.NumPad5 at index 5 selects the "5" button.
    /// </summary>
    private Keys[] targetKeys = { Keys.NumPad7, Keys.NumPad8, Keys.NumPad9, Keys.Divide, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6, Keys.Multiply, Keys.NumPad1, Keys.NumPad2, Keys.NumPad3, Keys.Subtract, Keys.NumPad0, Keys.Decimal, Keys.Enter, Keys.Add };

    /// <summary>
    /// cardValues[i] is the tone index (0-7) for card i, and each value appears exactly twice.
    /// </summary>
    private int[] cardValues;
    private bool[] isCardCleared;
    private Button[] cardButtons;
    /// <summary>
    /// -1 means no card is currently waiting for its partner.
    /// </summary>
    private int firstSelectedIdx = -1;
    /// <summary>
    /// Set while a pair is judged, so presses made during the delays are ignored.
    /// </summary>
    private bool isInputLocked = false;

    /// <summary>
    /// Beep frequencies in Hz, indexed by card value.
    /// </summary>
    private int[] frequencies = { 261, 293, 329, 349, 392, 440, 493, 523 };
    /// <summary>
    /// One file per tone value; every slot stays null unless at least eight audio files were found.
    /// </summary>
    private string[] customSoundFiles = null!;

    public NumpadGameForm()
    {
        // NumLockの状態確認
        EnsureNumLockIsOn();

        InitializeComponent();
        InitializeGame();
    }

    /// <summary>
    /// Sends a press and then a release of NumLock, but only when it is off, so an already-lit
    /// NumLock is left alone.
    /// </summary>
    private void EnsureNumLockIsOn()
    {
        if (!Control.IsKeyLocked(Keys.NumLock))
        {
            keybd_event((byte)Keys.NumLock, 0x45, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event((byte)Keys.NumLock, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
        }
    }

    /// <summary>
    /// Card i goes to row i/4 and column i%4; for example, i=6 gives row 1 and column 2, so its
    /// position is (160+2*120, 100+120) = (400, 220).
    /// </summary>
    private void InitializeComponent()
    {
        this.Text = "テンキー - 神経衰弱";
        this.ClientSize = new Size(800, 600);
        this.BackColor = Color.FromArgb(45, 45, 48);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.KeyPreview = true;

        Label lblTitle = new Label
        {
            Text = "音の神経衰弱 (テンキー)",
            Font = new Font("Meiryo", 24F, FontStyle.Bold),
            ForeColor = Color.White,
            AutoSize = true,
            Location = new Point(0, 20),
            TextAlign = ContentAlignment.MiddleCenter
        };
        this.Controls.Add(lblTitle);
        lblTitle.Left = (this.ClientSize.Width - lblTitle.Width) / 2;

        cardButtons = new Button[16];
        int startX = 160;
        int startY = 100;
        int btnW = 100;
        int btnH = 100;
        int offset = 20;

        for (int i = 0; i < 16; i++)
        {
            int row = i / 4;
            int col = i % 4;
            int index = i;

            Button btn = new Button
            {
                Text = keyNames[i],
                Font = new Font("Meiryo", 24F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(60, 60, 60),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(btnW, btnH),
                Location = new Point(startX + col * (btnW + offset), startY + row * (btnH + offset)),
                AccessibleName = keyNames[i] + "ボタン",
                AccessibleRole = AccessibleRole.PushButton
            };
            btn.FlatAppearance.BorderSize = 2;
            btn.FlatAppearance.BorderColor = Color.Gray;

            btn.Click += (s, e) => HandleInput(index);
            this.Controls.Add(btn);
            cardButtons[i] = btn;
        }
    }

    /// <summary>
    /// Runs at construction and again from ResetGame, so each game gets a new shuffle and a new
    /// sound selection.
    /// </summary>
    private void InitializeGame()
    {
        customSoundFiles = new string[8];
        
        // ユーザー独自の音源ロジック
        if (SettingsManager.EnableCustomSound && !string.IsNullOrEmpty(SettingsManager.SelectedSoundFolder))
        {
            // Looks first for a sound folder three levels above the base directory, then falls
            // back to a sound folder beside it.
            string folderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\..\\..\\sound", SettingsManager.SelectedSoundFolder);
            if (!System.IO.Directory.Exists(folderPath))
            {
                folderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound", SettingsManager.SelectedSoundFolder);
            }

            if (System.IO.Directory.Exists(folderPath))
            {
                var files = System.IO.Directory.GetFiles(folderPath, "*.*").Where(f => f.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)).ToArray();
                if (files.Length >= 8)
                {
                    Random rnd = new Random();
                    // Fisher–Yates shuffle; copying the first eight files then gives eight
                    // distinct files chosen at random.
                    for (int i = files.Length - 1; i > 0; i--)
                    {
                        int j = rnd.Next(i + 1);
                        var temp = files[i]; files[i] = files[j]; files[j] = temp;
                    }
                    Array.Copy(files, customSoundFiles, 8);
                }
            }
        }

        // Builds 0,0,1,1,…,7,7 before the shuffle.
        cardValues = Enumerable.Range(0, 8).SelectMany(x => new[] { x, x }).ToArray();
        Random rng = new Random();
        for (int i = cardValues.Length - 1; i > 0; i--)
        {
            int j = rng.Next(i + 1);
            int temp = cardValues[i];
            cardValues[i] = cardValues[j];
            cardValues[j] = temp;
        }

        isCardCleared = new bool[16];
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Escape is not in targetKeys, so the lookup below does nothing for it.
        if (e.KeyCode == Keys.Escape) Close();

        int foundIndex = Array.IndexOf(targetKeys, e.KeyCode);
        if (foundIndex != -1)
        {
            HandleInput(foundIndex);
        }
    }

    // Enter is a dialog key: it would click the focused card and never reach OnKeyDown, so it
    // picks the Ent card here instead.
    protected override bool ProcessDialogKey(Keys keyData)
    {
        if (keyData == Keys.Enter)
        {
            // Enter sits at index 14, which is the Ent card.
            HandleInput(Array.IndexOf(targetKeys, keyData));
            return true;
        }
        return base.ProcessDialogKey(keyData);
    }

    private async void HandleInput(int index)
    {
        if (isInputLocked || isCardCleared[index]) return;
        // Pressing the held card again is ignored, so a card can never be matched with itself.
        if (index == firstSelectedIdx) return;

        int val = cardValues[index];
        PlaySound(val);

        cardButtons[index].BackColor = Color.FromArgb(0, 122, 204);

        if (firstSelectedIdx == -1)
        {
            firstSelectedIdx = index;
        }
        else
        {
            // The lock is set before the first await, so input that arrives during the delays
            // cannot start a second pair.
            isInputLocked = true;
            int prevVal = cardValues[firstSelectedIdx];

            if (val == prevVal)
            {
                isCardCleared[firstSelectedIdx] = true;
                isCardCleared[index] = true;
                cardButtons[firstSelectedIdx].BackColor = Color.DarkGreen;
                cardButtons[index].BackColor = Color.DarkGreen;
                cardButtons[firstSelectedIdx].Enabled = false;
                cardButtons[index].Enabled = false;

                await Task.Delay(300);
                PlaySuccessSound();
            }
            else
            {
                await Task.Delay(300);
                PlayFailureSound();
                // A mismatched pair stays highlighted for about a second in total before both
                // cards revert to grey.
                await Task.Delay(700);
                cardButtons[firstSelectedIdx].BackColor = Color.FromArgb(60, 60, 60);
                cardButtons[index].BackColor = Color.FromArgb(60, 60, 60);
            }

            firstSelectedIdx = -1;
            isInputLocked = false;
            CheckGameClear();
        }
    }

    private void PlaySound(int frequencyIndex)
    {
        // A file is used only when custom sound is on and that slot was filled; otherwise the tone
        // falls back to a beep.
        if (SettingsManager.EnableCustomSound && customSoundFiles != null && customSoundFiles[frequencyIndex] != null)
        {
            AudioPlayer.PlayFullPath(customSoundFiles[frequencyIndex], true);
        }
        else
        {
            // Console.Beep blocks for its duration, so it runs on the thread pool to keep the UI
            // responsive.
            Task.Run(() => Console.Beep(frequencies[frequencyIndex], 300));
        }
    }

    private void PlaySuccessSound()
    {
        if (SettingsManager.EnableCustomSound)
        {
            AudioPlayer.PlaySound("41297_ピポーン(正解、回答、高めの音).mp3", false);
        }
        else
        {
            Task.Run(() => { Console.Beep(1046, 100); Console.Beep(1318, 150); });
        }
    }

    private void PlayFailureSound()
    {
        if (SettingsManager.EnableCustomSound)
        {
            AudioPlayer.PlaySound("60068_キーン(剣と剣がぶつかり合う音、金属).mp3", false);
        }
        else
        {
            SystemSounds.Exclamation.Play();
        }
    }

    private void CheckGameClear()
    {
        // This is true only after all eight pairs have been matched.
        if (isCardCleared.All(c => c))
        {
            AudioPlayer.PlaySound("18960_チャラララー(レベルUP、オーケストラ).mp3", false);
            if (MessageBox.Show("クリア！もう一度プレイしますか？", "おめでとうございます", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                ResetGame();
            }
            else
            {
                Close();
            }
        }
    }

    private void ResetGame()
    {
        InitializeGame();
        for (int i = 0; i < 16; i++)
        {
            cardButtons[i].BackColor = Color.FromArgb(60, 60, 60);
            // Buttons were disabled when their pair matched, so they must be re-enabled for a new
            // game.
            cardButtons[i].Enabled = true;
        }
        firstSelectedIdx = -1;
        isInputLocked = false;
    }
}
