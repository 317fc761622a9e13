using System.Collections.Generic;
using System.Linq;
using Neon.NeuroNet;

namespace Neon.Learning
{
    public class Opt
    {
        public int temporal_window;
        public int experience_size;
        public int recent_window;
        public double gamma;
        public List<LayerDef> layer_defs;
    }

    /// <summary>
    /// One step: the state, the action taken there and its reward; next_state is set once the
    /// following step is known.
    /// </summary>
    public class QState
    {
        public double[] state;
        public int action;
        public double reward;
        public double[] next_state;
    }

    /// <summary>
    /// Deep Q-learner: mNet maps a state to one Q value an action and learns from experiences
    /// replayed at random. With temporal_window 0 the net's input is the state alone.
    /// </summary>
    public class DeepQLearn21
    {
        public Net mNet = new Net();
        public Trainer mTrainer = new Trainer();
        public Random mRandom = new Random();
        public int num_actions;
        public int recent_window;
        public int experience_size;
        public double gamma;
        public List<QState> recent_exp = new List<QState>();
        public List<QState> experience = new List<QState>();

        public DeepQLearn21(int num_states, int num_actions, Opt opt)
        {
            mNet.makeLayers(opt.layer_defs.ToArray());
            mNet.init_filter();
            mTrainer.InitOpt(mNet, new TrainerOpt());
            this.num_actions = num_actions;
            recent_window = opt.recent_window;
            experience_size = opt.experience_size;
            gamma = opt.gamma;
        }

        /// <summary>
        /// The greedy action in state and its Q value.
        /// </summary>
        public QState GetPredict(double[] state)
        {
            var q = mNet.Forward(state);
            int action = q.GetPrediction();
            return new QState { state = state, action = action, reward = q.w[action] };
        }

        /// <summary>
        /// Stores the reward of qs, joins the step before it to qs as one experience, then learns
        /// from one experience drawn at random.
        /// </summary>
        public void OnReward(QState qs, double reward)
        {
            qs.reward = reward;
            if (recent_exp.Count > 0)
            {
                var prev = recent_exp[recent_exp.Count - 1];
                prev.next_state = qs.state;
                if (experience.Count < experience_size)
                    experience.Add(prev);
                else
                    experience[mRandom.Num(experience_size)] = prev;
            }
            recent_exp.Add(qs);
            if (recent_exp.Count > recent_window)
                recent_exp.RemoveAt(0);
            if (experience.Count == 0)
                return;
            var e = experience[mRandom.Num(experience.Count)];
            double target = e.reward + gamma * mNet.Forward(e.next_state).w.Max();
            mTrainer.train(e.state, Entry.Set(e.action, target));
        }

        /// <summary>
        /// Forgets the recent steps, so the next step is joined to none of them.
        /// </summary>
        public void ResetRecent()
        {
            recent_exp.Clear();
        }
    }
}
