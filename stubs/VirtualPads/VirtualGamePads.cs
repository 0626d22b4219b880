// Stand-in for real gamepads: four SDL virtual game controllers whose buttons and sticks
// are set from the keyboard (one key set per player) or from code (tests), so that the game
// can be played and tested on a machine without gamepads. It is switched on only by the
// --virtual-pads start option (Program.Main calls VirtualGamePads.Attach), so real pads keep
// their player slots when it is off.
//
// How it works: MonoGame's DesktopGL GamePad is SDL's game controller API. Attach() calls
// SDL_JoystickAttachVirtual(SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6 axes, 15 buttons, 0 hats) four
// times in the SDL library MonoGame loaded; MonoGame opens them when its event loop sees the
// device-added events, and GamePad.GetState then reads them like real pads. Each frame (and at
// once on every Set* call from code) the wanted state is written with SDL_JoystickSetVirtual*
// and made current with SDL_JoystickUpdate. Real pads present at start come first: the virtual
// pads then take the next free GamePad slots.
//
// Key map (MonoGame Keys; the xdotool key name in brackets where it differs). Directions
// are listed up, left, down, right. Sticks are digital (full deflection, diagonals on the unit
// circle); a trigger is fully pulled while its key is held.
//
//              Player 1          Player 2                      Player 3        Player 4
//  L stick     W A S D           Up Left Down Right            1 2 3 4         [ ; ' ]
//  R stick     I J K L           NumPad 8 4 5 6                5 6 7 8         M , . /
//  D-pad       T F G H           Home Delete End PageDown      9 0 - =         R C V N
//  A B X Y     Space B X Y       NumPad 0 3 1 2                F1 F2 F3 F4     Z P \ `
//  LB RB       Q U               Insert PageUp                 F5 F6           F11 F12
//  LT RT       E O               NumPad 7 9                    F7 F8           NumPad / *
//  Start Back  Enter Backspace   NumPad + -                    F9 F10          Tab Escape
//
// xdotool names: Enter [Return], Backspace [BackSpace], Space [space], PageUp [Prior],
// PageDown [Next], NumPad n [KP_n], NumPad + - / * [KP_Add KP_Subtract KP_Divide KP_Multiply],
// - = [minus equal], [ ] ; ' [bracketleft bracketright semicolon apostrophe], , . / [comma
// period slash], \ ` [backslash grave], letters lower case.
// The numpad works with Num Lock on or off. MonoGame reports the numpad Enter as Keys.Enter,
// so it is Player 1's Start too. Stick clicks and the Guide button (BigButton) have no key:
// tests set them with Set().
//
// For tests: VirtualGamePads.Attach(game) right after constructing the game (SDL is started in
// the Game constructor) and before the first Run()/RunOneFrame(); with RunOneFrame the pads are
// connected after the first call (its initialisation pumps SDL events once). Set/SetStick/
// SetTrigger take effect at once and stay until changed or ReleaseAll. RunOneFrame
// pumps no other SDL events: a test that steps with it and needs keyboard events (or pads
// attached later) calls VirtualGamePads.PumpEvents(game) before each RunOneFrame.

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace VirtualPads
{
    /// <summary>One key of the key map: this key held gives this input to this player.</summary>
    public readonly struct KeyBinding
    {
        public readonly PlayerIndex Player;
        /// <summary>The pad input: a button, a trigger (LeftTrigger/RightTrigger) or a stick
        /// direction (LeftThumbstickUp ... RightThumbstickRight); DPad* for the d-pad.</summary>
        public readonly Buttons Input;
        public readonly Keys Key;

        public KeyBinding(PlayerIndex player, Buttons input, Keys key)
        {
            Player = player;
            Input = input;
            Key = key;
        }
    }

    /// <summary>
    /// Four SDL virtual game controllers driven by the keyboard and by code. Switch on with
    /// <see cref="Attach"/>; see the comment at the top of this file for the key map.
    /// </summary>
    public sealed unsafe class VirtualGamePads : GameComponent
    {
        /// <summary>The start option that switches the virtual pads on.</summary>
        public const string StartOption = "--virtual-pads";

        /// <summary>Number of virtual pads attached.</summary>
        public const int Count = 4;

        // Game controller button and axis numbers of an SDL virtual game controller.
        private const int ButtonA = 0, ButtonB = 1, ButtonX = 2, ButtonY = 3, ButtonBack = 4,
            ButtonGuide = 5, ButtonStart = 6, ButtonLeftStick = 7, ButtonRightStick = 8,
            ButtonLeftShoulder = 9, ButtonRightShoulder = 10, ButtonDPadUp = 11,
            ButtonDPadDown = 12, ButtonDPadLeft = 13, ButtonDPadRight = 14, ButtonCount = 15;
        private const int AxisLeftX = 0, AxisLeftY = 1, AxisRightX = 2, AxisRightY = 3,
            AxisLeftTrigger = 4, AxisRightTrigger = 5, AxisCount = 6;
        private const int SdlJoystickTypeGameController = 1;
        private const uint SdlInitJoystick = 0x200;

        private static readonly Buttons[] ButtonOfIndex =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton,
            Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder,
            Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft,
            Buttons.DPadRight,
        };

        private static readonly KeyBinding[] keyMap = BuildKeyMap();

        private static KeyBinding[] BuildKeyMap()
        {
            var map = new List<KeyBinding>();
            // Order of each row: LS up/left/down/right, RS up/left/down/right,
            // d-pad up/left/down/right, A B X Y, LB RB, LT RT, Start Back.
            Add(map, PlayerIndex.One,
                Keys.W, Keys.A, Keys.S, Keys.D,
                Keys.I, Keys.J, Keys.K, Keys.L,
                Keys.T, Keys.F, Keys.G, Keys.H,
                Keys.Space, Keys.B, Keys.X, Keys.Y,
                Keys.Q, Keys.U, Keys.E, Keys.O,
                Keys.Enter, Keys.Back);
            Add(map, PlayerIndex.Two,
                Keys.Up, Keys.Left, Keys.Down, Keys.Right,
                Keys.NumPad8, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6,
                Keys.Home, Keys.Delete, Keys.End, Keys.PageDown,
                Keys.NumPad0, Keys.NumPad3, Keys.NumPad1, Keys.NumPad2,
                Keys.Insert, Keys.PageUp, Keys.NumPad7, Keys.NumPad9,
                Keys.Add, Keys.Subtract);
            Add(map, PlayerIndex.Three,
                Keys.D1, Keys.D2, Keys.D3, Keys.D4,
                Keys.D5, Keys.D6, Keys.D7, Keys.D8,
                Keys.D9, Keys.D0, Keys.OemMinus, Keys.OemPlus,
                Keys.F1, Keys.F2, Keys.F3, Keys.F4,
                Keys.F5, Keys.F6, Keys.F7, Keys.F8,
                Keys.F9, Keys.F10);
            Add(map, PlayerIndex.Four,
                Keys.OemOpenBrackets, Keys.OemSemicolon, Keys.OemQuotes, Keys.OemCloseBrackets,
                Keys.M, Keys.OemComma, Keys.OemPeriod, Keys.OemQuestion,
                Keys.R, Keys.C, Keys.V, Keys.N,
                Keys.Z, Keys.P, Keys.OemPipe, Keys.OemTilde,
                Keys.F11, Keys.F12, Keys.Divide, Keys.Multiply,
                Keys.Tab, Keys.Escape);
            return map.ToArray();
        }

        private static void Add(List<KeyBinding> map, PlayerIndex player, params Keys[] keys)
        {
            Buttons[] inputs =
            {
                Buttons.LeftThumbstickUp, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickRight,
                Buttons.RightThumbstickUp, Buttons.RightThumbstickLeft, Buttons.RightThumbstickDown, Buttons.RightThumbstickRight,
                Buttons.DPadUp, Buttons.DPadLeft, Buttons.DPadDown, Buttons.DPadRight,
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
                Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftTrigger, Buttons.RightTrigger,
                Buttons.Start, Buttons.Back,
            };
            for (int i = 0; i < inputs.Length; i++)
                map.Add(new KeyBinding(player, inputs[i], keys[i]));
        }

        /// <summary>True when the start arguments hold <see cref="StartOption"/>.</summary>
        public static bool Requested(string[] args)
        {
            if (args == null)
                return false;
            foreach (var arg in args)
                if (string.Equals(arg, StartOption, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        // ---- state set from code, kept until changed ----

        private struct CodeState
        {
            public Buttons Buttons;
            public Vector2 LeftStick, RightStick;
            public float LeftTrigger, RightTrigger;
        }

        private static readonly CodeState[] code = new CodeState[Count];
        private static readonly Buttons[] keyboard = new Buttons[Count];
        private static VirtualGamePads current;

        /// <summary>When false the keyboard is ignored and only code drives the pads.</summary>
        public static bool KeyboardEnabled { get; set; } = true;

        /// <summary>The pads attached last (null before <see cref="Attach"/> or after Dispose).</summary>
        public static VirtualGamePads Current
        {
            get { return current; }
        }

        /// <summary>Holds (<paramref name="down"/> true) or lets go of the given buttons of a
        /// virtual pad. Any Buttons flags: face buttons, Start, Back, BigButton, shoulders, stick
        /// clicks, d-pad, LeftTrigger/RightTrigger (fully pulled) and the thumbstick directions
        /// (full deflection). Combined with the keyboard; takes effect at once.</summary>
        public static void Set(PlayerIndex player, Buttons buttons, bool down)
        {
            int p = Index(player);
            if (down)
                code[p].Buttons |= buttons;
            else
                code[p].Buttons &= ~buttons;
            Apply(p);
        }

        /// <summary>Sets a thumbstick to <paramref name="value"/> in XNA terms (each axis -1..1,
        /// Y up). Added to the keyboard's deflection; takes effect at once.</summary>
        public static void SetStick(PlayerIndex player, bool right, Vector2 value)
        {
            int p = Index(player);
            value = Vector2.Clamp(value, -Vector2.One, Vector2.One);
            if (right)
                code[p].RightStick = value;
            else
                code[p].LeftStick = value;
            Apply(p);
        }

        /// <summary>Pulls a trigger to <paramref name="value"/> (0..1); takes effect at once.</summary>
        public static void SetTrigger(PlayerIndex player, bool right, float value)
        {
            int p = Index(player);
            value = MathHelper.Clamp(value, 0f, 1f);
            if (right)
                code[p].RightTrigger = value;
            else
                code[p].LeftTrigger = value;
            Apply(p);
        }

        /// <summary>Lets go of everything set from code for all players.</summary>
        public static void ReleaseAll()
        {
            for (int p = 0; p < Count; p++)
            {
                code[p] = new CodeState();
                Apply(p);
            }
        }

        private static int Index(PlayerIndex player)
        {
            int p = (int)player;
            if (p < 0 || p >= Count)
                throw new ArgumentOutOfRangeException(nameof(player));
            return p;
        }

        // ---- switching on ----

        /// <summary>
        /// Attaches the four virtual pads to the SDL that <paramref name="game"/> runs on and adds
        /// the component that drives them to game.Components. Call it after the game is
        /// constructed and before Run()/the first RunOneFrame(). Clears state set from code.
        /// Calling it again for the same game returns the pads already attached.
        /// </summary>
        public static VirtualGamePads Attach(Game game)
        {
            if (game == null)
                throw new ArgumentNullException(nameof(game));
            foreach (var component in game.Components)
                if (component is VirtualGamePads existing)
                    return existing;
            var pads = new VirtualGamePads(game);
            game.Components.Add(pads);
            return pads;
        }

        private readonly IntPtr[] joysticks = new IntPtr[Count];
        private readonly int[] instanceIds = new int[Count];
        private bool attached;

        private VirtualGamePads(Game game)
            : base(game)
        {
            UpdateOrder = int.MinValue;
            Sdl.Load();
            if (Sdl.WasInit(SdlInitJoystick) == 0)
                throw new InvalidOperationException("VirtualGamePads: SDL's joystick subsystem is not running (construct the Game first).");
            for (int p = 0; p < Count; p++)
            {
                code[p] = new CodeState();
                keyboard[p] = 0;
            }
            for (int p = 0; p < Count; p++)
            {
                int deviceIndex = Sdl.JoystickAttachVirtual(SdlJoystickTypeGameController, AxisCount, ButtonCount, 0);
                if (deviceIndex < 0)
                    throw new InvalidOperationException("VirtualGamePads: SDL_JoystickAttachVirtual failed: " + Sdl.Error());
                IntPtr joystick = Sdl.JoystickOpen(deviceIndex);
                if (joystick == IntPtr.Zero)
                    throw new InvalidOperationException("VirtualGamePads: SDL_JoystickOpen failed: " + Sdl.Error());
                joysticks[p] = joystick;
                instanceIds[p] = Sdl.JoystickInstanceID(joystick);
            }
            attached = true;
            current = this;
            for (int p = 0; p < Count; p++)
                Apply(p);
        }

        /// <summary>Reads the keyboard and writes every pad's state.</summary>
        public override void Update(GameTime gameTime)
        {
            if (!attached)
                return;
            KeyboardState state = KeyboardEnabled ? Keyboard.GetState() : default(KeyboardState);
            for (int p = 0; p < Count; p++)
                keyboard[p] = 0;
            if (KeyboardEnabled)
                foreach (var binding in keyMap)
                    if (state.IsKeyDown(binding.Key))
                        keyboard[(int)binding.Player] |= binding.Input;
            for (int p = 0; p < Count; p++)
                Write(p);
            Sdl.JoystickUpdate();
        }

        private static void Apply(int p)
        {
            var pads = current;
            if (pads == null || !pads.attached)
                return;
            pads.Write(p);
            Sdl.JoystickUpdate();
        }

        private void Write(int p)
        {
            IntPtr joystick = joysticks[p];
            CodeState c = code[p];
            Buttons held = c.Buttons | keyboard[p];

            for (int b = 0; b < ButtonCount; b++)
                Sdl.JoystickSetVirtualButton(joystick, b, (byte)((held & ButtonOfIndex[b]) != 0 ? 1 : 0));

            Vector2 left = c.LeftStick + Digital(held, Buttons.LeftThumbstickUp, Buttons.LeftThumbstickLeft,
                Buttons.LeftThumbstickDown, Buttons.LeftThumbstickRight);
            Vector2 right = c.RightStick + Digital(held, Buttons.RightThumbstickUp, Buttons.RightThumbstickLeft,
                Buttons.RightThumbstickDown, Buttons.RightThumbstickRight);
            Sdl.JoystickSetVirtualAxis(joystick, AxisLeftX, StickAxis(left.X));
            Sdl.JoystickSetVirtualAxis(joystick, AxisLeftY, StickAxis(-left.Y));
            Sdl.JoystickSetVirtualAxis(joystick, AxisRightX, StickAxis(right.X));
            Sdl.JoystickSetVirtualAxis(joystick, AxisRightY, StickAxis(-right.Y));

            float leftTrigger = (held & Buttons.LeftTrigger) != 0 ? 1f : c.LeftTrigger;
            float rightTrigger = (held & Buttons.RightTrigger) != 0 ? 1f : c.RightTrigger;
            Sdl.JoystickSetVirtualAxis(joystick, AxisLeftTrigger, TriggerAxis(leftTrigger));
            Sdl.JoystickSetVirtualAxis(joystick, AxisRightTrigger, TriggerAxis(rightTrigger));
        }

        private static Vector2 Digital(Buttons held, Buttons up, Buttons left, Buttons down, Buttons right)
        {
            var v = new Vector2(
                ((held & right) != 0 ? 1f : 0f) - ((held & left) != 0 ? 1f : 0f),
                ((held & up) != 0 ? 1f : 0f) - ((held & down) != 0 ? 1f : 0f));
            if (v.X != 0f && v.Y != 0f)
                v *= 0.70710678f;
            return v;
        }

        // SDL stick axes run -32768..32767 (y positive = down); MonoGame divides by 32768 below
        // zero and by 32767 above.
        private static short StickAxis(float value)
        {
            value = MathHelper.Clamp(value, -1f, 1f);
            return (short)Math.Round(value < 0f ? value * 32768f : value * 32767f);
        }

        // Trigger axes use the whole axis range: -32768 released .. 32767 fully pulled (SDL's
        // mapping for a virtual game controller turns that into 0..32767).
        private static short TriggerAxis(float value)
        {
            return (short)Math.Round(-32768f + MathHelper.Clamp(value, 0f, 1f) * 65535f);
        }

        /// <summary>
        /// Only for tests that step the game with RunOneFrame(), which neither shows the window
        /// nor pumps SDL events after its first call: shows the window (as Run() does, so that
        /// it can take the keyboard focus) and processes the SDL events waiting exactly as Run()
        /// does before every frame (keyboard, pads added and removed, window focus).
        /// </summary>
        public static void PumpEvents(Game game)
        {
            if (game == null)
                throw new ArgumentNullException(nameof(game));
            Sdl.Load();
            if (game.Window != null && game.Window.Handle != IntPtr.Zero)
                Sdl.ShowWindow(game.Window.Handle);
            var platformField = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            object platform = platformField?.GetValue(game);
            if (platform == null)
                throw new InvalidOperationException("VirtualGamePads.PumpEvents: the game has no platform.");
            var loop = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (loop == null)
                throw new InvalidOperationException("VirtualGamePads.PumpEvents: this MonoGame has no SdlGamePlatform.SdlRunLoop.");
            loop.Invoke(platform, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (attached)
            {
                attached = false;
                if (current == this)
                    current = null;
                if (Sdl.WasInit(SdlInitJoystick) != 0)
                {
                    for (int p = 0; p < Count; p++)
                    {
                        Sdl.JoystickClose(joysticks[p]);
                        int count = Sdl.NumJoysticks();
                        for (int i = 0; i < count; i++)
                            if (Sdl.JoystickGetDeviceInstanceID(i) == instanceIds[p])
                            {
                                Sdl.JoystickDetachVirtual(i);
                                break;
                            }
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>The SDL2 functions used, bound in the SDL library MonoGame itself loaded.</summary>
        private static class Sdl
        {
            private static IntPtr library;
            public static delegate* unmanaged[Cdecl]<uint, uint> WasInit;
            public static delegate* unmanaged[Cdecl]<int, int, int, int, int> JoystickAttachVirtual;
            public static delegate* unmanaged[Cdecl]<int, int> JoystickDetachVirtual;
            public static delegate* unmanaged[Cdecl]<int, IntPtr> JoystickOpen;
            public static delegate* unmanaged[Cdecl]<IntPtr, void> JoystickClose;
            public static delegate* unmanaged[Cdecl]<IntPtr, int> JoystickInstanceID;
            public static delegate* unmanaged[Cdecl]<int, int> JoystickGetDeviceInstanceID;
            public static delegate* unmanaged[Cdecl]<int> NumJoysticks;
            public static delegate* unmanaged[Cdecl]<IntPtr, int, short, int> JoystickSetVirtualAxis;
            public static delegate* unmanaged[Cdecl]<IntPtr, int, byte, int> JoystickSetVirtualButton;
            public static delegate* unmanaged[Cdecl]<void> JoystickUpdate;
            public static delegate* unmanaged[Cdecl]<IntPtr, void> ShowWindow;
            private static delegate* unmanaged[Cdecl]<IntPtr> GetError;

            public static void Load()
            {
                if (library != IntPtr.Zero)
                    return;
                IntPtr handle = MonoGameSdlHandle();
                if (handle == IntPtr.Zero)
                    foreach (var name in new[] { "libSDL2-2.0.so.0", "libSDL2.so", "SDL2.dll", "libSDL2-2.0.0.dylib" })
                        if (NativeLibrary.TryLoad(name, out handle))
                            break;
                if (handle == IntPtr.Zero)
                    throw new InvalidOperationException("VirtualGamePads: SDL2 library not found.");
                WasInit = (delegate* unmanaged[Cdecl]<uint, uint>)NativeLibrary.GetExport(handle, "SDL_WasInit");
                JoystickAttachVirtual = (delegate* unmanaged[Cdecl]<int, int, int, int, int>)NativeLibrary.GetExport(handle, "SDL_JoystickAttachVirtual");
                JoystickDetachVirtual = (delegate* unmanaged[Cdecl]<int, int>)NativeLibrary.GetExport(handle, "SDL_JoystickDetachVirtual");
                JoystickOpen = (delegate* unmanaged[Cdecl]<int, IntPtr>)NativeLibrary.GetExport(handle, "SDL_JoystickOpen");
                JoystickClose = (delegate* unmanaged[Cdecl]<IntPtr, void>)NativeLibrary.GetExport(handle, "SDL_JoystickClose");
                JoystickInstanceID = (delegate* unmanaged[Cdecl]<IntPtr, int>)NativeLibrary.GetExport(handle, "SDL_JoystickInstanceID");
                JoystickGetDeviceInstanceID = (delegate* unmanaged[Cdecl]<int, int>)NativeLibrary.GetExport(handle, "SDL_JoystickGetDeviceInstanceID");
                NumJoysticks = (delegate* unmanaged[Cdecl]<int>)NativeLibrary.GetExport(handle, "SDL_NumJoysticks");
                JoystickSetVirtualAxis = (delegate* unmanaged[Cdecl]<IntPtr, int, short, int>)NativeLibrary.GetExport(handle, "SDL_JoystickSetVirtualAxis");
                JoystickSetVirtualButton = (delegate* unmanaged[Cdecl]<IntPtr, int, byte, int>)NativeLibrary.GetExport(handle, "SDL_JoystickSetVirtualButton");
                JoystickUpdate = (delegate* unmanaged[Cdecl]<void>)NativeLibrary.GetExport(handle, "SDL_JoystickUpdate");
                ShowWindow = (delegate* unmanaged[Cdecl]<IntPtr, void>)NativeLibrary.GetExport(handle, "SDL_ShowWindow");
                GetError = (delegate* unmanaged[Cdecl]<IntPtr>)NativeLibrary.GetExport(handle, "SDL_GetError");
                library = handle;
            }

            // MonoGame keeps the handle of the SDL it loaded in its internal class Sdl
            // (field NativeLibrary); using it guarantees the same library instance.
            private static IntPtr MonoGameSdlHandle()
            {
                try
                {
                    var type = typeof(Game).Assembly.GetType("Sdl");
                    var field = type?.GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    object value = field?.GetValue(null);
                    return value is IntPtr handle ? handle : IntPtr.Zero;
                }
                catch (Exception)
                {
                    return IntPtr.Zero;
                }
            }

            public static string Error()
            {
                return GetError == null ? "" : Marshal.PtrToStringUTF8(GetError()) ?? "";
            }
        }
    }
}
