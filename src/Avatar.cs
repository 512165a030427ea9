/*
 * Gives a map character its sprite-sheet data, a table of per-state behaviour objects indexed by
 * AvatarStateType, and timers for attacks, spell casting and jumps. Initialize and LoadContent
 * pass through that table to every non-null state, and LoadContent also loads the "Colorize"
 * effect. ChangeState, Push and RestorePreDamageState switch the active entry that CurrentState
 * returns. Movement goes through CorrectCollision, which trims a requested step against walkable
 * tiles, then rejects it on chests, closed doors, fences, other characters, warps or camera
 * limits, and finally clamps it to the map. PixelCollision and WeaponPixelCollision decide contact
 * from the alpha values of per-pixel collision arrays.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using TiledLib;
using GaltaVik.States;
#endregion

namespace GaltaVik
{
	public class Avatar : DrawableEntity
	{
		#region Properties
		protected Texture2D shadow;
		
		protected SpriteEffects spriteEffects = SpriteEffects.None;
		
		protected Texture2D spriteSheet;
		/// <summary>
		/// Colors of the whole sprite sheet, row-major with spriteSheet.Width pixels per row; only
		/// the alpha channel is read, and a nonzero alpha counts as solid.
		/// </summary>
		protected Color[] spriteCollisionSheet;
		/// <summary>
		/// Frame order that runs 0, 1, 2 and then back through 1.
		/// </summary>
		protected int[] animSequence = new int[]{0, 1, 2, 1};
		/// <summary>
		/// Top-left pixel of the current frame inside the sheet; PixelCollision adds these to
		/// frame-local coordinates before indexing spriteCollisionSheet.
		/// </summary>
		protected int spriteSheetX = 0;
		protected int spriteSheetY = 0;
		protected Color color = Color.White;
		
		protected int spriteWidth = 24;
		protected int spriteHeight = 32;
		
		
		protected float animTimer = 0;
		
		/// <summary>
		/// Milliseconds into an attack. StartAttackTimer jumps straight to a third of
		/// AttackTimerLength, and UpdateAttackTimer wraps it to 0 once it passes the full length,
		/// so IsAttacking is true from the start until the wrap. With the default 500 it starts at
		/// about 166.7 and the attack lasts about 333 ms.
		/// </summary>
		protected float attackTimer = 0;
		protected float attackTimerLength = 500;
		
		protected float opacity = 1f;
		
		protected AvatarStateType currentStateType;
		protected AvatarState[] states;
		
		protected Vector2 heading = Vector2.UnitY;
		protected Vector2 velocity = Vector2.Zero;
		protected Vector2 side = Vector2.Zero;
		
		/// <summary>
		/// Share of the sprite height above the environment collision box. At 0.5 with height 32,
		/// the box starts 16 pixels below Position.Y, so only the lower body meets walls.
		/// </summary>
		protected float spriteHeightCollisionPercent = 0.5f;
		
		protected SteeringBehaviors steeringBehaviors;

		protected float castSpellFrequency = 7500;
		protected Timer castSpellTimer = new Timer();
		/// <summary>
		/// Casting lasts this many milliseconds once StartCastingTimer runs; IsCasting reads
		/// castingTimer.
		/// </summary>
		protected float castingTimerLength = 500;
		protected Timer castingTimer = new Timer();
			
		protected virtual SpriteSheet WeaponSpriteSheet
		{
			get
			{
				return null;
			}
		}
		protected int weaponSpriteSheetX;
		protected int weaponSpriteSheetY;
		protected int weaponPositionOffsetX;
		protected int weaponPositionOffsetY;
		
		protected bool keepInCameraView = false;
		
		protected Microsoft.Xna.Framework.Graphics.Effect colorize;

		protected float speedMultiplier = 1;

		protected string statusText;

		/// <summary>
		/// State that RestorePreDamageState returns to; that method sets it back to Default
		/// afterwards.
		/// </summary>
		protected AvatarStateType preDamageStateType;

		protected float colorizeAmt = 0.5f;

		
		public int StatusTextYOffset { get; set; }

		protected virtual float JumpHeight
		{
			get
			{
				return -30;
			}
		}

		protected virtual float JumpLength
		{
			get
			{
				return 750;
			}
		}

		protected bool moveEnabled = true;
		/// <summary>
		/// Jumping reports whether this timer is running, and Jump starts it for JumpLength
		/// milliseconds.
		/// </summary>
		protected Timer jumpTimer = new Timer();
		protected int jumpOffset = 0;
		public float JumpOffset { get { return jumpOffset; } }
		
		public virtual bool FadeToPurpleOnDeath
		{
			get { return true; }
		}

		public virtual bool MoveEnabled
		{
			get
			{
				return moveEnabled;
			}
			set
			{
				moveEnabled = value;
			}
		}

		public float ColorizeAmt
		{
			get
			{
				return colorizeAmt;
			}
			set
			{
				colorizeAmt = value;
			}
		}

		public Vector2 BaseStatusTextPosition
		{
			get
			{
				Vector2 result = Position;
				// Centers the text over the sprite and lifts it one text height above Position.
				// For example, a width of 24 with text 40 wide gives an X shift of (24 - 40) / 2 =
				// -8.
				result.X += (spriteWidth - FieldScreen.GetTextWidth(statusText)) / 2;
				result.Y -= FieldScreen.GetTextHeight(statusText);
				return result;
			}
		}
		
		protected float AttackTimerLength
		{
			get
			{
				return attackTimerLength;
			}	
		}
	
		public float SpeedMultiplier
		{
			get
			{
				return speedMultiplier;
			}
			set
			{
				speedMultiplier = value;
			}
		}
	
		protected virtual float AnimLength
		{	
			get
			{
				return 500;
			}
		}

		public Color Color
		{
			get { return color; }
			set
			{
				color = value;
			}
		}
		
		/// <summary>
		/// Bottom quarter of the sprite. For 24x32 at (X, Y) it is the rectangle at (X, Y + 24)
		/// with size 24x8.
		/// </summary>
		public Rectangle WorldSpaceFootBox
		{
    		get
    		{
    			return new Rectangle((int)Position.X, (int)(Position.Y + spriteHeight*0.75f), 
    			                     spriteWidth, (int)(spriteHeight*0.25f));
    		}
    	}
		
		public bool Jumping
		{
			get
			{
				return jumpTimer.Running;
			}
		}

		public virtual bool KeepInCameraView
		{
			get
			{
				return keepInCameraView;
			}
			set
			{
				keepInCameraView = value;
			}
		}

		public virtual bool IsCasting
		{
			get
			{
				// True only while castingTimer is running and not yet complete.
				return castingTimer.Running && !castingTimer.Complete;
			}
		}


		public virtual bool IsAttacking
		{
			get
			{
				return attackTimer >= AttackTimerLength/3;
			}
		}

		public Vector2 Heading
		{
			get { return heading; }
			set { heading = value; }
		}

		public Vector2 Velocity
		{
			get { return velocity; }
		}

		public virtual float MaxSpeed
		{
			get
			{
				return 1.0f;
			}
		}


		public virtual int EnvironmentCollisionHalo
		{
			get
			{
				return 0;
			}
		}
		

		public virtual bool EnvironmentCollisionDisabled
		{
			get
			{
				return false;
			}
		}

		public virtual AvatarCollisionType CollisionType
		{
			get
			{
				return AvatarCollisionType.PerPixel;
			}
		}
		
		protected virtual int CollisionBoxPadding
		{
			get
			{
				return 0;
			}
		}
		
		public virtual bool FlashWhileTakingDamage
		{
			get
			{
				return false;
			}
		}
		
		

		public float Opacity
		{
			get { return opacity; }
			set { opacity = value; }
		}

		public virtual int SpriteHeight
		{
			get
			{
				return spriteHeight;
			}
		}

		public virtual int SpriteWidth
		{
			get
			{
				return spriteWidth;
			}
		}

		/// <summary>
		/// The base constructor leaves Default, Idle, Casting and Initiating as null, so this can
		/// return null; callers such as ChangeState check before using it.
		/// </summary>
		public AvatarState CurrentState
		{
    	    get
    	    {
				return states[(int)currentStateType];
			}
    	}

		public AvatarStateType CurrentStateType
		{
			get
			{
				return currentStateType;
			}
		}

		public bool InActiveArea
		{
			get
			{
				return FieldScreen.ActivityBounds.Intersects(WorldSpaceCollisionBox);
			}
		}
		
		public int SpriteSheetWidth { get { return spriteSheet.Width; } }
		public int SpriteSheetX { get { return spriteSheetX; } }
		public int SpriteSheetY { get { return spriteSheetY; } }
		public Color[] SpriteCollisionSheet {get { return spriteCollisionSheet; } }
		
		public override Rectangle WorldSpaceCollisionBox
		{
    		get
    		{
    			return new Rectangle((int)Position.X, (int)Position.Y, spriteWidth, spriteHeight);
    		}
    	}

		public Rectangle WeaponWorldRectangle
		{
    		get
    		{
    			return new Rectangle((int)(Position.X + weaponPositionOffsetX), 
    			                     (int)(Position.Y + weaponPositionOffsetY), 
    			                     WeaponSpriteSheet.SpriteWidth, 
    			                     WeaponSpriteSheet.SpriteHeight);
    		}
    	}

		public Rectangle CollisionWorldSpaceRectangle
		{
    		get
    		{
    			// Grows the sprite box by the padding on every side. A padding of 2 on a 24x32
    			// sprite gives a 28x36 box that starts 2 pixels left of and above Position.
    			return new Rectangle((int)Position.X - CollisionBoxPadding, (int)Position.Y - CollisionBoxPadding, 
    			                     spriteWidth + CollisionBoxPadding*2, spriteHeight + CollisionBoxPadding*2);
    		}
    	}
		
		public AvatarDirection Direction
    	{
    		get
    		{
    			// The horizontal direction wins only when it is strictly larger. Exact diagonals
    			// fall to the vertical branch, and a zero heading ends up as Down.
    			if (Math.Abs(heading.X) > Math.Abs(heading.Y))
    			{
    				if (heading.X < 0)
    				{
    					return AvatarDirection.Left;
    				}
    				return AvatarDirection.Right;
    			}
    			
    			if (heading.Y < 0)
    			{
    				return AvatarDirection.Up;
    			}
    			
    			
    			return AvatarDirection.Down;
    		}
    		set
    		{
    			// Any value other than Right, Left or Up sets a downward unit heading.
    			if (value == AvatarDirection.Right)
    			{
    				Heading = new Vector2(1, 0);
    			}
    			else if (value == AvatarDirection.Left)
    			{
    				Heading = new Vector2(-1, 0);
    			}
    			else if (value == AvatarDirection.Up)
    			{
    				Heading = new Vector2(0, -1);
    			}
    			else
    			{
    				Heading = new Vector2(0, 1);
    			}
    		}
    	}
		#endregion
		
		#region Methods
		
		
		public Avatar(FieldScreen fieldScreen) : base(fieldScreen)
		{
			// The array length is AvatarStateType.Num, so every enum value up to Num has a slot;
			// null slots are states with no behaviour object.
			states = new AvatarState[(int)AvatarStateType.Num];
			states[(int)AvatarStateType.Default] = 				null;
			states[(int)AvatarStateType.TakingDamage] =			new TakingDamageState(this); 
			states[(int)AvatarStateType.Dying] = 				new DyingState(this);
			states[(int)AvatarStateType.Idle] =	 				null;
			states[(int)AvatarStateType.Casting] = 				null;
			states[(int)AvatarStateType.Initiating] = 			null;
			states[(int)AvatarStateType.Pushed] =				new PushedState(this);
			states[(int)AvatarStateType.Petrified] =			new PetrifiedState(this);
			states[(int)AvatarStateType.Slow] =					new SlowState(this);
			states[(int)AvatarStateType.Stunned] =				new StunnedState(this);
			states[(int)AvatarStateType.Poisoned] =				new PoisonedState(this);
			states[(int)AvatarStateType.Frozen] = 				new FrozenState(this);
			states[(int)AvatarStateType.Dark] =	 				new DarkState(this);
			states[(int)AvatarStateType.Poisoned2] =			new Poisoned2State(this);
			states[(int)AvatarStateType.Burning] =				new BurningState(this);
			states[(int)AvatarStateType.AutoAttack] =			new AutoAttackState(this);

			steeringBehaviors = new SteeringBehaviors(this);
		}
		
		#region Initialize and Load Content

		public override void Initialize()
		{
			// Null slots are skipped here and in LoadContent, so changing a slot from null to an
			// object makes it take part in both passes.
			for (int i = 0; i < states.Length; i++)
			{
				if (states[i] != null)
				{
					states[i].Initialize();	
				}
			}
		}
		
		public override void LoadContent()
		{
			for (int i = 0; i < states.Length; i++)
			{
				if (states[i] != null)
				{
					states[i].LoadContent();
				}
			}
			
			colorize = FieldScreen.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Colorize");
		}
		#endregion		
		
		
		public virtual void StartCastingTimer()
		{
			castingTimer.Play(castingTimerLength);
		}
		
		public virtual void StartAttackTimer()
		{
			attackTimer = AttackTimerLength/3;	
		}
		
		public void EndAttackTimer()
		{
			attackTimer = 0;
		}
		
		public void UpdateAttackTimer(GameTime gameTime)
		{
			attackTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			if (attackTimer > AttackTimerLength)
			{
				attackTimer = 0;
			}
		}
		
		/// <summary>
		/// Color goes back to White before BeginState, so a state can apply its own tint in
		/// BeginState without it being overwritten.
		/// </summary>
		public virtual void ChangeState(AvatarStateType newStateType)
		{
			currentStateType = newStateType;
			color = Color.White;
	
			if (CurrentState != null)
			{
				CurrentState.BeginState();
			}
		}
		
		public void RestorePreDamageState()
		{
			// A Player goes through ChangeState, which resets the color and calls BeginState.
			// Other avatars only get the type set back, so no BeginState runs and the color stays
			// as it was.
			if (this is Player)
			{
				ChangeState(preDamageStateType);
			}
			else
			{
				currentStateType = preDamageStateType;
			}

			preDamageStateType = AvatarStateType.Default;
		}

		public void Push(Vector2 direction, float duration)
		{
			// Sets the type directly instead of calling ChangeState, so color is not reset.
			// Duration and Direction are set before BeginState so the state starts with them.
			currentStateType = AvatarStateType.Pushed;
			((PushedState)(CurrentState)).Duration = duration;
			((PushedState)(CurrentState)).Direction = direction;
			((PushedState)(CurrentState)).BeginState();
		}
		
		/// <summary>
		/// Places this frame at testPosition and the other object at objectRectangle, maps each
		/// pixel of this frame into the object's local coordinates, and skips pixels outside the
		/// object's rectangle. It returns true at the first pair where both sheets have nonzero
		/// alpha. For example, testPosition.X = 100 and objectRectangle.X = 90 give an offset of
		/// 10, so pixel x = 0 is compared with object column 10. The cost is up to
		/// spriteWidth*spriteHeight checks.
		/// </summary>
		public bool PixelCollision(Vector2 testPosition, Color[] objectCollisionSheet, Rectangle objectRectangle, 
		                           int objectSpriteSheetX, int objectSpriteSheetY, int objectSheetWidth)
		{
			int objectOffsetX = (int)(testPosition.X - objectRectangle.X);
			int objectOffsetY = (int)(testPosition.Y - objectRectangle.Y);
				
			for (int x = 0; x < spriteWidth; x++)
			{
				for (int y = 0; y < spriteHeight; y++)
				{
					int objectCheckX = x + objectOffsetX;
					int objectCheckY = y + objectOffsetY; 
					
					if (objectCheckX >= 0 && objectCheckX < objectRectangle.Width && 
					    objectCheckY >= 0 && objectCheckY < objectRectangle.Height)
					{
						int xFoo = x;
						if (spriteEffects == SpriteEffects.FlipHorizontally)
						{
							// A horizontally flipped sprite is drawn mirrored, so its sheet column
							// is read from the other side; with width 24, x = 0 reads column 23.
							xFoo = SpriteWidth-1 - x;
						}
						int xSpriteSheetCheckX = xFoo + SpriteSheetX;
						int ySpriteSheetCheckY = y + SpriteSheetY;
						
						int xObjectSheetCheckX = objectCheckX + objectSpriteSheetX;
						int yObjectSheetCheckY = objectCheckY + objectSpriteSheetY;
						
						if (SpriteCollisionSheet[spriteSheet.Width * ySpriteSheetCheckY + xSpriteSheetCheckX].A != 0 && 
						    objectCollisionSheet[xObjectSheetCheckX + yObjectSheetCheckY * objectSheetWidth].A != 0)
						{
							return true;
						}

					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// Returns true when any of the four corner tiles of the environment box at the current
		/// Position is unwalkable; this is the same test PositionWalkable runs, with the result
		/// inverted.
		/// </summary>
		public bool IsStuck()
		{
			Rectangle environmentCollisionBounds = GetEnvironmentCollisionBox(Position);
			
			// Rectangle.Right is one past the last pixel, so integer division can reach the next
			// tile. Left 32 with width 24 gives Right 56, which with 16-pixel tiles covers tile
			// columns 2 to 3.
			int left = environmentCollisionBounds.Left/ FieldScreen.Map.TileWidth;
			int right = environmentCollisionBounds.Right / FieldScreen.Map.TileWidth;
			
			int top = environmentCollisionBounds.Top / FieldScreen.Map.TileHeight;
			int bottom = environmentCollisionBounds.Bottom / FieldScreen.Map.TileHeight;
			
			
			if (!FieldScreen.Map.Walkable(left, top))
		    {
				return true;
		    }
		    
			if (!FieldScreen.Map.Walkable(left, bottom))
		    {
				return true;
		    }
		    
			if (!FieldScreen.Map.Walkable(right, top))
		    {
				return true;
		    }
		    
			if (!FieldScreen.Map.Walkable(right, bottom))
		    {
				return true;
		    }		    
		    return false;
		}

		public bool InJumpArea(Vector2 desiredPosition)
		{
			// Uses only the lower half of the sprite, the same rectangle CorrectCollision uses for
			// object checks.
			Rectangle desiredPositionRect = new Rectangle((int)desiredPosition.X, (int)desiredPosition.Y + spriteHeight/2, spriteWidth, spriteHeight/2);
			
			for (int i = 0; i < FieldScreen.JumpZones.Count; i++)
			{
				if (FieldScreen.JumpZones[i].Bounds.Intersects(desiredPositionRect))
				{
					return true;
				}
			}
			
			return false;
		}
		
		public virtual Rectangle GetEnvironmentCollisionBox(Vector2 projectedPosition)
		{
			// Lower part of the sprite, widened by the halo on the left, right and top. A 24x32
			// sprite at 0.5 with no halo gives (X, Y + 16) at 24x16; with a halo of 2 it gives (X
			// - 2, Y + 14) at 28x18.
			return new Rectangle((int)(projectedPosition.X - EnvironmentCollisionHalo), (int)(projectedPosition.Y + spriteHeight * spriteHeightCollisionPercent - EnvironmentCollisionHalo), 
			                     spriteWidth + EnvironmentCollisionHalo*2, (int)(spriteHeight - spriteHeight * spriteHeightCollisionPercent + EnvironmentCollisionHalo));
		}
		
		public bool PositionWalkable(Vector2 desiredPosition)
		{
			Rectangle environmentCollisionBounds = GetEnvironmentCollisionBox(desiredPosition);
			
			int left = environmentCollisionBounds.Left/ FieldScreen.Map.TileWidth;
			int right = environmentCollisionBounds.Right / FieldScreen.Map.TileWidth;
			
			int top = environmentCollisionBounds.Top / FieldScreen.Map.TileHeight;
			int bottom = environmentCollisionBounds.Bottom / FieldScreen.Map.TileHeight;
			
			
			if (!FieldScreen.Map.Walkable(left, top) || !FieldScreen.Map.Walkable(left, bottom) ||
			    !FieldScreen.Map.Walkable(right, top) || !FieldScreen.Map.Walkable(right, bottom))
		    {
				return false;
		    }
		    
		    return true;
		}

		
		/// <summary>
		/// Returns the position actually reached. Tile checks can zero each axis of the step on its
		/// own, so a character slides along a wall. Any blocking object or a camera breach returns
		/// startPosition unchanged. The result is then clamped to the map's pixel bounds.
		/// </summary>
		public Vector2 CorrectCollision(Vector2 startPosition, Vector2 desiredMovement)
		{	
			Vector2 desiredPosition;
			
			desiredPosition = startPosition + desiredMovement;
			
			// With environment collision disabled, every check below is skipped, including the map
			// clamp.
			if (EnvironmentCollisionDisabled)
			{
				return desiredPosition;
			}

			TileLayer collisionLayer = (TileLayer)FieldScreen.Map.Layers[0];
			
			// Tile checks are skipped only while a jump is running and the target lies in a jump
			// zone, which lets jumps cross unwalkable tiles.
			if (!Jumping || !InJumpArea(desiredPosition))
			{
				Rectangle environmentCollisionBounds = GetEnvironmentCollisionBox(desiredPosition);
				
				int left = environmentCollisionBounds.Left/ FieldScreen.Map.TileWidth;
				int right = environmentCollisionBounds.Right / FieldScreen.Map.TileWidth;
				int center = left + (right - left)/2;
				
				int top = environmentCollisionBounds.Top / FieldScreen.Map.TileHeight;
				int bottom = environmentCollisionBounds.Bottom / FieldScreen.Map.TileHeight;
				
				// When the box reaches a tile row or column past the map edge, the step is refused
				// before Walkable is asked about those cells.
				if (bottom >= FieldScreen.Map.Height || right >= FieldScreen.Map.Width)
				{
					return startPosition;
				}
				
				Vector2 correctedMovement = desiredMovement;
				
				// Only the leading edge is checked for X: the left column when moving left and the
				// right column when moving right, each at the top and bottom rows.
				if (desiredMovement.X < 0)
				{
					if (!FieldScreen.Map.Walkable(left, top) ||
					    !FieldScreen.Map.Walkable(left, bottom))
					{
						correctedMovement.X = 0;
					}
				}
				else if (desiredMovement.X > 0)
				{
					if (!FieldScreen.Map.Walkable(right, top) ||
					    !FieldScreen.Map.Walkable(right, bottom))
					{
						correctedMovement.X = 0;
					}
				}
				
				// Enemies recompute the columns from the current Position plus the already
				// corrected X, and the rows from the full sprite height. The vertical check below
				// then uses the post-X position, and Math.Floor keeps negative coordinates on the
				// right tile.
				if (this is Enemy)
				{
					left = (int)Math.Floor((Position.X + correctedMovement.X - EnvironmentCollisionHalo) / FieldScreen.Map.TileWidth);
					right = (int)Math.Floor((Position.X + correctedMovement.X + spriteWidth) / FieldScreen.Map.TileWidth);
					
					top = (int)Math.Floor(desiredPosition.Y / FieldScreen.Map.TileHeight);
					bottom = (int)Math.Floor((desiredPosition.Y + spriteHeight) / FieldScreen.Map.TileHeight);
				}
				
				// The vertical check tests the left, right and center columns of the leading row,
				// so a narrow wall between the corners still stops the move.
				if (desiredMovement.Y < 0)
				{
					if (!FieldScreen.Map.Walkable(left, top) ||
					    !FieldScreen.Map.Walkable(right, top) ||
					    !FieldScreen.Map.Walkable(center, top))
					{
						correctedMovement.Y = 0;
					}
				}
				else if (desiredMovement.Y > 0)
				{
					if (!FieldScreen.Map.Walkable(left, bottom) ||
					    !FieldScreen.Map.Walkable(right, bottom) ||
					    !FieldScreen.Map.Walkable(center, bottom))
					{
						correctedMovement.Y = 0;
					}
				}
				
				desiredPosition = startPosition + correctedMovement;
			}
			
			// Lower half of the sprite at the corrected position, used for every object check
			// below.
			Rectangle desiredPositionRect = new Rectangle((int)desiredPosition.X, (int)desiredPosition.Y + spriteHeight/2, spriteWidth, spriteHeight/2);
			
			// Only the player is blocked by treasure chests.
			if (this is Player)
			{
				for (int i = 0; i < FieldScreen.TreasureChests.Count; i++)
				{
					if (desiredPositionRect.Intersects(FieldScreen.TreasureChests[i].WorldSpaceCollisionBox))
					{
						return startPosition;
					}
				}
			}

			foreach (Door door in FieldScreen.Doors.Values)
			{
				// Only closed doors block; open doors are passed through.
				if (!door.Open && desiredPositionRect.Intersects(door.WorldSpaceCollisionBox))
				{
					return startPosition;
				}
			}
			
			for (int i = 0; i < FieldScreen.Fences.Count; i++)
			{
				if (FieldScreen.Fences[i].Enabled && desiredPositionRect.Intersects(FieldScreen.Fences[i].Bounds))
				{
					return startPosition;
				}
			}
			
			// NPCs are stopped by pixel contact with the player and by any warp point. Every other
			// avatar is checked against the NPC list instead.
			if (this is NPC)
			{
				if (desiredPositionRect.Intersects(FieldScreen.Player.WorldSpaceCollisionBox))
				{
					if (PixelCollision(desiredPosition, FieldScreen.Player.SpriteCollisionSheet, FieldScreen.Player.WorldSpaceCollisionBox,
					                   FieldScreen.Player.SpriteSheetX, FieldScreen.Player.SpriteSheetY, FieldScreen.Player.SpriteSheetWidth))
					{
						return startPosition;
					}
				}
				
				
				// can't walk over warps
				for (int i = 0; i < FieldScreen.WarpPoints.Count; i++)
				{
					if (desiredPositionRect.Intersects(FieldScreen.WarpPoints[i].Bounds))
					{
						return startPosition;
					}
				}
			}
			else
			{
				for (int i = 0; i < FieldScreen.NPCs.Count; i++)
				{
					NPC npc = FieldScreen.NPCs[i];
					if (npc != this)
					{
						Vector2 testVectorToCheckHowFarAway = desiredPosition - npc.Position;
						
						// The NPC check runs only when the step brings this avatar closer to that
						// NPC, so an avatar already overlapping one can still walk away. For
						// example, being 10 away and moving to 12 away is never blocked.
						if (testVectorToCheckHowFarAway.Length() < (Position - npc.Position).Length())
						{
							if (desiredPositionRect.Intersects(npc.WorldSpaceCollisionBox))
							{
								if (PixelCollision(desiredPosition, npc.SpriteCollisionSheet, npc.WorldSpaceCollisionBox,
							    npc.SpriteSheetX, npc.SpriteSheetY, npc.SpriteSheetWidth))
								{
									return startPosition;
								}
							}
						}
					}
				}
			}

			
			if (KeepInCameraView)
			{
				// Uses the full sprite rectangle, which must lie entirely inside the camera bounds
				// while the camera is locked.
				desiredPositionRect = new Rectangle((int)desiredPosition.X, (int)desiredPosition.Y, spriteWidth, spriteHeight);
				if (FieldScreen.CameraLocked)
				{
					if (!FieldScreen.CameraBounds.Contains(desiredPositionRect))
					{
						return startPosition;
					}
				}
			}
			
			

			// Keeps X within 0 and the map width in pixels minus the sprite width. Y may go up to
			// 16 pixels above the map but not below its bottom.
			if (desiredPosition.X < 0)
			{
				desiredPosition.X = 0;
			}
			else if (desiredPosition.X + spriteWidth > FieldScreen.Map.Width * FieldScreen.Map.TileWidth)
			{
				desiredPosition.X = FieldScreen.Map.Width * FieldScreen.Map.TileWidth - spriteWidth;
			}

			if (desiredPosition.Y < -16)
			{
				desiredPosition.Y = -16;
			}
			else if (desiredPosition.Y + spriteHeight > FieldScreen.Map.TileHeight * FieldScreen.Map.Height)
			{
				desiredPosition.Y = FieldScreen.Map.Height * FieldScreen.Map.TileHeight - spriteHeight;
			}
						
			return desiredPosition;	
		}
		
		
		public Vector2 GetAttackedPushDirection(Vector2 attackerPosition)
		{
			// Equal positions return zero, because normalizing a zero vector in XNA yields NaN
			// components.
			if (Position == attackerPosition)
			{
				return Vector2.Zero;
			}

			Vector2 result = Position - attackerPosition;
			
			
			// Keeps only the dominant axis, with ties going to Y, then scales the result to length
			// 2. For example, Position - attacker = (5, -3) becomes (2, 0).
			if (Math.Abs(result.X) > Math.Abs (result.Y))
			{
				result.Y = 0;
			}
			else
			{
				result.X = 0;
			}
			
			result.Normalize();
			
			result *= 2;

			return result;

		}
		
		public virtual void DrawShadow(GameTime gameTime)
		{

		}
		
		/// <summary>
		/// Restarts the jump from the ground each time; jumpOffset starts at 0 and JumpOffset
		/// exposes it.
		/// </summary>
		public void Jump()
		{
			GaltaVikGame.PlaySFX("Jump");
			jumpTimer.Play(JumpLength);
			jumpOffset = 0;
		}
		
		/// <summary>
		/// Limits the search to the overlap of the weapon rectangle and objectCollisionRectangle,
		/// converted to weapon-local pixels and clamped to the weapon sprite size. When nothing
		/// overlaps, the intersection has zero size, so start and end clamp to the same value and
		/// no pixel is tested. Each opaque weapon pixel is then placed relative to objectRectangle.
		/// </summary>
		public bool WeaponPixelCollision(Color[] objectCollisionSheet, AvatarCollisionType objectCollisionType, 
		                           Rectangle objectRectangle, Rectangle objectCollisionRectangle,
		                           int objectSpriteSheetX, int objectSpriteSheetY, int objectSheetWidth)
		{			
			
			Rectangle weaponWorldCollisionRect = WeaponWorldRectangle;
			
			Rectangle intersectionRectangle;
			Rectangle.Intersect(ref weaponWorldCollisionRect, ref objectCollisionRectangle, out intersectionRectangle);
			
			int startX = intersectionRectangle.Left - weaponWorldCollisionRect.Left;
			int startY = intersectionRectangle.Top - WeaponWorldRectangle.Top;
			int endX = startX + intersectionRectangle.Width;
			int endY = startY + intersectionRectangle.Height;
			
			
			startX = Math.Max(Math.Min(startX, WeaponSpriteSheet.SpriteWidth), 0);
			endX = Math.Max(Math.Min(endX, WeaponSpriteSheet.SpriteWidth), 0);
			startY = Math.Max(Math.Min(startY, WeaponSpriteSheet.SpriteHeight), 0);
			endY = Math.Max(Math.Min(endY, WeaponSpriteSheet.SpriteHeight), 0);

			int wOffsetX = WeaponWorldRectangle.X - objectRectangle.X;
			int wOffsetY = WeaponWorldRectangle.Y - objectRectangle.Y;

			for (int x = startX; x < endX; x++)
			{
				for (int y = startY; y < endY; y++)
				{
					int objectCheckX = x + wOffsetX;
					int objectCheckY = y + wOffsetY; 
					
					int xSpriteSheetCheckX = x + this.weaponSpriteSheetX;
					int ySpriteSheetCheckY = y + this.weaponSpriteSheetY;
					
					int xObjectSheetCheckX = objectCheckX + objectSpriteSheetX;
					int yObjectSheetCheckY = objectCheckY + objectSpriteSheetY;
					
					if (WeaponSpriteSheet.CollisionData[WeaponSpriteSheet.Width * ySpriteSheetCheckY + xSpriteSheetCheckX].A != 0)
					{
						// Box targets count a hit for any opaque weapon pixel whose offset lies
						// within the collision rectangle's size. Per-pixel targets also need that
						// offset inside objectRectangle and a nonzero alpha in the object's sheet.
						if (objectCollisionType == AvatarCollisionType.Box)
						{
							if (objectCheckX >= 0 && objectCheckX < objectCollisionRectangle.Width &&
							    objectCheckY >= 0 && objectCheckY < objectCollisionRectangle.Height)
							{
								return true;
							}
						}
						else
						{
							if (objectCheckX >= 0 && objectCheckX < objectRectangle.Width && 
							    objectCheckY >= 0 && objectCheckY < objectRectangle.Height && 
							    objectCollisionSheet[xObjectSheetCheckX + yObjectSheetCheckY * objectSheetWidth].A != 0)
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		#endregion
		
	}
}
