/*
 * Clicks each menu button in the order the buttons were added and checks that the matching form is
 * open. The settings button is last because ShowDialog makes PerformClick block.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace KeyMemoryGame.Tests;

public class MenuTests
{
    [Fact]
    public void EachMenuButtonOpensItsForm() => Ui.Run(() =>
    {
        var menu = new MenuForm();
        menu.Show();
        var buttons = menu.Controls.OfType<Button>().ToArray();

        buttons[0].PerformClick();
        Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is FunctionKeyGameForm);
        buttons[1].PerformClick();
        Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is NumpadGameForm);
        buttons[2].PerformClick();
        Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is RightGameForm);

        bool settingsShown = false;
        // Queued before the click, this runs inside the dialog's message loop, where it records
        // whether the dialog is modal and closes it. That close lets PerformClick return.
        menu.BeginInvoke(new MethodInvoker(() =>
        {
            var settings = Application.OpenForms.OfType<SettingsForm>().Single();
            settingsShown = settings.Modal;
            settings.Close();
        }));
        buttons[3].PerformClick();
        Assert.True(settingsShown);
    });
}
