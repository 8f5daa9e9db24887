// Stand-in for R2API's SoundAPI: keeps the sound banks added (there is no audio engine here).
using System.Collections.Generic;

namespace R2API
{
    public static class SoundAPI
    {
        public static class SoundBanks
        {
            public static readonly List<byte[]> banks = new List<byte[]>();

            public static void Add(byte[] bank) => banks.Add(bank);
        }
    }
}
