/*
 * Builds a form with three labelled text boxes, wires each box's KeyDown to GFunction.EnterJump,
 * and runs the form as the application's message loop.
 */
using System;
using System.Windows.Forms;
using Kingdee.DRAVEZA.MobAppSer.Foundation.WinForm;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation.WinForm.Example
{
    /// <summary>
    /// 回车跳格示例：Enter in a text box moves focus to the next one, as Tab does.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form() { Text = "EnterJump", Width = 260, Height = 170 };
            string[] labels = { "用户名", "密码", "账套" };
            for (int i = 0; i < labels.Length; i++)
            {
                // Rows are 32 pixels apart and each label sits 4 pixels below its box, so the
                // third row's box is at Top 74 and its label at 78.
                form.Controls.Add(new Label() { Text = labels[i], Left = 10, Top = 14 + i * 32, Width = 60 });
                TextBox box = new TextBox() { Left = 80, Top = 10 + i * 32, Width = 150 };
                box.KeyDown += (sender, e) => GFunction.EnterJump(e);
                form.Controls.Add(box);
            }
            Application.Run(form);
        }
    }
}
