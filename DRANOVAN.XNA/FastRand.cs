namespace DRANOVAN.XNA
{
    /// <summary>
    /// A small linear congruential generator: the same seed gives the same sequence on every machine.
    /// </summary>
    public class FastRand
    {
        private uint _state;

        public int Seed
        {
            set { _state = unchecked((uint)value); }
        }

        /// <summary>
        /// The next value, evenly spread over [min, max].
        /// </summary>
        public float GetNextValue(float min, float max)
        {
            // The multiply and add wrap modulo 2^32; unchecked keeps a checked build from
            // throwing.
            _state = unchecked(_state * 214013u + 2531011u);
            // Bits 16 to 30 give 0 to 32767, so unit spans 0 to 1 inclusive.
            float unit = ((_state >> 16) & 0x7FFF) / 32767f;
            return min + (max - min) * unit;
        }
    }
}
