// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in), which MonoGame
// lacks. It holds only what the game names and signs nobody in.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
