/*
 * Drives boss fights end to end in the game host. The theory starts a new game on a map, disables
 * the map's enemies, strengthens the player and stands them on the arena trigger. Each loop pass
 * then waits for a boss form and checks boss music and disabled warps. It waits for an attack,
 * requires the weapon or a spell to lower the fight's HP, and kills the remaining foes. Fight
 * steps frames with HP and MP refilled. Foes picks the enemies added after a recorded spawn-point
 * count, and Strike moves the player around live targets. A separate fact checks that the Kraken's
 * ink is aimed at the player's side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVik.Events;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static GaltaVik.Tests.GameHost;

namespace GaltaVik.Tests
{
    /// <summary>
    /// Each boss, reached through its arena's trigger (SpawnBoss), fought with the weapon and spells
    /// through the field's own collision code, and killed until its death event sets its flag.
    /// </summary>
    [Collection("Game")]
    public class BossTests
    {
        /// <summary>
        /// Supplied by xUnit. Every test resets the game through ReturnToTitleScreen and NewGame
        /// before using it.
        /// </summary>
        readonly GameHost host;
        public BossTests(GameHost host) { this.host = host; }

        #region Helpers
        /// <summary>
        /// The field's private spawn-point list. Enemies added by boss events are appended after
        /// the map's own, which is what Foes relies on.
        /// </summary>
        static List<EnemySpawnPoint> SpawnPoints(GaltaVikGame g) { return Get<List<EnemySpawnPoint>>(g.FieldScreen, "enemySpawnPoints"); }

        static bool Alive(Enemy e)
        {
            // An enemy counts only while it is enabled and neither Dying nor Dead, so a foe that
            // has started to die already drops out of Foes.
            return e.Enabled && e.CurrentStateType != AvatarStateType.Dead && e.CurrentStateType != AvatarStateType.Dying;
        }

        /// <summary>The enemies the fight added after the map's own (the boss, its parts and its guards).</summary>
        static List<Enemy> Foes(GaltaVikGame g, int first)
        {
            // first is the spawn-point count taken right after the map loads. For example, with 12
            // map enemies, Skip(12) leaves only what the trigger added, and Where then drops the
            // dead.
            return SpawnPoints(g).Skip(first).Select(s => s.Enemy).Where(Alive).ToList();
        }

        /// <summary>Runs frames with keys held and the player kept alive, pressing Enter through dialogs; stops once done. Returns the times the player was hurt.</summary>
        int Fight(int frames, Func<GaltaVikGame, bool> done, params Keys[] keys)
        {
            return host.Run(g =>
            {
                int hurt = 0;
                // done is checked before each frame, so if it already holds, no frame runs and 0
                // is returned.
                for (int i = 0; i < frames && !done(g); i++)
                {
                    Player player = g.FieldScreen.Player;
                    // Counted before the refill, so each stepped frame that left the player below
                    // MaxHP counts once. This counts hurt frames, not separate hits.
                    if (player.HP < player.MaxHP)
                        hurt++;
                    player.HP = player.MaxHP;
                    player.MP = player.MaxMP;
                    // When the game is not idle, every tenth frame swaps the held keys for Enter
                    // alone, so Enter is pressed and released rather than held. All other frames
                    // hold the requested keys.
                    SetKeys(!Idle(g) && i % 10 == 0 ? new[] { Keys.Enter } : keys);
                    Step(g, 1);
                }
                // Releases every key so that later Runs start with no input held.
                SetKeys();
                return hurt;
            });
        }

        /// <summary>Puts the player beside an enemy's body, facing it from the left (or from below).</summary>
        static void Beside(GaltaVikGame g, Enemy enemy, int gap, bool below = false)
        {
            Player player = g.FieldScreen.Player;
            Rectangle body = enemy.WorldSpaceCollisionBox, own = player.WorldSpaceCollisionBox;
            // The player's offset from Position to its collision box is subtracted, so the box
            // itself lands gap px left of the body (centred vertically) or gap px below it
            // (centred horizontally). A negative gap, as in the -4 Strike uses, makes the boxes
            // overlap.
            g.FieldScreen.SetPlayerPosition(below
                ? new Vector2(body.Center.X - (own.Center.X - player.Position.X), body.Bottom + gap - (own.Top - player.Position.Y))
                : new Vector2(body.Left - gap - (own.Right - player.Position.X), body.Center.Y - (own.Center.Y - player.Position.Y)));
            player.Direction = below ? AvatarDirection.Up : AvatarDirection.Right;
        }

        /// <summary>Strikes the foes still alive of a fight (weapon, or the equipped spell from further off) until one loses HP.</summary>
        bool Strike(int first, List<Enemy> fight, Keys key, int gap)
        {
            // Only foes of this fight that are still alive are targeted, so a foe that dies
            // mid-strike leaves both the list and the HP sum.
            Func<GaltaVikGame, List<Enemy>> targets = g => Foes(g, first).Intersect(fight).ToList();
            for (int tries = 0; tries < 15; tries++)
            {
                // Waits up to 330 frames, about 5.5 s at the 60 frames a second the coin test
                // implies, so a stunned player recovers before pressing the key.
                Fight(330, g => g.FieldScreen.Player.CurrentStateType != AvatarStateType.Stunned);     // the Frost Giant's smash stuns for 5 s through any shield
                int before = host.Run(g =>
                {
                    List<Enemy> foes = targets(g).Where(e => e.InView && e.Attackable).ToList();
                    if (foes.Count > 0)
                        Beside(g, foes[tries / 2 % foes.Count], gap, tries % 2 == 1);
                    // Total HP before the strike; any drop in this sum counts as a hit, not only a
                    // kill.
                    return targets(g).Sum(e => e.HP);
                });
                // Holds the key for up to 40 frames, stopping at the first frame where the total
                // HP has fallen.
                Fight(40, g => targets(g).Sum(e => e.HP) < before, key);
                if (host.Run(g => targets(g).Sum(e => e.HP) < before))
                    return true;
                // A 20-frame pause with nothing held before the next try.
                Fight(20, g => false);
            }
            // Fifteen tries without any HP loss means this key cannot hurt the fight.
            return false;
        }
        #endregion

        [Fact]
        public void TheKrakensInkFliesTowardThePlayerOnEitherSide()
        {
            host.Run(g =>
            {
                g.ReturnToTitleScreen();
                g.NewGame();
                g.ReturnToFieldScreen();
                g.FieldScreen.LoadMap("WaterCave1", 1);
                g.FieldScreen.ClearEventQueue();
                // The map's own enemies are disabled, so only the boss's shots matter.
                foreach (EnemySpawnPoint spawnPoint in SpawnPoints(g))
                    spawnPoint.Enemy.Enabled = false;
                g.FieldScreen.Player.Vitality = 99;
            });
            host.RunEvent("<SpawnBoss BossID=\"9\" Position=\"45,3\"/>");
            // SpawnBoss appends the Kraken to the spawn list, so it is the last entry.
            Enemy kraken = host.Run(g => SpawnPoints(g).Last().Enemy);
            // Projectiles at indexes 4, 5 and 6 are watched as the three ink shots.
            List<Projectile> ink = kraken.Projectiles.Skip(4).Take(3).ToList();
            foreach (int side in new[] { 1, -1 })
            {
                bool spawned = false;
                // Each frame pins the player 120 px to the chosen side of the Kraken's sprite
                // centre and refills HP. The wait ends only after ink[0] has been seen enabled
                // with no direction and has then gained one, so the direction checked is the one
                // set at launch.
                Assert.True(host.Frames(3600, g =>
                {
                    Player player = g.FieldScreen.Player;
                    player.HP = player.MaxHP;
                    player.Position = kraken.Position + new Vector2(kraken.SpriteWidth / 2 + side * 120, kraken.SpriteHeight / 2);
                    spawned |= ink[0].Enabled && ink[0].Direction == Vector2.Zero;
                    return spawned && ink[0].Direction != Vector2.Zero;
                }));
                // Every ink shot must move along X toward the player's side: +1 for right, -1 for
                // left.
                Assert.All(ink, p => Assert.Equal(side, Math.Sign(p.Direction.X)));
            }
        }

        [Theory]
        [InlineData("GundalEntrance", 110, 50, "GiantBat")]
        [InlineData("GundalEntrance", 111, 51, "GeneralBoosh1")]
        [InlineData("GundalEntrance", 112, 52, "GuardGroup")]
        [InlineData("Pyramid1", 113, 53, "Medusa")]
        [InlineData("Pyramid1", 114, 54, "PyramidGuardGroup")]
        [InlineData("IceCave1", 115, 55, "FrostGiant")]
        [InlineData("IceCave1", 116, 56, "IceCaveGuardGroup")]
        [InlineData("Volcano1", 130, 65, "VolcanoGuardGroup")]
        [InlineData("Volcano1", 132, 66, "Salamander")]
        [InlineData("WaterCave1", 134, 67, "WaterCaveGuardGroup")]
        [InlineData("WaterCave1", 136, 68, "Kraken")]
        [InlineData("LitMountain1", 138, 69, "LitGuardGroup")]
        [InlineData("LitMountain1", 140, 70, "Mechanoid")]
        [InlineData("OokalaEntrance", 143, 71, "Elric")]
        [InlineData("World5", 160, 80, "TarkanAmush")]
        [InlineData("OutsideCastle1", 162, 81, "KingJerric")]
        [InlineData("NCamelia", 164, 82, "GrandDemon")]
        [InlineData("NCamelia2", 166, 83, "SupremeBeing1", "SupremeBeing2", "SupremeBeing3")]
        public void TheBossAppearsAtItsTriggerWithMusicAttacksIsHurtByWeaponOrSpellHoldsWarpsAndDiesWithItsEvent(string map, int trigger, int flag, params string[] forms)
        {
            // Returns the spawn-point count after setup, which Foes uses to tell the fight's
            // enemies from the map's.
            int first = host.Run(g =>
            {
                g.ReturnToTitleScreen();
                g.NewGame();
                g.ReturnToFieldScreen();
                g.FieldScreen.LoadMap(map, 1);
                g.FieldScreen.ClearEventQueue();
                // Stops the level-name timer so its display does not run during the fight.
                Get<Timer>(g.FieldScreen, "showLevelNameTimer").Stop();
                foreach (EnemySpawnPoint spawnPoint in SpawnPoints(g))
                    spawnPoint.Enemy.Enabled = false;       // the map's own enemies roam at random
                Player player = g.FieldScreen.Player;
                player.Strength = 99;
                player.Intelligence = 99;
                player.Vitality = 99;
                player.ShieldID = 205;                      // the Holy Shield: no stuns or stone mid-fight
                player.Experience = g.MaxExperience;        // no level-up screens mid-fight
                player.GiveSpell(3);                        // Bolt: three bolts ahead
                // Shifts the player so the centre of the foot box lands on the centre of the
                // trigger whose EventID is the given trigger number.
                Rectangle feet = player.WorldSpaceFootBox, step = g.FieldScreen.Triggers.First(t => t.EventID == trigger).Bounds;
                g.FieldScreen.SetPlayerPosition(player.Position + (step.Center - feet.Center).ToVector2());
                return SpawnPoints(g).Count;
            });

            List<string> seen = new List<string>();
            // One pass per boss form until the death event sets the flag. The last row's boss,
            // with three forms, makes three passes.
            while (!host.Run(g => GaltaVikGame.GameLog.GetFlagState(flag)))
            {
                // Steps frames, pressing through dialogs, until the game is idle with a living
                // boss among the new foes.
                Fight(1200, g => Idle(g) && Foes(g, first).Any(e => e.IsBoss));
                Assert.True(host.Run(g => Foes(g, first).Any(e => e.IsBoss)), "no boss after " + string.Join(",", seen));
                Enemy boss = host.Run(g => Foes(g, first).First(e => e.IsBoss));
                seen.Add(boss.GetType().Name);
                // Snapshot of this form's foes. Later checks intersect with it, so foes of a
                // following form are not counted.
                List<Enemy> fight = host.Run(g => Foes(g, first));
                // A globalMusic entry whose key contains Boss must be the game's current bgMusic
                // and must be playing.
                Assert.True(host.Run(g => Get<Dictionary<string, SoundEffectInstance>>(g.FieldScreen, "globalMusic")
                    .Any(m => m.Key.Contains("Boss") && m.Value == Get<SoundEffectInstance>(typeof(GaltaVikGame), "bgMusic") && m.Value.State == SoundState.Playing)));
                // Warping off the map must be disabled while the boss lives.
                Assert.False(host.Run(g => g.FieldScreen.WarpEnabled));
                int hurt = 0, shots = 0;
                // Up to 20 rounds of 60 frames. Each round moves the player beside the next foe in
                // turn (if it is in view) and stops once the player is hurt or any foe has an
                // active projectile. shots adds up the foes with projectiles on each frame
                // checked.
                for (int round = 0; round < 20 && hurt + shots == 0; round++)
                {
                    host.Run(g => { if (fight[round % fight.Count].InView) Beside(g, fight[round % fight.Count], 16); });
                    hurt += Fight(60, g => (shots += fight.Count(e => e.HasActiveProjectiles)) > 0);
                }
                Assert.True(hurt + shots > 0, boss + " never attacked");

                // The weapon is tried first with a 4 px overlap. The first spell key, from 24 px
                // away, is tried only if the weapon fails, because || stops at the first success.
                Assert.True(Strike(first, fight, GaltaVikGame.Settings.AttackKeys[0], -4) || Strike(first, fight, GaltaVikGame.Settings.SpellKeys[0], 24),
                    boss + " took no damage from the weapon or a spell");

                // Finishes this form with 9999-damage attacks, 30 frames apart for up to 30
                // rounds, until none of its foes is alive.
                for (int round = 0; round < 30 && host.Run(g => Foes(g, first).Intersect(fight).Any()); round++)
                {
                    host.Run(g => Foes(g, first).Intersect(fight).ToList().ForEach(e => e.TakeDamage(new Attack(9999, g.FieldScreen.Player.Position, Element.None, DamageType.Phyicical))));
                    Fight(30, g => false);
                }
                // Waits until idle with either the flag set or the next form's boss alive, and the
                // while condition then decides whether to fight again.
                Fight(1200, g => Idle(g) && (GaltaVikGame.GameLog.GetFlagState(flag) || Foes(g, first).Any(e => e.IsBoss)));
            }
            // Forms must appear in the listed order, compared by type name.
            Assert.Equal(forms, seen);
            // After the last form, waits until the field is no longer the top screen, or until it
            // is idle with warping enabled again.
            Fight(600, g => GaltaVikGame.TopScreen != g.FieldScreen || Idle(g) && g.FieldScreen.WarpEnabled);
            // A map whose own WarpEnabled is false never re-enables warps, so that case passes as
            // well.
            Assert.True(host.Run(g => GaltaVikGame.TopScreen != g.FieldScreen || g.FieldScreen.WarpEnabled || !g.FieldScreen.Map.WarpEnabled));   // the last boss ends the game
        }
    }
}
