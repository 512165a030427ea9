/*
 * Exercises field combat in the game host. Tests start a new game on World1 with no enemies and
 * place enemies through LoadEnemy events. They drive the player with pressed and held keys. They
 * read private fields of the field screen, avatars and sound manager through Get to check damage,
 * knockback, drops, sounds, charged shots, spells, items, ailments, shields, levelling and death.
 * Expected numbers such as the rat's 12 HP come from the game's data as a new game loads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GaltaVik.Menu;
using GaltaVik.States;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static GaltaVik.Tests.GameHost;

namespace GaltaVik.Tests
{
    [Collection("Game")]
    public class CombatTests : IDisposable
    {
        readonly GameHost host;
        readonly int difficulty;

        public CombatTests(GameHost host)
        {
            this.host = host;
            // Difficulty is a global setting. xUnit builds one instance per test and calls Dispose
            // after it, so any difficulty a test sets is restored.
            difficulty = GaltaVikGame.Settings.Difficulty;
        }

        public void Dispose()
        {
            GaltaVikGame.Settings.Difficulty = difficulty;
        }

        #region Helpers
        FieldScreen Field { get { return host.Game.FieldScreen; } }
        Player Player { get { return host.Game.FieldScreen.Player; } }

        /// <summary>A new game on WORLD1 with the player on open grass at (480,480) facing right and no enemies.</summary>
        void Start()
        {
            host.Run(g =>
            {
                g.ReturnToTitleScreen();
                g.NewGame();
                g.ReturnToFieldScreen();
                // The queue is cleared before and after LoadMap, dropping events queued by the new
                // game and by the map load.
                g.FieldScreen.ClearEventQueue();
                g.FieldScreen.LoadMap("World1", 1);
                g.FieldScreen.ClearEventQueue();
                // Forces the field fully visible with the HUD on, whatever the new game left.
                g.FieldScreen.Opacity = 1;
                g.FieldScreen.ShowHUD = true;
                // Clearing the spawn list removes every map enemy, so the enemies a test spawns
                // are the only ones.
                Get<List<EnemySpawnPoint>>(g.FieldScreen, "enemySpawnPoints").Clear();
                g.FieldScreen.SetPlayerPosition(new Vector2(480, 480));
            });
            Wait(2);
        }

        /// <summary>Puts an enemy of a type on the map at a pixel position through a LoadEnemy event.</summary>
        Enemy Spawn(int typeID, float x, float y)
        {
            // LoadEnemy positions are in 16 px tiles, so pixels are divided by 16. For example,
            // (508, 488) becomes 31.75,30.5.
            host.RunEvent("<LoadEnemy EnemyID=\"" + typeID + "\" InstanceID=\"1\" Position=\"" + x / 16 + "," + y / 16 + "\" Direction=\"Left\"/>");
            List<EnemySpawnPoint> points = Get<List<EnemySpawnPoint>>(Field, "enemySpawnPoints");
            // The event appends the new enemy's spawn point, so it is the last entry.
            return points[points.Count - 1].Enemy;
        }

        void ClearEnemies()
        {
            host.Run(g => Get<List<EnemySpawnPoint>>(g.FieldScreen, "enemySpawnPoints").Clear());
        }

        void Wait(int frames, Func<bool> until = null)
        {
            // Wraps until to ignore the game argument that Frames passes in.
            host.Frames(frames, until == null ? null : g => until());
        }

        static bool Playing(string sfx)
        {
            // Finds the named effect's manager in the sound manager's private soundEffects map and
            // checks whether any of its instances is playing.
            object manager = Get<Dictionary<string, SoundEffectInstanceManager>>(GaltaVikGame.SoundEffectManager, "soundEffects")[sfx];
            return Get<List<SoundEffectInstance>>(manager, "instances").Any(i => i.State == SoundState.Playing);
        }

        /// <summary>Presses a key and tells whether a sound started with it.</summary>
        bool PressPlays(Keys key, string sfx)
        {
            return host.Run(g =>
            {
                // Stops every effect first, so only a sound started by this press counts.
                GaltaVikGame.EndAllSFX();
                GameHost.SetKeys(key);
                GameHost.Step(g, 1);
                // Checked after the single frame with the key down, before the two release frames.
                bool played = Playing(sfx);
                GameHost.SetKeys();
                GameHost.Step(g, 2);
                return played;
            });
        }

        int Drops()
        {
            // Counts the enabled entries of both drop arrays; null slots are unused.
            return Get<CoinDrop[]>(Field, "coinDrops").Count(d => d != null && d.Enabled) + Get<ItemDrop[]>(Field, "itemDrops").Count(d => d != null && d.Enabled);
        }

        string StatusText(Avatar avatar)
        {
            return Get<string>(avatar, "statusText");
        }
        #endregion

        [Fact]
        public void MeleeSwingHitsPushesBackAndKillsAnEnemyThatDropsLoot()
        {
            Start();
            // A rat (type 1) just right of the player at (480, 480), in reach of a swing while the
            // player faces right.
            Enemy rat = Spawn(1, 508, 488);
            host.Press(Keys.Enter);
            Assert.True(Player.IsAttacking);
            // The rat's 12 HP minus a 5-point swing, which also shows as its status text.
            Assert.Equal(12 - 5, rat.HP);
            Assert.Equal("5", StatusText(rat));
            Assert.Equal(AvatarStateType.TakingDamage, rat.CurrentStateType);
            Wait(10);
            // Knockback: within 10 frames the rat is pushed right from 508 past 510.
            Assert.True(rat.Position.X > 510);

            for (int hit = 0; hit < 2; hit++)
            {
                // Waits until the rat can be hit again, then puts it back in reach. The next two
                // swings take it from 7 to 2 and then below 0.
                Wait(40, () => rat.Attackable);
                host.Run(g => rat.Position = new Vector2(508, 488));
                host.Press(Keys.Enter);
            }
            Assert.True(rat.HP <= 0);
            // The kill gives 3 experience and leaves one enabled drop.
            Assert.Equal(3, Player.Experience);
            Assert.Equal(1, Drops());
            Wait(60);
            Assert.Equal(AvatarStateType.Dead, rat.CurrentStateType);
            // After 60 frames the rat is Dead and no enabled drop remains.
            Assert.Equal(0, Drops());
        }

        [Fact]
        public void CoinsItemsAndFoodArePickedUp()
        {
            Start();
            // Drops land 12 px right of and 16 px below Position, where the player collects them
            // without moving.
            Vector2 at = Player.Position + new Vector2(12, 16);
            // HP is lowered to 5 so the food later has room to heal.
            host.Run(g => { g.FieldScreen.DropCoin(at, 7); Player.HP = 5; });
            Wait(40, () => Player.Gold > 0);
            Assert.Equal(7, Player.Gold);
            Assert.Equal("7GP", StatusText(Player));
            Assert.True(Playing("CoinPickup"));

            host.Run(g => g.FieldScreen.DropItem(at, 409));
            Wait(40);
            Assert.Equal(1, Player.GetItemQuantity(409));
            // Picking up item 409 shows its name in the private popup tip text.
            Assert.Equal("Picked up Great Herb", Get<string>(Get<PopupText>(Field, "popupTip"), "tipText"));

            host.Run(g => g.FieldScreen.DropItem(at, 700));
            Wait(40);
            // Item 700 is applied on pickup instead of stored: HP goes from 5 to 15 and its count
            // stays 0.
            Assert.Equal(5 + 10, Player.HP);
            Assert.Equal(0, Player.GetItemQuantity(700));
            Assert.Equal(0, Drops());
        }

        [Fact]
        public void ADroppedCoinSpinsThroughItsFourFrames()
        {
            Start();
            HashSet<int> frames = host.Run(g =>
            {
                g.FieldScreen.DropCoin(Player.Position + new Vector2(100, 0), 7);
                // Takes the first enabled coin's private animation and calls its non-public
                // GetFrame through reflection after each frame.
                SpriteAnimation coin = Get<SpriteAnimation>(Get<CoinDrop[]>(g.FieldScreen, "coinDrops").First(d => d != null && d.Enabled), "coinAnimation");
                MethodInfo frame = typeof(SpriteAnimation).GetMethod("GetFrame", BindingFlags.Instance | BindingFlags.NonPublic);
                HashSet<int> seen = new HashSet<int>();
                for (int i = 0; i < 42; i++)                // 700 ms, the coin's turn
                {
                    Step(g, 1);
                    seen.Add((int)frame.Invoke(coin, null));
                }
                return seen;
            });
            // All four frame indexes must appear within those 42 frames.
            Assert.Equal(new HashSet<int> { 0, 1, 2, 3 }, frames);
        }

        [Fact]
        public void HoldingAttackWithTheGauntletChargesOneShotAtSixAndThreeAtEight()
        {
            Start();
            // Without the gauntlet (item 500), a 60-frame hold fires nothing.
            host.Hold(60, Keys.Enter);
            Assert.Equal(0, Player.Projectiles.Count(p => p.Enabled));

            Enemy rat = Spawn(1, 600, 488);
            host.Run(g => Player.SetItemQuantity(500, 1));
            // With the gauntlet, a 45-frame hold fires one shot. It is drawn from the sheet's
            // second row (Y of one sprite height) and heads right.
            host.Hold(45, Keys.Enter);
            List<Projectile> shots = Player.Projectiles.Where(p => p.Enabled).ToList();
            Assert.Single(shots);
            Assert.Equal(shots[0].SpriteSheet.SpriteHeight, shots[0].SpriteSheetY);
            Assert.True(shots[0].Direction.X > 0);
            Wait(40, () => rat.HP < 12);
            // The shot deals 6 to the 12-HP rat.
            Assert.Equal(12 - 6, rat.HP);
            ClearEnemies();

            // Waits until the earlier shot is gone, so only new shots are counted.
            Wait(40, () => !Player.Projectiles.Any(p => p.Enabled));
            // A 100-frame hold reaches the higher charge: three shots, each drawn from the fourth
            // row (Y of 3 sprite heights).
            host.Hold(100, Keys.Enter);
            shots = Player.Projectiles.Where(p => p.Enabled).ToList();
            Assert.Equal(3, shots.Count);
            Assert.All(shots, p => Assert.Equal(3 * p.SpriteSheet.SpriteHeight, p.SpriteSheetY));
        }

        [Fact]
        public void TheSpellKeyCastsTheEquippedSpellAndSpendsItsMp()
        {
            Start();
            // Spells 1, 601 and 602 are given in that order, so spell 1 is equipped and PageDown
            // steps to 601 and then 602.
            host.Run(g => { Player.GiveSpell(1); Player.GiveSpell(601); Player.GiveSpell(602); });
            Enemy rat = Spawn(1, 560, 488);
            int mp = Player.MP;
            host.Press(Keys.Z);
            Wait(40, () => Player.EquippedSpell.Running);
            // The cast must have spent 2 or 3 MP.
            Assert.InRange(Player.MP, mp - 3, mp - 2);
            Wait(40, () => rat.HP < 12);
            // Spell 1 deals 9 to the 12-HP rat.
            Assert.Equal(12 - 9, rat.HP);

            ClearEnemies();
            Wait(150, () => !Player.EquippedSpell.Running);
            host.Run(g => { Player.HP = 2; Player.MP = Player.MaxMP; });
            // One PageDown equips Cure and Z casts it. HP goes from 2 to 27, and MP drops by 3 or
            // 4.
            host.Press(Keys.PageDown, Keys.Z);
            Wait(40, () => Player.EquippedSpell.Running);
            Assert.Equal("Cure", Player.EquippedSpell.Name);
            Assert.Equal(2 + 25, Player.HP);
            Assert.InRange(Player.MP, Player.MaxMP - 4, Player.MaxMP - 3);

            Wait(80, () => !Player.EquippedSpell.Running);
            host.Run(g => Player.ApplyAilment(AilmentType.Poison));
            // Another PageDown equips Heal, and its cast returns the poisoned player to the
            // Default state.
            host.Press(Keys.PageDown, Keys.Z);
            Assert.Equal("Heal", Player.EquippedSpell.Name);
            Wait(40, () => Player.EquippedSpell.Running);
            Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);

            Wait(80, () => !Player.EquippedSpell.Running);
            // At 2 MP the cast is refused: Prohibited plays, no spell runs and MP is not spent.
            host.Run(g => Player.MP = 2);
            Assert.True(PressPlays(Keys.Z, "Prohibited"));
            Wait(40);
            Assert.False(Player.EquippedSpell.Running);
            Assert.True(Player.MP >= 2);
        }

        [Fact]
        public void PageKeysCycleTheSpellsAndTheHudIconFollows()
        {
            Start();
            host.Run(g => { Player.GiveSpell(1); Player.GiveSpell(2); Player.GiveSpell(3); });
            // The first spell given is equipped. PageDown steps forward and PageUp back, wrapping
            // at both ends: 1 to 2, then 3 and back to 1, then PageUp from 1 to 3.
            Assert.Equal(1, Player.SpellID);
            host.Press(Keys.PageDown);
            Assert.Equal(2, Player.SpellID);
            host.Press(Keys.PageDown, Keys.PageDown);
            Assert.Equal(1, Player.SpellID);
            host.Press(Keys.PageUp);
            Assert.Equal(3, Player.SpellID);
        }

        [Fact]
        public void TheItemKeyUsesTheEquippedItemAndItsCountGoesDown()
        {
            Start();
            host.Run(g => Player.HP = 5);
            // X uses item 400, the new game's equipped item. HP goes from 5 to 25 and its count
            // drops to 2.
            host.Press(Keys.X);
            Assert.Equal(25, Player.HP);
            Assert.Equal(2, Player.GetItemQuantity(400));

            host.Run(g => Player.HP = Player.MaxHP);
            // At full HP the item is refused with the Prohibited sound and is not used up.
            Assert.True(PressPlays(Keys.X, "Prohibited"));
            Assert.Equal(2, Player.GetItemQuantity(400));

            host.Run(g => { Player.SetItemQuantity(400, 0); Player.HP = 5; });
            // With a count of 0, X changes nothing.
            host.Press(Keys.X);
            Assert.Equal(5, Player.HP);
        }

        [Fact]
        public void ASpellABossTakesKeepsItsElementAndAnimationLength()
        {
            Start();
            host.Run(g =>
            {
                Spell wave = GaltaVikGame.SpellList[13].CreateInstance();     // the Demon Wave, as the Grand Demon takes it
                Assert.Equal(Element.Chaos, wave.Element);
                // Each projectile the instance holds carries the spell's Chaos element and an
                // animation length of 300.
                Assert.All(wave.Projectiles, p => { Assert.Equal(Element.Chaos, p.Element); Assert.Equal(300, p.AnimLength); });
            });
        }

        [Fact]
        public void EnemiesOfEachSpriteTypeHurtByTouchAsTheDifficultySays()
        {
            // enemy type, difficulty, damage, the player's state after the touch
            foreach (int[] c in new[] { new[] { 1, 2, 4, (int)AvatarStateType.Poisoned }, new[] { 4, 1, 4, (int)AvatarStateType.TakingDamage }, new[] { 5, 3, 12, -1 }, new[] { 3, 2, 5, (int)AvatarStateType.Slow } })
            {
                // Each case restarts the game, so HP, state, difficulty effects and the spawn list
                // begin fresh.
                Start();
                host.Run(g => GaltaVikGame.Settings.Difficulty = c[1]);
                // Spawned 4 px right of the player, so it touches the player at once.
                Enemy enemy = Spawn(c[0], 484, 488);
                Wait(30, () => Player.HP < Player.MaxHP);
                // Damage is measured from full HP. For example, type 5 on difficulty 3 takes 12. A
                // -1 in the last column skips the state check.
                Assert.Equal(Player.MaxHP - c[2], Player.HP);
                if (c[3] >= 0)
                    Assert.Equal((AvatarStateType)c[3], Player.CurrentStateType);
            }
        }

        [Fact]
        public void EnemiesSeekFleeHarassAndCircleAsTheirBehaviourSays()
        {
            Start();
            Enemy rat = Spawn(1, 600, 488);
            Wait(60);
            // The rat seeks: starting 120 px away, it is within 110 px after 60 frames.
            Assert.True(Vector2.Distance(rat.Position, Player.Position) < 110);

            ClearEnemies();
            Enemy slime = Spawn(3, 490, 500);
            // The slime (type 3) spawned beside the player turns to Fleeing, and the gap then
            // grows over 30 more frames.
            Wait(30, () => slime.CurrentStateType == AvatarStateType.Fleeing);
            Assert.Equal(AvatarStateType.Fleeing, slime.CurrentStateType);
            float fled = Vector2.Distance(slime.Position, Player.Position);
            Wait(30);
            Assert.True(Vector2.Distance(slime.Position, Player.Position) > fled);

            ClearEnemies();
            // Waits until the player is no longer taking damage before the soldier is spawned.
            Wait(80, () => !Player.TakingDamage);
            Enemy soldier = Spawn(5, 486, 484);
            Wait(60, () => soldier.CurrentStateType == AvatarStateType.Harassing);
            Assert.Equal(AvatarStateType.Harassing, soldier.CurrentStateType);

            ClearEnemies();
            Enemy lizard = Spawn(6, 400, 420);
            Wait(120);
            // The lizard moves over 40 px from where it appeared within 120 frames.
            Assert.True(Vector2.Distance(lizard.Position, new Vector2(400, 420)) > 40);
        }

        [Fact]
        public void EnemiesOneAboveAnotherSteerApart()
        {
            Start();
            host.Run(g => Player.AccessoryID = 303);        // unseen: they only wander
            Enemy upper = Spawn(1, 540, 440), lower = Spawn(1, 540, 460);
            Wait(40);
            // Two rats 20 px apart vertically must each end further from the other: the upper one
            // above 440 and the lower one below 460.
            Assert.True(upper.Position.Y < 440 && lower.Position.Y > 460, upper.Position.Y + " " + lower.Position.Y);
        }

        [Fact]
        public void AnEnemyTypeWithACommentAndAShotWithoutFrameCountLoadsAndShoots()
        {
            Start();
            host.Run(g =>
            {
                XElement node;
                // Copies enemy type 4's node from the content XML, renumbers it 9001, puts a
                // comment node first and removes the projectile's AnimFrames attribute, then loads
                // it as a new type.
                using (System.IO.Stream stream = TitleContainer.OpenStream("Content/Data/EnemyTypes.xml"))
                    node = XDocument.Load(stream).Root.Elements().First(e => e.Attribute("ID").Value == "4");
                node.SetAttributeValue("ID", 9001);
                node.AddFirst(new XComment("an archer of single-frame arrows"));
                node.Element("Projectile").SetAttributeValue("AnimFrames", null);
                EnemyType archer = new EnemyType(g.FieldScreen);
                archer.LoadXML(node);
                archer.LoadContent();
                GaltaVikGame.EnemyTypes[9001] = archer;
            });
            try
            {
                Enemy archer = Spawn(9001, 380, 488);
                Vector2 at = archer.Position;
                // The archer is pinned in place each frame and must fire within 260 frames.
                Assert.True(host.Frames(260, g => { archer.Position = at; return archer.Projectiles.Any(p => p.Enabled); }));
            }
            finally
            {
                // Removing the type in finally keeps the global EnemyTypes table unchanged even
                // when the spawn or assertion fails.
                host.Run(g => GaltaVikGame.EnemyTypes.Remove(9001));
            }
        }

        [Fact]
        public void ArrowsAndBreathHurtThePlayerAndGhostsTurnInvincible()
        {
            Start();
            // Accessory 303 keeps enemies from seeing the player, and Vitality 20 with a full
            // refill leaves HP to measure from.
            host.Run(g => { Player.AccessoryID = 303; Player.Vitality = 20; Player.HP = Player.MaxHP; });
            Enemy ghost = Spawn(7, 560, 560);
            Enemy archer = Spawn(4, 380, 488);
            Dictionary<Enemy, Vector2> pins = new Dictionary<Enemy, Vector2> { { ghost, ghost.Position }, { archer, archer.Position } };
            // Wraps a wait condition so that each check first puts every pinned enemy back at its
            // recorded position.
            Func<Func<bool>, Func<bool>> pinned = until => () => { foreach (KeyValuePair<Enemy, Vector2> pin in pins) pin.Key.Position = pin.Value; return until(); };

            Wait(260, pinned(() => archer.Projectiles.Any(p => p.Enabled)));
            Projectile arrow = archer.Projectiles.Single(p => p.Enabled);
            // Moves the player 20 direction-lengths along the arrow's path and 8 px up, into its
            // way.
            host.Run(g => Player.Position = arrow.Position + arrow.Direction * 20 - new Vector2(0, 8));
            int hp = Player.HP;
            Wait(30, pinned(() => Player.HP < hp));
            // An arrow deals 6.
            Assert.Equal(hp - 6, Player.HP);

            // The archer is removed, so only the breath can hurt the player next.
            host.Run(g => Get<List<EnemySpawnPoint>>(g.FieldScreen, "enemySpawnPoints").RemoveAll(p => p.Enemy == archer));
            pins.Remove(archer);
            Enemy lizard = Spawn(6, 600, 440);
            pins[lizard] = lizard.Position;
            Wait(400, pinned(() => lizard.Projectiles.Any(p => p.Enabled) && !Player.TakingDamage));
            Projectile breath = lizard.Projectiles.Single(p => p.Enabled);
            // Puts the player half as far again beyond the breath as the breath is from the
            // lizard, along its path.
            host.Run(g => Player.Position = breath.Position + (breath.Position - lizard.Position) / 2);
            hp = Player.HP;
            Wait(10, pinned(() => Player.HP < hp));
            // Breath deals 8.
            Assert.Equal(hp - 8, Player.HP);

            // Once the ghost turns invincible it is not attackable, and a swing right beside it
            // leaves its 20 HP.
            Wait(300, pinned(() => ghost.Invincible));
            Assert.False(ghost.Attackable);
            host.Run(g => ghost.Position = Player.Position + new Vector2(28, 8));
            host.Press(Keys.Enter);
            Assert.Equal(20, ghost.HP);
        }

        [Fact]
        public void AilmentsDoWhatTheyNameAndAreCuredByItemsSpellsAndEvents()
        {
            Start();
            // Gives Heal (602), equips item 402 with 5 in stock, and adds the gauntlet for the
            // Dark check at the end.
            host.Run(g => { Player.Vitality = 20; Player.HP = Player.MaxHP; Player.GiveSpell(602); Player.SetItemQuantity(402, 5); Player.ItemID = 402; Player.SetItemQuantity(500, 1); });
            int max = Player.MaxHP;

            host.Run(g => Player.ApplyAilment(AilmentType.Poison));
            Assert.Equal(AilmentType.Poison, GaltaVikGame.GameLog.AilmentType);
            Wait(200, () => Player.HP < max);
            // Poison's first loss is 2. X uses item 402, which ends it and leaves 4.
            Assert.Equal(max - 2, Player.HP);
            host.Press(Keys.X);
            Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);
            Assert.Equal(4, Player.GetItemQuantity(402));

            host.Run(g => { Player.HP = max; Player.MP = Player.MaxMP; Player.ApplyAilment(AilmentType.Poison2); });
            Wait(200, () => Player.HP < max);
            // Poison2's first loss is 15, and the Z cast of Heal ends it.
            Assert.Equal(max - 15, Player.HP);
            host.Press(Keys.Z);
            Wait(40, () => Player.CurrentStateType == AvatarStateType.Default);
            Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);

            host.Run(g => { Player.HP = max; Player.ApplyAilment(AilmentType.Burning); });
            Wait(200, () => Player.HP < max);
            // Burning's first loss is 50. The HealPlayer event ends it and refills HP.
            Assert.Equal(max - 50, Player.HP);
            host.RunEvent("<HealPlayer/>");
            Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);
            Assert.Equal(max, Player.HP);

            // Frozen, Petrify and Stun each keep the player in place through 10 frames of Right.
            // Frozen wears off within 320 frames, and HealPlayer ends the other two.
            foreach (AilmentType still in new[] { AilmentType.Frozen, AilmentType.Petrify, AilmentType.Stun })
            {
                host.Run(g => Player.ApplyAilment(still));
                Vector2 at = Player.Position;
                host.Hold(10, Keys.Right);
                Assert.Equal(at, Player.Position);
                Assert.NotEqual(AvatarStateType.Default, Player.CurrentStateType);
                if (still == AilmentType.Frozen)
                    Wait(320, () => Player.CurrentStateType == AvatarStateType.Default);
                else
                    host.RunEvent("<HealPlayer/>");
                Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);
            }

            float x = Player.Position.X;
            host.Hold(20, Keys.Right);
            float normal = Player.Position.X - x;
            host.Run(g => Player.ApplyAilment(AilmentType.Slow));
            x = Player.Position.X;
            host.Hold(20, Keys.Right);
            // Slow halves the distance covered in 20 frames, within 2 px, matching SlowState's 0.5
            // SpeedMultiplier.
            Assert.InRange(Player.Position.X - x, normal / 2 - 2, normal / 2 + 2);
            host.RunEvent("<HealPlayer/>");

            host.Run(g => Player.ApplyAilment(AilmentType.Dark));
            // Under Dark, a 45-frame hold with the gauntlet fires nothing, and the player stays
            // Dark.
            host.Hold(45, Keys.Enter);
            Assert.DoesNotContain(Player.Projectiles, p => p.Enabled);
            Assert.Equal(AvatarStateType.Dark, Player.CurrentStateType);
        }

        [Fact]
        public void ShieldsKeepOffTheAilmentsTheyGuardAgainst()
        {
            Start();
            host.Run(g =>
            {
                // Shield 203 keeps off Frozen, 204 keeps off Burning but not Frozen, and 205 keeps
                // off Poison. HealStatus clears Frozen so the last check starts from Default.
                Player.ShieldID = 203;
                Player.ApplyAilment(AilmentType.Frozen);
                Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);
                Player.ShieldID = 204;
                Player.ApplyAilment(AilmentType.Burning);
                Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);
                Player.ApplyAilment(AilmentType.Frozen);
                Assert.Equal(AvatarStateType.Frozen, Player.CurrentStateType);
                Player.HealStatus();
                Player.ShieldID = 205;
                Player.ApplyAilment(AilmentType.Poison);
                Assert.Equal(AvatarStateType.Default, Player.CurrentStateType);
            });
        }

        [Fact]
        public void EnoughXpOpensTheLevelUpScreenWhereEveryPointMustBeSpent()
        {
            Start();
            // 20 XP in a new game reaches level 2 and opens the level-up screen. HP 3 and MP 0
            // show the refill afterwards.
            host.Run(g => { Player.HP = 3; Player.MP = 0; g.FieldScreen.GiveXP(20); });
            Assert.IsType<LevelUpScreen>(GaltaVikGame.TopScreen);
            Assert.Equal(2, Player.Level);
            // Four Downs and Enter try to leave with points unspent, which brings up a message box
            // instead.
            host.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.IsType<MessageBoxScreen>(GaltaVikGame.TopScreen);
            // Enter closes the box, and the arrow keys then spend the points, leaving Strength at
            // 2 and Toughness at 3.
            host.Press(Keys.Enter, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Right, Keys.Right, Keys.Left, Keys.Down, Keys.Right, Keys.Right, Keys.Right);
            Assert.Equal(2, Player.Strength);
            Assert.Equal(3, Player.Toughness);
            host.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.IsType<FieldScreen>(GaltaVikGame.TopScreen);
            Assert.Equal(Player.MaxHP, Player.HP);
            Assert.Equal(Player.MaxMP, Player.MP);
            // Level 2 brings max HP from 30 to 36.
            Assert.Equal(36, Player.MaxHP);
        }

        [Fact]
        public void AnHpBonusRaisesMaxHpAndOutlastsASaveAndALevelUp()
        {
            Start();
            host.Run(g =>
            {
                // A 10-point base HP bonus takes max HP from 30 to 40. It is still 40 after a save
                // and load, and after the level-up it is 36 plus 10.
                Player.AddToBaseStat(StatTypes.HP, 10);
                Assert.Equal(30 + 10, Player.MaxHP);
                g.SaveGame("combatTest.dat");
                g.LoadGame("combatTest.dat");
                // The save is deleted from the data folder so the test leaves no file behind.
                System.IO.File.Delete(System.IO.Path.Combine(GaltaVikGame.DataFolder, "combatTest.dat"));
                Assert.Equal(30 + 10, Player.MaxHP);
                g.FieldScreen.GiveXP(20);
                Assert.Equal(36 + 10, Player.MaxHP);
            });
        }

        [Fact]
        public void AtNoHpThePlayerKneelsFallsAndGameOverLeadsToTheTitle()
        {
            Start();
            // HP 3 lets the rat's touch take the player to zero.
            host.Run(g => Player.HP = 3);
            Spawn(1, 484, 488);
            Wait(30, () => Player.Dead);
            Assert.True(Player.Dead);
            Assert.False(Field.ShowHUD);
            // The death sequence is the field's reusable PlayerDeath event, read through its
            // private events holder.
            Events.PlayerDeath death = Get<FieldScreenEvents>(Field, "reuseableEvents").PlayerDeath;
            Wait(120, () => death.DeathState == Events.PlayerDeath.PlayerDeathState.Kneeling);
            // Kneeling draws from the sheet's third row (Y of 2 sprite heights), and Down draws
            // row 0, column 6.
            Assert.Equal(2 * Player.SpriteHeight, Player.SpriteSheetY);
            Wait(80, () => death.DeathState == Events.PlayerDeath.PlayerDeathState.Down);
            Assert.Equal(0, Player.SpriteSheetY);
            Assert.Equal(6 * Player.SpriteWidth, Player.SpriteSheetX);
            Wait(260, () => death.DeathState == Events.PlayerDeath.PlayerDeathState.Done);
            // Once the sequence is Done, Enter leads to the title screen.
            host.Press(Keys.Enter);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
        }
    }
}
