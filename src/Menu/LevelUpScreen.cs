/*
 * Runs the level-up menu. LoadPlayer records the player's current stats as text and as start
 * values, advances the player's level and looks up how many attribute points to hand out. Update
 * moves a cursor over four attribute rows (2 to 5) and a Continue entry (6). Right and Left add or
 * remove a point on the selected attribute and rebuild the player's attributes as start plus
 * added. Draw shows the recorded values beside the live player values and highlights changes in
 * yellow. Confirming Continue with points left pushes a message box; otherwise HP and MP are
 * refilled, field music resumes and the screen pops. LoadPlayer must run before Draw or Update,
 * which both read player.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik.Menu
{
    class LevelUpScreen : MenuScreen
    {
        /// <summary>
        /// Reused message box, created in the constructor and initialized and loaded together with
        /// this screen. It is pushed when Continue is confirmed with unspent points.
        /// </summary>
        MessageBoxScreen messageBox;
        Texture2D levelUpScreen;
        /// <summary>
        /// Total points assigned across the four attributes. pointsToAdd - AddedPoints is what
        /// remains, and Right only adds while that is positive, so the remainder never drops below
        /// zero.
        /// </summary>
        protected int AddedPoints
        {
            get
            {
                return STRAdded + TGHAdded + VITAdded + INTAdded;
            }
        }
        Player player;
        /// <summary>
        /// These text values are captured in LoadPlayer before the level advances and are drawn as
        /// the "before" column.
        /// </summary>
        string playerHP;
        string playerLevel;
        string playerMP;
        string playerATK;
        string playerDEF;
        string playerSTR;
        string playerTGH;
        string playerVIT;
        string playerINT;
        string playerMPower;
        StatTypes currentStatType = StatTypes.STR;
        /// <summary>
        /// Start values captured in LoadPlayer. Each change sets an attribute to start plus added
        /// instead of incrementing it, so repeated presses cannot drift from the allocation.
        /// </summary>
        int startSTR, startTGH, startVIT, startINT, startATK, startDEF, startMPower;
        int STRAdded, TGHAdded, VITAdded, INTAdded;
        /// <summary>
        /// Replaced in LoadPlayer by the points for the new level.
        /// </summary>
        int pointsToAdd = 5;

        /// <summary>
        /// Shared builder that formats every number drawn. Each use begins with Set to clear the
        /// previous contents.
        /// </summary>
        GarbageFreeStringBuilder stringBuilder = new GarbageFreeStringBuilder();

        
        #region Constructor
        public LevelUpScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            messageBox = new MessageBoxScreen(game, graphicsDevice, content, spriteBatch);
           
        }
        #endregion

        #region Initialization
        public override void Initialize()
        {
            messageBox.Initialize();
            base.Initialize();
        }

        public override void LoadContent()
        {
            levelUpScreen = Content.Load<Texture2D>("Menu//LevelUp");
            messageBox.LoadContent();
            base.LoadContent();
        }
        #endregion

        #region Player Methods

        /// <summary>
        /// The order matters. Every snapshot is taken before AdvanceLevel, so the "before" column
        /// and the start values hold the pre-level-up numbers that Draw compares against.
        /// </summary>
        public void LoadPlayer(Player player)
        {
            this.player = player;
            playerHP = player.MaxHP.ToString();
            playerMP = player.MaxMP.ToString();
            // For example, level 3 produces "3 => 4".
            playerLevel = player.Level.ToString() + " => " + (player.Level + 1).ToString();
            playerATK = player.Attack.ToString();
            playerDEF = player.Defense.ToString();
            playerSTR = player.Strength.ToString();
            playerTGH = player.Toughness.ToString();
            playerVIT = player.Vitality.ToString();
            playerINT = player.BaseIntelligence.ToString();
            playerMPower = player.MagicPower.ToString();
            startSTR = player.Strength;
            startTGH = player.Toughness;
            startVIT = player.Vitality;
            startINT = player.BaseIntelligence;
            startATK = player.Attack;
            startDEF = player.Defense;
            startMPower = player.MagicPower;
            STRAdded = 0;
            TGHAdded = 0;
            VITAdded = 0;
            INTAdded = 0;
            player.AdvanceLevel();
            // The table is indexed by the new level minus one, so advancing from 3 to 4 reads
            // LevelUps[3]. The table must have an entry at that index.
            pointsToAdd = GaltaVikGame.LevelUps[player.Level - 1].AttributePoints;
            // The cursor range on this screen is 2 to 6. It starts on the STRENGTH row.
            cursorSelection = 2;
           
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws one attribute row: the label at x 218, the old value at 310, "+added" at 330,
        /// "=&gt;" at 344 and the resulting value at 358. For example, a start of 10 with 2 added
        /// reads "10 +2 =&gt; 12", with "+2" and "12" in yellow. Once no points are assigned to the
        /// row, everything stays white.
        /// </summary>
        protected void DrawStat(string statName, string startStr, int added, int baseAmt, int y)
        {
            spriteBatch.DrawString(font, statName, new Vector2(218, y), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, startStr, new Vector2(310, y), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            stringBuilder.Set("+");
            stringBuilder.Append(added, 0);

            Color positive = Color.White;
            if (added > 0)
                positive = Color.Yellow;

            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(330, y), positive, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "=>", new Vector2(344, y), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            stringBuilder.Set("");
            stringBuilder.Append(baseAmt,0);
            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(358, y), positive, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

        }

        public override void Draw(GameTime gameTime)
        {

            // PointClamp gives nearest-neighbour sampling, so the scaled text and background stay
            // unfiltered.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

            spriteBatch.Draw(levelUpScreen, Vector2.Zero, Color.White);

            spriteBatch.DrawString(font, "LEVEL UP!", new Vector2(150, 28), Color.Yellow,0, Vector2.Zero, 2, SpriteEffects.None, 0);

            spriteBatch.DrawString(font, "LEVEL:", new Vector2(55, 80), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, playerLevel, new Vector2(125, 80), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);


            spriteBatch.DrawString(font, "HP:", new Vector2(55, 100), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, playerHP, new Vector2(125, 100), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "=>", new Vector2(148, 100), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            stringBuilder.Set("");
            // The new HP and MP values are drawn yellow every time. ATK, DEF and MPOWER below turn
            // yellow only when they exceed the values recorded in LoadPlayer.
            stringBuilder.Append(player.MaxHP, 3);
            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(160, 100), Color.Yellow, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);



            spriteBatch.DrawString(font, "MP:", new Vector2(55, 110), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, playerMP, new Vector2(125, 110), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "=>", new Vector2(148, 110), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            stringBuilder.Set("");
            stringBuilder.Append(player.MaxMP,3);
            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(160, 110), Color.Yellow, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

            spriteBatch.DrawString(font, "ATTACK:", new Vector2(55, 125), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, playerATK, new Vector2(125, 125), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "=>", new Vector2(148, 125), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            // Yellow only when the live value is above the snapshot taken before the level-up.
            Color color = Color.White;
            if (player.Attack > startATK)
            {
                color = Color.Yellow;
            }
            stringBuilder.Set("");
            stringBuilder.Append(player.Attack,3);
            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(160, 125), color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

            spriteBatch.DrawString(font, "DEFENSE:", new Vector2(55, 135), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, playerDEF, new Vector2(125, 135), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "=>", new Vector2(148, 135), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            color = Color.White;
            if (player.Defense > startDEF)
            {
                color = Color.Yellow;
            }
            stringBuilder.Set("");
            stringBuilder.Append(player.Defense,3);
            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(160, 135), color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

            spriteBatch.DrawString(font, "MPOWER:", new Vector2(55, 145), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, playerMPower, new Vector2(125, 145), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "=>", new Vector2(148, 145), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            color = Color.White;
            if (player.MagicPower > startMPower)
            {
                color = Color.Yellow;
            }
            stringBuilder.Set("");
            stringBuilder.Append(player.MagicPower,3);
            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(160, 145), color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);



            // Rows sit at y 80, 95, 110 and 125, a 15-pixel step that matches the cursor formula
            // below.
            DrawStat("STRENGTH:", playerSTR, STRAdded, player.Strength, 80);
            DrawStat("TOUGHNESS:", playerTGH, TGHAdded, player.Toughness, 95);
            DrawStat("VITALITY:", playerVIT, VITAdded, player.Vitality, 110);
            DrawStat("INTELLIGENCE:", playerINT, INTAdded, player.BaseIntelligence, 125);
            

            stringBuilder.Set("Points Available: ");
            // Shows the remaining points. For example, 5 given with 3 assigned shows 2.
            stringBuilder.Append(pointsToAdd - AddedPoints,0);
            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(150, 60), Color.Yellow);

            // On an attribute row (2 to 5), a blinking underscore and that stat's description are
            // drawn. On Continue (6), a small cursor sprite is drawn instead.
            if (cursorSelection < 6)
            {
                // The underscore is drawn only while SlowFlickerOn is set, which makes it blink.
                if (GaltaVikGame.SlowFlickerOn)
                {
                    int x = 335;
                    // y = 80 + 15 * (cursorSelection - 2), so row 2 gives 80 and row 5 gives 125.
                    // This lines the underscore up with the DrawStat rows.
                    spriteBatch.DrawString(font, "_", new Vector2(x, 80 + 15 * (cursorSelection - 2)), Color.White);
                }

                Vector2 stringPosition = new Vector2(50, 160);
                string statDescription = String.Empty;

                if (cursorSelection == 2)
                {
                    statDescription = "STRENGTH - Affects damage dealt. Increase to deal more damage.";
                }
                else if (cursorSelection == 3)
                {
                    statDescription = "TOUGHNESS - Affects defense. Increase to take less damage.";
                }
                else if (cursorSelection == 4)
                {
                    statDescription = "VITALITY - Affects hit points. Increase to withstand more damage.";
                }
                else if (cursorSelection == 5)
                {
                    statDescription = "INTELLIGENCE - Increase to add magic points & increase spell power.";
                }

                spriteBatch.DrawString(font, statDescription, stringPosition, Color.Yellow);

            }
            else
            {
                // Only reached when cursorSelection is 6, giving y = 132 + 60 = 192, next to
                // "Continue" at 188.
                spriteBatch.Draw(smallCursor, new Vector2(300, 132 + 15 * (cursorSelection - 2)), Color.White);
            }


            spriteBatch.DrawString(font, "Continue", new Vector2(310, 188), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);


            spriteBatch.End();

            

            base.Draw(gameTime);
        }
        #endregion

        #region Updating

        public override void Update(GameTime gameTime)
        {
            // The directions form an else-if chain, so only one direction is handled per frame.
            if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                // The cursor is clamped to 2 to 6. The sound still plays when the cursor is
                // already at the limit.
                if (cursorSelection < 6)
                    cursorSelection++;

                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Up))
            {
                if (cursorSelection > 2)
                    cursorSelection--;

                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Right))
            {
                // On the Continue row no branch matches, so value stays 0 and no allocation
                // changes. The attributes are still rewritten from their start and added values.
                int value = 0;

                if (cursorSelection == 2)
                {
                    value = STRAdded;
                }
                else if (cursorSelection == 3)
                {
                    value = TGHAdded;
                }
                else if (cursorSelection == 4)
                {
                    value = VITAdded;
                }
                else if (cursorSelection == 5)
                {
                    value = INTAdded ;
                }


                // Adds a point only while some remain. With 5 given and 5 assigned, Right leaves
                // the value unchanged.
                if (pointsToAdd - AddedPoints > 0)
                    value++;

                if (cursorSelection == 2)
                {
                    STRAdded = value;
                }
                else if (cursorSelection == 3)
                {
                    TGHAdded = value;
                }
                else if (cursorSelection == 4)
                {
                    VITAdded = value;
                }
                else if (cursorSelection == 5)
                {
                    INTAdded = value;
                }
                
                

                // Attributes are rebuilt from the snapshots rather than adjusted, so each always
                // equals its start value plus its allocation.
                player.Strength = startSTR + STRAdded;
                player.Toughness = startTGH + TGHAdded;
                player.Intelligence = startINT + INTAdded;
                player.Vitality = startVIT + VITAdded;

                // Runs after every Right press, even when no value changed.
                player.RecalcStatBonuses();
                  

                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Left))
            {
                int value = 0;
                if (cursorSelection == 2)
                {
                    value = STRAdded;
                }
                else if (cursorSelection == 3)
                {
                    value = TGHAdded;
                }
                else if (cursorSelection == 4)
                {
                    value = VITAdded;
                }
                else if (cursorSelection == 5)
                {
                    value = INTAdded;
                }

                // A point can only be removed from an attribute that has one. Unlike Right, the
                // sound plays only when a point is actually removed.
                if (value > 0)
                {
                    value--;

                    GaltaVikGame.PlaySFX("CursorMoved");
                }
                if (cursorSelection == 2)
                {
                    STRAdded = value;
                }
                else if (cursorSelection == 3)
                {
                    TGHAdded = value;
                }
                else if (cursorSelection == 4)
                {
                    VITAdded = value;
                }
                else if (cursorSelection == 5)
                {
                    INTAdded = value;
                }

                player.Strength = startSTR + STRAdded;
                player.Toughness = startTGH + TGHAdded;
                player.Intelligence = startINT + INTAdded;
                player.Vitality = startVIT + VITAdded;

                player.RecalcStatBonuses();
            }

            // Confirm is checked after direction handling in the same frame, whatever direction
            // was pressed.
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) ||
              InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                if (cursorSelection == 6)
                {
                    // Continuing is blocked while any point is unassigned. The message box is
                    // pushed on top of this screen.
                    if (pointsToAdd - AddedPoints > 0)
                    {
                        messageBox.Message = "You must assign all points\nbefore continuing." ;
                        GaltaVikGame.PushScreen(messageBox);
                        GaltaVikGame.PlaySFX("Prohibited");
                    }
                    else
                    {
                        // HP and MP are refilled to the new maxima before the screen closes.
                        player.HP = player.MaxHP;
                        player.MP = player.MaxMP;

                        GaltaVikGame.FieldScreen.ResumeMusic();
                        GaltaVikGame.PopScreen(this);
                    }
                }

            }


            base.Update(gameTime);
        }


        #endregion


    }
}
