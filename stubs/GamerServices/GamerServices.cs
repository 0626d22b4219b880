// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the sign-in service, not in MonoGame 3.8):
// the component does nothing and nobody is signed in.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public class Gamer
    {
        static readonly List<SignedInGamer> signedInGamers = new List<SignedInGamer>();
        public static IEnumerable<SignedInGamer> SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
    }
}
