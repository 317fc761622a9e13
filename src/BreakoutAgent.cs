/*
 * Drives the Breakout simulation it inherits with a deep Q-learning agent, and holds several small
 * supervised training checks. InitAgent must run first, because it builds the learner whose
 * network and random source are used by UpdateReward, OnPredict, OnAction and BatchTraining. Each
 * OnPredict or OnAction call reads a five-value state and picks an action from the network, at
 * random or from the caller. It then advances the game one step through UpdateReward and passes
 * the resulting reward back to the learner. The TrainingSample methods build their own separate
 * networks, train them on synthetic comparisons and return a miss count, while BatchTraining
 * trains the agent's own network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Neon;
using Neon.Learning;
using UnityEngine;
using Neon.NeuroNet;
using NeonForm;

namespace TestBreakeout
{
    public class BreakoutAgent : BreakoutGame
    {
        /// <summary>
        /// Action values double as output indices of the Q network: Stop is 0, Left 1 and Right 2,
        /// and the count of names (3) sizes its output layer.
        /// </summary>
        public enum Action
        {
            Stop,
            Left,
            Right
        }
        /// <summary>
        /// Learner created by InitAgent and null until then, so every method that touches it needs
        /// InitAgent called first.
        /// </summary>
        public DeepQLearn21 dqn;
        /// <summary>
        /// Chance, compared against the learner's random value in OnPredict, of replacing the
        /// predicted action with a random one while training.
        /// </summary>
        public double randomRate;
        /// <summary>
        /// When false, OnPredict only follows the network and never calls OnReward; OnAction
        /// ignores this flag.
        /// </summary>
        public bool train;

        /// <summary>
        /// These counters are only ever incremented here, never reset: misses that forced a ball
        /// respawn, paddle hits, and boards cleared.
        /// </summary>
        public int regenCount;
        public int hitCount;
        public int clearCount;

        public void InitAgent()
        {
            // The state is read only to size the input; GetInputState always returns five values.
            var state = GetInputState();
            int temporal = 0;
            int num_state = state.Length;
            int num_actions = System.Enum.GetNames(typeof(Action)).Length;
            // With temporal 0 the formula reduces to num_state, so the input layer is 5 wide.
            int inputSz = num_state + temporal * (num_state + num_actions);

            int nh = 20;

            // Five inputs, three fully connected ReLU layers of 20, and a regression layer with
            // one Q value per action.
            var layer_defs = new List<LayerDef>
            {
                new LayerDef { type="input",out_depth=inputSz},
                 new LayerDef { type="fc", num_neurons=nh, activation="relu"},
                  new LayerDef { type="fc", num_neurons=nh, activation="relu"},
                   new LayerDef { type="fc", num_neurons=nh, activation="relu"},
                new LayerDef { type="regression",num_neurons=num_actions},
            };

            // temporal_window here must stay in step with temporal above, or the input layer size
            // will not match the vectors the learner builds.
            dqn = new DeepQLearn21(num_state, num_actions,
                new Opt
                {
                    temporal_window = 0,
                    experience_size = 1000,
                    recent_window = 80,
                    gamma = 0.9,
                    layer_defs = layer_defs
                });
            // Trainer settings are assigned after construction, overriding whatever the learner
            // set; batch size 1 updates on every sample.
            dqn.mTrainer.learning_rate = 0.001;
            dqn.mTrainer.momentum = 0.0;
            dqn.mTrainer.batch_size = 1;
            dqn.mTrainer.l2_decay = 0.00002;

        }

        /// <summary>
        /// Packs ball position, ball velocity and paddle column, with positions scaled by the
        /// 20-cell grid; e.g. a ball at (10,12) moving at 65 degrees with the paddle at 10 gives
        /// 0.5, 0.6, about 0.254, about 0.544 and 0.5.
        /// </summary>
        double[] GetInputState()
        {
            List<double> li = new List<double>();
            li.Add(ball.x / tileSz);
            li.Add(ball.y / tileSz);
            li.Add(bvel.x);
            li.Add(bvel.y);
            // The double cast matters: boardPos and tileSz are both ints, so without it the
            // division truncates to 0 for every paddle column.
            li.Add(boardPos / (double)tileSz);
            return li.ToArray();
        }
        /// <summary>
        /// Flattens the grid row by row into 400 values: walls, bricks and paddle as 1, the ball as
        /// -1 and everything else 0; the ball cell only appears when tileBall is set.
        /// </summary>
        double[] GetGridInputState()
        {
            double[] state = new double[tileSz * tileSz];
            for (int y = 0; y < tileSz; y++)
                for (int x = 0; x < tileSz; x++)
                {
                    double s = 0;
                    if (tile[y, x] == Tile.Wall)
                        s = 1;
                    if (tile[y, x] == Tile.Brick)
                        s = 1;
                    if (tile[y, x] == Tile.Board)
                        s = 1;
                    if (tile[y, x] == Tile.Ball)
                        s = -1;
                    state[y * tileSz + x] = s;
                }
            return state;
        }

        /// <summary>
        /// Runs one game step for the chosen action and returns 10 when the ball hit the paddle
        /// during that step, otherwise 0; misses are not penalised.
        /// </summary>
        double UpdateReward(Action act)
        {
            double reward = 0;
            if (act == Action.Left)
                OnMove(-1);
            if (act == Action.Right)
                OnMove(1);
            // The game sets these flags but never clears them, so they are reset before the step
            // to reflect only this step's events.
            event_hitBrick = false; 
            event_hitBoard = false;
            UpdateBall();
            if (event_hitBoard)
            {
                reward = 10;
                hitCount++;
            }
            // Row 18 holds the paddle, so a ball in row 19 still moving down has been missed. It
            // respawns at a random column bx in [1,19), with the paddle asked for up to 5 columns
            // to its right; e.g. bx 17.2 and bp 3.5 request column 20, which OnMove clamps to 17.
            if (bvel.y > 0 && ball.y > 19)
            {
                double bx = dqn.mRandom.NextDouble() * (tileSz - 2) + 1;
                double bp = dqn.mRandom.NextDouble()*5;
                OnResetBoard(bx+bp);
                OnRegenBall(bx);
                dqn.ResetRecent();
                regenCount++;
            }
            // Clearing all 90 bricks rebuilds the level, using the learner's random source for the
            // respawn position.
            if (brickNum == 0)
            {
                OnReset(dqn.mRandom);
                clearCount++;
            }

            return reward;
        }
        /// <summary>
        /// The state is read before the step, so the reward handed to OnReward is the outcome of
        /// acting in that state.
        /// </summary>
        public void OnPredict()
        {
            double[] state = GetInputState();
            var qs=dqn.GetPredict(state);
            // While training, the action is replaced at random if the draw falls under randomRate
            // or while recent_exp holds fewer entries than recent_window (80 here).
            if (train && (dqn.mRandom.value < randomRate|| dqn.recent_exp.Count < dqn.recent_window))
            {
                qs.action = dqn.mRandom.Num(dqn.num_actions);
                qs.reward = 0;
            }
            
            var reward = UpdateReward((Action)qs.action);
            if (train)
                dqn.OnReward(qs, reward);
        }
        /// <summary>
        /// Plays an action chosen by the caller instead of the network, but still runs a prediction
        /// on the current state and always reports the outcome to the learner, whatever train is.
        /// </summary>
        public void OnAction(Action act)
        {
            double[] state = GetInputState();
            var qs = dqn.GetPredict(state);
           
            qs.action = (int)act;
            qs.reward = 0;
           
            var reward = UpdateReward(act);
            dqn.OnReward(qs, reward);
        }
        /// <summary>
        /// Check for a softmax classifier with no hidden layer: one input in [-0.5,0.5) is labelled
        /// 0 near zero, 1 when negative and 2 when positive. Returns how many of ten test points
        /// are misclassified (0 to 10) and shows the trained network in a form.
        /// </summary>
        public int TrainingSample3()
        {
           
            List<LayerDef> layer_defs = new List<LayerDef>
            {
                new LayerDef { type="input",out_sx=1,out_sy=1,out_depth=1},
                new LayerDef { type="softmax",num_classes=3},
            };

            var net = new Net();
            net.makeLayers(layer_defs.ToArray());
            TrainerOpt topt = new TrainerOpt();
            topt.learning_rate = 0.01f;
            topt.momentum = 0;
            topt.batch_size = 1;
            topt.l2_decay = 0.001f;
       
            var mTrainer = new Trainer();
            mTrainer.InitOpt(net, topt);

            net.init_filter();

            System.Random rnd = new System.Random();
            for (int n = 0; n < 20000; n++)
            {
                double x0 = (rnd.NextDouble() * 10 - 5) / 10;
                // Example: x0 0.05 is class 0, x0 -0.3 is class 1, and x0 0.12 is class 2.
                int ansClass = Math.Abs(x0) < 0.1 ? 0 : x0 < 0 ? 1 : 2;
                mTrainer.train(new double[] { x0 },ansClass);
            }

            int countE = 0;
            for (int n = 0; n < 10; n++)
            {
                // Tests -0.5 to 0.4 in steps of 0.1; only exactly 0 expects class 0, and ±0.1 also
                // fall outside the training band of class 0, so the two labelings agree.
                double vl = (n - 5) / 10.0;
                var result = net.Forward(new double[] { vl});
                var class_ = result.GetPrediction();
                bool miss = false;
                if(vl==0)
                {
                    if (class_ != 0)
                        miss = true;
                }
                if (vl < 0)
                {
                    if (class_ != 1)
                        miss = true;
                }
                if (vl > 0)
                {
                    if (class_ != 2)
                        miss = true;
                }
                if (miss)
                {
                    countE++;
                }
            }
            FormNeuroNet form = new FormNeuroNet();
            form.net = net;
            form.Show();
            return countE;
        }
        /// <summary>
        /// Regression check: a small network learns, from two inputs in tenths, the value
        /// IMath.ZSign gives for their integer difference. The test counts a miss when the single
        /// output's sign disagrees with which input is larger; equal pairs never count, so at most
        /// 90 of the 100 grid points can miss.
        /// </summary>
        public int TrainingSample2()
        {
            int temporal = 0;
            int num_state = 2;
            int num_actions = System.Enum.GetNames(typeof(Action)).Length;
            int inputSz = num_state + temporal * (num_state + num_actions);

            // Hidden layers are as wide as the input, two neurons each.
            int nh = inputSz;


            List<LayerDef> layer_defs = new List<LayerDef>
            {
                new LayerDef { type="input",out_sx=1,out_sy=1,out_depth=inputSz},
                new LayerDef { type="fc", num_neurons=nh, activation="relu"},
                new LayerDef { type="fc", num_neurons=nh, activation="sigmoid"},
                new LayerDef { type="regression",num_neurons=1},
            };

            var net = new Net();
            net.makeLayers(layer_defs.ToArray());
            TrainerOpt topt = new TrainerOpt();
            topt.learning_rate = 0.01f;
            topt.momentum =0.9f;
            topt.batch_size = 2;
            topt.l2_decay = 0.001f;
            var mTrainer = new Trainer();
            mTrainer.InitOpt(net, topt);

            net.init_filter();

            System.Random rnd = new System.Random();
            for (int n = 0; n < 10000; n++)
            {
                int x1 = (int)(rnd.NextDouble() * 10);
                int x2 = (int)(rnd.NextDouble() * 10);
                double xx1 = x1 / 10.0;
                double xx2 = x2 / 10.0;
                float diff =IMath.ZSign(x1 - x2);
                // Index 0 is the network's only output, trained toward diff.
                Entry entry = Entry.Set(0, diff);
                mTrainer.train(new double[] { xx1,xx2 }, entry);

            }

            int countE = 0;
            for (int m = 0; m < 10; m++)
            {
                for (int n = 0; n < 10; n++)
                {
                    double vl = n / 10.0;
                    double vl2 = m / 10.0;
                    var result = net.Forward(new double[] { vl, vl2 });
                    // Reads the raw regression output rather than a class prediction.
                    var class_ = result.w[0];
                    bool miss = false;
                    if (vl < vl2 && class_ > 0)
                        miss = true;
                    if (vl > vl2 && class_ < 0)
                        miss = true;
                    if (miss)
                    {
                        countE++;
                    }

                }
            }
            FormNeuroNet form = new FormNeuroNet();
            form.net = net;
            form.Show();
            return countE;
        }
        /// <summary>
        /// Trains a network with no hidden layer, two inputs feeding three regression outputs, to
        /// classify a pair of tenths as equal (0), first smaller (1) or first larger (2). Returns
        /// misses over the 10 by 10 test grid, from 0 to 100.
        /// </summary>
        public int TrainingSample1()
        {
            int temporal = 0;
            int num_state = 2;
            int num_actions = System.Enum.GetNames(typeof(Action)).Length;
            int inputSz = num_state + temporal * (num_state + num_actions);



            List<LayerDef> layer_defs = new List<LayerDef>
            {
                new LayerDef { type="input",out_sx=1,out_sy=1,out_depth=inputSz},
                new LayerDef { type="regression",num_neurons=num_actions},
            };

            var net = new Net();
            net.makeLayers(layer_defs.ToArray());
            TrainerOpt topt = new TrainerOpt();
            topt.learning_rate = 0.01f;
            topt.momentum = 0;
            topt.batch_size = 1;
            topt.l2_decay = 0.001f;

            var mTrainer = new Trainer();
            mTrainer.InitOpt(net, topt);

            System.Random rnd = new System.Random();
            for (int n = 0; n < 10000; n++)
            {
                int x1 = (int)(rnd.NextDouble() * 10);
                int x2 = (int)(rnd.NextDouble() * 10);
                double xx1 = x1 / 10.0;
                double xx2 = x2 / 10.0;

                // Distinct tenths differ by about 0.1 or more, so the 0.09 threshold marks only
                // equal pairs as class 0 despite rounding; e.g. 0.3 and 0.7 give class 1.
                int ansClass = Math.Abs(xx1-xx2) < 0.09 ? 0 : xx1 < xx2 ? 1 : 2;
                Entry an = Entry.Set(ansClass, 1);
                mTrainer.train(new double[] { xx1, xx2 }, an);

                // (ansClass+1)%3 and (ansClass+2)%3 are the two other classes, e.g. 0 and 1 when
                // ansClass is 2, so each sample is trained three times: target 1 at the answer
                // index and 0 at the other two.
                Entry an1 = Entry.Set((ansClass+1)%3, 0);
                mTrainer.train(new double[] { xx1, xx2 }, an1);
                Entry an2 = Entry.Set((ansClass+ 2) % 3, 0);
                mTrainer.train(new double[] { xx1, xx2 }, an2);


            }

            int countE = 0;
            for (int m = 0; m < 10; m++)
            {
                for (int n = 0; n < 10; n++)
                {
                    double vl = n / 10.0;
                    double vl2 = m / 10.0;
                    
                    var result = net.Forward(new double[] { vl,vl2 });
                    var class_ = result.GetPrediction();
                    bool miss = false;
                    if(vl==vl2)
                    {
                        if (class_ != 0)
                            miss = true;
                    }
                    if (vl < vl2)
                    {
                        if (class_ != 1)
                            miss = true;
                    }
                    if (vl > vl2)
                    {
                        if (class_ != 2)
                            miss = true;
                    }
                    if (miss)
                    {
                        countE++;
                    }

                }
            }
            return countE;
        }

        /// <summary>
        /// Trains the agent's own network, so InitAgent must run first, on the same comparison. The
        /// first and fifth of its five inputs hold the compared tenths and the middle three hold
        /// random noise in [-1,1). Those slots are where GetInputState puts ball x and paddle
        /// column, and classes 0, 1 and 2 equal Stop, Left and Right. So the network is pushed
        /// toward moving the paddle toward the ball. Returns misses over 100 test points.
        /// </summary>
        public int BatchTraining()
        {
            System.Random rnd = new System.Random();
            for (int n = 0; n < 10000; n++)
            {
                int d1 = (int)(rnd.NextDouble() * 10);
                int d2 = (int)(rnd.NextDouble() * 10);

                double x1 = d1/10.0;
                double v1 = rnd.NextDouble()*2-1;
                double v2 = rnd.NextDouble()*2-1;
                double v3 = rnd.NextDouble()*2-1;
                double x2 = d2 / 10.0;


                int ansClass = Math.Abs(x1 - x2) < 0.09 ? 0 : x1 < x2 ? 1 : 2;

                // Target 10 for the matching action equals the paddle-hit reward from
                // UpdateReward; the other two actions are trained toward 0.
                Entry an = Entry.Set(ansClass, 10);
                dqn.mTrainer.train(new double[] { x1, v1, v2,v3,x2 }, an);
                Entry an1 = Entry.Set((ansClass + 1) % 3, 0);
                dqn.mTrainer.train(new double[] { x1, v1, v2, v3, x2 }, an1);
                Entry an2 = Entry.Set((ansClass + 2) % 3, 0);
                dqn.mTrainer.train(new double[] { x1, v1, v2, v3, x2 }, an2);
            }
            int countE = 0;
            for (int m = 0; m < 10; m++)
            {
                for (int n = 0; n < 10; n++)
                {
                    double vl1 = n / 10.0;
                    double vl2 = m / 10.0;

                    // Fresh noise at test time checks that the prediction does not depend on the
                    // middle inputs.
                    double v1 = rnd.NextDouble()*2-1;
                    double v2 = rnd.NextDouble()*2-1;
                    double v3 = rnd.NextDouble()*2-1;
                    var result = dqn.mNet.Forward(new double[] { vl1, v1, v2,v3,vl2 });
                    var class_ = result.GetPrediction();
                    bool miss = false;
                    if(vl1==vl2)
                    {
                        if (class_ != 0)
                            miss = true;
                    }
                    if (vl1 < vl2)
                    {
                        if (class_ != 1)
                            miss = true;
                    }
                    if (vl1 > vl2)
                    {
                        if (class_ != 2)
                            miss = true;
                    }
                    if (miss)
                    {
                        countE++;
                    }

                }
            }
            return countE;
        }

    }
}
