/*
 * Builds and runs a player's robot. It is a physics core that creates parts (thruster, armour
 * plates, body crystals, head, eye, weapon and an optional shield), joins them to itself, tracks
 * them, and breaks them apart on death. Each frame it reads the right-stick aim, scrolls the level
 * in race mode, and watches for self-destruct input, lava contact and the battle time limit. Lava,
 * zero health and the self-destruct timer all lead to Explode, which scatters the parts, updates
 * the owner's player counters and either ends that player's game or schedules a rocket respawn.
 * Ascend and Explode each guard against running twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using TALBETRA;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;
using Talbetra;
using MeanMachines.Scenes;

namespace MeanMachines.Objects.Player
{
    public class Core : HealthPart
    {
        public enum CoreParts
        {
            Thruster,
            Plates,
            Body,
            Head,
            Eye,
            Weapon
        }

        /// <summary>
        /// These are offsets from the core's position at which each part is created; the eye (-75)
        /// is offset furthest up. Any value outside the enum throws.
        /// </summary>
        public static Vector2 GetPartOffset(CoreParts index)
        {
            switch (index)
            {
                case CoreParts.Thruster: return new Vector2(0, -25);
                case CoreParts.Plates: return new Vector2(0, 18);
                case CoreParts.Body: return new Vector2(0, -15);
                case CoreParts.Head: return new Vector2(0, -55);
                case CoreParts.Eye: return new Vector2(0, -75);
                case CoreParts.Weapon: return new Vector2(0, -35);
            }
            throw new InvalidOperationException("No such part exist.");
        }





        public PlayerIndex PlayerIndex { get { return Index.ToPlayerIndex(); } }

        private Vector2 aim;
        public Vector2 Aim
        {
            get { return aim; }
            private set { aim = value; }
        }

        private Weapon weapon;
        public Weapon Weapon
        {
            get { return weapon; }
            private set { weapon = value; }
        }

        private Glow glow;
        private Sprite shadow;
        private FuelMeter fuelMeter;

        private Robots robot;
        public Robots Robot
		{
			get { return robot; }
			private set { robot = value; }
		}

        /// <summary>
        /// This is the numeric form of Robot. It is appended to sprite names such as
        /// "Player/Plates" to pick per-robot art.
        /// </summary>
        public int RobotIndex
        {
            get { return (int)Robot; }
        }

		/// <summary>
		/// selfdestructing blocks repeated self-destruct presses. selfdestructed is set when the
		/// countdown fires, so Explode credits the death as a self-destruct, and diedFromLava makes
		/// Explode count it as scorched instead.
		/// </summary>
		bool selfdestructing;
		bool selfdestructed;
        bool diedFromLava;

		/// <summary>
		/// Creates each part at its GetPartOffset position, joins it to the core and adds it to
		/// parts, the list that SelfDestruct, Explode, Ascend and AddArmor iterate. An unowned core
		/// (Index None) uses the Blanc robot and never gets a fuel meter.
		/// </summary>
		public Core(Battle scene, Vector2 position, OwnerIndex index) : base(scene, position, index)
        {
			parts = new List<PlayerPart>();

            if (Index != OwnerIndex.None)
            {
				Robot = GameEngine.GetPlayer(PlayerIndex).RobotIndex;
            }
			else
			{
				Robot = Robots.Blanc;
			}

			Sprite = SpriteLibrary.Get("Player/Core");
            
            shadow = SpriteLibrary.Get("Player/Shadow");

            // Each owner gets a depth band of 30. Parts run from DepthValue + 1 (thruster) down to
            // DepthValue - 25, so an owner casting to 2 uses 61 to 35 and one casting to 1 uses 31
            // to 5, with no overlap.
            DepthValue = (int)Index * 30;
            ShadowSizeMultiplier = 2f;
            Health = 1;

            glow = new Glow(Battle, BoundingBox.Center.ToVector2(), this);
            glow.DepthValue = DepthValue - 1;
            Attach(glow);

			// Thrusters
            Thruster thruster = new Thruster(Battle, Position + GetPartOffset(CoreParts.Thruster), this);
            thruster.DepthValue = DepthValue + 1;
            thruster.AttachBodyWeld(this);
            parts.Add(thruster);

			// Armor plates
			for (int i = 0; i < 5; i++)
            {
                PlayerPart plate = new PlayerPart(Battle, Position + GetPartOffset(CoreParts.Plates), this);
                plate.FrameIndex = i;
				plate.Sprite = SpriteLibrary.Get("Player/Plates" + RobotIndex);
                plate.DepthValue = DepthValue - 4 - i;
                plate.Health = 2;
                plate.AttachBodyWeld(this);

                parts.Add(plate);

                // Only the middle plate (i == 2) of an owned core carries the fuel meter, and only
                // when fuel is limited. Otherwise fuelMeter stays null, which Explode checks.
                if (GameEngine.Settings.FuelLevel != FuelLevels.Infinite && i == 2 && Index != OwnerIndex.None)
				{
                    FuelMeter meter = new FuelMeter(Battle, plate.Position, Battle.GetPlayerInformation(PlayerIndex));
                    meter.DepthValue = DepthValue - 22;
                    plate.Attach(meter);
                    fuelMeter = meter;
                }
            }

			// Body crystals
			for (int i = 0; i < 3; i++) {
                PlayerPart crystal = new PlayerPart(Battle, Position + GetPartOffset(CoreParts.Body), this);
				crystal.FrameIndex = i;
				crystal.Sprite = SpriteLibrary.Get("Player/Body" + RobotIndex);
				crystal.DepthValue = DepthValue - 9 - i;
				crystal.Health = 2;
				crystal.AttachBodyWeld (this);
				parts.Add (crystal);
			}

            // Head
			PlayerPart head = new PlayerPart(Battle, Position + GetPartOffset(CoreParts.Head), this);
			head.Sprite = SpriteLibrary.Get ("Player/Head" + RobotIndex);
            head.DepthValue = DepthValue - 23;
			head.Health = 3;
			head.AttachBodyWeld(this);
            parts.Add(head);

            // Eye
            Eye eye = new Eye(Battle, Position + GetPartOffset(CoreParts.Eye), this);
            eye.DepthValue = DepthValue - 24;
            eye.SimpleCollision = true;
            parts.Add(eye);
            // The eye is hinged rather than welded. The joint limits it to the range -π to 0
            // radians, and a motor drives it at speed 0.1.
            RevoluteJoint eyeRevolute = eye.AttachBodyRevolute(this);
            eyeRevolute.LimitEnabled = true;
            eyeRevolute.LowerLimit = -MathHelper.Pi;
            eyeRevolute.UpperLimit = 0;
            eyeRevolute.MotorEnabled = true;
            eyeRevolute.MotorSpeed = 0.1f;

			// Weapon
			this.Weapon = new Weapon(Battle, Position + GetPartOffset(CoreParts.Weapon), this);
			this.Weapon.DepthValue = DepthValue - 25;
			this.Weapon.Angle = -MathHelper.Pi / 4;
			this.Weapon.AttachBodyRevolute(this);
            weapon.SimpleCollision = true;
            parts.Add(weapon);
			
			// Shield
			if (GameEngine.Settings.ShieldOn) 
			{
                Shield shield = new Shield(Battle, Position - new Vector2(0, 25), this);
				shield.DepthValue = DepthValue - 25;
                shield.AttachBodyWeld(this);
                parts.Add(shield);
			}
			
        }

        List<PlayerPart> parts;
		
		/// <summary>
		/// These are race-mode thresholds in pixels, measured between the core's top and the view's
		/// top. A core closer than START_SINK_DISTANCE sinks the level, and one further than
		/// START_RAISE_DISTANCE raises it.
		/// </summary>
		readonly float START_SINK_DISTANCE = 300;
        readonly float START_RAISE_DISTANCE = 700;

		/// <summary>
		/// Holds the pieces added by AddArmor, kept separately so that a later AddArmor can remove
		/// them first.
		/// </summary>
		List<PlayerPart> armors = new List<PlayerPart>();
		
        public override void UpdateBegin(GameTime gameTime)
        {
            if (Index != OwnerIndex.None)
            {
                // The stick's Y component is negated before Aim is stored; an unowned core keeps
                // its last Aim.
                Aim = Input.GetVector(VectorInputs.ThumbstickRight, PlayerIndex);
                Aim = new Vector2(Aim.X, -Aim.Y);
            }
            base.UpdateBegin(gameTime);
            
        }

        public override void Update(GameTime gameTime)
        {
            
			if (GameEngine.Settings.GameType == GameTypes.Race)
			{
				// playerDistance is how far the core's top is below the view's top. In
				// singleplayer the sink threshold also grows by 100 plus however far the view's
				// bottom reaches below the lava position.
				float playerDistance = BoundingBox.Top - Scene.View.Area.Top;
                float offset = 100 + Math.Max(0, Scene.View.Area.Bottom - Battle.Lava.Position.Y);
				float startMoving = START_SINK_DISTANCE;
				if (GameEngine.IsSingleplayer)
					startMoving += offset;
                // Sinking runs only while there is no goal or the view's top is still below a
                // point 150 pixels above the goal's top. Speed is the shortfall capped at 4 and
                // truncated: with a threshold of 300, playerDistance 298 gives 2 and
                // playerDistance 100 gives 4. Any travel returned is added to this player's
                // TravelDistance.
                if (playerDistance < startMoving && (Battle.Goal == null || Scene.View.Area.Top > Battle.Goal.BoundingBox.Top - 150))
                {
                    int speed = (int)Math.Min(4.0, startMoving - playerDistance);
                    int travel = Battle.SinkLevel(speed, true);
                    if (travel > 0)
                    {
                        Battle.GetPlayerInformation(PlayerIndex).TravelDistance += travel;
                    }
                }
                else if (playerDistance > START_RAISE_DISTANCE && GameEngine.PlayersCount == 1)
                {
                    int distance = (int)(playerDistance - START_RAISE_DISTANCE);
                    Battle.RaiseLevel(distance);
                }
			}
			

			// Detect selfdestructuion input
			if (Index != OwnerIndex.None && Input.Get(Inputs.SelfDestruct, InputState.Pressed, PlayerIndex))
			{
				SelfDestruct();
			}

            // Detect lava burn
            if (BoundingBox.Bottom > Battle.Lava.GroundHeight - 30)
            {
                diedFromLava = true;
                Explode();
            }

            // Check if is ascend
            if (!IsAscended && GameEngine.Settings.GameType == GameTypes.Battle)
            {
				if (Scene.FrameNumber / (60f * Engine.FrameRate) >= GameEngine.Settings.TimeOrStock)
				{
                    if (Scene.GetEntities<HUD>().Count(x => x.Alpha == 1) == 1)
                    {
                        Ascend();
                        Battle.GameOver();
                    }
				}
            }

            base.Update(gameTime);

        }

		/// <summary>
		/// Starts a countdown instead of exploding at once. The first call recolours the jointed
		/// non-shield parts, plays the robot's self-destruct sound and starts a Timer with 60;
		/// later calls do nothing. When the timer fires, selfdestructed is set before Explode so
		/// the death is credited as a self-destruct.
		/// </summary>
		public void SelfDestruct()
		{
			if (!selfdestructing)
			{
				foreach (PlayerPart part in parts.Where(x => x.IsJointed && !(x is Shield)))
                {
                    part.FadeToPlayerColor();
                }
				selfdestructing = true;
				Timer timer = new Timer(this);
                timer.Alarm += delegate(Timer s)
                {
                    selfdestructed = true;
                    Explode();
                };
				timer.Start(60);

                AudioPlayer.PlaySound("Selfdestruct" + (int)GameEngine.GetPlayer(PlayerIndex).RobotIndex);
			}
		}
		
        public void Explode()
        {
            // The guard skips a core that is already destroyed or has ascended.
            if (!IsDestroyed && !ascended)
            {
                CanRecieveDamage = false;
                if (fuelMeter != null)
                {
                    fuelMeter.UpdateFuelLevel = false;
                }

                // Each still-jointed part becomes loose debris. Its attacker is cleared, and it
                // gets an impulse of 30 in a random direction, converted to simulation units, plus
                // a random torque between -1 and 1.
                foreach (PlayerPart part in parts.Where(x => x.IsJointed))
                {
                    part.LastAttacker = OwnerIndex.None;
                    part.MakeThrash();
                    float angle = (float)Engine.Random.NextDouble() * MathHelper.TwoPi;
                    part.Body.ApplyLinearImpulse(HelpFunctions.SpeedVector(30, angle).ToSimUnits());
                    part.Body.ApplyTorque(1 - (float)Engine.Random.NextDouble() * 2);
					part.CanRecieveDamage = false;
					part.Blending = Color.White;
                }
                if (Index != OwnerIndex.None)
                {
                    Input.AddRumbleEvent(new RumbleEvent(PlayerIndex, 1, 40, RumbleType.LowFrequency));
                }
                
				// Death bookkeeping for the owner: score drops only when more than one player is
				// playing, fuel and bullets refill for the next life, and one stock is used.
				if (Index != OwnerIndex.None)
                {
                    if (GameEngine.PlayersCount != 1)
                        Battle.GetPlayerInformation(PlayerIndex).Score -= Balance.DEATH_SCORE_LOSS;
                    Battle.GetPlayerInformation(PlayerIndex).Fuel = 1f;
                    Battle.GetPlayerInformation(PlayerIndex).WeaponCharges[0] = Balance.BULLETS_MAX;
                    Battle.GetPlayerInformation(PlayerIndex).Stock -= 1;
                }

                if (GameEngine.Settings.GameType == GameTypes.Battle &&
                    GameEngine.Settings.EndCondition == EndConditions.Time && Scene.FrameNumber / (60f * Engine.FrameRate) >= GameEngine.Settings.TimeOrStock  ||
                    GameEngine.Settings.EndCondition == EndConditions.Stock && Battle.GetPlayerInformation(PlayerIndex).Stock <= 0)
                {
                    HUD hud = (HUD)Scene.GetEntities<HUD>().First(x => ((HUD)x).Info.Index == PlayerIndex);
                    hud.FadeTo(0, 1/60f);
                    Battle.Ascend(this);
                }
                else
                {
                    // In this case a Timer owned by the battle, not by this core, fires after
                    // RespawnTime times GameEngine.FrameRate and launches a rocket for this owner.
                    Timer timer = new Timer(Battle);
                    timer.Index = 1337;
                    timer.Alarm += delegate(Timer s)
                    {
                        Sprite rocket = SpriteLibrary.Get("Player/Rocket" + (int)Index);
                        // The rocket is placed at a random X within 500 pixels either side of the
                        // battle's centre and 200 pixels below the view's bottom, both adjusted by
                        // the sprite origin. It then moves down 5 pixels at a time until it
                        // overlaps no other Rocket.
                        Rectangle rocketBox = new Rectangle(
                            (int)(Battle.Width / 2 - 500 + Engine.Random.Next(1000) - rocket.GetOrigin(SpriteEffects.None).X),
                            Scene.View.Area.Bottom + 200 - (int)rocket.GetOrigin(SpriteEffects.None).Y,
                            rocket.FrameWidth, rocket.FrameHeight);
                        while (Scene.CollisionRectangle(rocketBox, typeof(Rocket)) != null)
                        {
                            rocketBox.Y += 5;
                        }
                        new Rocket(Battle, new Vector2(rocketBox.X, rocketBox.Y) + rocket.GetOrigin(SpriteEffects.None), Index);
                    };
                    timer.Start(GameEngine.Settings.RespawnTime * GameEngine.FrameRate);
                }

                // Decides who gets credit for the explosion. Lava deaths stay with None, and
                // self-destructs go to this owner. Other deaths go to LastAttacker when that is a
                // different owner, who also gains a kill against this owner's index and score.
                // Destroyed is counted for every death that is neither lava nor self-destruct.
                OwnerIndex lastAttacker = OwnerIndex.None;
                if (Index != OwnerIndex.None)
                {
                    if (diedFromLava)
                    {
                        Battle.GetPlayerInformation(Index.ToPlayerIndex()).Scorched += 1;
                    }
					else if (selfdestructed)
					{
						Battle.GetPlayerInformation(Index.ToPlayerIndex()).Selfdestructs += 1;
                        lastAttacker = Index;
                    }
					else
					{
						if (LastAttacker != OwnerIndex.None && LastAttacker != Index)
						{
                            Battle.GetPlayerInformation(LastAttacker.ToPlayerIndex()).Kills[(int)Index]++;
							Battle.GetPlayerInformation(LastAttacker.ToPlayerIndex()).Score += Balance.KILL_CORE_SCORE_GAIN;
                            lastAttacker = LastAttacker;
                            AudioPlayer.PlaySound("Haha" + (int)GameEngine.GetPlayer(LastAttacker.ToPlayerIndex()).RobotIndex, this);
                        }
						Battle.GetPlayerInformation(Index.ToPlayerIndex()).Destroyed += 1;
					}
                }
                
				// Sound and explosion
                float size = 1.75f;
                Explosion explosion = new Explosion(Battle, BoundingBox.Center.ToVector2(),
                    lastAttacker, size);
                
                AudioPlayer.PlaySound("Explosion", explosion);

                Destroy();
            }
        }

		/// <summary>
		/// Zero health on the core itself goes through the same Explode path.
		/// </summary>
		protected override void OnZeroHealth()
		{
			Explode();
		}

		/// <summary>
		/// Refits the core. Health becomes 6, and armour from an earlier call is removed and
		/// destroyed so pieces never stack. Every remaining part is healed to HealthMax, then four
		/// new armour pieces are welded on.
		/// </summary>
		public void AddArmor()
		{
			Health = 6;

			foreach (PlayerPart part in armors)
			{
				parts.Remove(part);
				part.Destroy();
			}
			armors.Clear();
			foreach (PlayerPart part in parts)
			{
				part.Health = part.HealthMax;
			}

            for (int i = 0; i < 4; i++)
            {
                // The pieces sit along the direction Angle - π/2 at 25, 9, -7 and -23 pixels from
                // Position, at depths DepthValue - 15 to DepthValue - 18.
                PlayerPart armor = new PlayerPart(Battle, HelpFunctions.GetPosition(Position, Angle - MathHelper.PiOver2, 25 - i * 16), this);
                armor.Sprite = SpriteLibrary.Get("Player/Armor" + (int)GameEngine.GetPlayer(Index.ToPlayerIndex()).RobotIndex);
				armor.Angle = Angle;
                armor.DepthValue = DepthValue - 15 - i;
                armor.Health = 3;
                // Armour ignores collision categories 1 to 4.
                armor.Body.CollidesWith = Category.All & ~Category.Cat1 & ~Category.Cat2 & ~Category.Cat3 & ~Category.Cat4;
                armor.AttachBodyWeld(this);
                armors.Add(armor);
				parts.Add(armor);
            }
		}

        public bool IsAscended
        {
            get { return ascended; }
            private set { ascended = value; }
        }

        bool ascended;

        /// <summary>
        /// Fades every jointed part and the core, plays the ascend sound and tells this player's
        /// HUD to ascend. Setting ascended then blocks a second Ascend and any later Explode. The
        /// HUD lookup uses First, so a HUD for this PlayerIndex must exist.
        /// </summary>
        public void Ascend()
        {
			if (!ascended)
			{
                foreach (PlayerPart part in parts.Where(x => x.IsJointed))
                {
                    part.FadeToPlayerColor();
                    part.Fade();
                }

                Fade();




                AudioPlayer.PlaySound("Ascend", this);


                HUD hud = (HUD)Scene.GetEntities<HUD>().First(x => ((HUD)x).Info.Index == PlayerIndex);
                hud.Ascend();
                ascended = true;
			}
        }

		/// <summary>
		/// Each new body takes its owner's collision category and collides with everything except
		/// that category. Its mass is multiplied by 15 and its inertia is set to 0.1.
		/// </summary>
		protected override void OnNewBody()
		{
            Body.CollisionCategories = MeanObject.GetCollisionCategory(Index);
            Body.CollidesWith = Category.All & ~MeanObject.GetCollisionCategory(Index);
            
			Body.Inertia = 0.1f;
			Body.Mass *= 15;
			base.OnNewBody();
		}

    }
}
