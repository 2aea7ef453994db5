using System;
using System.Threading;
using System.Windows.Forms;
using Kingdee.DRAVEZA.MobAppSer.Foundation.WinForm;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GFunction.EnterJump in a shown form (needs a display, e.g. Xvfb).
    /// </summary>
    public class EnterJumpTests
    {
        /// <summary>
        /// Shows a form of three text boxes wired as the example does, has xdotool press key in
        /// it with the first box focused, and returns the name of the box that has focus then.
        /// </summary>
        private static string FocusAfter(string key)
        {
            string focused = null;
            Thread ui = new Thread(() =>
            {
                Form form = new Form() { Text = "EnterJumpTest" + key };
                for (int i = 1; i <= 3; i++)
                {
                    TextBox box = new TextBox() { Name = "box" + i, Top = i * 30 };
                    box.KeyDown += (sender, e) => GFunction.EnterJump(e);
                    form.Controls.Add(box);
                }
                System.Diagnostics.Process xdotool = null;
                int ticksAfterKey = 0;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 300 };
                timer.Tick += (sender, e) =>
                {
                    if (xdotool == null)
                    {
                        form.Controls["box1"].Focus();
                        xdotool = System.Diagnostics.Process.Start("xdotool", "search --sync --name " + form.Text + " windowfocus --sync key " + key);
                    }
                    else if (xdotool.HasExited && ++ticksAfterKey > 1)
                    {
                        timer.Stop();
                        foreach (Control control in form.Controls)
                        {
                            focused = control.Focused ? control.Name : focused;
                        }
                        form.Close();
                    }
                };
                form.Shown += (sender, e) => timer.Start();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(60)));
            return focused;
        }

        [Fact]
        public void EnterMovesFocusToTheNextBoxAndOtherKeysDoNot()
        {
            Assert.Equal("box2", FocusAfter("Return"));
            Assert.Equal("box1", FocusAfter("a"));
        }
    }
}
