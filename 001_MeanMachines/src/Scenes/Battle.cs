/*
 * Runs one match scene: it builds the arena, puts a rocket and a HUD in for each connected player,
 * and then either lays out a fixed map or, in race mode, keeps generating a climbing course as the
 * view moves. The constructor fixes all arena geometry, in this order: lava, static wall and
 * ceiling bodies, players, map, and item timers. In race mode, Update calls GenerateWorld every
 * frame, which adds at most one template part per call through AddRandomWorldPart; that method
 * picks a template, may mirror it, and creates each listed object by reflection in AddWorldPart at
 * a position mapped by ToRealPosition. The fields workingHeight, mirror, partChooser and
 * partsCreated carry that generation state from call to call. Update also handles pausing, the
 * countdown text, objects sinking into lava and sheep respawns. SinkLevel and RaiseLevel move the
 * view, and Ascend counts finished cores until it calls GameOver, which acts only once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using MeanMachines.Objects;
using MeanMachines.Objects.Environment;
using MeanMachines.Objects.Player;
using MeanMachines.Objects.PowerUps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using Object = System.Object;

namespace MeanMachines.Scenes
{
	/// <summary>
	/// Smaller Y is higher in this scene: the ceiling body sits at negative Y, the lava near
	/// Height, and the course is generated by lowering workingHeight.
	/// </summary>
	public class Battle : PhysicScene<Inputs>
	{
		/// <summary>
		/// Used as the height step for empty race maps, as the gap between starting rockets, as how
		/// far below the scene rockets start, and as half the width of the central floor on some
		/// maps.
		/// </summary>
		private const int LEVEL_SUB_PART_HEIGHT = 200;

		/// <summary>
		/// Set once per generated part in AddRandomWorldPart. AddWorldPart and the angle correction
		/// read it, and so does CreateRandomPowerUp, which therefore uses whatever value the last
		/// generated part left.
		/// </summary>
		private bool mirror;
		/// <summary>
		/// Chooses templates and mirroring only. Item rolls use Engine.Random, so a fixed seed
		/// repeats the layout but not which items appear.
		/// </summary>
		private Random partChooser;

		/// <summary>
		/// Entry i holds every template whose (int)PartType is at most i, so each list includes all
		/// the lower lists' parts; the constructor fills it.
		/// </summary>
		private List<WorldPart>[] worldParts = new List<WorldPart>[3];

		/// <summary>
		/// The first four generated parts are drawn from list 0 whatever the map type.
		/// </summary>
		private int partsCreated;

		private GameEngine gameEngine;

		/// <summary>
		/// LeftWallX and RightWallX are Width/2 ∓ 600, giving a 1200 wide play area; template X
		/// coordinates 0 to 1200 span it.
		/// </summary>
		private int leftWallX;
		private int rightWallX;

		private PlayerInformation[] playerInfo;

		private Goal goal;
		private Lava lava;
		private TextArea<Inputs> timeLeft;

		/// <summary>
		/// The Y where the base of the next generated part goes. It starts 200 above the floor and
		/// is lowered by each part's height.
		/// </summary>
		private int workingHeight;

		/// <summary>
		/// itemTimer drops a single sheep on a fixed loop; itemsTimer drops a burst and re-arms
		/// itself with a random delay.
		/// </summary>
		private Timer itemTimer;
		private Timer itemsTimer;

		private PauseScreen pauseScreen;

		#region Creation

		/// <summary>
		/// Replaces the time-seeded generator, so the same seed gives the same sequence of
		/// templates and mirror flags.
		/// </summary>
		private void SetCreationSeed(int seed)
		{
			this.partChooser = new Random(seed);
		}

		/// <summary>
		/// Instantiates one random template at workingHeight and returns that template's height,
		/// which GenerateWorld subtracts from workingHeight.
		/// </summary>
		private int AddRandomWorldPart()
		{
			// Half of all parts are mirrored left to right.
			this.mirror = this.partChooser.Next(2) == 0;

			WorldPart worldPart = null;

			if (this.partsCreated < 4)
			{
				var worldPartsList = this.worldParts[0];

				worldPart = worldPartsList[this.partChooser.Next(worldPartsList.Count)];
			}
			else
			{
				// After the opening parts, the list is chosen by casting the configured map type
				// to an index into worldParts.
				var worldPartsList = this.worldParts[(int) this.GameEngine.Settings.MapType];

				int index = this.partChooser.Next(worldPartsList.Count);

				worldPart = worldPartsList[index];

				// With one player, entry 18 of the chosen list is replaced by the entry after it.
				if (index == 18 && this.GameEngine.PlayersCount == 1)
				{
					worldPart = worldPartsList[index + 1];
				}
			}

			foreach (var action in worldPart.Actions)
			{
				// The result of this call is discarded.
				this.GameEngine.Random.Next(0);
				GameObject<Inputs> obj = null;

				if (action is TypeAction)
				{
					var typeAction = (TypeAction) action;

					obj = AddWorldPart(typeAction.Type, typeAction.Position);
				}
				else if (action is ItemAction &&
						this.GameEngine.Settings.ItemRate != ItemRates.None &&
						Engine.Random.Next((int)this.GameEngine.Settings.ItemRate) == 0)
				{
					var itemAction = (ItemAction) action;

					obj = SpawnRandomPowerUp(itemAction.Position, itemAction.AllowSheep);
				}

				if (obj != null)
				{
					// Affect runs first so that a TypeAngleAction's angle is already on the object
					// before mirroring reflects it; the other order would let Affect overwrite the
					// mirrored angle.
					action.Affect(obj);

					if (action is TypeAngleAction)
					{
						if (this.mirror)
						{
							// Reflects the angle across the vertical axis: 0 becomes π, π becomes
							// 0, π/2 stays π/2, and -π/2 becomes 3π/2 after normalising to [0,
							// 2π).
							obj.Angle = HelpFunctions.ToZeroToTwoPiFormat(MathHelper.Pi - obj.Angle);
						}

						// Angled objects are moved 10 units: left when the angle is exactly 0,
						// right when it is exactly π, and down otherwise. For example, an
						// unmirrored -π/2 turret moves 10 down.
						if (obj.Angle == 0)
						{
							obj.Position -= new Vector2(10, 0);
						}
						else if (obj.Angle == MathHelper.Pi)
						{
							obj.Position += new Vector2(10, 0);
						}
						else
						{
							obj.Position += new Vector2(0, 10);
						}
					}
				}
			}

			this.partsCreated++;

			return worldPart.Height;
		}

		/// <summary>
		/// Turns template coordinates into scene coordinates: X is counted from the left wall and Y
		/// from workingHeight. With Width 1920, X 0 maps to 360 and X 1100 maps to 1460, and Y -200
		/// lands 200 above the part base.
		/// </summary>
		private Vector2 ToRealPosition(Vector2 position)
		{
			return new Vector2(this.Width / 2 - 600 + position.X, this.workingHeight + position.Y);
		}

		/// <summary>
		/// Every type passed in must have a public constructor taking (this scene's type, Vector2).
		/// Without one, GetConstructor returns null and the Invoke call throws.
		/// </summary>
		private GameObject<Inputs> AddWorldPart(Type type, Vector2 position)
		{
			if (this.mirror)
			{
				// Mirrors X about the 1200 wide template area.
				position = new Vector2(1200 - position.X, position.Y);

				if (type.Equals(typeof(HorizontalGround)))
				{
					// Horizontal ground is tiled in 100 wide steps from its X, so mirroring X
					// alone would move a piece at 0 to 1200, outside the area. The extra 100 maps
					// 0 to 1100 and 1100 to 0. Vertical ground is mirrored without this shift.
					position -= new Vector2(100, 0);
				}
			}

			// This uses the runtime scene type as the first constructor parameter type.
			ConstructorInfo objConstructor = type.GetConstructor(new[] {this.GetType(), typeof(Vector2)});

			return (GameObject<Inputs>)objConstructor.Invoke(new Object[] {this, ToRealPosition(position)});
		}

		private void SpawnRandomPowerUp(Vector2 position)
		{
			SpawnRandomPowerUp(position, false);
		}

		/// <summary>
		/// Returns null when the chance roll fails; otherwise it creates one power-up at a template
		/// position through AddWorldPart, so mirroring and ToRealPosition both apply.
		/// </summary>
		private GameObject<Inputs> SpawnRandomPowerUp(Vector2 position, bool allowSheep)
		{
			// Any rate not listed, including None, leaves the chance at 0, and NextDouble is never
			// below 0, so nothing spawns.
			double chance = 0;
			switch (this.GameEngine.Settings.ItemRate)
			{
				case ItemRates.Low:
					chance = 0.35;
					break;
				case ItemRates.Normal:
					chance = 0.75;
					break;
				case ItemRates.High:
					chance = 1;
					break;
			}

			GameObject<Inputs> retObj = null;

			if (Engine.Random.NextDouble() < chance)
			{
				// With infinite fuel the roll is shifted up by one and narrowed by one, so
				// FuelCell (0) never comes out. For example, infinite fuel with sheep allowed
				// gives 1 + Next(4), an equal pick of Armor, MissileAmmo, MineAmmo or Sheep;
				// finite fuel without sheep gives Next(4), an equal pick of FuelCell to MineAmmo.
				// The default case is reached only when allowSheep is true.
				int n = (this.GameEngine.Settings.FuelLevel == FuelLevels.Infinite ? 1 : 0) + Engine.Random.Next((this.GameEngine.Settings.FuelLevel == FuelLevels.Infinite ? 0 : 1) + 3 + (allowSheep ? 1 : 0));

				switch (n)
				{
					case 0:
						retObj = AddWorldPart(typeof(FuelCell), position);
						break;
					case 1:
						retObj = AddWorldPart(typeof(Armor), position);
						break;
					case 2:
						retObj = AddWorldPart(typeof(MissileAmmo), position);
						break;
					case 3:
						retObj = AddWorldPart(typeof(MineAmmo), position);
						break;
					default:
						retObj = AddWorldPart(typeof(Sheep), position);
						break;
				}

				if (retObj == null)
				{
					throw new InvalidOperationException("Something went wrong when creating PowerUp.");
				}
			}

			return retObj;
		}

		/// <summary>
		/// Builds the power-up at template position zero and then overwrites Position, so the
		/// caller's position is used as a scene position as given. The result is null when the
		/// chance roll fails.
		/// </summary>
		public GameObject<Inputs> CreateRandomPowerUp(Vector2 position, bool allowSheep)
		{
			GameObject<Inputs> retObj = SpawnRandomPowerUp(Vector2.Zero, allowSheep);

			if (retObj != null)
			{
				retObj.Position = position;
			}

			return retObj;
		}

		/// <summary>
		/// Each entry has the height climbed after the part, the lowest map type that may use it,
		/// and actions in template coordinates: X 0 to 1200 across the arena and Y 0 at the part
		/// base, with negative values above it. AddRandomWorldPart picks by list index and
		/// special-cases index 18, so inserting or reordering entries changes both that case and
		/// which layout a given seed produces.
		/// </summary>
		private static readonly WorldPart[] WORLD_PARTS = new[]
		{
			new WorldPart(400, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, 0))
				}),
			new WorldPart(200, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(500, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(700, 0))
				}),
			new WorldPart(200, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, 0))
				}),
			new WorldPart(200, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),
					new ItemAction(new Vector2(600, 0), true),
					new TypeAction(typeof (HorizontalGround), new Vector2(700, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1000, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, 0))
				}),
			new WorldPart(200, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new ItemAction(new Vector2(50, -50), true),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, 0)),
					new ItemAction(new Vector2(1150, -50), true)
				}),
			new WorldPart(400, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(200, 0)),

					new TypeAction(typeof (HorizontalGround), new Vector2(200, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, -200)),

					new TypeAction(typeof (HorizontalGround), new Vector2(1000, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(1000, 0))
				}),
			new WorldPart(400, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(200, 0)),

					new TypeAction(typeof (HorizontalGround), new Vector2(200, -200))
				}),
			new WorldPart(800, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),

					new TypeAction(typeof (VerticalGround), new Vector2(500, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(500, -200)),

					new TypeAction(typeof (HorizontalGround), new Vector2(300, -400)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, -400)),
					new ItemAction(new Vector2(400 , -100), true),
					new ItemAction(new Vector2(800, -100), true),
					new TypeAction(typeof (HorizontalGround), new Vector2(700, -400)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, -400)),

					new TypeAction(typeof (VerticalGround), new Vector2(700, -200)),

					new TypeAction(typeof (VerticalGround), new Vector2(700, 0)),

					new TypeAction(typeof (HorizontalGround), new Vector2(700, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1000, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, 0))
				}),
			new WorldPart(200, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(500, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(700, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, 0))
				}),
			new WorldPart(800, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (VerticalGround), new Vector2(300, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(300, -200)),
					new TypeAction(typeof (VerticalGround), new Vector2(300, -400)),

					new TypeAction(typeof (HorizontalGround), new Vector2(0, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, -200)),
					new ItemAction(new Vector2(500, -250), true),
					new ItemAction(new Vector2(700, -250), true),
					new TypeAction(typeof (VerticalGround), new Vector2(900, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(900, -200)),
					new TypeAction(typeof (VerticalGround), new Vector2(900, -400))
				}),
			new WorldPart(400, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0))
				}),
			new WorldPart(400, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0))
				}),
			new WorldPart(400, MapTypes.Simple,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0))
				}),
			new WorldPart(400, MapTypes.Standard,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),
					new TypeAngleAction(typeof (TurretBase), new Vector2(400, 0), -MathHelper.PiOver2),
					new TypeAction(typeof (HorizontalGround), new Vector2(700, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, 0)),
					new TypeAngleAction(typeof (TurretBase), new Vector2(800, 0), -MathHelper.PiOver2)
				}),
			new WorldPart(400, MapTypes.Standard,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),
					new TypeAngleAction(typeof (TurretBase), new Vector2(400, 0), -MathHelper.PiOver2)
				}),
			new WorldPart(400, MapTypes.Standard,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(500, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, 0)),
					new TypeAngleAction(typeof (TurretBase), new Vector2(0, -200), 0)
				}),
			new WorldPart(400, MapTypes.Standard,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(500, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, 0)),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(600, 0), MathHelper.PiOver2)
				}),
			new WorldPart(400, MapTypes.Standard,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(500, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, 0)),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(600, 0), -MathHelper.PiOver2)
				}),
			new WorldPart(400, MapTypes.Hazardous,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),

					new TypeAngleAction(typeof (TurretBase), new Vector2(100, 0), MathHelper.PiOver2),
					new TypeAngleAction(typeof (TurretBase), new Vector2(250, 0), MathHelper.PiOver2),
					new TypeAngleAction(typeof (TurretBase), new Vector2(400, 0), MathHelper.PiOver2),

					new TypeAngleAction(typeof (TurretBase), new Vector2(1100, 0), MathHelper.PiOver2),
					new TypeAngleAction(typeof (TurretBase), new Vector2(950, 0), MathHelper.PiOver2),
					new TypeAngleAction(typeof (TurretBase), new Vector2(800, 0), MathHelper.PiOver2),

					new TypeAction(typeof (HorizontalGround), new Vector2(700, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1000, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, 0))
				}),
			new WorldPart(800, MapTypes.Hazardous,
				new PartAction[]
				{
					new TypeAction(typeof (VerticalGround), new Vector2(300, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(300, -200)),
					new TypeAction(typeof (VerticalGround), new Vector2(300, -400)),
					new TypeAngleAction(typeof (TurretBase), new Vector2(313, -400), 0),
					new TypeAction(typeof (HorizontalGround), new Vector2(500, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, -200)),
					new ItemAction(new Vector2(600, -250), true),
					new TypeAngleAction(typeof (TurretBase), new Vector2(887, -400), MathHelper.Pi),
					new TypeAction(typeof (VerticalGround), new Vector2(900, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(900, -200)),
					new TypeAction(typeof (VerticalGround), new Vector2(900, -400))
				}),
			new WorldPart(800, MapTypes.Hazardous,
				new PartAction[]
				{
					new TypeAngleAction(typeof (MineSpitter), new Vector2(0, -50), 0),
					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(500, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, -200)),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(1200, -450), MathHelper.Pi),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, -400))
				}),
			new WorldPart(800, MapTypes.Hazardous,
				new PartAction[]
				{
					new TypeAction(typeof (HorizontalGround), new Vector2(200, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(300, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(400, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(500, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(700, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1000, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100, 0)),

					new TypeAction(typeof (HorizontalGround), new Vector2(0, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(200, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(300, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(800, -200)),
					new TypeAction(typeof (HorizontalGround), new Vector2(900, -200)),
					new TypeAction(typeof (VerticalGround), new Vector2(400, -200)),
					new TypeAction(typeof (VerticalGround), new Vector2(800, -200)),

					new TypeAction(typeof (HorizontalGround), new Vector2(400, -400)),
					new TypeAction(typeof (HorizontalGround), new Vector2(500, -400)),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, -400)),
					new TypeAction(typeof (HorizontalGround), new Vector2(700, -400)),

					new TypeAngleAction(typeof (MineSpitter), new Vector2(500, -400), -MathHelper.PiOver2),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(600, -400), -MathHelper.PiOver2),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(700, -400), -MathHelper.PiOver2),
					new ItemAction(new Vector2(200, -300), true)
				}),
			new WorldPart(600, MapTypes.Hazardous,
				new PartAction[]
				{
					new TypeAction(typeof (VerticalGround), new Vector2(500, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(500, 0)),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(600, 0), MathHelper.PiOver2),
					new TypeAction(typeof (HorizontalGround), new Vector2(600, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(700, 0)),

					new TypeAction(typeof (HorizontalGround), new Vector2(0, 0)),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(100, 0), MathHelper.PiOver2),
					new TypeAction(typeof (HorizontalGround), new Vector2(100, 0)),
					new TypeAction(typeof (VerticalGround), new Vector2(200, 0)),

					new TypeAction(typeof (VerticalGround), new Vector2(1000, 0)),
					new TypeAction(typeof (HorizontalGround), new Vector2(1000, 0)),
					new TypeAngleAction(typeof (MineSpitter), new Vector2(1100,0), MathHelper.PiOver2),
					new TypeAction(typeof (HorizontalGround), new Vector2(1100,0))
				})
		};

		/// <summary>
		/// Immutable template for one slice of the race course.
		/// </summary>
		private class WorldPart
		{
			public int Height { get; private set; }
			public MapTypes PartType { get; private set; }
			public PartAction[] Actions { get; private set; }

			public WorldPart(int height, MapTypes partType, PartAction[] actions)
			{
				this.Height = height;
				this.PartType = partType;
				this.Actions = actions;
			}
		}

		/// <summary>
		/// Base class for one placement in a template. Position is in template coordinates, and
		/// Affect is applied to the created object after creation; here it does nothing.
		/// </summary>
		public abstract class PartAction
		{
			public Vector2 Position { get; private set; }

			public PartAction(Vector2 position)
			{
				this.Position = position;
			}

			public virtual void Affect(GameObject<Inputs> obj)
			{
			}
		}

		/// <summary>
		/// Marks a spot where a random power-up may appear; AllowSheep adds Sheep to the possible
		/// results.
		/// </summary>
		public class ItemAction : PartAction
		{
			public bool AllowSheep { get; private set; }

			public ItemAction(Vector2 position, bool allowSheep)
				: base(position)
			{
				this.AllowSheep = allowSheep;
			}
		}

		/// <summary>
		/// Places an object of the given type, which must have the constructor AddWorldPart looks
		/// up.
		/// </summary>
		public class TypeAction : PartAction
		{
			public Type Type { get; private set; }

			public TypeAction(Type type, Vector2 position)
				: base(position)
			{
				this.Type = type;
			}
		}

		/// <summary>
		/// Like TypeAction, but Affect also sets the object's angle. AddRandomWorldPart may then
		/// mirror that angle and move the object 10 units.
		/// </summary>
		public class TypeAngleAction : TypeAction
		{
			public float Angle { get; private set; }

			public TypeAngleAction(Type type, Vector2 position, float angle)
				: base(type, position)
			{
				this.Angle = angle;
			}

			public override void Affect(GameObject<Inputs> obj)
			{
				base.Affect(obj);

				obj.Angle = this.Angle;
			}
		}

		#endregion

		#region Properties

		public GameEngine GameEngine
		{
			get { return this.gameEngine; }
			private set { this.gameEngine = value; }
		}

		public int LeftWallX
		{
			get { return this.leftWallX; }
			private set { this.leftWallX = value; }
		}

		public int RightWallX
		{
			get { return this.rightWallX; }
			private set { this.rightWallX = value; }
		}

		/// <summary>
		/// First throws InvalidOperationException when the index was not connected when the scene
		/// was built.
		/// </summary>
		public PlayerInformation GetPlayerInformation(PlayerIndex index)
		{
			return this.playerInfo.First(x => x.Index == index);
		}

		public Goal Goal
		{
			get { return this.goal; }
			private set { this.goal = value; }
		}

		public Lava Lava
		{
			get
			{
				return this.lava;
			}
			private set
			{
				this.lava = value;
			}
		}

		public TextArea<Inputs> TimeLeft
		{
			get { return this.timeLeft; }
			private set { timeLeft = value; }
		}
		#endregion

		/// <summary>
		/// A seed of -1 means no seed: the map generator stays time-seeded.
		/// </summary>
		public Battle(GameEngine engine, int width, int height) : this(engine, width, height, -1)
		{}

		public Battle(GameEngine engine, int width, int height, int mapCreationSeed)
			: base(engine, width, height)
		{
			// This default generator is kept unless a seed other than -1 is given below.
			this.partChooser = new Random();

			for (int mapTypeIndex = 0; mapTypeIndex < 3; mapTypeIndex++)
			{
				// The filter compares the enum's integer value with the list index, so the enum
				// order decides which templates each map type may use.
				this.worldParts[mapTypeIndex] = WORLD_PARTS.Where(x => (int) x.PartType <= mapTypeIndex).ToList();
			}

			this.InterfaceTransformMatrix = Matrix.CreateScale(0.9f) * Matrix.CreateTranslation(100, 0, 0);

			this.GameEngine = engine;

			if (mapCreationSeed != -1)
			{
				SetCreationSeed(mapCreationSeed);
			}

			// The lava starts at the left wall, 100 above the scene bottom, which is the same Y as
			// the floor built later.
			this.Lava = new Lava(this, new Vector2(this.Width / 2 - 600, this.Height - 100));

			this.LeftWallX = this.Width / 2 - 600;
			this.RightWallX = this.Width / 2 + 600;

			var backgroundWall = new Background<Inputs>(this, "Environment/BackgroundWall", Background<Inputs>.BackgroundOptions.TileVertical)
				{
					Position = new Vector2(200, 0),
					Distance = 300
				};

			// Farseer rectangles take half extents, so this box is centred at (LeftWallX/2,
			// Height/2) and covers X 0 to LeftWallX over the full height. For example, Width 1920
			// gives a solid block from 0 to 360.
			Vertices vertices = PolygonTools.CreateRectangle(ConvertUnits.ToSimUnits(this.LeftWallX / 2f), ConvertUnits.ToSimUnits(this.Height / 2f),
				ConvertUnits.ToSimUnits(Vector2.Zero), 0);
			Shape shape = new PolygonShape(vertices, 1);
			Body body = BodyFactory.CreateBody(World, ConvertUnits.ToSimUnits(new Vector2(this.LeftWallX / 2f, this.Height / 2f)));
			body.BodyType = BodyType.Static;
			body.CreateFixture(shape);
			body.CollisionCategories = MeanObject.WALLS;

			var leftWall = new Background<Inputs>(this, "Environment/Wall", Background<Inputs>.BackgroundOptions.TileVertical)
				{
					DepthValue = this.Lava.Overlay.DepthValue + 50
				};

			// The same shape, centred at RightWallX + LeftWallX/2, covers RightWallX to Width,
			// because RightWallX + LeftWallX equals Width.
			body = BodyFactory.CreateBody(World, ConvertUnits.ToSimUnits(new Vector2(this.RightWallX + this.LeftWallX / 2f, this.Height / 2f)));
			body.BodyType = BodyType.Static;
			body.CreateFixture(shape);
			body.CollisionCategories = MeanObject.WALLS;

			var rightWall = new Background<Inputs>(this, "Environment/Wall", Background<Inputs>.BackgroundOptions.TileVertical)
			{
				SpriteEffect = SpriteEffects.FlipHorizontally
			};
			// The flipped wall sprite is set flush with the scene's right edge using its frame
			// width.
			rightWall.Position = new Vector2(this.Width - rightWall.Sprite.FrameWidth, 0);
			rightWall.DepthValue = this.Lava.Overlay.DepthValue + 50;

			// The ceiling box has half extents Width/2 and 300 and is centred at Y -300, so it
			// spans Y -600 to 0 across the full width and stops anything from rising above Y 0.
			vertices = PolygonTools.CreateRectangle(ConvertUnits.ToSimUnits(this.Width / 2f), ConvertUnits.ToSimUnits(300),
				ConvertUnits.ToSimUnits(Vector2.Zero), 0);
			shape = new PolygonShape(vertices, 1);
			body = BodyFactory.CreateBody(World, ConvertUnits.ToSimUnits(new Vector2(this.Width / 2, -300)));
			body.BodyType = BodyType.Static;
			body.CreateFixture(shape);
			body.CollisionCategories = MeanObject.WALLS;

			// The camera starts at the bottom of the scene, with its bottom edge on Height.
			this.View.CenterLocation = new Vector2(this.Width/2, this.Height - View.Height / 2);

			this.View.Zoom = 0.85f;

			var y = this.Height - 100;

			this.playerInfo = new PlayerInformation[this.GameEngine.PlayersCount];

			var i = 0;


			// Start X positions are centred and spaced 200 apart. For example, three players get
			// Width/2 - 200, Width/2 and Width/2 + 200; the shuffle randomises who gets which.
			var rocketXs = new List<float>();

			for (int j = 0; j < this.GameEngine.PlayersCount; j++)
			{
				rocketXs.Add(this.Width / 2f - 100 * (this.GameEngine.PlayersCount - 1) + j * LEVEL_SUB_PART_HEIGHT);
			}

			HelpFunctions.Shuffle(rocketXs);

			// i counts only connected pads, so playerInfo is filled with no gaps. This relies on
			// exactly PlayersCount pads reporting connected, since the array was sized to that
			// count.
			for (int playerIndex = 0; playerIndex < 4; playerIndex++)
			{
				if (this.GameEngine.PlayerIsConnected((PlayerIndex)playerIndex))
				{
					this.playerInfo[i] = new PlayerInformation((PlayerIndex)playerIndex);
					this.playerInfo[i].Stock = this.GameEngine.Settings.TimeOrStock;

					if (this.GameEngine.IsSingleplayer)
					{
						// Rockets start 200 below the scene bottom, under the lava line.
						new Rocket(this, new Vector2(this.Width/2, this.Height + LEVEL_SUB_PART_HEIGHT), (OwnerIndex)playerIndex);
					}
					else
					{
						new Rocket(this, new Vector2(rocketXs[i], this.Height + LEVEL_SUB_PART_HEIGHT), (OwnerIndex)playerIndex);
					}

					var start = new Vector2(90, 80);

					const float scale = 0.85f;

					// HUDs are spread over the 1200 wide interface in PlayersCount + 1 equal gaps
					// and shifted left by 125 × scale. With two players, the X values are 400 -
					// 106.25 and 800 - 106.25.
					var hud = new HUD(this, new Vector2((i + 1) * (1200f / (this.GameEngine.PlayersCount + 1)) - 125 * scale, start.Y),
						this.playerInfo[i]);
					hud.Scale *= scale;


					i++;
				}
			}

			if (this.GameEngine.Settings.EndCondition == EndConditions.Time)
			{
				// int.MaxValue is the unlimited setting. It gets no countdown and no item timers,
				// and Update keeps at least one sheep alive instead.
				if (this.GameEngine.Settings.TimeOrStock == int.MaxValue)
				{
					if (this.GameEngine.PlayersCount < 4)
					{
						new Core(this, new Vector2(this.Width / 2f + 400, y - 50), OwnerIndex.None);
					}
				}
				else
				{
					// Update treats TimeOrStock as minutes when it refreshes and finally destroys
					// this text.
					this.TimeLeft = new TextArea<Inputs>(this, new Vector2(600, 160))
					{
						Blending = Color.White,
						HorizontalAlignment = HorizontalAlignments.Middle,
						InterfaceItem = true,
						Font = "TimeLeft"
					};
				}

			}

			if (this.GameEngine.Settings.GameType == GameTypes.Race)
			{
				// A full floor of 12 pieces is laid only in multiplayer races.
				if (!this.GameEngine.IsSingleplayer)
				{
					for (var x = this.Width/2 - 600; x < this.Width/2 + 600; x += 100)
					{
						new HorizontalGround(this, new Vector2(x, y));
					}
				}

				// Generation starts one sub-part height above the floor, and the first
				// GenerateWorld call runs before the first Update.
				this.workingHeight = y - LEVEL_SUB_PART_HEIGHT;

				GenerateWorld();
			}
			else
			{
				switch (this.GameEngine.Settings.Map)
				{
					case Maps.Platforms:
						// The Platforms map has two three-piece ledges at Y 400 (from Width/2 -
						// 500 and from Width/2 + 200) and a four-piece centre floor at y.
						for (var x = this.Width/2 - 500; x < this.Width/2 - LEVEL_SUB_PART_HEIGHT; x += 100)
						{
							new HorizontalGround(this, new Vector2(x, 400));
						}

						for (int x = this.Width / 2 + LEVEL_SUB_PART_HEIGHT; x < this.Width / 2 + 500; x += 100)
						{
							new HorizontalGround(this, new Vector2(x, 400));
						}

						for (int x = this.Width / 2 - LEVEL_SUB_PART_HEIGHT; x < this.Width / 2 + LEVEL_SUB_PART_HEIGHT; x += 100)
						{
							new HorizontalGround(this, new Vector2(x, y));
						}

						break;

					case Maps.Floor:
						for (var x = this.Width/2 - 600; x < this.Width / 2 + 600; x += 100)
						{
							new HorizontalGround(this, new Vector2(x, y));
						}
						break;

					case Maps.Bunkers:
						// The Bunkers map has corner ledges 300 up with walls on their inner ends,
						// a centre floor, and a second centre floor 200 up, closed by two walls.
						for (var x = this.Width/2 - 600; x < this.Width/2 - 400; x += 100)
						{
							new HorizontalGround(this, new Vector2(x, y - 300));
						}

						new VerticalGround(this, new Vector2(this.Width / 2 - 400, y - 300));

						for (var x = this.Width/2 + 400; x < this.Width/2 + 600; x += 100)
						{
							new HorizontalGround(this, new Vector2(x, y - 300));
						}

						new VerticalGround(this, new Vector2(this.Width / 2 + 400, y - 300));

						for (var x = this.Width/2 - LEVEL_SUB_PART_HEIGHT; x < this.Width/2 + LEVEL_SUB_PART_HEIGHT; x += 100)
						{
							new HorizontalGround(this, new Vector2(x, y - LEVEL_SUB_PART_HEIGHT));
							new HorizontalGround(this, new Vector2(x, y));
						}

						new VerticalGround(this, new Vector2(this.Width / 2 - LEVEL_SUB_PART_HEIGHT, y - LEVEL_SUB_PART_HEIGHT));
						new VerticalGround(this, new Vector2(this.Width / 2 + LEVEL_SUB_PART_HEIGHT, y - LEVEL_SUB_PART_HEIGHT));

						break;

					case Maps.Void:

						break;
					default:
						// Any map value without a layout here stops construction.
						throw new NotImplementedException();
				}

				// Timed sheep drops run only when items are on and the match is not unlimited.
				if (this.GameEngine.Settings.ItemRate != ItemRates.None && this.GameEngine.Settings.TimeOrStock != int.MaxValue)
				{
					this.itemTimer = new Timer(this);
					this.itemTimer.Alarm += delegate
					{
						new Sheep(this, new Vector2(this.Width/2 - 550 + this.Engine.Random.Next(1100), 0));
					};
					this.itemTimer.Loop = true;

					// FrameRate × seconds: one sheep every 60, 20 or 10 seconds for Low, Normal
					// and High. This timer loops on its own.
					switch (this.GameEngine.Settings.ItemRate)
					{
						case ItemRates.Low:
							this.itemTimer.Start(this.Engine.FrameRate * 60);
							break;
						case ItemRates.Normal:
							this.itemTimer.Start(this.Engine.FrameRate * 20);
							break;
						case ItemRates.High:
							this.itemTimer.Start(this.Engine.FrameRate * 10);
							break;
					}

					this.itemsTimer = new Timer(this);
					this.itemsTimer.Alarm += delegate
					{
						// Each burst drops 4 to 8 sheep (Next(5) returns 0 to 4) at random X
						// across the arena, near the top of the scene.
						var num = 4 + this.Engine.Random.Next(5);
						for (int sheepIndex = 0; sheepIndex < num; sheepIndex++)
						{
							new Sheep(this, new Vector2(this.Width / 2 - 550 + this.Engine.Random.Next(1100), -50 + this.Engine.Random.Next(100)));
						}

						this.AudioPlayer.PlaySound("SheepZerg");

						// The timer is re-armed from inside its own alarm: 50 to 99 seconds for
						// Normal, 25 to 49 for High. The Low rate never starts or re-arms it, so
						// Low has no bursts.
						switch (this.GameEngine.Settings.ItemRate)
						{
							case ItemRates.Normal:
								this.itemsTimer.Start(this.Engine.FrameRate * (50 + this.Engine.Random.Next(50)));
								break;
							case ItemRates.High:
								this.itemsTimer.Start(this.Engine.FrameRate * (25 + this.Engine.Random.Next(25)));
								break;
						}
					};

					switch (this.GameEngine.Settings.ItemRate)
					{
						case ItemRates.Normal:
							this.itemsTimer.Start(this.Engine.FrameRate * (50 + this.Engine.Random.Next(50)));
							break;
						case ItemRates.High:
							this.itemsTimer.Start(this.Engine.FrameRate * (25 + this.Engine.Random.Next(25)));
							break;
					}
				}
			}

			// The starting point for SinkLevel's progress measure.
			this.ScoringLevel = this.View.Area.Top;

			this.pauseScreen = new PauseScreen(this);

			if (this.GameEngine.IsSingleplayer)
			{
				this.AudioPlayer.ChangeMusic("Singleplayer");
			}
			else if (this.GameEngine.Settings.GameType == GameTypes.Race)
			{
				this.AudioPlayer.ChangeMusic("Race");
			}
			else
			{
				this.AudioPlayer.ChangeMusic("Battle");
			}
		}

		public override void Update(GameTime gameTime)
		{
			// Hidden every frame and shown again only on a frame where a pause is triggered below.
			this.pauseScreen.Visible = false;
			if (!this.IsGameOver)
			{

				for (var index = 0; index < 4; index++)
				{
					if (this.GameEngine.PlayerIsConnected((PlayerIndex)index))
					{
						if (this.Game.IsActive)
						{
							// A connected player is skipped only when the window is active, that
							// pad is connected, and Pause was not pressed. So losing focus or
							// unplugging a pad pauses the game just like pressing Pause.
							if (GamePad.GetState((PlayerIndex)index).IsConnected && !this.GameEngine.Input.Get(Inputs.Pause, InputState.Pressed, (PlayerIndex)index))
							{
								continue;
							}
						}

						for (var i = 0; i < 4; i++)
						{
							// Vibration on all four pads is cleared so that no rumble continues
							// while paused.
							GamePad.SetVibration((PlayerIndex)i, 0, 0);
						}

						this.pauseScreen.Visible = true;
						this.GameEngine.Paused = true;
						this.AudioPlayer.PlaySound("Pause");
						// Consuming the input keeps the same press from acting again, and the
						// break stops after the first player that causes the pause.
						this.GameEngine.Input.ConsumeAll();
						break;
					}
				}
			}
			if (this.GameEngine.Settings.GameType == GameTypes.Race)
			{
				GenerateWorld();
			}

			if (this.TimeLeft != null && !this.TimeLeft.IsDestroyed)
			{
				// Minutes left as a fraction, with 60 × FrameRate frames per minute. For example,
				// TimeOrStock 3 at 60 fps after 5400 frames gives 1.5, so seconds is 30 and the
				// text reads "01:30".
				var time = this.GameEngine.Settings.TimeOrStock - (this.FrameNumber / (60f * this.Engine.FrameRate));

				var seconds = (int) ((time - Math.Floor(time)) * 60);

				if (time <= 0 && seconds <= 0)
				{
					this.TimeLeft.Destroy();
				}
				else
				{
					this.TimeLeft.Text = (time < 10 ? "0" : "") + Math.Floor(time) + ":" + (seconds < 10 ? "0" : "") + seconds;
				}
			}

			foreach (var playerInformation in this.playerInfo)
			{
				playerInformation.Update();
			}

			foreach (var obj in (this.GetEntities<Talbetra.PhysicObject<Inputs>>().Where(x => x.Enabled)))
			{
				var box = obj.BoundingBox;

				// An enabled object is removed once its top is more than 5 units below the top of
				// the lava overlay. Rockets and cores are never removed here, and player parts are
				// removed only when IsThrash is set.
				if (box.Top > this.Lava.Overlay.BoundingBox.Top + 5 && !(obj is Rocket) && !(obj is Core))
				{
					if (!(obj is PlayerPart) || ((PlayerPart)obj).IsThrash)
					{
						obj.Destroy();
					}
				}
			}

			// In unlimited mode there is always at least one sheep: a new one appears as soon as
			// none are left.
			if (this.GameEngine.Settings.TimeOrStock == int.MaxValue && this.GetEntities<Sheep>().Count == 0)
			{
				new Sheep(this, new Vector2(this.Width/2 - 550 + this.Engine.Random.Next(1100), -50 + this.Engine.Random.Next(100)));
			}

			// Scene-specific work runs before the base update each frame.
			base.Update(gameTime);
		}

		#region Level Scoring
		/// <summary>
		/// The highest view top reached by a player-driven sink. Smaller values are higher, so it
		/// only decreases.
		/// </summary>
		public int ScoringLevel { get; private set; }

		/// <summary>
		/// Moves the view up by amount. Only player moves can advance ScoringLevel, and the return
		/// value is how far it advanced, never negative. For example, level 500 with a new view top
		/// of 480 returns 20, while a new view top of 520 returns 0.
		/// </summary>
		public int SinkLevel(float amount, bool isPlayer)
		{
			this.View.Location -= new Vector2(0, amount);

			var previousScoringLevel = this.ScoringLevel;

			if (isPlayer)
			{
				this.ScoringLevel = Math.Min(this.ScoringLevel, this.View.Area.Top);
			}

			return previousScoringLevel - this.ScoringLevel;
		}

		public void RaiseLevel(float amount)
		{
			// Moves the view down, but its Y is clamped to 700 above the lava position.
			this.View.Location = new Vector2(this.View.Location.X, Math.Min(this.View.Location.Y + amount, this.Lava.Position.Y - 700));
		}
		#endregion

		/// <summary>
		/// Adds at most one part per call; the course keeps pace with the camera over successive
		/// frames.
		/// </summary>
		private void GenerateWorld()
		{
			if (this.Goal == null)
			{
				// Once a timed race has run for TimeOrStock minutes, the goal is placed at the
				// current working height. After that, Goal is set and no more parts are generated.
				if (this.GameEngine.Settings.EndCondition == EndConditions.Time && this.GameEngine.Settings.GameType == GameTypes.Race && this.FrameNumber/(60f*this.Engine.FrameRate) >= this.GameEngine.Settings.TimeOrStock)
				{
					this.Goal = new Goal(this, new Vector2(this.Width / 2f - 600, this.workingHeight));
					new GoalPointer(this);
				}
				else if (this.workingHeight > 1000)
				{
					// A part is added while workingHeight is below 1000 and less than 1600 above
					// the view top. For example, with a view top of 3000, parts are added while
					// workingHeight is above 1400.
					if (this.workingHeight > this.View.Area.Top - 1600)
					{
						if (this.GameEngine.Settings.MapType == MapTypes.Empty)
						{
							// Empty map types add no objects, but the climb still advances by one
							// sub-part height.
							this.workingHeight -= LEVEL_SUB_PART_HEIGHT;
						}
						else
						{
							this.workingHeight -= AddRandomWorldPart();
						}
					}
				}
			}
		}

		/// <summary>
		/// The number of cores that have ascended. Repeat calls for a core that is already ascended
		/// do not count.
		/// </summary>
		private int ascended;

		public void Ascend(Core player)
		{
			if (!player.IsAscended)
			{
				player.Ascend();
				this.ascended++;

				// Timed races and single-player games end only when every player has ascended.
				// Other modes end when all but one have ascended.
				if ((this.GameEngine.Settings.GameType == GameTypes.Race && this.GameEngine.Settings.EndCondition == EndConditions.Time) || this.GameEngine.PlayersCount == 1)
				{
					if (this.ascended == this.GameEngine.PlayersCount)
					{
						this.GameOver();
					}
				}
				else
				{
					if (this.ascended == this.GameEngine.PlayersCount - 1)
					{
						// The last player is forced through: rockets phase, and each core is
						// passed back into Ascend. Already-ascended cores are skipped by the
						// IsAscended check, and the inner call that raises the count to
						// PlayersCount does not match PlayersCount - 1, so it does not run this
						// block again.
						foreach (var rocket in this.Entities<Rocket>())
						{
							rocket.Phase();
						}

						foreach (var c in this.Entities<Core>())
						{
							this.Ascend(c);
						}

						this.ClearTimers(1337);

						foreach (var hud in this.Entities<HUD>())
						{
							hud.Ascend();
						}

						this.GameOver();
					}


				}
			}
		}

		public override void OnHideScene()
		{
			// CleanUp runs before the base handler.
			this.CleanUp();
			base.OnHideScene();
		}

		/// <summary>
		/// Set by GameOver; while it is true, Update skips the pause check.
		/// </summary>
		public bool IsGameOver { get; private set; }

		/// <summary>
		/// Only the first call has any effect. It adds the scoreboard, stops whichever item timers
		/// were created (both are null when items are off or the match is unlimited), and sets
		/// IsGameOver.
		/// </summary>
		public void GameOver()
		{
			if (!this.IsGameOver)
			{
				new Scoreboard(this);

				if (this.itemTimer != null)
				{
					this.itemTimer.Stop();
				}

				if (this.itemsTimer != null)
				{
					this.itemsTimer.Stop();
				}

				this.IsGameOver = true;
			}
		}
	}
}
