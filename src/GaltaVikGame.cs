/*
 * Runs the game as a stack of screens on top of one field screen: only the top screen is updated
 * each frame, while every screen is drawn from bottom to top into a 400×225 render target that is
 * then stretched over the window. LoadContent builds the data tables from the XML files in
 * Content/Data, then creates each screen once; the Show methods load a screen with data and push
 * it, and PopScreen or ReturnToFieldScreen take screens off. Events are kept as XML by ID and
 * built into a new Event object each time one is queued on the field screen. Settings and up to
 * three saved games are XML files in a GaltaVik folder under the application-data directory, and
 * the tables, audio and settings are static, so any class can reach them through the type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GaltaVik.Events;
using GaltaVik.Intro;
using GaltaVik.Items;
using GaltaVik.Menu;

namespace GaltaVik
{
    /// <summary>
    /// The game: owns the screen stack, the data tables, audio, settings and saved games.
    /// </summary>
    public class GaltaVikGame : Game
    {
        #region Data Members
        /// <summary>
        /// Event ID that NewGame queues on the freshly reset field screen.
        /// </summary>
        public const int NewGameEventID = 1;

        /// <summary>
        /// Replaced whole when settings.xml is read and again by each ApplySettings; after
        /// ApplySettings its Keys[] fields are the arrays first captured in keySettings.
        /// </summary>
        public static BririVioSettings Settings;
        /// <summary>
        /// One generator shared by every caller, such as NPC wandering.
        /// </summary>
        public static readonly Random Random = new Random();
        /// <summary>
        /// Replaced by NewGame and LoadGame; SaveGame writes it beside the Player.
        /// </summary>
        public static GameLog GameLog = new GameLog();
        public static Dictionary<int, EnemyType> EnemyTypes = new Dictionary<int, EnemyType>();
        /// <summary>
        /// Keyed by each item's ID; a later record with the same ID replaces the earlier one.
        /// </summary>
        public static Dictionary<int, Item> ItemList = new Dictionary<int, Item>();
        public static Dictionary<int, Spell> SpellList = new Dictionary<int, Spell>();
        public static Dictionary<int, NPC> NPCS = new Dictionary<int, NPC>();
        /// <summary>
        /// Kept in file order; MaxExperience reads the last row.
        /// </summary>
        public static List<LevelUp> LevelUps = new List<LevelUp>();
        public static Dictionary<int, JournalEntry> JournalEntries = new Dictionary<int, JournalEntry>();
        public static Dictionary<int, Shop> Shops = new Dictionary<int, Shop>();
        /// <summary>
        /// Raw event XML by ID; CreateEvent builds a fresh Event from it on every call.
        /// </summary>
        public static Dictionary<int, XElement> Events = new Dictionary<int, XElement>();
        public static SoundEffectManager SoundEffectManager;
        public static PlayerIndex CurrentPlayerIndex = PlayerIndex.One;
        /// <summary>
        /// Slot i stands for the file savedGame{i}.dat; a slot is null when its file is missing.
        /// </summary>
        public static SavedGame[] SavedGames = new SavedGame[3];
        public static bool GBA2 = false;
        public static Color BlackColor = Color.Black;
        public SamplerState SamplerState = SamplerState.PointClamp;

        /// <summary>
        /// The screen stack: index 0 is fieldScreen, added in LoadContent, and the last entry is
        /// the top screen, the only one updated.
        /// </summary>
        static List<GameScreen> screens = new List<GameScreen>();
        static ShopScreen shopScreen;
        static SoundEffectInstance bgMusic;
        /// <summary>
        /// Holds the key arrays present at construction; ApplySettings copies the current keys into
        /// these same arrays.
        /// </summary>
        static BririVioSettings keySettings;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        RenderTarget2D renderTarget;
        FieldScreen fieldScreen;
        SplashScreen splashScreen;
        TitleScreen titleScreen;
        LegendScreen legendScreen;
        IntroScreenMaster introScreenMaster;
        IntroScreenMaster2 introScreenMaster2;
        IntroScreenMaster3 introScreenMaster3;
        IntroScreenMaster4 introScreenMaster4;
        LoadGameScreen loadGameScreen;
        SettingsScreen settingsScreen;
        StatScreen statScreen;
        EquipScreen equipScreen;
        UseScreen useScreen;
        LevelUpScreen levelUpScreen;
        WarpScreen warpScreen;
        TipScreen1 tipScreen1;
        ChargeInstructionsScreen chargeInstructionsScreen;
        Player statPlayer;
        /// <summary>
        /// Both timers restart each time they run out and flip FlickerOn or SlowFlickerOn; see
        /// Update.
        /// </summary>
        Timer flickerTimer = new Timer();
        Timer slowFlickerTimer = new Timer();

        public bool DebugMode = false;
        public bool FlickerOn;
        public bool SlowFlickerOn;
        #endregion

        #region Properties
        /// <summary>
        /// The last screen pushed; throws if the stack is empty.
        /// </summary>
        public static GameScreen TopScreen { get { return screens[screens.Count - 1]; } }
        public static ShopScreen ShopScreen { get { return shopScreen; } }
        public static float SFXVolume { get { return Settings.SFXVolume; } }
        public static bool TrialMode { get { return Guide.IsTrialMode; } }
        /// <summary>
        /// DoNotVerify skips checking that the folder exists, so SaveSettings and SaveGame create
        /// it before writing.
        /// </summary>
        public static string DataFolder { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "GaltaVik"); } }
        public FieldScreen FieldScreen { get { return fieldScreen; } }
        /// <summary>
        /// The fixed resolution every screen draws at; Draw scales it to the back buffer.
        /// </summary>
        public int RenderWidth { get { return 400; } }
        public int RenderHeight { get { return 225; } }
        /// <summary>
        /// The XP of the last row read from LevelUps.xml; throws if the table is empty.
        /// </summary>
        public int MaxExperience { get { return LevelUps[LevelUps.Count - 1].XP; } }
        /// <summary>
        /// The setter changes only the stored setting; SetBGMusicVolume changes the music that is
        /// playing.
        /// </summary>
        public float BGMusicVolume { get { return Settings.BGMusicVolume; } set { Settings.BGMusicVolume = value; } }
        #endregion

        public GaltaVikGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Window.Title = "GaltaVik";
            // Defaults first, so without settings.xml they stay; when the file exists, the
            // deserialized settings replace them entirely.
            Settings.LoadDefaults();
            if (File.Exists(Path.Combine(DataFolder, "settings.xml")))
                using (Stream stream = File.OpenRead(Path.Combine(DataFolder, "settings.xml")))
                    Settings = (BririVioSettings)new XmlSerializer(typeof(BririVioSettings)).Deserialize(stream);
            keySettings = Settings;
        }

        #region Initialization
        protected override void LoadContent()
        {
            InputManager.Initialize();
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Every screen draws into this 400×225 target; Draw stretches it over the window.
            renderTarget = new RenderTarget2D(GraphicsDevice, RenderWidth, RenderHeight);
            // Sets the window size from the settings; no music is playing yet, so its volume step
            // does nothing here.
            ApplySettings();

            SoundEffectManager = new SoundEffectManager(Content);
            // Registers each compiled sound in Content/SFX under its file name, so a file Step.xnb
            // is played as Step and loaded from SFX/Step.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, Content.RootDirectory, "SFX"), "*.xnb"))
                SoundEffectManager.RegisterSound(Path.GetFileNameWithoutExtension(file), "SFX/" + Path.GetFileNameWithoutExtension(file));

            // Created before LoadData because spells, enemy types and NPCs are built against it.
            fieldScreen = new FieldScreen(this, GraphicsDevice, Content, spriteBatch);
            LoadData();
            fieldScreen.Initialize();
            fieldScreen.LoadContent();
            // Added directly rather than pushed, so it sits at the bottom of the stack and gets no
            // OnPush.
            screens.Add(fieldScreen);

            splashScreen = CreateScreen(new SplashScreen(this, GraphicsDevice, Content, spriteBatch));
            titleScreen = CreateScreen(new TitleScreen(this, GraphicsDevice, Content, spriteBatch));
            legendScreen = CreateScreen(new LegendScreen(this, GraphicsDevice, Content, spriteBatch));
            introScreenMaster = CreateScreen(new IntroScreenMaster(this, GraphicsDevice, Content, spriteBatch));
            introScreenMaster2 = CreateScreen(new IntroScreenMaster2(this, GraphicsDevice, Content, spriteBatch));
            introScreenMaster3 = CreateScreen(new IntroScreenMaster3(this, GraphicsDevice, Content, spriteBatch));
            introScreenMaster4 = CreateScreen(new IntroScreenMaster4(this, GraphicsDevice, Content, spriteBatch));
            loadGameScreen = CreateScreen(new LoadGameScreen(this, GraphicsDevice, Content, spriteBatch));
            settingsScreen = CreateScreen(new SettingsScreen(this, GraphicsDevice, Content, spriteBatch));
            statScreen = CreateScreen(new StatScreen(this, GraphicsDevice, Content, spriteBatch));
            equipScreen = CreateScreen(new EquipScreen(this, GraphicsDevice, Content, spriteBatch));
            levelUpScreen = CreateScreen(new LevelUpScreen(this, GraphicsDevice, Content, spriteBatch));
            shopScreen = CreateScreen(new ShopScreen(this, GraphicsDevice, Content, spriteBatch));
            warpScreen = CreateScreen(new WarpScreen(this, GraphicsDevice, Content, spriteBatch));
            tipScreen1 = CreateScreen(new TipScreen1(this, GraphicsDevice, Content, spriteBatch));
            chargeInstructionsScreen = CreateScreen(new ChargeInstructionsScreen(this, GraphicsDevice, Content, spriteBatch, "Menu//ChargeInstructions"));
            // Initialized and loaded here, but only pushed by ShowUseScreen.
            useScreen = new UseScreen(this, GraphicsDevice, Content, spriteBatch);
            useScreen.Initialize();
            useScreen.LoadContent();
            // Needs fieldScreen, since each slot's Player is built against it.
            RefreshSavedGames();

            // The splash screen starts on top of the field screen.
            PushScreen(splashScreen);
        }

        /// <summary>
        /// Runs Initialize then LoadContent and hands the screen back with its own type, so each
        /// field is set in one line.
        /// </summary>
        static T CreateScreen<T>(T screen) where T : GameScreen
        {
            screen.Initialize();
            screen.LoadContent();
            return screen;
        }

        /// <summary>
        /// For example "Items" opens Content/Data/Items.xml; the returned root's child elements are
        /// the records.
        /// </summary>
        static XElement LoadData(string name)
        {
            using (Stream stream = TitleContainer.OpenStream("Content/Data/" + name + ".xml"))
                return XDocument.Load(stream).Root;
        }

        /// <summary>
        /// Loads the items, spells, enemy types, NPCs, shops, level table, journal and events.
        /// Items and the level table come first: FieldScreen.Initialize creates a Player from them.
        /// </summary>
        void LoadData()
        {
            foreach (XElement node in LoadData("Items").Elements())
            {
                // The element's name picks the class, so <Weapon> becomes GaltaVik.Items.Weapon
                // built with the element; a name with no matching type gives null and
                // CreateInstance throws.
                Item item = (Item)Activator.CreateInstance(Type.GetType("GaltaVik.Items." + node.Name.LocalName), node);
                if (item is Weapon)
                    ((Weapon)item).LoadContent(Content);
                ItemList[item.ID] = item;
            }
            // Rows are appended in file order from the ID, HP, XP, AttributePoints and SpellID
            // attributes; a missing attribute throws.
            foreach (XElement node in LoadData("LevelUps").Elements())
                LevelUps.Add(new LevelUp(int.Parse(node.Attribute("ID").Value), int.Parse(node.Attribute("HP").Value), int.Parse(node.Attribute("XP").Value),
                    int.Parse(node.Attribute("AttributePoints").Value), int.Parse(node.Attribute("SpellID").Value)));
            foreach (XElement node in LoadData("Spells").Elements())
            {
                // Falls back to the base Spell class when no GaltaVik.Spells type matches the
                // element name.
                Spell spell = (Spell)Activator.CreateInstance(Type.GetType("GaltaVik.Spells." + node.Name.LocalName) ?? typeof(Spell), fieldScreen);
                spell.LoadXML(node);
                spell.Initialize();
                spell.LoadContent();
                SpellList[spell.ID] = spell;
            }
            foreach (XElement node in LoadData("EnemyTypes").Elements())
            {
                EnemyType enemyType = new EnemyType(fieldScreen);
                enemyType.LoadXML(node);
                enemyType.LoadContent();
                EnemyTypes[enemyType.ID] = enemyType;
            }
            foreach (XElement node in LoadData("NPCs").Elements())
            {
                NPC npc = new NPC(fieldScreen);
                npc.LoadXML(node);
                // Keyed by the ID attribute; these entries are prototypes that NPC.CreateInstance
                // copies.
                NPCS[npc.InstanceID] = npc;
            }
            foreach (XElement node in LoadData("Shops").Elements())
                Shops[int.Parse(node.Attribute("ID").Value)] = new Shop(node.Elements().Select(x => int.Parse(x.Attribute("ID").Value)).ToList(),
                    node.Attribute("Title").Value, node.Attribute("Type").Value);
            foreach (XElement node in LoadData("JournalEntries").Elements())
                JournalEntries[int.Parse(node.Attribute("ID").Value)] = new JournalEntry { ID = int.Parse(node.Attribute("ID").Value), Message = node.Attribute("Message").Value };
            foreach (XElement node in LoadData("Events").Elements())
                Events[int.Parse(node.Attribute("ID").Value)] = node;
        }
        #endregion

        #region Update and Draw
        protected override void Update(GameTime gameTime)
        {
            InputManager.BeginUpdate(gameTime);
            // Screens beneath the top stay frozen while it runs, between the input manager's begin
            // and end calls, though Draw still shows them.
            TopScreen.Update(gameTime);
            InputManager.EndUpdate(gameTime);

            flickerTimer.Update(gameTime);
            // When the timer has run out the flag flips and the timer restarts with 66, so
            // FlickerOn alternates at a steady rate that draw code reads, as NPC.Draw does.
            if (!flickerTimer.Running)
            {
                FlickerOn = !FlickerOn;
                flickerTimer.Play(66);
            }
            slowFlickerTimer.Update(gameTime);
            // Same scheme with 333, about five times slower than FlickerOn.
            if (!slowFlickerTimer.Running)
            {
                SlowFlickerOn = !SlowFlickerOn;
                slowFlickerTimer.Play(333);
            }
            SoundEffectManager.Update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            // Drawn bottom to top so the top screen covers the rest; ToArray copies the stack so a
            // screen that pushes or pops while drawing does not break the loop.
            foreach (GameScreen screen in screens.ToArray())
                screen.Draw(gameTime);
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(BlackColor);
            // Opaque blending and point sampling stretch the small image with hard pixel edges; at
            // 640×360 each pixel becomes 1.6 screen pixels, at 1280×720 3.2.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, null, null);
            spriteBatch.Draw(renderTarget, GraphicsDevice.Viewport.Bounds, Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }
        #endregion

        #region Screens
        public void PushScreen(GameScreen screen)
        {
            screens.Add(screen);
            // OnPush runs after the screen is already on top.
            screen.OnPush();
        }

        public void PopScreen(GameScreen screen)
        {
            // List.Remove takes the first match from anywhere in the stack; OnPop runs only when
            // the screen was there, so a second pop of it does nothing.
            if (screens.Remove(screen))
                screen.OnPop();
        }

        public void PushStartingScreens()
        {
            // The legend screen is pushed last, so it is on top and shown first, with the intro
            // screen beneath it.
            PushScreen(introScreenMaster);
            PushScreen(legendScreen);
        }

        public void ReturnToFieldScreen()
        {
            // Pops top-down, each screen getting OnPop; fieldScreen must still be in the stack, or
            // TopScreen throws once the list is empty.
            while (TopScreen != fieldScreen)
                PopScreen(TopScreen);
        }

        public void ReturnToTitleScreen()
        {
            // Screens are cleared and sounds stopped before the field screen is reset, and the
            // title screen goes on top of the fresh field screen.
            ReturnToFieldScreen();
            EndAllSFX();
            ResetFieldScreen();
            PushScreen(titleScreen);
        }

        void ResetFieldScreen()
        {
            // Re-runs setup on the same FieldScreen object, as LoadContent first did.
            fieldScreen.Initialize();
            fieldScreen.LoadContent();
        }

        public void NewGame()
        {
            // A fresh log, so no flags, journal or map states carry over from an earlier game.
            GameLog = new GameLog();
            ResetFieldScreen();
            QueueEvent(NewGameEventID);
        }

        public void ShowLoadGameScreen()
        {
            // Rereads the three slot files so the screen shows their current contents.
            RefreshSavedGames();
            PushScreen(loadGameScreen);
        }

        public void ShowSettingsScreen()
        {
            // The snapshot gets new copies of the key arrays, so later edits to the live arrays
            // leave it unchanged.
            settingsScreen.SavedSettings = CopyKeys(Settings, new BririVioSettings());
            PushScreen(settingsScreen);
        }

        public void ShowStatScreen(Player player)
        {
            // Kept for ShowEquipScreen, which relies on ShowStatScreen having run first.
            statPlayer = player;
            statScreen.LoadStats(player);
            PushScreen(statScreen);
        }

        public void UpdateStatScreen(Player player)
        {
            // statScreen is null until LoadContent has built it.
            if (statScreen != null)
                statScreen.LoadStats(player);
        }

        public void ShowEquipScreen(string type)
        {
            equipScreen.LoadEquipScreen(statPlayer, type);
            PushScreen(equipScreen);
        }

        public void ShowUseScreen(Player player)
        {
            useScreen.Player = player;
            PushScreen(useScreen);
        }

        public void CloseUseScreen()
        {
            PopScreen(useScreen);
        }

        public void ShowWarpScreen(Player player)
        {
            warpScreen.LoadWarpPoints(player);
            PushScreen(warpScreen);
        }

        public void ShowLevelUpScreen(Player player)
        {
            levelUpScreen.LoadPlayer(player);
            PushScreen(levelUpScreen);
        }

        public void ShowShopScreen(Player player, int shopID)
        {
            // An unknown shop ID throws KeyNotFoundException.
            shopScreen.LoadShop(Shops[shopID], player);
            PushScreen(shopScreen);
        }

        public void ShowTipScreen1()
        {
            PushScreen(tipScreen1);
        }

        public void ShowChargeInstructions()
        {
            PushScreen(chargeInstructionsScreen);
        }

        public void ShowIntroScreen2()
        {
            PushScreen(introScreenMaster2);
        }

        public void ShowIntroScreen3()
        {
            PushScreen(introScreenMaster3);
        }

        public void ShowIntroScreen4()
        {
            PushScreen(introScreenMaster4);
        }
        #endregion

        #region Events
        /// <summary>
        /// Each call builds a new Event from the stored XML, so one ID can be queued several times;
        /// BeginEvent already runs here, before the event joins a queue, and an unknown ID throws
        /// KeyNotFoundException.
        /// </summary>
        Event CreateEvent(int eventID)
        {
            Event newEvent = new Event(fieldScreen);
            newEvent.LoadXML(Events[eventID]);
            newEvent.Initialize();
            newEvent.LoadContent();
            newEvent.BeginEvent();
            return newEvent;
        }

        public Event QueueEvent(int eventID)
        {
            // Appends at the end of the field screen's queue and hands the event back to the
            // caller.
            Event newEvent = CreateEvent(eventID);
            fieldScreen.AddEventToQueue(newEvent);
            return newEvent;
        }

        public Event PrependEvent(int eventID)
        {
            // Same as QueueEvent, but the event goes to the front of the queue.
            Event newEvent = CreateEvent(eventID);
            fieldScreen.PrependEventToQueue(newEvent);
            return newEvent;
        }

        public void SkipToEvent(int eventID)
        {
            // Clearing first leaves the new event as the only one queued.
            fieldScreen.ClearEventQueue();
            QueueEvent(eventID);
        }
        #endregion

        #region Audio
        public static void PlaySFX(string name)
        {
            SoundEffectManager.PlaySound(name);
        }

        public static void PlaySFX(string name, bool loop)
        {
            // Returns silently when the manager has no instance for the name.
            SoundEffectInstance instance = SoundEffectManager.GetInstance(name);
            if (instance == null)
                return;
            instance.IsLooped = loop;
            instance.Play();
        }

        public static void StopSFX(string name)
        {
            // Only asks the manager to stop sounds it knows.
            if (SoundEffectManager.GetInstance(name) != null)
                SoundEffectManager.StopAllInstances(name);
        }

        public static void EndAllSFX()
        {
            SoundEffectManager.StopAll();
        }

        public static void PlayBGMusic(SoundEffectInstance music)
        {
            // Stops the earlier track first, so bgMusic holds the one track playing.
            StopBGMusic();
            bgMusic = music;
            bgMusic.IsLooped = true;
            // Takes the stored volume as is; later changes go through SetBGMusicVolume, which
            // clamps.
            bgMusic.Volume = Settings.BGMusicVolume;
            bgMusic.Play();
        }

        public static void StopBGMusic()
        {
            if (bgMusic != null)
                bgMusic.Stop();
        }

        public static void PauseBGMusic()
        {
            // The state checks make pause and resume do nothing when there is no music or it is
            // already in that state.
            if (bgMusic != null && bgMusic.State == SoundState.Playing)
                bgMusic.Pause();
        }

        public static void ResumeBGMusic()
        {
            if (bgMusic != null && bgMusic.State == SoundState.Paused)
                bgMusic.Resume();
        }

        public static void SetBGMusicVolume(float volume)
        {
            if (bgMusic != null)
                bgMusic.Volume = MathHelper.Clamp(volume, 0, 1);
        }
        #endregion

        #region Settings
        public void ApplySettings()
        {
            // Moves the current keys into the key arrays captured at construction, so anything
            // holding those arrays sees the new bindings.
            Settings = CopyKeys(Settings, keySettings);
            graphics.IsFullScreen = Settings.FullScreen;
            // Both sizes are 16:9 like the 400×225 render target, scaled by 3.2 or 1.6.
            graphics.PreferredBackBufferWidth = Settings.FullSizeWindow ? 1280 : 640;
            graphics.PreferredBackBufferHeight = Settings.FullSizeWindow ? 720 : 360;
            graphics.ApplyChanges();
            SetBGMusicVolume(Settings.BGMusicVolume);
        }

        /// <summary>
        /// Returns the settings with the keys copied into the key arrays of another settings value
        /// (new arrays where it has none). The screens keep the arrays they were built with, so a
        /// cancelled change of key bindings is written back into those same arrays.
        /// </summary>
        static BririVioSettings CopyKeys(BririVioSettings settings, BririVioSettings into)
        {
            // Held as object so FieldInfo.SetValue changes this very instance even for a value
            // type, and the cast below returns it.
            object result = settings;
            // Only Keys[] fields are touched; every other setting passes through unchanged.
            foreach (FieldInfo field in typeof(BririVioSettings).GetFields().Where(f => f.FieldType == typeof(Keys[])))
            {
                Keys[] keys = (Keys[])field.GetValue(settings);
                // Reuses into's array for the field or makes one of the same length; Array.Copy
                // throws if into's array is shorter, and extra entries of a longer one keep their
                // old values.
                Keys[] target = (Keys[])field.GetValue(into) ?? new Keys[keys.Length];
                Array.Copy(keys, target, keys.Length);
                // The result refers to target, not to the source array, so later edits to one do
                // not reach the other.
                field.SetValue(result, target);
            }
            return (BririVioSettings)result;
        }

        public static void SaveSettings()
        {
            Directory.CreateDirectory(DataFolder);
            // File.Create overwrites any earlier settings.xml.
            using (Stream stream = File.Create(Path.Combine(DataFolder, "settings.xml")))
                new XmlSerializer(typeof(BririVioSettings)).Serialize(stream, Settings);
        }
        #endregion

        #region Saving and Loading
        public static bool FileExists(string file)
        {
            return File.Exists(Path.Combine(DataFolder, file));
        }

        public void SaveGame(string file)
        {
            Directory.CreateDirectory(DataFolder);
            // The file has a SavedGame root holding the player's element and the GameLog element,
            // the layout LoadGame and RefreshSavedGames read back.
            new XDocument(new XElement("SavedGame", fieldScreen.Player.CreateXML(), GameLog.CreateXML())).Save(Path.Combine(DataFolder, file));
            // Keeps the slot list in step with the file just written.
            RefreshSavedGames();
        }

        public void LoadGame(string file)
        {
            XElement savedGame = XDocument.Load(Path.Combine(DataFolder, file)).Root;
            // The log is read before the field screen is reset and the player built, and the
            // player's ailment is taken from it.
            GameLog = new GameLog();
            GameLog.LoadXML(savedGame.Element("GameLog"));
            ResetFieldScreen();
            Player player = new Player(fieldScreen);
            player.LoadXML(savedGame.Element("Player"));
            player.Initialize();
            player.LoadContent();
            player.ApplyAilment(GameLog.AilmentType);
            LoadGame loadGame = new LoadGame(fieldScreen);
            loadGame.Initialize();
            loadGame.LoadContent();
            // The LoadGame event starts with the saved map name and the new player, then waits in
            // the field screen's queue.
            loadGame.BeginEvent(GameLog.MapName, player);
            fieldScreen.AddEventToQueue(loadGame);
        }

        void RefreshSavedGames()
        {
            // Slot 2, for example, reads savedGame2.dat; each slot is cleared first, so a deleted
            // file leaves it null.
            for (int i = 0; i < SavedGames.Length; i++)
            {
                SavedGames[i] = null;
                if (!FileExists("savedGame" + i + ".dat"))
                    continue;
                XElement savedGame = XDocument.Load(Path.Combine(DataFolder, "savedGame" + i + ".dat")).Root;
                // These players hold only loaded data; Initialize and LoadContent are not run for
                // them.
                Player player = new Player(fieldScreen);
                player.LoadXML(savedGame.Element("Player"));
                GameLog gameLog = new GameLog();
                gameLog.LoadXML(savedGame.Element("GameLog"));
                SavedGames[i] = new SavedGame(player, gameLog);
            }
        }
        #endregion

        #region Trial Mode
        public static void PurchaseGame()
        {
            Guide.ShowMarketplace(CurrentPlayerIndex);
        }
        #endregion

        #region Parsing
        public static float ParseFloat(string s)
        {
            // Invariant culture, so "1.5" reads as one and a half on any locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        public static Vector2 Vector2FromString(string s)
        {
            // "3.5,-2" gives (3.5, -2); parts after the second are ignored and fewer than two
            // throw.
            string[] parts = s.Split(',');
            return new Vector2(ParseFloat(parts[0]), ParseFloat(parts[1]));
        }

        public static Vector3 Vector3FromString(string s)
        {
            string[] parts = s.Split(',');
            return new Vector3(ParseFloat(parts[0]), ParseFloat(parts[1]), ParseFloat(parts[2]));
        }

        public static Rectangle RectangleFromString(string s)
        {
            // Order is X, Y, width, height: "0,0,16,32" is a 16×32 rectangle at the origin.
            int[] parts = s.Split(',').Select(int.Parse).ToArray();
            return new Rectangle(parts[0], parts[1], parts[2], parts[3]);
        }
        #endregion
    }
}
