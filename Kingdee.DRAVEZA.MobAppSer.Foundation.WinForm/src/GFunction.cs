/*
 * Converts an Enter key press into a Tab keystroke, so a WinForms key handler calling it moves
 * focus to the next control.
 */
using System.Windows.Forms;

namespace Kingdee.DRAVEZA.MobAppSer.Foundation.WinForm
{
    /// <summary>
    /// 常用方法
    /// </summary>
    public static class GFunction
    {
        /// <summary>
        /// 回车跳格
        /// </summary>
        public static void EnterJump(KeyEventArgs e) 
        {
            //当按下回车时，首先判断按下的键是否为回车
            if (e.KeyCode == Keys.Enter)
            {
                // The Enter event is not marked handled, so the control still processes Enter too.
                SendKeys.Send("{tab}");//发送一个"tab"的按键消息
            }
        }
    }
}
