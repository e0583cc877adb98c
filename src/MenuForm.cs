/*
 * Builds the start menu: a centred title over four stacked buttons. Three buttons open a game form
 * without blocking the menu. The fourth opens the settings form as a modal dialog owned by the
 * menu, which is disposed when it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace KeyMemoryGame;

public class MenuForm : Form
{
    public MenuForm()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        this.Text = "音の神経衰弱";
        this.ClientSize = new Size(400, 420);
        this.BackColor = Color.FromArgb(45, 45, 48);
        this.StartPosition = FormStartPosition.CenterScreen;

        Label titleLabel = new Label
        {
            Text = "音の神経衰弱",
            Font = new Font("Meiryo", 24, FontStyle.Bold),
            ForeColor = Color.White,
            AutoSize = true,
            Location = new Point(0, 20),
            TextAlign = ContentAlignment.MiddleCenter
        };
        this.Controls.Add(titleLabel);
        titleLabel.Left = (this.ClientSize.Width - titleLabel.Width) / 2;

        AddMenuButton("ファンクションキー", 0, () => new FunctionKeyGameForm().Show());
        AddMenuButton("テンキー", 1, () => new NumpadGameForm().Show());
        AddMenuButton("右手", 2, () => new RightGameForm().Show());
        AddMenuButton("設定", 3, () =>
        {
            using (var settings = new SettingsForm())
            {
                settings.ShowDialog(this);
            }
        });
    }

    /// <summary>
    /// Places buttons 75 pixels apart from y=100, so index 3 sits at y=325 and ends at 380, inside
    /// the 420-high client area. TabIndex follows the same order.
    /// </summary>
    private void AddMenuButton(string text, int index, Action open)
    {
        Button btn = new Button
        {
            Text = text,
            Font = new Font("Meiryo", 14, FontStyle.Bold),
            ForeColor = Color.White,
            BackColor = Color.FromArgb(60, 60, 60),
            FlatStyle = FlatStyle.Flat,
            Size = new Size(240, 55),
            Location = new Point(80, 100 + index * 75),
            AccessibleName = text + "ボタン",
            AccessibleRole = AccessibleRole.PushButton,
            TabIndex = index
        };
        btn.FlatAppearance.BorderSize = 2;
        btn.FlatAppearance.BorderColor = Color.Gray;
        btn.Click += (s, e) => open();
        this.Controls.Add(btn);
    }
}
