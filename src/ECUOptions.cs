namespace MS41_ECU_Portal
{
    public class ECUOptions
    {
        // Label of the option's current state, shown by MainWindow
        public string State = null;

        // Where the option's bits are kept in the bin file
        private readonly int Address;
        private readonly int[] Bits;

        // Bit values in the listed order of Bits, one pattern for each state
        private readonly int[] ActiveBits = { 1 };
        private readonly int[] InactiveBits = { 0 };
        private readonly string ActiveLabel = "Enabled";
        private readonly string InactiveLabel = "Disabled";

        public ECUOptions(ref byte[] fileBytes, string name, int address, params int[] bits)
        {
            Address = address;
            Bits = bits;

            switch (name)
            {
                case "CRC24KB": // a set bit switches the 24 KB checksum off
                case "EWS":     // a set bit deletes EWS
                    ActiveBits = new int[] { 0 };
                    InactiveBits = new int[] { 1 };
                    break;
                case "Evap":
                    ActiveBits = new int[] { 1, 0, 0 };
                    InactiveBits = new int[] { 0, 0, 0 };
                    break;
                case "O2Chan":  // MS41.1 and MS41.2
                    ActiveBits = new int[] { 0, 1 };
                    InactiveBits = new int[] { 1, 0 };
                    ActiveLabel = "2 Channel";
                    InactiveLabel = "1 Channel";
                    break;
                case "O2Chan4142":
                case "O2Chan59": // bit 2 is MS41.0's O2 bit
                    ActiveBits = new int[] { 1, 0, 1 };
                    InactiveBits = new int[] { 0, 1, 0 };
                    ActiveLabel = "2 Channel";
                    InactiveLabel = "1 Channel";
                    break;
            }

            State = IsActive(fileBytes) ? ActiveLabel : InactiveLabel;
        }

        public string Toggle(ref byte[] fileBytes)
        {
            // Write every listed bit to the other state's pattern, leaving all other bits alone
            bool active = IsActive(fileBytes);
            int[] pattern = active ? InactiveBits : ActiveBits;
            for (int i = 0; i < Bits.Length; i++)
            {
                if (pattern[i] == 1)
                    fileBytes[Address] |= (byte)(1 << Bits[i]);
                else
                    fileBytes[Address] &= (byte)~(1 << Bits[i]);
            }

            State = active ? InactiveLabel : ActiveLabel;
            return State;
        }

        // The first listed bit tells which state the option is in
        private bool IsActive(byte[] fileBytes)
        {
            return ((fileBytes[Address] >> Bits[0]) & 1) == ActiveBits[0];
        }
    }
}
