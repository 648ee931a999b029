// Stand-in for SharpNeatLib.Maths.FastRandom, the seeded generator of combat and replays: an
// xorshift128 generator whose state is filled from the seed by splitmix64, so the same seed gives
// the same sequence.
using System;

namespace SharpNeatLib.Maths {
    public class FastRandom {
        uint x, y, z, w;

        public FastRandom() : this(Environment.TickCount) {
        }

        public FastRandom(int seed) {
            ulong s = (ulong)(uint)seed;
            ulong a = SplitMix(ref s), b = SplitMix(ref s);
            x = (uint)a;
            y = (uint)(a >> 32);
            z = (uint)b;
            w = (uint)(b >> 32);
            if((x | y | z | w) == 0)
                w = 1;
        }

        static ulong SplitMix(ref ulong s) {
            ulong r = s += 0x9E3779B97F4A7C15UL;
            r = (r ^ (r >> 30)) * 0xBF58476D1CE4E5B9UL;
            r = (r ^ (r >> 27)) * 0x94D049BB133111EBUL;
            return r ^ (r >> 31);
        }

        uint NextUInt() {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }

        // 0 to int.MaxValue - 1, as System.Random.Next.
        public int Next() {
            while(true) {
                int r = (int)(NextUInt() >> 1);
                if(r != int.MaxValue)
                    return r;
            }
        }

        // 0 to maxValue - 1.
        public int Next(int maxValue) {
            if(maxValue < 0)
                throw new ArgumentOutOfRangeException(nameof(maxValue));
            return (int)(NextDouble() * maxValue);
        }

        // 0 (inclusive) to 1 (exclusive), from the top 53 bits of two draws.
        public double NextDouble() {
            ulong bits = ((ulong)NextUInt() << 21) | (NextUInt() >> 11);
            return bits * (1.0 / (1UL << 53));
        }
    }
}
