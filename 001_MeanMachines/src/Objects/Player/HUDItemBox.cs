using System;
using System.Linq;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Player
{
    /// <summary>
    /// One box per weapon type, showing that weapon's charges.
    /// </summary>
    public class HUDItemBox : Tile<Inputs>
    {

        /// <summary>
        /// Handles the value of the Info-property.
        /// </summary>
        private PlayerInformation info;

        /// <summary>
        /// Handles the value of the Index-property.
        /// </summary>
        private WeaponTypes index;

        /// <summary>
        /// The player information of the player that owns the boxes.
        /// </summary>
        public PlayerInformation Info
        {
            get { return info; }
            private set { info = value; }
        }

        /// <summary>
        /// Displays how much ammo the player has.
        /// </summary>
        private TextArea<Inputs> ammo;
        
        /// <summary>
        /// Creates a new HUD item box.
        /// </summary>
        /// <param name="scene">The scene to use.</param>
        /// <param name="position">The position of the tile.</param>
        /// <param name="info">The player information of the player whose HUD this is.</param>
        /// <param name="index">Which weapon this box represents.</param>
        public HUDItemBox(Scene<Inputs> scene, Vector2 position, PlayerInformation info, WeaponTypes index) : base(scene, position)
        {
            Info = info;
            this.index = index;

            var robotIndex = (int)((GameEngine)Engine).GetPlayer(Info.Index).RobotIndex;

            Sprite = SpriteLibrary.Get("Interface/HUDItems" + robotIndex);
            // Frame 3 is the plain box and frame 4 the highlighted one. The icon reuses this
            // sprite with the weapon index as its frame, so weapon values must match the icon
            // frames.
            FrameIndex = 3;
            
            ammo = new TextArea<Inputs>(Scene, Position + new Vector2(8, 40));
            ammo.HorizontalAlignment = HorizontalAlignments.Middle;
            ammo.VerticalAlignment = VerticalAlignments.Middle;
            ammo.Size = new Vector2(25, 25);
            ammo.Font = "HUDAmmo";
            ammo.Text = "0";
            ammo.DepthValue = DepthValue - 1;
            ammo.Blending = Color.Black;
            // Unlike the name and score, ammo text is not clipped to its size.
            ammo.OverflowAction = OverflowActions.Nothing;
            Attach(ammo);

            var icon = new Tile<Inputs>(Scene, Position);
            icon.DepthValue = DepthValue - 1;
            icon.Sprite = Sprite;
            icon.FrameIndex = (int)index;
            Attach(icon);

        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            var magazine = Info.WeaponCharges[(int)index];
            // The Normal weapon stays visible with zero charges; other boxes hide when empty.
            if (magazine > 0 || index == WeaponTypes.Normal)
            {
                var str = magazine.ToString();
                // The text is reassigned only on change.
                if (ammo.Text != str)
                {
                    ammo.Text = str;
                }

                Visible = true;
                // The selected secondary weapon shows the highlighted frame.
                if (Info.SecondaryWeapon == index)
                    FrameIndex = 4;
                else
                    FrameIndex = 3;
            }
            else
            {
                Visible = false;
            }
            base.Update(gameTime);
        }
    }
}
