/*
 * Windows Forms window that hosts one BreakoutAgent and draws its grid. A 30 ms timer calls
 * agent.OnPredict on each tick and then repaints. The Run item switches that timer on and off,
 * Train sets agent.train, and the sample items run the agent's training routines and show their
 * miss counts in the status bar. The arrow keys send a chosen action to agent.OnAction. The
 * constructor resets and sets up the agent before wiring the timer, because painting reads
 * agent.tile and agent.ball directly.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TestBreakeout
{
    /// <summary>
    /// Main window: shows the board while the agent plays it on a timer; the arrow keys make a
    /// person's move, and the Agent menu runs the training samples.
    /// </summary>
    public class FormBreakout : Form
    {
        /// <summary>
        /// Pixel size of one grid cell. The board area is cell * tileSz pixels on each side.
        /// </summary>
        const int cell = 24;
        public readonly BreakoutAgent agent = new BreakoutAgent();
        readonly Timer timer = new Timer { Interval = 30 };
        readonly MenuStrip menu = new MenuStrip();
        readonly StatusStrip statusStrip = new StatusStrip();
        readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
        /// <summary>
        /// Text of the last sample run, added after the counters in the status line; it stays empty
        /// until a sample finishes.
        /// </summary>
        string result = "";

        public FormBreakout()
        {
            Text = "TestBreakeout";
            DoubleBuffered = true;
            agent.OnReset();
            agent.InitAgent();
            agent.train = true;
            agent.randomRate = 0.1;

            var run = new ToolStripMenuItem("Run") { CheckOnClick = true };
            run.CheckedChanged += (s, e) => timer.Enabled = run.Checked;
            var train = new ToolStripMenuItem("Train") { CheckOnClick = true, Checked = true };
            train.CheckedChanged += (s, e) => agent.train = train.Checked;
            var agentMenu = new ToolStripMenuItem("Agent");
            agentMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
                run,
                train,
                new ToolStripSeparator(),
                new ToolStripMenuItem("Sample 1", null, (s, e) => ShowMisses("Sample 1", agent.TrainingSample1())),
                new ToolStripMenuItem("Sample 2", null, (s, e) => ShowMisses("Sample 2", agent.TrainingSample2())),
                new ToolStripMenuItem("Sample 3", null, (s, e) => ShowMisses("Sample 3", agent.TrainingSample3())),
                new ToolStripMenuItem("Batch training", null, (s, e) => ShowMisses("Batch training", agent.BatchTraining())),
            });
            menu.Items.Add(agentMenu);
            statusStrip.Items.Add(status);
            Controls.Add(statusStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;

            timer.Tick += (s, e) =>
            {
                agent.OnPredict();
                Redraw();
            };
            // Setting Checked raises CheckedChanged, which enables the timer, so play starts as
            // soon as the message loop runs.
            run.Checked = true;
            Redraw();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            // Adds the menu and status strip heights so that neither strip covers any part of the
            // square board.
            ClientSize = new Size(cell * BreakoutGame.tileSz, cell * BreakoutGame.tileSz + menu.Height + statusStrip.Height);
            base.OnLoad(e);
        }

        void ShowMisses(string job, int countE)
        {
            result = $"  {job}: {countE} misses";
            Redraw();
        }

        void Redraw()
        {
            status.Text = $"hit {agent.hitCount}  lost {agent.regenCount}  cleared {agent.clearCount}  bricks {agent.brickNum}{result}";
            Invalidate();
        }

        /// <summary>
        /// Left, Right and Down are a person's move, which the agent stores as experience.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Any other key goes to the base handler so menu shortcuts still work; returning true
            // below marks the arrow keys as handled.
            if (keyData != Keys.Left && keyData != Keys.Right && keyData != Keys.Down)
                return base.ProcessCmdKey(ref msg, keyData);
            // Down maps to Stop, which leaves the paddle where it is.
            agent.OnAction(keyData == Keys.Left ? BreakoutAgent.Action.Left
                : keyData == Keys.Right ? BreakoutAgent.Action.Right : BreakoutAgent.Action.Stop);
            Redraw();
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            // Shifts the origin below the menu bar, so grid cell (x, y) is painted at (x * cell, y
            // * cell) under it.
            g.TranslateTransform(0, menu.Height);
            g.FillRectangle(Brushes.Black, 0, 0, cell * BreakoutGame.tileSz, cell * BreakoutGame.tileSz);
            for (int y = 0; y < BreakoutGame.tileSz; y++)
                for (int x = 0; x < BreakoutGame.tileSz; x++)
                {
                    var t = agent.tile[y, x];
                    var brush = t == Tile.Wall ? Brushes.Gray : t == Tile.Brick ? Brushes.OrangeRed
                        : t == Tile.Board ? Brushes.DeepSkyBlue : null;
                    // Empty and Ball tiles get no brush and stay black; the ball is painted
                    // separately below.
                    if (brush != null)
                        g.FillRectangle(brush, x * cell + 1, y * cell + 1, cell - 2, cell - 2);
                }
            // A circle two thirds of a cell wide, centred on the ball's grid position; for
            // example, the ball at (10, 12) with cell 24 gives a 16-pixel circle whose box starts
            // at (232, 280).
            g.FillEllipse(Brushes.White, agent.ball.x * cell - cell / 3f, agent.ball.y * cell - cell / 3f, cell * 2 / 3f, cell * 2 / 3f);
        }
    }
}
