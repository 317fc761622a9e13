using System.Collections.Generic;
using System.Linq;

namespace Neon.NeuroNet
{
    /// <summary>
    /// One layer of a net as makeLayers reads it: "input" (out_sx x out_sy x out_depth values),
    /// "fc" (num_neurons with an activation), "regression" (num_neurons linear outputs) or
    /// "softmax" (num_classes probabilities).
    /// </summary>
    public class LayerDef
    {
        public string type;
        public int out_sx = 1;
        public int out_sy = 1;
        public int out_depth;
        public int num_neurons;
        public string activation;
        public int num_classes;
    }

    /// <summary>
    /// The values a net puts out.
    /// </summary>
    public class Vol
    {
        public double[] w;

        public Vol(double[] w)
        {
            this.w = w;
        }

        /// <summary>
        /// Index of the largest value; the first one on a tie.
        /// </summary>
        public int GetPrediction()
        {
            int best = 0;
            for (int i = 1; i < w.Length; i++)
                if (w[i] > w[best])
                    best = i;
            return best;
        }
    }

    /// <summary>
    /// Fully connected layer, out = activation(W in + b). Row o of w holds the num_inputs weights
    /// of neuron o and then its bias; dw sums the gradients until the trainer steps, vw is the
    /// momentum.
    /// </summary>
    public class FullyConnLayer
    {
        public int num_inputs;
        public int num_neurons;
        public string activation;
        public double[] w, dw, vw;
        public double[] input, output;

        public FullyConnLayer(int num_inputs, int num_neurons, string activation)
        {
            this.num_inputs = num_inputs;
            this.num_neurons = num_neurons;
            this.activation = activation;
            w = new double[num_neurons * (num_inputs + 1)];
            dw = new double[w.Length];
            vw = new double[w.Length];
        }

        /// <summary>
        /// Whether w[i] is a bias rather than a weight.
        /// </summary>
        public bool IsBias(int i)
        {
            return i % (num_inputs + 1) == num_inputs;
        }

        public double[] Forward(double[] x)
        {
            input = x;
            output = new double[num_neurons];
            for (int o = 0; o < num_neurons; o++)
            {
                int row = o * (num_inputs + 1);
                double a = w[row + num_inputs];
                for (int i = 0; i < num_inputs; i++)
                    a += w[row + i] * x[i];
                if (activation == "relu")
                    a = a > 0 ? a : 0;
                else if (activation == "sigmoid")
                    a = 1 / (1 + System.Math.Exp(-a));
                output[o] = a;
            }
            return output;
        }

        /// <summary>
        /// Adds the gradients of the last Forward to dw and returns the gradient on the input.
        /// </summary>
        public double[] Backward(double[] dout)
        {
            var din = new double[num_inputs];
            for (int o = 0; o < num_neurons; o++)
            {
                double g = dout[o];
                if (activation == "relu" && output[o] <= 0)
                    g = 0;
                else if (activation == "sigmoid")
                    g *= output[o] * (1 - output[o]);
                int row = o * (num_inputs + 1);
                for (int i = 0; i < num_inputs; i++)
                {
                    dw[row + i] += g * input[i];
                    din[i] += g * w[row + i];
                }
                dw[row + num_inputs] += g;
            }
            return din;
        }
    }

    public class Net
    {
        public List<FullyConnLayer> layers = new List<FullyConnLayer>();
        public bool softmax;
        static readonly Random rand = new Random();

        public void makeLayers(LayerDef[] defs)
        {
            layers.Clear();
            int size = defs[0].out_sx * defs[0].out_sy * defs[0].out_depth;
            foreach (var def in defs.Skip(1))
            {
                softmax = def.type == "softmax";
                int n = softmax ? def.num_classes : def.num_neurons;
                layers.Add(new FullyConnLayer(size, n, def.type == "fc" ? def.activation : null));
                size = n;
            }
        }

        /// <summary>
        /// Random start weights, uniform in +-sqrt(3 / inputs); biases start at 0, or at 0.1
        /// in a relu layer so that its neurons start alive.
        /// </summary>
        public void init_filter()
        {
            foreach (var l in layers)
            {
                double scale = System.Math.Sqrt(3.0 / l.num_inputs);
                for (int i = 0; i < l.w.Length; i++)
                {
                    l.w[i] = !l.IsBias(i) ? (rand.value * 2 - 1) * scale
                        : l.activation == "relu" ? 0.1 : 0;
                    l.vw[i] = 0;
                }
            }
        }

        public Vol Forward(double[] x)
        {
            foreach (var l in layers)
                x = l.Forward(x);
            if (softmax)
            {
                double max = x.Max();
                x = x.Select(v => System.Math.Exp(v - max)).ToArray();
                double sum = x.Sum();
                x = x.Select(v => v / sum).ToArray();
            }
            return new Vol(x);
        }

        /// <summary>
        /// Back-propagates the loss gradient on the last layer's outputs (before the softmax).
        /// </summary>
        public void Backward(double[] dout)
        {
            for (int i = layers.Count - 1; i >= 0; i--)
                dout = layers[i].Backward(dout);
        }
    }
}
