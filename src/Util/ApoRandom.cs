/*
 * Implements ISingleton and wraps a FastRandom. ResetSeed replaces the generator, so the values
 * that follow repeat for the same seed, and NextFloat narrows NextDouble to float.
 */
using SharpNeatLib.Maths;
using Obbenor.Game.IOC;

namespace Obbenor.Game.Util
{
    public class ApoRandom : ISingleton
    {

        private FastRandom random;

        public ApoRandom()
        {
            random = new FastRandom();
        }

        public void ResetSeed(int seed)
        {
            random = new FastRandom(seed);
        }

        public int Next()
        {
            return random.Next();
        }

        public int Next(int maxValue)
        {
            return random.Next(maxValue);
        }

        public double NextDouble()
        {
            return random.NextDouble();
        }

        public float NextFloat()
        {
            return (float)NextDouble();
        }
    }
}
