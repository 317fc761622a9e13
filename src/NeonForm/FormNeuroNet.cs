/*
 * Form that draws whatever Net is put in its net field; it draws nothing while net is null or has
 * no layers. Column 0 holds the first layer's inputs, and each later column holds one layer's
 * neurons.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Neon.NeuroNet;

namespace NeonForm
{
    /// <summary>
    /// Draws net: each layer's neurons as a column, left to right, and the weights between two
    /// columns as lines, blue where positive and red where negative.
    /// </summary>
    public class FormNeuroNet : Form
    {
        public Net net;

        public FormNeuroNet()
        {
            Text = "NeuroNet";
            ClientSize = new Size(480, 360);
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        /// <summary>
        /// Columns are spaced evenly across the width, and nodes evenly down their column; with 480
        /// x 360 and three columns, x is 120, 240 or 360, and a three-node column puts y at 90, 180
        /// and 270.
        /// </summary>
        PointF At(List<int> columns, int c, int i)
        {
            return new PointF((c + 1) * ClientSize.Width / (float)(columns.Count + 1),
                (i + 1) * ClientSize.Height / (float)(columns[c] + 1));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (net == null || net.layers.Count == 0)
                return;
            var columns = new List<int> { net.layers[0].num_inputs };
            columns.AddRange(net.layers.Select(l => l.num_neurons));
            for (int c = 0; c < net.layers.Count; c++)
            {
                var l = net.layers[c];
                // The weight from input i to neuron o is at o * (num_inputs + 1) + i; the bias
                // slot is skipped, so biases draw no line.
                for (int o = 0; o < l.num_neurons; o++)
                    for (int i = 0; i < l.num_inputs; i++)
                        e.Graphics.DrawLine(l.w[o * (l.num_inputs + 1) + i] < 0 ? Pens.Red : Pens.Blue,
                            At(columns, c, i), At(columns, c + 1, o));
            }
            // The dots are painted after the lines so they sit on top of them.
            for (int c = 0; c < columns.Count; c++)
                for (int i = 0; i < columns[c]; i++)
                {
                    var p = At(columns, c, i);
                    e.Graphics.FillEllipse(Brushes.Black, p.X - 4, p.Y - 4, 8, 8);
                }
        }
    }
}
