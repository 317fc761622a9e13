namespace Neon
{
    public static class IMath
    {
        /// <summary>
        /// -1, 0 or 1 by the sign of v.
        /// </summary>
        public static int ZSign(int v)
        {
            return System.Math.Sign(v);
        }
    }
}
