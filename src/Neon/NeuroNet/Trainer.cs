namespace Neon.NeuroNet
{
    /// <summary>
    /// A regression target: output dim is trained toward val, the other outputs are left alone.
    /// </summary>
    public class Entry
    {
        public int dim;
        public double val;

        public static Entry Set(int dim, double val)
        {
            return new Entry { dim = dim, val = val };
        }
    }

    public class TrainerOpt
    {
        public double learning_rate = 0.01;
        public double momentum = 0.9;
        public int batch_size = 1;
        public double l2_decay;
    }

    /// <summary>
    /// Plain SGD: gradients are summed over batch_size train calls, then one step with momentum
    /// and L2 decay on the weights (not the biases).
    /// </summary>
    public class Trainer
    {
        public double learning_rate;
        public double momentum;
        public int batch_size;
        public double l2_decay;
        Net net;
        int k;

        public void InitOpt(Net net, TrainerOpt opt)
        {
            this.net = net;
            learning_rate = opt.learning_rate;
            momentum = opt.momentum;
            batch_size = opt.batch_size;
            l2_decay = opt.l2_decay;
            k = 0;
        }

        /// <summary>
        /// Softmax net: cross-entropy on class cls.
        /// </summary>
        public void train(double[] x, int cls)
        {
            var dout = (double[])net.Forward(x).w.Clone();
            dout[cls] -= 1;
            Step(dout);
        }

        /// <summary>
        /// Regression net: squared error on output y.dim toward y.val.
        /// </summary>
        public void train(double[] x, Entry y)
        {
            var outs = net.Forward(x).w;
            var dout = new double[outs.Length];
            dout[y.dim] = outs[y.dim] - y.val;
            Step(dout);
        }

        void Step(double[] dout)
        {
            net.Backward(dout);
            if (++k % batch_size != 0)
                return;
            foreach (var l in net.layers)
            {
                for (int i = 0; i < l.w.Length; i++)
                {
                    double l2 = l.IsBias(i) ? 0 : l2_decay;
                    double g = (l.dw[i] + l2 * l.w[i]) / batch_size;
                    l.vw[i] = momentum * l.vw[i] - learning_rate * g;
                    l.w[i] += l.vw[i];
                    l.dw[i] = 0;
                }
            }
        }
    }
}
