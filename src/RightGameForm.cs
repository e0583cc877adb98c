/*
 * Runs a 28-card memory game on the right-hand keyboard keys, where each card hides one of 14
 * sounds and each sound appears on exactly two cards. The constructor builds the button grid, then
 * InitializeGame shuffles the card values and picks sound files. Pressing a mapped key and
 * clicking a button both reach HandleInput with the same card index. HandleInput keeps the first
 * pick in firstSelectedIdx, compares the second pick against it, and locks input while the match
 * or mismatch feedback plays. Once every card is cleared, CheckGameClear offers a replay through
 * ResetGame, which reshuffles without rebuilding the buttons.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Media;
using System.Linq;
using System.Threading.Tasks;

namespace KeyMemoryGame
{
    public class RightGameForm : Form
    {
        /// <summary>
        /// Holds the sound number 0 to 13 for each card position; each number occurs twice and
        /// indexes both frequencies and customSoundFiles.
        /// </summary>
        private int[] cardValues;
        /// <summary>
        /// Set to true in pairs when a match is found; HandleInput ignores a cleared index, and a
        /// fully true array ends the round.
        /// </summary>
        private bool[] isCardCleared;
        private Button[] cardButtons;
        /// <summary>
        /// Fourteen slots, one per sound number; they stay null unless a folder with at least 14
        /// audio files is found, which makes PlaySound fall back to a beep.
        /// </summary>
        private string[] customSoundFiles;

        /// <summary>
        /// True while the feedback for a second pick is playing, so keystrokes and clicks that
        /// arrive during the awaited delays are dropped.
        /// </summary>
        private bool isInputLocked = false;

        private string[] keyNames = {
            "6", "7", "8", "9", "0", "-", "^", "\\",
            "Y", "U", "I", "O", "P", "@", "[",
            "H", "J", "K", "L", ";", ":", "]",
            "N", "M", ",", ".", "/", "\\"
        };

        /// <summary>
        /// Parallel to keyNames and cardButtons: a key's position in this array is the card index
        /// passed to HandleInput.
        /// </summary>
        private Keys[] targetKeys = {
            Keys.D6, Keys.D7, Keys.D8, Keys.D9, Keys.D0, Keys.OemMinus, Keys.Oem7, Keys.Oem5,
            Keys.Y, Keys.U, Keys.I, Keys.O, Keys.P, Keys.Oemtilde, Keys.OemOpenBrackets,
            Keys.H, Keys.J, Keys.K, Keys.L, Keys.Oemplus, Keys.Oem1, Keys.Oem6,
            Keys.N, Keys.M, Keys.Oemcomma, Keys.OemPeriod, Keys.OemQuestion, Keys.Oem102
        };

        /// <summary>
        /// Beep pitches in hertz, one per sound number, used when no custom file is available for
        /// that number.
        /// </summary>
        private int[] frequencies = {
            261, 293, 329, 349,
            392, 440, 493,
            523, 587, 659, 698, 784, 880, 988
        };

        public RightGameForm()
        {
            InitializeComponent();
            InitializeGame();
        }

        private void InitializeComponent()
        {
            this.Text = "フォームポジション右側 - 神経衰弱";
            this.ClientSize = new Size(950, 600);
            this.BackColor = Color.FromArgb(45, 45, 48);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.KeyPreview = true;

            Label lblTitle = new Label()
            {
                Text = "音の神経衰弱 (右手)",
                Font = new Font("Meiryo", 24, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(0, 20),
                TextAlign = ContentAlignment.MiddleCenter
            };
            this.Controls.Add(lblTitle);
            lblTitle.Left = (this.ClientSize.Width - lblTitle.Width) / 2;

            cardButtons = new Button[28];
            int buttonSize = 80;
            int margin = 15;
            int[] rowXs = { 50, 70, 90, 110 };
            int startY = 100;

            int currentIndex = 0;

            for (int row = 0; row < 4; row++)
            {
                int itemCount = row == 0 ? 8 : (row == 3 ? 6 : 7);

                for (int col = 0; col < itemCount; col++)
                {
                    int currIndex = currentIndex;

                    Button btn = new Button()
                    {
                        Text = keyNames[currIndex],
                        Font = new Font("Meiryo", 20, FontStyle.Bold),
                        ForeColor = Color.White,
                        BackColor = Color.FromArgb(60, 60, 60),
                        FlatStyle = FlatStyle.Flat,
                        Size = new Size(buttonSize, buttonSize),
                        Location = new Point(rowXs[row] + (col * (buttonSize + margin)), startY + (row * (buttonSize + margin))),
                        AccessibleName = keyNames[currIndex] + "ボタン",
                        AccessibleRole = AccessibleRole.PushButton
                    };
                    btn.FlatAppearance.BorderSize = 2;
                    btn.FlatAppearance.BorderColor = Color.Gray;

                    btn.Click += (s, e) => HandleInput(currIndex);

                    this.Controls.Add(btn);
                    cardButtons[currIndex] = btn;

                    currentIndex++;
                }
            }
        }

        /// <summary>
        /// Rebuilds the per-round state: the chosen sound files, the shuffled card values and the
        /// cleared flags. ResetGame calls it again for each new round.
        /// </summary>
        private void InitializeGame()
        {
            customSoundFiles = new string[14];
            if (SettingsManager.EnableCustomSound && !string.IsNullOrEmpty(SettingsManager.SelectedSoundFolder))
            {
                // The folder is first looked for three levels above the output directory; if it is
                // not there, the sound folder beside the executable is tried.
                string folderPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..\\..\\..\\sound", SettingsManager.SelectedSoundFolder);
                if (!System.IO.Directory.Exists(folderPath))
                {
                    folderPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sound", SettingsManager.SelectedSoundFolder);
                }

                if (System.IO.Directory.Exists(folderPath))
                {
                    var files = System.IO.Directory.GetFiles(folderPath, "*.*").Where(f => f.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)).ToArray();
                    // With fewer than 14 files nothing is copied, so every sound uses the beep
                    // fallback.
                    if (files.Length >= 14)
                    {
                        Random rndFile = new Random();
                        // Shuffle files
                        for (int i = files.Length - 1; i > 0; i--) {
                            int j = rndFile.Next(0, i + 1);
                            string temp = files[i];
                            files[i] = files[j];
                            files[j] = temp;
                        }
                        // Takes the first 14 shuffled files, so each round can map a different
                        // random subset of files to the sound numbers.
                        Array.Copy(files, customSoundFiles, 14);
                    }
                }
            }

            // Produces 0,0,1,1,…,13,13 (28 values), which the Fisher-Yates loop below then
            // shuffles.
            cardValues = Enumerable.Range(0, 14).SelectMany(x => new[] { x, x }).ToArray();
            var rnd = new Random();
            for (int i = cardValues.Length - 1; i > 0; i--)
            {
                int j = rnd.Next(0, i + 1);
                int temp = cardValues[i];
                cardValues[i] = cardValues[j];
                cardValues[j] = temp;
            }

            isCardCleared = new bool[28];
        }

        /// <summary>
        /// Handles keys at form level before the focused control sees them, so mapped keys work
        /// whichever button has focus. Escape closes the form.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }

            // keyData includes modifier flags, so a key pressed with Shift or Ctrl gives a
            // different value and finds no match here.
            int index = Array.IndexOf(targetKeys, keyData);
            if (index != -1)
            {
                HandleInput(index);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// -1 means no card is waiting for its partner; otherwise this is the index of the first
        /// pick in the current pair.
        /// </summary>
        private int firstSelectedIdx = -1;

        private async void HandleInput(int index)
        {
            if (isInputLocked || isCardCleared[index]) return;
            // Without this check, picking the same card twice would compare it with itself and
            // count as a match.
            if (index == firstSelectedIdx) return;

            int value = cardValues[index];
            PlaySound(value);

            cardButtons[index].BackColor = Color.FromArgb(0, 122, 204);

            if (firstSelectedIdx == -1)
            {
                firstSelectedIdx = index;
            }
            else
            {
                // Locked before the first await so that this async void method cannot be
                // re-entered by input that arrives during the delays.
                isInputLocked = true;
                int firstValue = cardValues[firstSelectedIdx];

                if (value == firstValue)
                {
                    isCardCleared[firstSelectedIdx] = true;
                    isCardCleared[index] = true;

                    cardButtons[firstSelectedIdx].BackColor = Color.DarkGreen;
                    cardButtons[index].BackColor = Color.DarkGreen;

                    // Disabling the buttons stops clicks; keyboard input to these cards is blocked
                    // by the isCardCleared check instead.
                    cardButtons[firstSelectedIdx].Enabled = false;
                    cardButtons[index].Enabled = false;
                    
                    await Task.Delay(300);
                    PlaySuccessSound();
                }
                else
                {
                    // On a mismatch the failure sound plays after 300 ms, then another 700 ms pass
                    // before both cards return to the unselected colour.
                    await Task.Delay(300);
                    PlayFailureSound();
                    await Task.Delay(700);

                    cardButtons[firstSelectedIdx].BackColor = Color.FromArgb(60, 60, 60);
                    cardButtons[index].BackColor = Color.FromArgb(60, 60, 60);
                }

                firstSelectedIdx = -1;
                isInputLocked = false;
                // Only checked once a pair is resolved, because cards are cleared only in the
                // match branch.
                CheckGameClear();
            }
        }

        private void PlaySound(int frequencyIndex)
        {
            if (SettingsManager.EnableCustomSound && customSoundFiles != null && customSoundFiles[frequencyIndex] != null)
            {
                AudioPlayer.PlayFullPath(customSoundFiles[frequencyIndex], true);
            }
            else
            {
                // Console.Beep blocks for the length of the tone, so it runs on a pool thread to
                // keep the UI responsive.
                Task.Run(() => Console.Beep(frequencies[frequencyIndex], 300));
            }
        }

        private void PlaySuccessSound()
        {
            if (SettingsManager.EnableCustomSound)
            {
                AudioPlayer.PlaySound("41297_ピポーン(正解、回答、高めの音).mp3");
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
                AudioPlayer.PlaySound("60068_キーン(剣と剣がぶつかり合う音、金属).mp3");
            }
            else
            {
                SystemSounds.Exclamation.Play();
            }
        }

        private void CheckGameClear()
        {
            // All returns true only when all 28 flags are set.
            if (isCardCleared.All(c => c))
            {
                AudioPlayer.PlaySound("18960_チャラララー(レベルUP、オーケストラ).mp3");
                
                var result = MessageBox.Show("クリア！もう一度プレイしますか？", "おめでとうございます", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result == DialogResult.Yes)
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
            // Reshuffles the cards and reselects the sound files; the buttons are reused, so only
            // their colour and enabled state need restoring.
            InitializeGame();
            for (int i = 0; i < 28; i++)
            {
                cardButtons[i].BackColor = Color.FromArgb(60, 60, 60);
                cardButtons[i].Enabled = true;
            }
            firstSelectedIdx = -1;
            isInputLocked = false;
        }
    }
}
