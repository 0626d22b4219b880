/*
 * A menu tile holding an integer clamped between a minimum and a maximum (0 to 100 by default). It
 * is shown as centred text with a suffix, between two arrow tiles. Changing Value raises
 * ValueChanged and refreshes the text only when the clamped result differs from the old value.
 */
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Menu
{
    public class Slider : MenuTile
    {
        private int minValue;
        public int MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }
        private int maxValue = 100;
        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        private int value = 0;
        public int Value
        {
            get { return value; }
            set
            {
                int oldValue = this.value;
                // Clamping happens only on set, so changing MinValue or MaxValue later leaves the
                // stored value as it is; with the defaults, setting 150 stores 100.
                this.value = MathHelper.Clamp(value, MinValue, MaxValue);

                // Listeners run before the text refresh, and a set that clamps to the same value
                // raises nothing.
                if (this.value != oldValue)
                {
                    if (ValueChanged != null)
                    {
                        ValueChanged(this);
                    }
                    text.Text = Value + ExtraCharacters;
                }
            }
        }

        public event GameObjectEventHandler ValueChanged;

        private TextArea<Inputs> text;

        private string extraCharacters = "";
        public string ExtraCharacters
        {
            get { return extraCharacters; }
            set
            {
                extraCharacters = value;
                // The label is the number followed by the suffix: 50 with "%" shows 50%.
                text.Text = Value + ExtraCharacters;
            }
        }

        public Slider(MenuBody body, Vector2 position)
            : base(body, position)
        {
            Sprite = SpriteLibrary.Get("Menu/SliderArea");

            text = new TextArea<Inputs>(Scene, Position);
            text.Font = "Slider";
            text.DepthValue = DepthValue - 1;
            text.HorizontalAlignment = HorizontalAlignments.Middle;
            text.VerticalAlignment = VerticalAlignments.Middle;
            Attach(text);

            // LEFT
            var left = new MenuTile(body, Position - new Vector2(125, 0));
            // The arrows sit 125 units either side of centre; the right one is the same sprite
            // mirrored.
            left.Sprite = SpriteLibrary.Get("Menu/SliderArrow");
            Attach(left);

            // RIGHT
            var right = new MenuTile(body, Position + new Vector2(125, 0));
            right.Sprite = SpriteLibrary.Get("Menu/SliderArrow");
            right.SpriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
            Attach(right);
        }
    }
}
