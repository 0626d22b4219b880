/*
 * A robot part that, while jointed, turns its creator's input into physics forces each frame.
 * Thrust input makes an upward force that drains fuel, with the drain scaled down by the fuel
 * level setting. A hover rule over the solid below pushes the part up near the ground and refuels
 * it there. Side input adds torque and a horizontal push. The final force also drives the looping
 * thruster sound and the flame's height. The sound starts in the constructor and stops in
 * OnDestroyed.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using TALBETRA;

using MeanMachines.Objects.Environment;
using MeanMachines.Scenes;
using Math = System.Math;

#endregion

namespace MeanMachines.Objects.Player
{
	public class Thruster : PlayerPart
	{
		private float thrustForce;
		public float ThrustForce
		{ get { return thrustForce; } set { thrustForce = value; } }

		private float thrustForceMax;
		public float ThrustForceMax
        { get { return thrustForceMax; } set { thrustForceMax = value; } }

		public float HorizontalThrustForce
		{ get { return horizontalThrustForce; } set { horizontalThrustForce = value; } }

		public float HorizontalThrustForceMax
		{ get { return horizontalThrustForceMax; } set { horizontalThrustForceMax = value; } }

		#region Behaviour

		private readonly float MOVEMENT_THRESHOLD;
		private readonly float FUEL_RUMBLE_PERCENT;
		private readonly float FLOAT_DISTANCE;

		private SpriteObject<Inputs> thrusterFlame;
		private float thrusterFlameGotoYScale;
		private Cue thrusterSound;
		private float horizontalThrustForce;
		private float horizontalThrustForceMax;

		public Thruster(Battle scene, Vector2 position, Core creator)
			: base(scene, position, creator)
		{
			thrustForce = 1.5f;
			thrustForceMax = 4.5f;
			MOVEMENT_THRESHOLD = 0.15f;
			FUEL_RUMBLE_PERCENT = 0.5f;
			FLOAT_DISTANCE = 30f;
			horizontalThrustForce = 2f;
			horizontalThrustForceMax = 4f;
			Health = 5f;
			Sprite = SpriteLibrary.Get("Player/Thruster" + creator.RobotIndex);

			thrusterFlame = new SpriteObject<Inputs>(Battle, Position + new Vector2(0f, 30f));
			thrusterFlame.Sprite = SpriteLibrary.Get("Player/ThrusterFlame");
			// This keeps the flame animation at the same rate per second: 0.15 per frame at 60
			// fps, 0.3 at 30 fps.
			thrusterFlame.FrameSpeed = 0.15f / Engine.FrameRate * 60f;
            Attach(thrusterFlame);

			thrusterSound = AudioPlayer.PlaySound("Thruster", this);
		}

		protected override void OnDepthChanged()
		{
			// thrusterFlame is null until the constructor sets it, so depth changes before then
			// are skipped.
			if (thrusterFlame != null)
				thrusterFlame.DepthValue = DepthValue + 1;

			base.OnDepthChanged();
		}

		protected override void OnDestroyed()
		{
			thrusterSound.Stop(AudioStopOptions.AsAuthored);
			base.OnDestroyed();
		}

		public override void Update(GameTime gameTime)
		{
			var force = 0f;
			var sideMovement = 0f;

			if (IsJointed)
			{
				if (Creator.Index != OwnerIndex.None)
				{
					// Negative force means upward thrust. Stick-up gives a value from 0 to -1, and
					// the Thrust button forces it to -1.
					force = -Math.Max(0f, Input.GetVector(VectorInputs.ThumbstickLeft, Creator.PlayerIndex).Y);
					if (Input.Get(Inputs.Thrust, InputState.Down, Creator.PlayerIndex))
						force = -1f;
				}

				// Fuel
				if (GameEngine.Settings.FuelLevel != FuelLevels.Infinite && force < -MOVEMENT_THRESHOLD)
				{
					// With Double fuel the drain is halved. If the tank holds less than one
					// frame's drain, thrust is cut to zero.
					var change = Balance.FUEL_DRAIN * -force / (float)GameEngine.Settings.FuelLevel;
					if (Battle.GetPlayerInformation(Creator.PlayerIndex).Fuel >= change)
					{
                        Battle.GetPlayerInformation(Creator.PlayerIndex).Fuel -= change;
						// Below half a tank the rumble grows stronger. For example, Fuel 0.2 gives
						// 1-0.2/0.5=0.6.
						if (Battle.GetPlayerInformation(Creator.PlayerIndex).Fuel < FUEL_RUMBLE_PERCENT)
							Input.AddRumbleEvent(new RumbleEvent(Creator.PlayerIndex,
							                                     1f -
							                                     Battle.GetPlayerInformation(Creator.PlayerIndex).Fuel /
							                                     FUEL_RUMBLE_PERCENT, 1, RumbleType.LowFrequency));
					}
					else
					{
						force = 0f;
					}
				}

				var solid = (Solid)Battle.FirstEncounter(this, Directions.Down, typeof (Solid));
				if (solid != null && BoundingBox.Top < solid.BoundingBox.Top)
				{
					var distance = solid.BoundingBox.Top - BoundingBox.Bottom;
					// This caps the force at (distance-30)/20. At a gap of 10 px that is -1,
					// lifting the part even with no input. At 50 px it is +1, so the player's
					// input wins.
					force = Math.Min(force, (distance - FLOAT_DISTANCE) / 20f);
					// Refuelling happens after the drain, so hovering within 48 px can refill an
					// owned part in the same frame.
					if (distance < 1.6f * FLOAT_DISTANCE && Creator.Index != OwnerIndex.None &&
					    Battle.GetPlayerInformation(Creator.PlayerIndex).Fuel < 1f)
                        Battle.GetPlayerInformation(Creator.PlayerIndex).Fuel += Balance.FUEL_RECOVERY_RATE;
				}

				
				if (Creator.Index != OwnerIndex.None)
				{
					sideMovement = Input.GetVector(VectorInputs.ThumbstickLeft, Creator.PlayerIndex).X;
					if (Input.Get(Inputs.Left, InputState.Down, Creator.PlayerIndex))
						sideMovement = -1f;
					else if (Input.Get(Inputs.Right, InputState.Down, Creator.PlayerIndex))
						sideMovement = 1f;
				}
				// The torque adds the wrapped angle plus a quarter of the side input, minus a
				// tenth of the angular velocity as damping, all scaled by 15. Full right input
				// adds 0.25 to that term.
				var rotation = (HelpFunctions.ToZeroToTwoPiFormat(Angle + MathHelper.PiOver2) - MathHelper.PiOver2) +
				               sideMovement / 4f;
				Body.ApplyTorque((rotation - Body.AngularVelocity / 10f) * 15f);
			}

			
			// Thrust is applied only while the upward speed is below 4.5 (up is negative Y). With
			// the part upright the direction is (0,-1). The push is (1.5+vy*0.75)*-force*15: 22.5
			// at rest, and 0 when already rising at vy=-2.
			if (force < -MOVEMENT_THRESHOLD && Body.LinearVelocity.Y > -ThrustForceMax)
			{
				var angle = HelpFunctions.ToZeroToTwoPiFormat(-Body.Rotation);
				Body.ApplyForce(new Vector2((float)Math.Cos(angle + MathHelper.PiOver2),
				                            -(float)Math.Sin(angle + MathHelper.PiOver2)) *
				                (ThrustForce + Body.LinearVelocity.Y * 0.75f) * -force * 15f);
			}

			
			// The speed cap checks the creator's body velocity, but the force goes on this part.
			// At full right input with vx=0 the push is (2-0)*1*15=30, and it shrinks as speed
			// builds in that direction.
			if ((sideMovement < -MOVEMENT_THRESHOLD && Creator.Body.LinearVelocity.X > -horizontalThrustForceMax) ||
			    (sideMovement > MOVEMENT_THRESHOLD && Creator.Body.LinearVelocity.X < horizontalThrustForceMax))
			{
				Body.ApplyForce(new Vector2(horizontalThrustForce - Body.LinearVelocity.X * 0.75f * Math.Sign(sideMovement), 0) *
				                sideMovement * 15f);
			}


			// The sound variable and the flame height follow -force. This can go above 1 or below
			// 0 when the hover rule changes the force.
			thrusterSound.SetVariable("Force", -force);

			thrusterFlameGotoYScale = -force;
			thrusterFlame.Scale = new Vector2(Scale.X,
			                                  HelpFunctions.MoveTowards(thrusterFlame.Scale.Y, thrusterFlameGotoYScale, UPDATE_SPEED));

			base.Update(gameTime);
		}

		#endregion

	}
}
