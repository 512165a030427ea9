/*
 * Takes one gamepad, keyboard and mouse snapshot per frame and answers level and edge queries
 * against it. BeginUpdate must run before any query in a frame, and EndUpdate after them. The
 * just-pressed checks compare the current snapshot with the one EndUpdate saved, so without
 * EndUpdate a held input would read as new every frame. Four hold timers give repeating direction
 * input: a fresh press restarts that direction's timer, and EndUpdate restarts any timer that has
 * completed. InputDirectionHeld reports true on the press and again whenever the timer completes
 * while the direction stays down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace GaltaVik
{
    public static class InputManager
    {
        private static GamePadState previousPadState;
        private static KeyboardState previousKeyboardState;
        private static MouseState previousMouseState;
        private static GamePadState gamePadState;
        private static KeyboardState keyboardState;
        private static MouseState mouseState;

        /// <summary>
        /// Left-stick deflection past which a direction counts as down or held.
        /// InputDirectionPressed uses its own stricter 0.9 edge instead.
        /// </summary>
        private static float thumbstickThreshold = 0.5f;

        private static Timer upHoldTimer = new Timer();
        private static Timer downHoldTimer = new Timer();
        private static Timer leftHoldTimer = new Timer();
        private static Timer rightHoldTimer = new Timer();
        /// <summary>
        /// Length passed to each hold timer's Play, which sets the gap between repeats in
        /// InputDirectionHeld.
        /// </summary>
        private static float holdTimerLength = 180;

        /// <summary>
        /// Queries PlayerIndex.One directly, whereas BeginUpdate reads the pad for
        /// GaltaVikGame.CurrentPlayerIndex.
        /// </summary>
        public static bool ControllerAvailable
        { get { return GamePad.GetState(PlayerIndex.One).IsConnected; } }

        public static ButtonState MouseAttackButtonState
        { get { return mouseState.LeftButton; } }

        public static ButtonState MouseItemButtonState
        { get { return mouseState.MiddleButton; } }

        public static ButtonState MouseSpellButtonState
        { get { return mouseState.RightButton; } }

        public static void Initialize()
        {
        }

        public static void BeginUpdate(GameTime gameTime)
        {
            // The previous-state fields still hold last frame's snapshot at this point, which the
            // edge checks just below depend on.
            gamePadState = GamePad.GetState(GaltaVikGame.CurrentPlayerIndex);
            keyboardState = Keyboard.GetState();

            mouseState = Mouse.GetState();

            // A new press restarts that direction's timer, so the first repeat comes one full
            // interval after the press. This must follow the state reads above, because
            // InputDirectionPressed compares them with the previous snapshot.
            if (InputDirectionPressed(InputDirection.Up))
                upHoldTimer.Play(holdTimerLength);
            if (InputDirectionPressed(InputDirection.Down))
                downHoldTimer.Play(holdTimerLength);
            if (InputDirectionPressed(InputDirection.Left))
                leftHoldTimer.Play(holdTimerLength);
            if (InputDirectionPressed(InputDirection.Right))
                rightHoldTimer.Play(holdTimerLength);

            // All four timers advance every frame whether or not their direction is held.
            // InputDirectionHeld and EndUpdate then read Complete.
            upHoldTimer.Update(gameTime);
            downHoldTimer.Update(gameTime);
            leftHoldTimer.Update(gameTime);
            rightHoldTimer.Update(gameTime);
        }

        public static void EndUpdate(GameTime gameTime)
        {
            // These become the previous state for next frame's edge checks.
            previousPadState = gamePadState;
            previousKeyboardState = keyboardState;
            previousMouseState = mouseState;

            // Restarting a completed timer makes it complete again one interval later, which sets
            // the repeat rate that InputDirectionHeld sees.
            if (upHoldTimer.Complete)
                upHoldTimer.Play(holdTimerLength);
            if (downHoldTimer.Complete)
                downHoldTimer.Play(holdTimerLength);
            if (leftHoldTimer.Complete)
                leftHoldTimer.Play(holdTimerLength);
            if (rightHoldTimer.Complete)
                rightHoldTimer.Play(holdTimerLength);
        }

        /// <summary>
        /// True only on the frame the input goes from up to down. The mouse also maps to pad
        /// buttons: left click counts as attack and confirm, right click as spell, and middle click
        /// as item. The right trigger also counts as attack. For example, if AttackButton is X,
        /// then a left click, a trigger pull or X itself each return true.
        /// </summary>
        public static bool ButtonJustPressed(Buttons button)
        {
            if (button == GaltaVikGame.Settings.AttackButton || button == GaltaVikGame.Settings.ConfirmButton)
            {
                if (previousMouseState.LeftButton == ButtonState.Released && mouseState.LeftButton == ButtonState.Pressed)
                    return true;
            }
            if (button == GaltaVikGame.Settings.SpellButton)
            {
                if (previousMouseState.RightButton == ButtonState.Released && mouseState.RightButton == ButtonState.Pressed)
                    return true;
            }
            if (button == GaltaVikGame.Settings.ItemButton)
            {
                if (previousMouseState.MiddleButton == ButtonState.Released && mouseState.MiddleButton == ButtonState.Pressed)
                    return true;
            }

            if (button == GaltaVikGame.Settings.AttackButton)
            {
                if (previousPadState.IsButtonUp(Buttons.RightTrigger) && gamePadState.IsButtonDown(Buttons.RightTrigger))
                    return true;
            }

            return previousPadState.IsButtonUp(button) && gamePadState.IsButtonDown(button);
        }

        /// <summary>
        /// Treats the array as one input: true when none of its keys was down last frame and at
        /// least one is down now. Adding a second key while one is already held therefore doesn't
        /// count as a press.
        /// </summary>
        public static bool KeyJustPressed(Keys[] keys)
        {
            return (!KeyboardKeysDown(keys, previousKeyboardState) && KeyboardKeysDown(keys, keyboardState));
        }

        public static Keys[] GetPressedKeys()
        {
            return keyboardState.GetPressedKeys();
        }

        /// <summary>
        /// True if any key in the set is down in the given state; an empty array gives false.
        /// </summary>
        public static bool KeyboardKeysDown(Keys[] keys, KeyboardState keyboardState)
        {
            for (int i = 0; i < keys.Length; i++)
                if (keyboardState.IsKeyDown(keys[i]))
                    return true;
            return false;
        }

        public static bool KeyboardKeysUp(Keys[] keys) { return !KeyboardKeysDown(keys, keyboardState); }

        /// <summary>
        /// For the attack button, a held right trigger also prevents a release, matching
        /// ButtonHeld.
        /// </summary>
        public static bool ButtonReleased(Buttons button)
        {
            if (button == GaltaVikGame.Settings.AttackButton)
            {
                if (gamePadState.IsButtonDown(Buttons.RightTrigger))
                    return false;
            }

            return (gamePadState.IsButtonDown(button) == false);
        }

        public static bool KeyboardKeysHeld(Keys[] keys)
        {
            return KeyboardKeysDown(keys, keyboardState);
        }

        public static bool ButtonHeld(Buttons button)
        {
            if (button == GaltaVikGame.Settings.AttackButton)
            {
                if (gamePadState.IsButtonDown(Buttons.RightTrigger))
                    return true;
            }

            return (gamePadState.IsButtonDown(button) == true);
        }

        /// <summary>
        /// Level check with no timing: true on every frame the D-pad, the left stick past
        /// thumbstickThreshold, or any mapped key points this way.
        /// </summary>
        public static bool InputDirectionDown(InputDirection direction)
        {
            switch (direction)
            {
                case InputDirection.Down:
                    if (gamePadState.DPad.Down == ButtonState.Pressed || gamePadState.ThumbSticks.Left.Y < -thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.DownKeys))
                        return true;
                    break;
                case InputDirection.Up:
                    if (gamePadState.DPad.Up == ButtonState.Pressed || gamePadState.ThumbSticks.Left.Y > thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.UpKeys))
                        return true;
                    break;
                case InputDirection.Left:
                    if (gamePadState.DPad.Left == ButtonState.Pressed || gamePadState.ThumbSticks.Left.X < -thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.LeftKeys))
                        return true;
                    break;
                case InputDirection.Right:
                    if (gamePadState.DPad.Right == ButtonState.Pressed || gamePadState.ThumbSticks.Left.X > thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.RightKeys))
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Repeating input: true on the frame of a fresh press, and after that only on frames where
        /// the direction is still down and its timer has completed. Because EndUpdate restarts
        /// completed timers, holding a direction gives one true on the press and then one per
        /// holdTimerLength.
        /// </summary>
        public static bool InputDirectionHeld(InputDirection direction)
        {
            if (InputDirectionPressed(direction)) return true;

            switch (direction)
            {
                case InputDirection.Down:
                    if (gamePadState.DPad.Down == ButtonState.Pressed || gamePadState.ThumbSticks.Left.Y < -thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.DownKeys))
                    {
                        if (downHoldTimer.Complete)
                            return true;
                    }
                    break;
                case InputDirection.Up:
                    if (gamePadState.DPad.Up == ButtonState.Pressed || gamePadState.ThumbSticks.Left.Y > thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.UpKeys))
                    {
                        if (upHoldTimer.Complete)
                            return true;
                    }
                    break;
                case InputDirection.Left:
                    if (gamePadState.DPad.Left == ButtonState.Pressed || gamePadState.ThumbSticks.Left.X < -thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.LeftKeys))
                    {
                        if (leftHoldTimer.Complete)
                            return true;
                    }
                    break;
                case InputDirection.Right:
                    if (gamePadState.DPad.Right == ButtonState.Pressed || gamePadState.ThumbSticks.Left.X > thumbstickThreshold || KeyboardKeysHeld(GaltaVikGame.Settings.RightKeys))
                    {
                        if (rightHoldTimer.Complete)
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Edge check that passes on any one of three things: the D-pad going from released to
        /// pressed, the left stick crossing 0.9 on this frame, or the key set going from none down
        /// to some down. A stick held at 0.7 passes thumbstickThreshold and counts as down, but it
        /// never counts as a fresh press.
        /// </summary>
        public static bool InputDirectionPressed(InputDirection direction)
        {
            switch (direction)
            {
                case InputDirection.Down:
                    if ((gamePadState.DPad.Down == ButtonState.Pressed && previousPadState.DPad.Down == ButtonState.Released) ||
                        (gamePadState.ThumbSticks.Left.Y < -0.9f && previousPadState.ThumbSticks.Left.Y >= -0.9f) || KeyJustPressed(GaltaVikGame.Settings.DownKeys))
                        return true;
                    break;
                case InputDirection.Up:
                    if ((gamePadState.DPad.Up == ButtonState.Pressed && previousPadState.DPad.Up == ButtonState.Released) ||
                        (gamePadState.ThumbSticks.Left.Y > 0.9f && previousPadState.ThumbSticks.Left.Y <= 0.9f) || KeyJustPressed(GaltaVikGame.Settings.UpKeys))
                        return true;
                    break;
                case InputDirection.Left:
                    if ((gamePadState.DPad.Left == ButtonState.Pressed && previousPadState.DPad.Left == ButtonState.Released) ||
                        (gamePadState.ThumbSticks.Left.X < -0.9f && previousPadState.ThumbSticks.Left.X >= -0.9f) || KeyJustPressed(GaltaVikGame.Settings.LeftKeys))
                        return true;
                    break;
                case InputDirection.Right:
                    if ((gamePadState.DPad.Right == ButtonState.Pressed && previousPadState.DPad.Right == ButtonState.Released) ||
                        (gamePadState.ThumbSticks.Left.X > 0.9f && previousPadState.ThumbSticks.Left.X <= 0.9f) || KeyJustPressed(GaltaVikGame.Settings.RightKeys))
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Checks the sixteen configured action key sets in turn and returns at the first one that
        /// holds the key.
        /// </summary>
        public static bool KeyInUse(Keys key)
        {
            if (InKeySet(GaltaVikGame.Settings.AttackKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.JumpKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.DashKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.SpellKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.ItemKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.EquipNextSpellKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.EquipPrevSpellKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.ToggleMapKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.ConfirmKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.BackKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.DownKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.UpKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.LeftKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.RightKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.StatMenuKeys, key)) return true;
            if (InKeySet(GaltaVikGame.Settings.UseMenuKeys, key)) return true;
            return false;
        }

        /// <summary>
        /// Linear search; an empty set gives false.
        /// </summary>
        public static bool InKeySet(Keys[] keySet, Keys key)
        {
            for (int i = 0; i < keySet.Length; i++)
                if (keySet[i] == key) return true;
            return false;
        }
    }
}
