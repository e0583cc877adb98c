/*
 * Holds the game settings in static properties that the game form reads directly, and provides a
 * dialog to edit them. The dialog loads the current values into its controls when it is built and
 * writes them back only when OK is clicked; Cancel leaves them untouched.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace KeyMemoryGame
{
    public static class SettingsManager
    {
        public static bool EnableCustomSound { get; set; } = true;
        public static string SelectedSoundFolder { get; set; } = "効果音_日常";
        public static System.Collections.Generic.List<string> ExcludedKeys { get; set; } = new System.Collections.Generic.List<string> { "スクロールロック", "プリントスクリーン", "ポーズ", "copilotキー", "インサート", "右windows" };
    }

    public class SettingsForm : Form
    {
        private CheckBox chkEnableCustomSound;
        private ListBox lstSoundFolders;
        private CheckedListBox clbExcludedKeys;
        private Label lblExcludedKeys;
        private Button btnOk;
        private Button btnCancel;

        public SettingsForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "設定";
            this.ClientSize = new Size(400, 500);
            this.BackColor = Color.FromArgb(45, 45, 48);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            chkEnableCustomSound = new CheckBox()
            {
                Text = "サウンドの再生 (soundフォルダを使用)",
                Font = new Font("Meiryo", 12, FontStyle.Regular),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(30, 40),
                Checked = SettingsManager.EnableCustomSound,
                AccessibleRole = AccessibleRole.CheckButton,
                TabIndex = 0
            };
            UpdateCheckBoxA11y();
            chkEnableCustomSound.CheckedChanged += (s, e) => { UpdateCheckBoxA11y(); if (lstSoundFolders != null) lstSoundFolders.Enabled = chkEnableCustomSound.Checked; chkEnableCustomSound.AccessibilityObject.Name = chkEnableCustomSound.AccessibleName; };
            this.Controls.Add(chkEnableCustomSound);

            lstSoundFolders = new ListBox()
            {
                Font = new Font("Meiryo", 10, FontStyle.Regular),
                Location = new Point(30, 80),
                Size = new Size(340, 100),
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                Enabled = chkEnableCustomSound.Checked,
                AccessibleName = "サウンドフォルダリスト",
                AccessibleRole = AccessibleRole.List,
                TabIndex = 1
            };
            string soundDir = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..\\..\\..\\sound");
            if (!System.IO.Directory.Exists(soundDir))
            {
                soundDir = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sound");
            }

            if (System.IO.Directory.Exists(soundDir))
            {
                var dirs = System.IO.Directory.GetDirectories(soundDir)
                    .Select(System.IO.Path.GetFileName)
                    .Where(name => name != null && !name.Equals("play", StringComparison.OrdinalIgnoreCase))
                    .ToArray();
                if (dirs.Length > 0)
                {
                    lstSoundFolders.Items.AddRange(dirs);
                    if (!string.IsNullOrEmpty(SettingsManager.SelectedSoundFolder) && lstSoundFolders.Items.Contains(SettingsManager.SelectedSoundFolder))
                    {
                        lstSoundFolders.SelectedItem = SettingsManager.SelectedSoundFolder;
                    }
                    else
                    {
                        lstSoundFolders.SelectedIndex = 0; // デフォルトで先頭を選択
                    }
                }
            }
            else
            {
                lstSoundFolders.Items.Add("(soundフォルダが見つかりません)");
                lstSoundFolders.Enabled = false;
            }
            this.Controls.Add(lstSoundFolders);

            btnOk = new Button()
            {
                Text = "OK",
                Font = new Font("Meiryo", 10, FontStyle.Regular),
                Size = new Size(100, 35),
                Location = new Point(170, 240),
                BackColor = Color.FromArgb(0, 122, 204),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                DialogResult = DialogResult.OK,
                TabIndex = 2
            };
            btnOk.FlatAppearance.BorderSize = 0;
            btnOk.Click += BtnOk_Click;
            this.Controls.Add(btnOk);

            btnCancel = new Button()
            {
                Text = "キャンセル",
                Font = new Font("Meiryo", 10, FontStyle.Regular),
                Size = new Size(100, 35),
                Location = new Point(280, 240),
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                DialogResult = DialogResult.Cancel,
                TabIndex = 3
            };
            btnCancel.FlatAppearance.BorderSize = 0;
            this.Controls.Add(btnCancel);

            lblExcludedKeys = new Label()
            {
                Text = "除外するキー（チェックを入れるとゲームに出題されません）",
                Font = new Font("Meiryo", 10, FontStyle.Regular),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(30, 200)
            };
            this.Controls.Add(lblExcludedKeys);
            clbExcludedKeys = new CheckedListBox()
            {
                Font = new Font("Meiryo", 10, FontStyle.Regular),
                Location = new Point(30, 230),
                Size = new Size(340, 150),
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                CheckOnClick = true,
                AccessibleName = "除外するキー一覧",
                AccessibleRole = AccessibleRole.List,
                TabIndex = 4
            };
            
            string[] allKeys = { "変換", "ひらがな", "右オルト", "右windows", "アプリケーションキー", "copilotキー", "右コントロール", "右シフト", "ポーズ", "スクロールロック", "プリントスクリーン", "インサート", "テンキー" };
            clbExcludedKeys.Items.AddRange(allKeys);
            
            // Check existing
            for(int i=0; i<clbExcludedKeys.Items.Count; i++) {
                string k = clbExcludedKeys.Items[i].ToString();
                if(SettingsManager.ExcludedKeys.Contains(k)) clbExcludedKeys.SetItemChecked(i, true);
            }

            this.Controls.Add(clbExcludedKeys);

            // Move buttons to bottom
            btnOk.Location = new Point(170, 420);
            btnCancel.Location = new Point(280, 420);

            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Puts the checked state into both the text and the accessible name, so screen readers
        /// announce it along with the label.
        /// </summary>
        private void UpdateCheckBoxA11y()
        {
            chkEnableCustomSound.Text = "サウンドの再生 (soundフォルダを使用) " + (chkEnableCustomSound.Checked ? "チェックあり" : "チェックなし");
            chkEnableCustomSound.AccessibleName = chkEnableCustomSound.Text;
        }

        private void BtnOk_Click(object? sender, EventArgs e)
        {
            SettingsManager.EnableCustomSound = chkEnableCustomSound.Checked;
            // The saved folder stays unchanged when the list is disabled or shows only the
            // not-found placeholder.
            if (lstSoundFolders.SelectedItem != null && lstSoundFolders.Enabled && !lstSoundFolders.SelectedItem.ToString()!.Contains("見つかりません"))
            {
                SettingsManager.SelectedSoundFolder = lstSoundFolders.SelectedItem.ToString()!;
            }
            
            // Cleared and then refilled, so keys that were unchecked drop out of the list.
            SettingsManager.ExcludedKeys.Clear();
            foreach(var item in clbExcludedKeys.CheckedItems) SettingsManager.ExcludedKeys.Add(item.ToString());

            this.Close();
        }
    }
}
