// Stand-in for Xbox LIVE's GamerServices (a billing and sign-in service that is not rebuilt here).
// Only the members the game calls. It answers trial and unpaid: nothing can be bought through it,
// and only a test's own call may change IsTrialMode.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsTrialMode { get; set; } = true;

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace (stand-in): no purchase made, the game stays in trial mode.");
        }
    }
}
