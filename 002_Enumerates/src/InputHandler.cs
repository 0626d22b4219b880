using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace TALBETRA
{
    /// <summary>
    /// An object that can be used to query button press state for individual block events in a game.
    /// </summary>
    /// <param name="E">
    /// An Enum type corresponding to the block events that can be queried.
    /// </param>
    public class InputHandler<E>
    {
        public InputHandler(Game game)
        {
            this.engine = game;
        }


        // The engine
        Game engine;
        public float ThumbstickThreshold
        {
            get { return thumbstickThreshold; }
            set
            {
                // Values outside 0..1 are clamped. At 1.0 an axis can never exceed the threshold,
                // so that direction never counts as pressed.
                thumbstickThreshold = MathHelper.Clamp(value, 0.0f, 1.0f);
            }
        }
        float thumbstickThreshold = 0.3f;
        public float TriggerThreshold
        {
            get { return triggerThreshold; }
            set
            {
                triggerThreshold = MathHelper.Clamp(value, 0.0f, 1.0f);
            }
        }
        float triggerThreshold = 0.25f;

        // Blocking is a mechanism by which everything can block all input.
        // Mainly used by GUI.
        bool blocking;
        /// <summary>
        /// Emptied in every UpdateState, so consuming lasts one frame.
        /// </summary>
        HashSet<E> consumedInput = new HashSet<E>();

        // Bind input types to to game block events
        Dictionary<E, List<GamePadInputs>> gamePadBindings = new Dictionary<E, List<GamePadInputs>>();

        // States for the four players, saved over the last three frames
        GamePadState[] gamePadState = new GamePadState[4];
        /// <summary>
        /// Snapshots are shifted each frame. Pressed and Released compare the previous snapshot
        /// with the current one. Down reads only the previous snapshot.
        /// </summary>
        GamePadState[] gamePadStateLast = new GamePadState[4];
        GamePadState[] gamePadStateSecondLast = new GamePadState[4];

        // Map a block event to a particular controller button type
        public void Map(E input, GamePadInputs stroke)
        {
            // One event may map to several inputs. A query succeeds if any of them matches.
            if (!gamePadBindings.ContainsKey(input))
                gamePadBindings.Add(input, new List<GamePadInputs>());
            gamePadBindings[input].Add(stroke);
        }



        //Rumbling stuff
        List<RumbleEvent> rumbleEvents = new List<RumbleEvent>();
        public void AddRumbleEvent(RumbleEvent toAdd)
        {
            rumbleEvents.Add(toAdd);
        }
        public void RemoveRumbleEvent(RumbleEvent toRemove)
        {
            rumbleEvents.Remove(toRemove);
        }

        /// <summary>
        /// Called once every game frame to fetch the latest input button state.
        /// This method should not be called from outside the engine.
        /// </summary>
        internal void UpdateState()
        {
            // Loop over the players
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex index = (PlayerIndex)i;

                // Store & get input from the last three frames to compare states
                gamePadStateSecondLast[i] = gamePadStateLast[i];
                gamePadStateLast[i] = gamePadState[i];
                gamePadState[i] = GamePad.GetState(index);
                float leftHand = 0, rightHand = 0;
                // Iterates over a copy because expired events are removed from rumbleEvents inside
                // the loop.
                foreach (RumbleEvent rumble in rumbleEvents.Where(x => x.Affected == index).ToArray())
                {
                    // An event with Time n vibrates for n updates. It is dropped on the update
                    // after it reaches zero.
                    if (rumble.Time <= 0)
                    {
                        rumbleEvents.Remove(rumble);
                        continue;
                    }
                    switch (rumble.Type) 
                    {
                        case RumbleType.LowFrequency:
                            // The strongest event per motor wins. Amounts are not added together.
                            leftHand = Math.Max(leftHand, rumble.Amount);
                            break;
                        case RumbleType.HighFrequency:
                            rightHand = Math.Max(rightHand, rumble.Amount);
                            break;
                    }
                    
                    rumble.Time--;
                    }
                // Set for every player on every update, so the motors fall back to zero once no
                // events remain.
                GamePad.SetVibration(index, leftHand, rightHand);
                }
            // Consumption and ConsumeAll blocking hold only until the next UpdateState.
            consumedInput.Clear();
            blocking = false;
            }

        /// <summary>
        /// Gets the value of a vector- based input.
        /// </summary>
        public Vector2 GetVector(VectorInputs input, PlayerIndex index)
        {
            // An inactive window or blocked input reads as a centred stick.
            if (engine.IsActive && !blocking)
            {
                switch (input)
                {
                    case VectorInputs.ThumbstickLeft:
                        return gamePadState[(int)index].ThumbSticks.Left;
                    default:
                        // Every VectorInputs value other than ThumbstickLeft reads the right
                        // stick.
                        return gamePadState[(int)index].ThumbSticks.Right;
                }
            }
            else
                return Vector2.Zero;
        }

        /// <summary>
        /// Checks whether a block event is in a certain state.
        /// Returns true if the action maps one of its inputs on that state.
        /// </summary>
        public bool Get(E input, InputState inputState, PlayerIndex index)
        {
            return Get(input, inputState, index, false);
        }

        /// <summary>
        /// Checks whether a block event is in a certain state.
        /// Returns true if the action maps one of its inputs on that state.
        /// Can consume input on first scenario
        /// </summary>
        public bool Get(E input, InputState inputState, PlayerIndex index, bool consumeInput)
        {
            // If the game is active and input isn't blocked
            if (engine.IsActive && !blocking)
            {
                // If player does not criteria fulfill, break
                if (!FulfillsCriteria(input, inputState, index, consumeInput)) return false;
                // Player does fulfill criteria
                return true;
            }

            // Game is not active or input is blocked
            return false;
        }

        bool FulfillsCriteria(E input, InputState inputState, PlayerIndex index, bool consumeInput)
        {
            // If the input is consumed; return false if the given inputstate is not down (since functions that only listen to down inputs has no responsibility over the consuming)
            if (consumedInput.Contains(input) && inputState != InputState.Down) return false;
            bool fulfillsCriteria = false;
            switch (inputState)
            {
                case InputState.Pressed:
                    // An event with no bindings is never fulfilled.
                    if (gamePadBindings.ContainsKey(input))
                    {
                        foreach (var pad in gamePadBindings[input])
                        {
                            // If the button was released last frame, and is now pressed
                            if (GetGamePadButtonState(gamePadStateLast[(int)index], gamePadStateSecondLast[(int)index], pad) ==
                                ButtonState.Released &&
                                GetGamePadButtonState(gamePadState[(int)index], gamePadStateLast[(int)index], pad) ==
                                ButtonState.Pressed)
                                fulfillsCriteria = true;
                        }
                    }
                    break;
                case InputState.Down:
                    if (gamePadBindings.ContainsKey(input))
                    {
                        foreach (var pad in gamePadBindings[input])
                        {
                            // If the button was pressed last frame
                            if (GetGamePadButtonState(gamePadStateLast[(int)index], gamePadStateSecondLast[(int)index], pad) ==
                                ButtonState.Pressed)
                                fulfillsCriteria = true;
                        }
                    }
                    break;
                case InputState.Released:
                    if (gamePadBindings.ContainsKey(input))
                    {
                        foreach (var pad in gamePadBindings[input])
                        {
                            // If the button was pressed last frame, but released this one
                            if (GetGamePadButtonState(gamePadStateLast[(int)index], gamePadStateSecondLast[(int)index], pad) ==
                                ButtonState.Pressed &&
                                GetGamePadButtonState(gamePadState[(int)index], gamePadStateLast[(int)index], pad) ==
                                ButtonState.Released)
                                fulfillsCriteria = true;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Only a successful query consumes, so a failed check does not hide the event from
            // other listeners.
            if (consumeInput)
                if (fulfillsCriteria)
                    Consume(input);
            // If the input fulfills criteria return true, false otherwise
            return fulfillsCriteria;
        }

        /// <summary>
        /// Consume a block event so that it will act as if it were in a released state.
        /// In effect, this will hide any input from other listeners to the consumed block
        /// event during a frame update.
        /// </summary>
        public void Consume(E input)
        {
            // A HashSet, so consuming twice has no further effect.
            consumedInput.Add(input);
        }

        /// <summary>
        /// Consume all block event so that they will act as if it were in a released state.
        /// In effect, this is a quick way to stop all user input during a frame update. 
        /// This method is useful if it is determined that the user input should not be 
        /// recognized anywhere outside of the current state.
        /// </summary>
        public void ConsumeAll()
        {
            // Unlike Consume, this also blocks Down queries and GetVector.
            blocking = true;
        }

        private ButtonState GetGamePadButtonState(GamePadState state, GamePadState stateLast, GamePadInputs input)
        {
            // Find out if the engine is active. In case it is not, return released
            if (engine.IsActive)
            {
                switch (input)
                {
                    case GamePadInputs.Left:
                        return state.DPad.Left;
                    case GamePadInputs.Right:
                        return state.DPad.Right;
                    case GamePadInputs.Up:
                        return state.DPad.Up;
                    case GamePadInputs.Down:
                        return state.DPad.Down;
                    case GamePadInputs.A:
                        return state.Buttons.A;
                    case GamePadInputs.B:
                        return state.Buttons.B;
                    case GamePadInputs.X:
                        return state.Buttons.X;
                    case GamePadInputs.Y:
                        return state.Buttons.Y;
                    case GamePadInputs.Start:
                        return state.Buttons.Start;
                    case GamePadInputs.Back:
                        return state.Buttons.Back;
                    case GamePadInputs.BigButton:
                        return state.Buttons.BigButton;
                    case GamePadInputs.BumperLeft:
                        return state.Buttons.LeftShoulder;
                    case GamePadInputs.BumperRight:
                        return state.Buttons.RightShoulder;
                    case GamePadInputs.TriggerLeft:
                        // Strictly greater, so a trigger exactly at the threshold is released.
                        if (state.Triggers.Left > TriggerThreshold)
                            return ButtonState.Pressed;
                        return ButtonState.Released;
                    case GamePadInputs.TriggerRight:
                        if (state.Triggers.Right > TriggerThreshold)
                            return ButtonState.Pressed;
                        return ButtonState.Released;
                    case GamePadInputs.ThumbstickLeftLeft:
                        // Thumbstick Y is positive upwards, the opposite of screen y.
                        if (state.ThumbSticks.Left.X < -ThumbstickThreshold)
                            return ButtonState.Pressed;
                        return ButtonState.Released;
                    case GamePadInputs.ThumbstickLeftRight:
                        if (state.ThumbSticks.Left.X > ThumbstickThreshold)
                            return ButtonState.Pressed;
                        return ButtonState.Released;
                    case GamePadInputs.ThumbstickLeftUp:
                        if (state.ThumbSticks.Left.Y > ThumbstickThreshold)
                            return ButtonState.Pressed;
                        return ButtonState.Released;
                    case GamePadInputs.ThumbstickLeftDown:
                        if (state.ThumbSticks.Left.Y < -ThumbstickThreshold)
                            return ButtonState.Pressed;
                        return ButtonState.Released;
                    // Only the left stick has directional mappings. Any other input reads as
                    // released.
                    default:
                        return ButtonState.Released;
                }
            }

            return ButtonState.Released;
        }
    }
}
