namespace Communication.Pixelate
{
    /// <summary>
    /// Maps an 8-bit channel level to a 12-bit one, one 256-entry table per channel. The base
    /// profile is linear: 0 gives 0 and 255 gives 4095.
    /// </summary>
    public class ColorProfile
    {
        private static readonly ushort[] _linear = CreateLinear();

        public virtual ushort[] R
        {
            get { return _linear; }
        }

        public virtual ushort[] G
        {
            get { return _linear; }
        }

        public virtual ushort[] B
        {
            get { return _linear; }
        }

        private static ushort[] CreateLinear()
        {
            var table = new ushort[256];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = (ushort)(i * 4095 / 255);
            }
            return table;
        }
    }
}
