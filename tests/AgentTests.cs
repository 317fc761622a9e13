/*
 * Tests that BreakoutAgent plays on its own and under given actions, and that DeepQLearn21 learns
 * which action to favour. Agent() repeats the form's constructor setup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Neon.Learning;
using Neon.NeuroNet;
using TestBreakeout;
using Xunit;

public class AgentTests
{
    static BreakoutAgent Agent()
    {
        var agent = new BreakoutAgent();
        agent.OnReset();
        agent.InitAgent();
        agent.train = true;
        agent.randomRate = 0.1;
        return agent;
    }

    [Fact]
    public void AgentPlaysAndLearns()
    {
        var agent = Agent();
        int longest = 0;
        for (int n = 0; n < 5000; n++)
        {
            agent.OnPredict();
            // OnReward drops the oldest step once the list grows past recent_window, so the
            // largest count seen can reach that window but never exceed it.
            longest = System.Math.Max(longest, agent.dqn.recent_exp.Count);
        }
        Assert.True(agent.hitCount > 0 && agent.regenCount > 0);
        // Either some of the 90 starting bricks are gone, or a level was cleared and laid again.
        Assert.True(agent.brickNum < 90 || agent.clearCount > 0);
        Assert.Equal(agent.dqn.recent_window, longest);
        Assert.NotEmpty(agent.dqn.experience);
    }

    [Fact]
    public void OnActionMovesAsToldAndStoresTheStep()
    {
        var agent = Agent();
        agent.OnAction(BreakoutAgent.Action.Left);
        // The paddle starts at 10, and each Left or Right moves it one cell.
        Assert.Equal(9, agent.boardPos);
        agent.OnAction(BreakoutAgent.Action.Right);
        Assert.Equal(10, agent.boardPos);
        // The first OnAction has no earlier step to join, so only the second one stores an
        // experience: the Left step, with the Right step's state as its next_state.
        var step = Assert.Single(agent.dqn.experience);
        Assert.Equal((int)BreakoutAgent.Action.Left, step.action);
        Assert.Same(agent.dqn.recent_exp.Last().state, step.next_state);
    }

    [Fact]
    public void RewardedActionBecomesTheChoice()
    {
        var dqn = new DeepQLearn21(2, 3, new Opt
        {
            experience_size = 100,
            recent_window = 10,
            gamma = 0.5,
            layer_defs = new List<LayerDef>
            {
                new LayerDef { type = "input", out_depth = 2 },
                new LayerDef { type = "fc", num_neurons = 8, activation = "relu" },
                new LayerDef { type = "regression", num_neurons = 3 },
            },
        });
        var state = new[] { 0.3, 0.7 };
        // Picks an action other than the untrained greedy one, so passing shows that training
        // changed the choice; for example, a greedy 2 gives a wanted of 0.
        int wanted = (dqn.GetPredict(state).action + 1) % 3;
        for (int n = 0; n < 300; n++)
        {
            var qs = dqn.GetPredict(state);
            qs.action = wanted;
            // Only the wanted output receives a target, 1 + 0.5 * (the highest Q in this same
            // state), so its value climbs with each reward.
            dqn.OnReward(qs, 1);
        }
        Assert.Equal(wanted, dqn.GetPredict(state).action);
    }
}
