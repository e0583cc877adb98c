/*
 * Runs a sound-matching memory game on a form with twelve cards, each tied to one of the keys F1
 * to F12. Each card hides one of six pair values, and picking a card plays that value's sound,
 * either a custom audio file or a beep tone. A click or a function key press both go to
 * HandleInput, which keeps the first pick in firstSelectedIdx and compares the second pick against
 * it. When every card is cleared, the player can replay via ResetGame, which reshuffles through
 * InitializeGame and restores the buttons.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace KeyMemoryGame;

public class FunctionKeyGameForm : Form
{
    /// <summary>
    /// keyNames and targetKeys are parallel by index, so card i shows keyNames[i] and answers to
    /// targetKeys[i].
    /// </summary>
    private string[] keyNames = { "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10", "F11", "F12" };
    private Keys[] targetKeys = { Keys.F1, Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 };
    /// <summary>
    /// Holds twelve entries, each value from 0 to 5 appearing twice, and each value indexes both
    /// frequencies and customSoundFiles.
    /// </summary>
    private int[] cardValues;
    private bool[] isCardCleared;
    private Button[] cardButtons;

    private int[] frequencies = { 261, 293, 329, 349, 392, 440 };

    /// <summary>
    /// A value of -1 means no card is waiting for its partner.
    /// </summary>
    private int firstSelectedIdx = -1;
    /// <summary>
    /// Stays true through the delays after a second pick, so HandleInput ignores further input
    /// until the pair is resolved.
    /// </summary>
    private bool isInputLocked = false;
    private string[] customSoundFiles;

    public FunctionKeyGameForm()
    {
        InitializeComponent();
        InitializeGame();
    }

    private void InitializeComponent()
    {
        this.Text = "ファンクションキー - 神経衰弱";
        this.ClientSize = new Size(800, 600);
        this.BackColor = Color.FromArgb(45, 45, 48);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.KeyPreview = true;

        Label titleLabel = new Label
        {
            Text = "音の神経衰弱 (ファンクションキー)",
            Font = new Font("Meiryo", 24, FontStyle.Bold),
            ForeColor = Color.White,
            AutoSize = true,
            Location = new Point(0, 20),
            TextAlign = ContentAlignment.MiddleCenter
        };
        this.Controls.Add(titleLabel);
        titleLabel.Left = (this.ClientSize.Width - titleLabel.Width) / 2;

        cardButtons = new Button[12];
        int startX = 160;
        int startY = 120;
        int btnWidth = 100;
        int btnHeight = 100;
        int margin = 20;

        for (int i = 0; i < 12; i++)
        {
            int row = i / 4;
            int col = i % 4;

            int index = i;

            Button btn = new Button
            {
                Text = keyNames[i],
                Font = new Font("Meiryo", 20, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(60, 60, 60),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(btnWidth, btnHeight),
                Location = new Point(startX + (col * (btnWidth + margin)), startY + (row * (btnHeight + margin))),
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

    private void InitializeGame()
    {
        customSoundFiles = new string[6];
        if (SettingsManager.EnableCustomSound && !string.IsNullOrEmpty(SettingsManager.SelectedSoundFolder))
        {
            // Looks first in a sound folder three directories above the base directory, then falls
            // back to one beside the executable.
            string currentSoundFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\..\\..\\sound", SettingsManager.SelectedSoundFolder);
            if (!Directory.Exists(currentSoundFolderPath))
            {
                currentSoundFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound", SettingsManager.SelectedSoundFolder);
            }

            if (Directory.Exists(currentSoundFolderPath))
            {
                var files = Directory.GetFiles(currentSoundFolderPath, "*.*")
                                     .Where(f => f.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) ||
                                                 f.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                                     .ToArray();
                // With fewer than six files, every slot stays null and PlaySound uses beeps
                // instead.
                if (files.Length >= 6)
                {
                    Random rnd = new Random();
                    // Shuffles the file list in place, then takes the first six files as one
                    // random sound per pair value.
                    for (int i = files.Length - 1; i > 0; i--)
                    {
                        int j = rnd.Next(i + 1);
                        string temp = files[i];
                        files[i] = files[j];
                        files[j] = temp;
                    }
                    Array.Copy(files, customSoundFiles, 6);
                }
            }
        }

        // Builds 0,0,1,1,…,5,5 before the same style of in-place shuffle runs on it.
        cardValues = Enumerable.Range(0, 6).SelectMany(x => new[] { x, x }).ToArray();
        var rng = new Random();
        for (int i = cardValues.Length - 1; i > 0; i--)
        {
            int j = rng.Next(i + 1);
            int temp = cardValues[i];
            cardValues[i] = cardValues[j];
            cardValues[j] = temp;
        }

        isCardCleared = new bool[12];
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == Keys.Escape)
        {
            this.Close();
            return true;
        }

        // keyData carries modifier bits, so Shift+F1 matches no entry and falls through to the
        // base handler.
        int idx = Array.IndexOf(targetKeys, keyData);
        if (idx != -1)
        {
            HandleInput(idx);
            return true; // 処理済み
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    private async void HandleInput(int index)
    {
        // Input is ignored while locked, on an already cleared card, or on the card already chosen
        // as the first pick.
        if (isInputLocked || isCardCleared[index]) return;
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
            // The lock is set before the awaits below, because clicks and key presses still arrive
            // while this method is suspended.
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
                // On a mismatch, the failure sound plays after 300 ms, and both cards turn grey
                // again 700 ms later.
                await Task.Delay(300);
                PlayFailureSound();
                await Task.Delay(700);
                cardButtons[firstSelectedIdx].BackColor = Color.FromArgb(60, 60, 60);
                cardButtons[index].BackColor = Color.FromArgb(60, 60, 60);
            }

            // Runs after both branches, so every second pick ends with the selection cleared and
            // input unlocked.
            firstSelectedIdx = -1;
            isInputLocked = false;
            CheckGameClear();
        }
    }

    private void PlaySound(int frequencyIndex)
    {
        // A custom file is used only if the setting is on and InitializeGame loaded files;
        // otherwise the tone plays on a worker thread so the blocking beep does not stall the
        // form.
        if (SettingsManager.EnableCustomSound && customSoundFiles != null && customSoundFiles[frequencyIndex] != null)
        {
            AudioPlayer.PlayFullPath(customSoundFiles[frequencyIndex], true);
        }
        else
        {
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
        // The game is cleared only when all twelve flags are true.
        if (isCardCleared.All(c => c))
        {
            AudioPlayer.PlaySound("18960_チャラララー(レベルUP、オーケストラ).mp3", false);
            if (MessageBox.Show("クリア！もう一度プレイしますか？", "おめでとうございます", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                ResetGame();
            }
            else
            {
                this.Close();
            }
        }
    }

    private void ResetGame()
    {
        // Draws a new pair layout and a new set of custom sounds before the buttons are restored
        // to their starting state.
        InitializeGame();
        for (int i = 0; i < 12; i++)
        {
            cardButtons[i].BackColor = Color.FromArgb(60, 60, 60);
            cardButtons[i].Enabled = true;
        }
        firstSelectedIdx = -1;
        isInputLocked = false;
    }
}
