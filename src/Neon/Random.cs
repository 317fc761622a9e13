namespace Neon
{
    /// <summary>
    /// Random source with the two draws the learner uses.
    /// </summary>
    public class Random : System.Random
    {
        /// <summary>
        /// A new double in [0, 1) on each read.
        /// </summary>
        public double value => NextDouble();

        /// <summary>
        /// An int in [0, n).
        /// </summary>
        public int Num(int n)
        {
            return Next(n);
        }
    }
}
