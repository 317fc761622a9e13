/*
 * Shows the real form and pumps messages until the timer has stepped the agent. It then stops the
 * timer and presses Left through a subclass that can call the protected ProcessCmdKey.
 */
using System.Diagnostics;
using System.Windows.Forms;
using TestBreakeout;
using Xunit;

public class FormTests
{
    class KeyedForm : FormBreakout
    {
        public void Press(Keys key)
        {
            var msg = new Message();
            ProcessCmdKey(ref msg, key);
        }
    }

    [Fact]
    public void TimerPlaysAndArrowKeysMoveThePaddle()
    {
        using (var form = new KeyedForm())
        {
            form.Show();
            var start = form.agent.ball;
            var clock = Stopwatch.StartNew();
            // Waits up to ten seconds for the timer ticks to have stored at least five steps.
            while (form.agent.dqn.recent_exp.Count < 5 && clock.ElapsedMilliseconds < 10000)
                Application.DoEvents();
            Assert.True(form.agent.dqn.recent_exp.Count >= 5);
            Assert.NotEqual(start, form.agent.ball);

            var run = ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems[0];
            // The first Agent item is Run; clicking it clears the check and stops the timer, so
            // boardPos cannot change between reading it and pressing the key.
            run.PerformClick();
            int pos = form.agent.boardPos;
            form.Press(Keys.Left);
            // The paddle's left tile is at boardPos - 2, and the wall at column 0 stops that tile
            // at 1, so boardPos goes no lower than 3.
            Assert.Equal(System.Math.Max(3, pos - 1), form.agent.boardPos);
        }
    }
}
