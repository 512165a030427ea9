/*
 * Moves the player to a map waypoint as a scripted event, optionally turning the player to a given
 * direction on arrival. A Speed of 0 makes the move instant; otherwise the player moves a fixed
 * number of units per Update. LoadXML reads the settings, and BeginEvent resolves the waypoint and
 * handles the instant case. Update walks the player one axis at a time until it stands exactly on
 * the target, then ends the event.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using TiledLib;

namespace GaltaVik.Events
{
	class MovePlayer : Event
	{
		protected Vector2 desiredPosition;
		protected float speed;
		protected Vector2 position;
		protected bool asynchronous;

		protected AvatarDirection faceDirection;
		protected bool changeDirection;

		public override bool Asynchronous
		{
			get { return asynchronous; }
		}

		/// <summary>
		/// -1 means no waypoint. BeginEvent looks up only IDs above 0, so otherwise desiredPosition
		/// keeps its earlier value.
		/// </summary>
		protected int waypointID = -1;
			
		public MovePlayer(FieldScreen fieldScreen) : base(fieldScreen)
		{
		}

		public override void BeginEvent()
		{
			position = fieldScreen.Player.Position;

			if (waypointID > 0)
			{
				MapObject waypoint = fieldScreen.Waypoints[waypointID];
				// The target is the top-left corner of the waypoint object's bounds.
				desiredPosition = new Vector2(waypoint.Bounds.X, waypoint.Bounds.Y);
			}

			// With zero speed the move is a teleport done here, and Update only refreshes the
			// sprite and ends.
			if (speed == 0)
			{
				if (waypointID > 0)
					fieldScreen.Player.Position = desiredPosition;

				if (changeDirection)
					fieldScreen.Player.Direction = faceDirection;
			}

			base.BeginEvent();
		}

		public override void Update(GameTime gameTime)
		{
			if (speed == 0)
			{
				fieldScreen.Player.UpdateAnimationTimer(gameTime);
				fieldScreen.Player.UpdateSpriteSheet();
				EndEvent();
			}
			else
			{
				Vector2 direction = desiredPosition - fieldScreen.Player.Position;
				Vector2 newPosition = fieldScreen.Player.Position;

				// Moves along the axis with the smaller nonzero gap first: a gap of (30, -100)
				// moves X, and once X matches, it moves Y.
				if (direction.Y == 0 || (direction.X != 0 && Math.Abs(direction.X) < Math.Abs(direction.Y)))
				{
					direction.Y = 0;
					// Steps by speed on each call, not scaled by elapsed time, and snaps to the
					// target once within one step so it never overshoots. With speed 4 and a gap
					// of 30, that is seven steps of 4 and then a snap of 2.
					if (direction.X > speed)
					{
						newPosition.X += speed;
					}
					else if (direction.X < -speed)
					{
						newPosition.X -= speed;
					}
					else
						newPosition.X = desiredPosition.X;
				}
				else if (direction.Y != 0)
				{
					direction.X = 0;
					if (direction.Y > speed)
					{
						newPosition.Y += speed;
					}
					else if (direction.Y < -speed)
					{
						newPosition.Y -= speed;
					}
					else
						newPosition.Y = desiredPosition.Y;
				}
				// The other axis was zeroed, so this is a unit vector along the moving axis, used
				// as heading and movement for the walk animation.
				direction.Normalize();


				fieldScreen.SetPlayerPosition(newPosition);

				fieldScreen.Player.Heading = direction;
				fieldScreen.Player.DesiredMovement = direction;
				fieldScreen.Player.UpdateAnimationTimer(gameTime);

				fieldScreen.Player.UpdateSpriteSheet();

				// Reads back the position that SetPlayerPosition actually applied, so the event
				// ends only when the player really stands on the target.
				float length = (desiredPosition - fieldScreen.Player.Position).Length();
				if (length == 0)
				{
					if (changeDirection)
					{
						fieldScreen.Player.Direction = faceDirection;
						fieldScreen.Player.DesiredMovement = Vector2.Zero;
						fieldScreen.Player.UpdateSpriteSheet();
					}
					fieldScreen.Player.StandKeepDirection();
					EndEvent();
				}
			}
		   base.Update(gameTime);
		}

		public override void LoadXML(XElement node)
		{
			speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);

			if (node.Attribute("WaypointID") != null)
				waypointID = Int32.Parse(node.Attribute("WaypointID").Value);

			if (node.Attribute("Asynchronous") != null)
				asynchronous = Boolean.Parse(node.Attribute("Asynchronous").Value);

			if (node.Attribute("Direction") != null)
			{
				changeDirection = true;
				// Parsed case-insensitively, so "left" and "Left" both match.
				faceDirection = (AvatarDirection)Enum.Parse(typeof(AvatarDirection), node.Attribute("Direction").Value, true );
			}

			base.LoadXML(node);
		}
	}
}
