using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects {
    /// <summary>
    /// A mine which explodes on contact.
    /// </summary>
    public class Mine : MeanObject {
        #region Variables
        private OwnerIndex index;
        /// <summary>
        /// Index of the creator.
        /// </summary>
        public OwnerIndex Index {
            get { return index; }
            private set { index = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scene">Battlescene</param>
        /// <param name="position">Position</param>
        /// <param name="creator">Index of the creator</param>
        public Mine(MeanMachines.Scenes.Battle scene, Vector2 position, OwnerIndex creator)
            : base(scene, position) {
            Index = creator;

            // An unowned mine uses the sprite numbered by OwnerIndex.None. An owned mine uses its
            // owner's robot, so GetPlayer must return a player for that index.
            if (Index == OwnerIndex.None)
                Sprite = SpriteLibrary.Get("Bullets/Mine" + (int)Index);
            else
                Sprite = SpriteLibrary.Get("Bullets/Mine" + (int)GameEngine.GetPlayer(Index.ToPlayerIndex()).RobotIndex);
        }
        #endregion

        #region methods
        /// <summary>
        /// Sets up the collision and physics of the mine's body.
        /// </summary>
        protected override void OnNewBody() {
            base.OnNewBody();
            Body.CollisionCategories = WEAPONS;
            // The creator's own category, debris, weapons and bullets cannot set the mine off.
            Body.CollidesWith = (Category.All & ~GetCollisionCategory(Index) & ~THRASH & ~WEAPONS & ~BULLETS);
            Body.IgnoreGravity = true;
            Body.Mass *= 5f;
            Body.LinearDamping = 0.5f;
            Body.AngularDamping = 0.5f;

            Body.OnCollision += OnCollision;
        }

        private bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact) {
            // Several contacts can arrive before removal; the guard keeps the mine to one
            // explosion.
            if (!IsDestroyed)
                Explode();

            // Returning false makes Farseer drop the contact, so nothing bounces off the mine.
            return false;
        }

        /// <summary>
        /// Makes the explosion.
        /// </summary>
        public void Explode() {
            AudioPlayer.PlaySound("MineExplosion", this);
            // The blast is attributed to the mine's creator.
            new Explosion(Battle, BoundingBox.Center.ToVector2(), Index, 1f);
            Destroy();
        }
        #endregion
    }
}
