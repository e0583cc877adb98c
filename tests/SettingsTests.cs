/*
 * Each test sets the static SettingsManager values and the sound folder on disk, then opens the
 * settings form. It finds the form's controls by type, changes them, clicks OK or Cancel by
 * caption and checks what was stored.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace KeyMemoryGame.Tests;

public class SettingsTests
{
    private static SettingsForm Open(out CheckBox sound, out ListBox sets, out CheckedListBox keys)
    {
        var form = new SettingsForm();
        form.Show();
        sound = form.Controls.OfType<CheckBox>().Single();
        // CheckedListBox derives from ListBox, so it is filtered out to find the plain sound-set
        // list.
        sets = form.Controls.OfType<ListBox>().Single(c => !(c is CheckedListBox));
        keys = form.Controls.OfType<CheckedListBox>().Single();
        return form;
    }

    private static void Click(Form form, string text) => form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

    /// <summary>
    /// Deletes the whole sound folder and recreates it with only the named subfolders.
    /// </summary>
    private static void WithSoundSets(params string[] names)
    {
        if (Directory.Exists(Ui.SoundFolder)) Directory.Delete(Ui.SoundFolder, true);
        foreach (var name in names) Directory.CreateDirectory(Path.Combine(Ui.SoundFolder, name));
    }

    [Fact]
    public void OkStoresTheSwitchTheSoundSetAndTheCheckedKeys() => Ui.Run(() =>
    {
        // A "play" folder is created too, and the list below must leave it out, since it holds the
        // effects rather than a sound set.
        WithSoundSets("セットA", "play", "セットB");
        SettingsManager.EnableCustomSound = false;
        SettingsManager.SelectedSoundFolder = "セットA";
        SettingsManager.ExcludedKeys = new() { "ポーズ" };

        var form = Open(out var sound, out var sets, out var keys);
        Assert.Equal(new[] { "セットA", "セットB" }, sets.Items.Cast<string>().OrderBy(n => n));
        Assert.Equal("セットA", sets.SelectedItem);
        // The set list starts disabled because the sound switch was off.
        Assert.False(sets.Enabled);

        sound.Checked = true;
        sets.SelectedItem = "セットB";
        keys.SetItemChecked(keys.Items.IndexOf("ポーズ"), false);
        keys.SetItemChecked(keys.Items.IndexOf("変換"), true);
        Click(form, "OK");

        Assert.True(SettingsManager.EnableCustomSound);
        Assert.Equal("セットB", SettingsManager.SelectedSoundFolder);
        // The excluded keys become exactly the checked items: the unchecked one is dropped and the
        // newly checked one is added.
        Assert.Equal(new[] { "変換" }, SettingsManager.ExcludedKeys);
    });

    [Fact]
    public void CancelLeavesTheSettingsAsTheyWere() => Ui.Run(() =>
    {
        WithSoundSets("セットA", "セットB");
        SettingsManager.EnableCustomSound = true;
        SettingsManager.SelectedSoundFolder = "セットA";
        SettingsManager.ExcludedKeys = new() { "ポーズ" };

        var form = Open(out var sound, out var sets, out var keys);
        sets.SelectedItem = "セットB";
        keys.SetItemChecked(keys.Items.IndexOf("変換"), true);
        sound.Checked = false;
        // Cancel must discard the changes made to all three controls.
        Click(form, "キャンセル");

        Assert.True(SettingsManager.EnableCustomSound);
        Assert.Equal("セットA", SettingsManager.SelectedSoundFolder);
        Assert.Equal(new[] { "ポーズ" }, SettingsManager.ExcludedKeys);
    });

    [Fact]
    public void WithoutASoundFolderTheListSaysSoAndOkKeepsTheSoundSet() => Ui.Run(() =>
    {
        if (Directory.Exists(Ui.SoundFolder)) Directory.Delete(Ui.SoundFolder, true);
        SettingsManager.SelectedSoundFolder = "セットA";

        var form = Open(out _, out var sets, out _);
        // With no sound folder, the list shows a single message item and stays disabled.
        Assert.Equal(new[] { "(soundフォルダが見つかりません)" }, sets.Items.Cast<string>());
        Assert.False(sets.Enabled);
        Click(form, "OK");

        // OK must not store the message item as the selected sound set.
        Assert.Equal("セットA", SettingsManager.SelectedSoundFolder);
    });
}
