// Stand-in for the PseudoRandom library's MersenneTwister: the 32-bit MT19937 generator.
namespace PseudoRandom
{
    public class MersenneTwister
    {
        const int N = 624;
        const int M = 397;
        const uint MATRIX_A = 0x9908b0dfU;
        const uint UPPER_MASK = 0x80000000U;
        const uint LOWER_MASK = 0x7fffffffU;

        private uint[] m_state = new uint[N];
        private int m_index;

        /// <summary>
        /// An unseeded generator starts from the reference default seed 5489.
        /// </summary>
        public MersenneTwister()
        {
            init_genrand(5489UL);
        }

        /// <summary>
        /// Only the low 32 bits of the seed are used.
        /// </summary>
        public void init_genrand(ulong seed)
        {
            m_state[0] = (uint)seed;
            for (int i = 1; i < N; i++)
            {
                uint prev = m_state[i - 1];
                m_state[i] = unchecked(1812433253U * (prev ^ (prev >> 30)) + (uint)i);
            }
            m_index = N;
        }

        public uint genrand_uint32()
        {
            if (m_index >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (m_state[k] & UPPER_MASK) | (m_state[(k + 1) % N] & LOWER_MASK);
                    m_state[k] = m_state[(k + M) % N] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
                }
                m_index = 0;
            }

            uint r = m_state[m_index++];
            r ^= r >> 11;
            r ^= (r << 7) & 0x9d2c5680U;
            r ^= (r << 15) & 0xefc60000U;
            r ^= r >> 18;
            return r;
        }
    }
}
