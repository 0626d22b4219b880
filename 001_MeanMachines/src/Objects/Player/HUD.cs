/*
 * A per-player heads-up display tile. The constructor attaches the player name, the score text, a
 * cog, three weapon item boxes and, in stock games only, a hidden stock-count text. Each Update
 * moves a tally toward the player's real score, speeding up as it goes, and shows that tally. The
 * cog spins by the tally speed, and the stock text is refreshed when the stock changes. Draw
 * paints the fuel gauge bars and stock icons before the base draw. Ascend fades the whole display
 * out once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Math = System.Math;

using TALBETRA;

namespace MeanMachines.Objects.Player
{
	public class HUD : Tile<Inputs>
	{
		private PlayerInformation info;

		public PlayerInformation Info
		{
			get { return info; }
			private set { info = value; }
		}

		private TextArea<Inputs> score;
		private float scoreCount;
		private float scoreCountSpeed;
		private Tile<Inputs> cog;

		private Sprite stock;
		private TextArea<Inputs> stockText;
		private int lastStock;


		private bool isAscended;
		public bool IsAscended
		{
			get { return isAscended; }
			private set { isAscended = value; }
		}

		public HUD(Scene<Inputs> scene, Vector2 position, PlayerInformation info)
			: base(scene, position)
		{
			// -1 makes the first Update write the stock text, unless Stock itself is -1.
			lastStock = -1;
			Info = info;

			// Sprites
			var robot = (int)((GameEngine)Engine).GetPlayer(Info.Index).RobotIndex;
			if (((GameEngine)Engine).Settings.FuelLevel == FuelLevels.Infinite)
				Sprite = SpriteLibrary.Get("Interface/HUDNoEnergy" + robot);
			else
			{
				Sprite = SpriteLibrary.Get("Interface/HUD" + robot);
				// Draw paints frames 0 and 1 as the fuel bars, so the tile itself shows frame 2.
				FrameIndex = 2;
			}
			stock = SpriteLibrary.Get("Interface/Stock" + robot);
			InterfaceItem = true;

			var name = new TextArea<Inputs>(Scene, Position + new Vector2(30f, 0f));
			name.HorizontalAlignment = HorizontalAlignments.Middle;
			name.VerticalAlignment = VerticalAlignments.Middle;
			name.Size = new Vector2(115f, 25f);
			name.Font = "HUDName";
			name.OverflowAction = OverflowActions.Clip;
			name.Text = ((GameEngine)Engine).GetPlayer(Info.Index).Name;
			name.DepthValue = DepthValue - 1;
			name.Blending = Color.Black;
			Attach(name);

			score = new TextArea<Inputs>(Scene, Position + new Vector2(168f, 2f));
			score.HorizontalAlignment = HorizontalAlignments.Middle;
			score.VerticalAlignment = VerticalAlignments.Middle;
			score.Size = new Vector2(48f, 28f);
			score.Font = "HUDScore";
			score.OverflowAction = OverflowActions.Clip;
			score.Text = "0";
			score.DepthValue = DepthValue - 1;
			score.Blending = Color.Black;
			Attach(score);

			cog = new Tile<Inputs>(Scene, Position + new Vector2(220f, 0f));
			cog.Sprite = SpriteLibrary.Get("Interface/Cog" + robot);
			cog.DepthValue = DepthValue+1;
			Attach(cog);

			// Casting i to WeaponTypes gives Normal, MissileLauncher and Mine. The boxes step up
			// and right, at (10,35), (45,30) and (80,25), with the leftmost box at the highest
			// depth value.
			for (int i = 0; i < 3; i++)
			{
				var itemBox = new HUDItemBox(Scene, Position + new Vector2(10 + 35 * i, 35 - 5 * i), Info, (WeaponTypes)i);
				itemBox.DepthValue = DepthValue + 10 - i;
				Attach(itemBox);
			}

			if (((GameEngine)Engine).Settings.EndCondition == EndConditions.Stock)
			{
				stockText = new TextArea<Inputs>(Scene, Position + new Vector2(170f, 45f));
				stockText.HorizontalAlignment = HorizontalAlignments.Left;
				stockText.Font = "HUDStock";
				stockText.DepthValue = DepthValue - 1;
				stockText.Blending = Color.White;
				stockText.Visible = false;
				Attach(stockText);
			} 
		}

		public override void Update(GameTime gameTime)
		{
			string scoreStr = Info.Score.ToString();
			// While the tally below is still moving, its text replaces this one in the same frame.
			if (score.Text != scoreStr)
			{
				score.Text = scoreStr;
				if (Info.Score < 0)
					score.Blending = Color.Red;
				else
					score.Blending = Color.Black;
			}

			// The tally counts toward Info.Score and never overshoots it.
			if ((int)scoreCount != Info.Score)
			{
				if (Info.Score > scoreCount)
				{
					// The speed is at least 1 and grows by 2*UPDATE_SPEED each frame. For example,
					// going from 0 to 10, the first frame shows 1, then the steps grow until Min
					// clamps the tally at 10.
					scoreCountSpeed = Math.Max(1f, scoreCountSpeed + UPDATE_SPEED * 2f);
					scoreCount = Math.Min(Info.Score, scoreCount + scoreCountSpeed);
				}
				else
				{
					scoreCountSpeed = Math.Min(-1f, scoreCountSpeed - UPDATE_SPEED * 2f);
					scoreCount = Math.Max(Info.Score, scoreCount + scoreCountSpeed);
				}

				score.Text = ((int)scoreCount).ToString();
				if (scoreCount < 0)
					score.Blending = Color.Red;
				else
					score.Blending = Color.Black;
			}
			else
			{
				// After the tally arrives, a positive speed decays toward 0, which lets the cog
				// coast to a stop. A negative speed snaps straight to 0.
				scoreCountSpeed = Math.Max(0f, scoreCountSpeed - UPDATE_SPEED * 4f);
			}

			// The cog turns only while the speed is nonzero: forward when counting up, backward
			// when counting down.
			cog.Angle += scoreCountSpeed / 10f;

			// Stock
			if (stockText != null && Info.Stock != lastStock)
			{
				stockText.Text = "X " + Info.Stock;
				lastStock = Info.Stock;
			}

			base.Update(gameTime);
		}

		public void Ascend()
		{
			if (!IsAscended)
			{
				FadeTo(0f, 1f / 60f);
				IsAscended = true;
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// Fuel gauge
			if (((GameEngine)Engine).Settings.FuelLevel != FuelLevels.Infinite)
			{
				var gaugeRectangle = Sprite.GetSourceRectangle(1);
				// The first bar covers fuel from 0 to 1 on top of a fixed 25 px base. For example,
				// Fuel 0.5 gives a width of 25+60=85.
				gaugeRectangle.Width = 25 + (int)(121 * Math.Min(1f, Info.Fuel));
				SpriteBatch.Draw(Sprite.Texture, Position, gaugeRectangle, Blending,
				                 DrawAngle, Sprite.GetOrigin(SpriteEffect), Scale, SpriteEffect, Depth - 0.0000001f);

				gaugeRectangle = Sprite.GetSourceRectangle(0);
				// The second bar fills for fuel between 1 and 2.5. For example, Fuel 1.75 gives
				// (0.75/1.5)=0.5, so a width of 85.
				gaugeRectangle.Width = 25 + (int)(121 * Math.Max(0f, Math.Min(1f, (Info.Fuel - 1f) / 1.5f)));
				SpriteBatch.Draw(Sprite.Texture, Position, gaugeRectangle,
				                 Blending, DrawAngle, Sprite.GetOrigin(SpriteEffect), Scale,
				                 SpriteEffect, Depth - 0.0000002f);
			}

			// Stock display
			if (((GameEngine)Engine).Settings.EndCondition == EndConditions.Stock && ((GameEngine)Engine).PlayersCount > 1)
			{
				// stockText exists here because it is built under the same Stock end condition. Up
				// to three icons are spaced 30 px apart around x=160: for 3 they sit at 130, 160
				// and 190. A stock of 0 draws nothing.
				if (Info.Stock <= 3)
				{
					for (int i = 0; i < Info.Stock; i++)
						SpriteBatch.Draw(stock.Texture, Position + new Vector2(160 - (Info.Stock - 1) * 15 + i * 30, 50), stock.GetSourceRectangle(0), Blending,
								 DrawAngle, stock.GetOrigin(SpriteEffect), Scale, SpriteEffect, Depth - 0.0000002f);
					stockText.Visible = false;
				}
				else if (Info.Stock <= 5)
				{
					// Four or five icons use the smaller frame 1 with an 18 px gap around x=156.
					// For 5 they sit at 120, 138, 156, 174 and 192.
					for (int i = 0; i < Info.Stock; i++)
						SpriteBatch.Draw(stock.Texture, Position + new Vector2(156 - (Info.Stock - 1) * 9 + i * 18, 50), stock.GetSourceRectangle(1), Blending,
								 DrawAngle, stock.GetOrigin(SpriteEffect), Scale, SpriteEffect, Depth - 0.0000002f);
					stockText.Visible = false;
				}
				else
				{
					// Above five, one icon is drawn and the "X n" text shows the count.
					SpriteBatch.Draw(stock.Texture, Position + new Vector2(120, 55), stock.GetSourceRectangle(0), Blending,
								 DrawAngle, stock.GetOrigin(SpriteEffect), Scale, SpriteEffect, Depth - 0.0000002f);
					stockText.Visible = true;
				}
			}

			base.Draw(gameTime);
		}
	}
}
