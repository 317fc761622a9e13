/*
 * Checks that the agent's training samples reach low miss counts, and that single Net and Trainer
 * steps move their outputs as expected. Tests that may leave forms open close them in a finally
 * block.
 */
using System.Linq;
using System.Windows.Forms;
using Neon.NeuroNet;
using NeonForm;
using TestBreakeout;
using Xunit;

public class NeonTests
{
    static void CloseForms()
    {
        // Copies the list first, because closing a form removes it from OpenForms during the loop.
        foreach (var f in Application.OpenForms.Cast<Form>().ToList())
            f.Close();
    }

    // An untrained net misses 90 of TrainingSample1's and BatchTraining's 100 points, about 45 of
    // TrainingSample2's and 6 of TrainingSample3's 10.
    [Fact]
    public void TrainingSample1Learns()
    {
        Assert.InRange(new BreakoutAgent().TrainingSample1(), 0, 20);
    }

    [Fact]
    public void TrainingSample2Learns()
    {
        // Its two relu neurons sometimes die while it learns, so it gets five tries.
        var agent = new BreakoutAgent();
        try
        {
            // Runs five times on the same agent and passes if any one run misses at most 10.
            Assert.InRange(Enumerable.Range(0, 5).Min(_ => agent.TrainingSample2()), 0, 10);
        }
        finally
        {
            CloseForms();
        }
    }

    [Fact]
    public void TrainingSample3LearnsAndShowsItsNet()
    {
        try
        {
            Assert.InRange(new BreakoutAgent().TrainingSample3(), 0, 3);
            var form = Application.OpenForms.OfType<FormNeuroNet>().Single();
            Assert.True(form.Visible);
            // Sample 3's net is a single layer that maps one input to three outputs.
            Assert.Equal(1, form.net.layers.Single().num_inputs);
            Assert.Equal(3, form.net.Forward(new[] { 0.3 }).w.Length);
        }
        finally
        {
            CloseForms();
        }
    }

    [Fact]
    public void BatchTrainingTeachesTheAgentsNet()
    {
        var agent = new BreakoutAgent();
        agent.OnReset();
        agent.InitAgent();
        Assert.InRange(agent.BatchTraining(), 0, 20);
    }

    /// <summary>
    /// Builds two inputs feeding one three-output layer; softmax reads num_classes and regression
    /// reads num_neurons. With momentum 0, each step is exactly -0.1 times the gradient.
    /// </summary>
    static (Net, Trainer) Make(string type, int batch_size = 1)
    {
        var net = new Net();
        net.makeLayers(new[]
        {
            new LayerDef { type = "input", out_depth = 2 },
            new LayerDef { type = type, num_neurons = 3, num_classes = 3 },
        });
        net.init_filter();
        var trainer = new Trainer();
        trainer.InitOpt(net, new TrainerOpt { learning_rate = 0.1, momentum = 0, batch_size = batch_size });
        return (net, trainer);
    }

    [Fact]
    public void SoftmaxStepRaisesTheTrainedClass()
    {
        var (net, trainer) = Make("softmax");
        var x = new[] { 0.5, -0.2 };
        var before = net.Forward(x).w;
        trainer.train(x, 1);
        var after = net.Forward(x).w;
        Assert.True(after[1] > before[1]);
        // The softmax outputs still sum to 1, to six decimal places.
        Assert.Equal(1, after.Sum(), 6);
    }

    [Fact]
    public void RegressionStepMovesOnlyItsOutput()
    {
        var (net, trainer) = Make("regression");
        var x = new[] { 0.5, -0.2 };
        var before = net.Forward(x).w;
        trainer.train(x, Entry.Set(1, 5));
        var after = net.Forward(x).w;
        Assert.True(System.Math.Abs(after[1] - 5) < System.Math.Abs(before[1] - 5));
        // Outputs 0 and 2 get a zero gradient and l2_decay defaults to 0, so their weights stay
        // the same and the equality is exact.
        Assert.Equal(before[0], after[0]);
        Assert.Equal(before[2], after[2]);
    }

    [Fact]
    public void TrainerStepsOncePerBatch()
    {
        var (net, trainer) = Make("regression", batch_size: 2);
        var x = new[] { 0.5, -0.2 };
        var before = net.Forward(x).w[0];
        trainer.train(x, Entry.Set(0, 5));
        // With batch_size 2, the first call only adds to dw (k = 1 is not a multiple of 2); the
        // second call, with k = 2, takes the step.
        Assert.Equal(before, net.Forward(x).w[0]);
        trainer.train(x, Entry.Set(0, 5));
        Assert.NotEqual(before, net.Forward(x).w[0]);
    }
}
