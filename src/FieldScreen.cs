/*
 * Runs the playable map screen: LoadMap reads a Tiled map and builds its enemies, switches, doors,
 * triggers, chests, NPCs, nav grid, music and in-game map, and the per-frame Update and Draw then
 * run everything against that map. Update first refreshes lists and animations, then hands control
 * either to DefaultUpdate (player, camera, pickups, collisions, enemies, NPCs, menus) when the
 * event queue is empty or to the front event. Draw paints backgrounds, the map (whose callbacks
 * fill and sort drawList), projectiles, foreground, HUD, popups, the front event and a fade
 * overlay, in that order. Initialize must run before LoadContent and LoadMap, because it creates
 * the player, drop pools and the shared reusable events they use. Each reusable event is one
 * object, so each may sit in the queue only once.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using TiledLib;
using Microsoft.Xna.Framework.Media;

using GaltaVik.Comparers;
using GaltaVik.NavGraph;

namespace GaltaVik
{
    public class FieldScreen : GameScreen
    {
        #region Data Members
        protected string[] buttonText = { "Ok" };
        private DrawableObjectDesiredDrawOrderComparer drawableObjectDesiredDrawOrderComparer = new DrawableObjectDesiredDrawOrderComparer();
        private DrawableObjectBottomRectComparer drawableObjectBottomRectComparer = new DrawableObjectBottomRectComparer();
        /// <summary>
        /// Sorts spriteAnimations once at the end of LoadMapObjects; drawList itself is sorted with
        /// the bottom-rectangle comparer instead.
        /// </summary>
        private SpriteAnimationDesiredDrawOrderComparer spriteAnimationDesiredDrawOrderComparer = new SpriteAnimationDesiredDrawOrderComparer();
        /// <summary>
        /// Top-left of the view in world pixels. Draw may add a shake offset to it and restores the
        /// saved value before returning, so the offset never outlives one frame.
        /// </summary>
        private Vector2 camera = Vector2.Zero;
        private Vector2 previousCamera = Vector2.Zero;
        /// <summary>
        /// World-space rectangle the screen covers, rebuilt whenever the camera is set or follows
        /// the player.
        /// </summary>
        Rectangle cameraBounds;
        private Color fadeColor = Color.Black;
        private Texture2D backGround = null;
        private Texture2D backGround2 = null;
        private Texture2D foreGround = null;
        private Texture2D fadeColorTexture = null;
        private Microsoft.Xna.Framework.Graphics.Effect chaosShiftEffect;
        /// <summary>
        /// Pool of SortedTile objects reused every frame; nextAvailableSortedTile is reset to 0 in
        /// Draw, and the pool only grows when one frame needs more tiles than any earlier frame.
        /// </summary>
        private List<SortedTile> sortedTilePool = new List<SortedTile>();
        private int nextAvailableSortedTile = 0;
        private InGameMap inGameMap;
        private SamplerState wrapSamplerState;
        /// <summary>
        /// Screen fade level: below 1 Draw lays fadeColorTexture over the whole render area with
        /// alpha 1 - opacity.
        /// </summary>
        private float opacity = 1.0f;
        //How much the background scrolls with relation to the player's movment (0 = no movement, 1= normal movement)
        private float parallaxRatio = 0.75f;
        /// <summary>
        /// This variable can be used to shake the screen (such as during an earthquake scene)
        /// </summary>
        protected bool shakeScreen = false;
        /// <summary>
        /// This variable can be used to show or hide the HUD at any time
        /// </summary>
        protected bool showHUD = true;
        protected Vector2 foreGroundOffset = Vector2.Zero;
        protected Vector3 foreGroundPosition = Vector3.Zero;
        protected Vector2 backGroundOffset = Vector2.Zero;
        protected Vector3 backGroundPosition = Vector3.Zero;
        protected Vector2 backGround2Offset = Vector2.Zero;
        protected Vector3 backGround2Position = Vector3.Zero;
        protected Vector2 backgroundVelocity = Vector2.Zero;
        protected Vector2 background2Velocity = Vector2.Zero;
        protected float mapOpacity = 1.0f;
        /// <summary>
        /// Alpha of the pulsing red HP bar overlay, set in Update; 0 unless HP is below a quarter
        /// of MaxHP.
        /// </summary>
        private float hpMeterRedOpacity;
        private PopupText popupTip;
        private Texture2D redDot;

        /// <summary>
        /// STARTPOINT objects keyed by their ID property; a later object with the same ID replaces
        /// an earlier one.
        /// </summary>
        private Dictionary<int, TiledLib.MapObject> startPoints = new Dictionary<int, MapObject>();
        private Dictionary<int, TiledLib.MapObject> waypoints = new Dictionary<int, TiledLib.MapObject>();
        
        /// <summary>
        /// Rebuilt from enemySpawnPoints at the start of every Update; inViewEnemies is the subset
        /// also in view.
        /// </summary>
        private List<Enemy> activeEnemies = new List<Enemy>();
        private List<Enemy> inViewEnemies = new List<Enemy>();
        private GarbageFreeStringBuilder HUDstringBuilder = new GarbageFreeStringBuilder();
        private GarbageFreeStringBuilder coinDropStringBuilder = new GarbageFreeStringBuilder();
        /// <summary>
        /// Fixed pools of pickups reused by DropCoin and DropItem; a free (disabled) slot is
        /// reused, and the array grows by one only when every slot is busy.
        /// </summary>
        private CoinDrop[] coinDrops;
        private ItemDrop[] itemDrops;
        
        /// <summary>
        /// Boss and dialog tracks loaded once in LoadContent and played by name through PlayMusic.
        /// </summary>
        private Dictionary<string, SoundEffectInstance> globalMusic = new Dictionary<string, SoundEffectInstance>();
        private SoundEffectInstance bgMusic;
        private List<PopupText> popupTextList = new List<PopupText>();
        
        Texture2D levelNameBackground;
        /// <summary>
        /// Started when LoadMap changes the level name; the name banner is drawn in DrawHUD only
        /// while it runs.
        /// </summary>
        Timer showLevelNameTimer = new Timer();

        private List<NPC> npcs = new List<NPC>();
        
        private List<EnemySpawnPoint> enemySpawnPoints = new List<EnemySpawnPoint>();
        private List<WarpPoint> warpPoints = new List<WarpPoint>();
        private List<Trigger> triggers = new List<Trigger>();
        private List<Fence> fences = new List<Fence>();
        private List<JumpZone> jumpZones = new List<JumpZone>();
        private List<SpriteAnimation> spriteAnimations = new List<SpriteAnimation>();
        
        private List<SavePoint> savePoints = new List<SavePoint>();
        private List<TreasureChest> treasureChests = new List<TreasureChest>();
        private List<Switch> switches = new List<Switch>();
        private Dictionary<int, Door> doors = new Dictionary<int, Door>();
        /// <summary>
        /// Entities to draw depth-sorted in DrawSpriteLayer; cleared at the start of each Draw and
        /// filled by the map's sorted-tile callback and by DrawSpriteLayer.
        /// </summary>
        private List<DrawableEntity> drawList = new List<DrawableEntity>();
        private Texture2D HUD;
        private Texture2D XButton;
        private Texture2D YButton;
        private Texture2D HPMeter;
        private Texture2D HPMeterRed;
        private Texture2D MPMeter;
        private Texture2D Charge0;
        private Texture2D ItemIcons;
        private Texture2D SpellIcons;
        private Texture2D enemyProjectiles;

        private SpriteFont messageFont;
        private SpriteFont hudFont;
        protected TiledLib.Map map = null;
        /// <summary>
        /// Only the front event updates and draws; while it is non-empty DefaultUpdate does not
        /// run, so the player is not moved by input.
        /// </summary>
        protected List<GaltaVik.Events.Event> eventQueue = new List<GaltaVik.Events.Event>();

        private Player player;
        /// <summary>
        /// Holds one instance per event kind, reused each time that event is queued;
        /// AddEventToQueue throws if the same instance is queued twice.
        /// </summary>
        protected FieldScreenEvents reuseableEvents;
        protected string currentMusic = string.Empty;
        protected bool bgMusicLocked = false;

        private struct MapStartPoint
        {
            public int StartPointID;
            public string MapName;
            public string MusicName;
        }
        protected bool cameraLocked = false;

        protected bool enemiesEnabled = true;
        private float volumeModifier = 1.0f;
        Effect currentEffect = null;
        #endregion

        #region Properties
        /// <summary>
        /// When set, DefaultEffect inverts colors, ShakeScreen reports true, and Update adds each
        /// layer's scroll velocity twice per frame.
        /// </summary>
        public bool ChaosShift { get; set; }
        public Vector2 BackgroundVelocity
        {
            get { return backgroundVelocity; }
            set { backgroundVelocity = value; }
        }
        public Vector2 Background2Velocity
        {
            get { return background2Velocity; }
            set { background2Velocity = value; }
        }
        public Texture2D Background
        {
            get { return backGround; }
            set { backGround = value; }
        }
        public Texture2D Background2
        {
            get { return backGround2; }
            set { backGround2 = value; }
        }
        public float MapOpacity
        {
            get { return mapOpacity; }
            set { mapOpacity = value; }
        }
        /// <summary>
        /// Warping is refused while any enabled boss is not dead or the camera is locked; otherwise
        /// the map's own WarpEnabled flag decides.
        /// </summary>
        public bool WarpEnabled
        {
            get
            {
                for (int i = 0; i < enemySpawnPoints.Count; i++)
                    if (enemySpawnPoints[i].Enemy.IsBoss && enemySpawnPoints[i].Enemy.Enabled && enemySpawnPoints[i].Enemy.CurrentStateType != AvatarStateType.Dead)
                        return false;
                if (cameraLocked)
                    return false;
                return Map.WarpEnabled;
            }
        }
        public InGameMap InGameMap { get { return inGameMap; } }
        public List<Enemy> ActiveEnemies { get { return activeEnemies; } }
        public List<WarpPoint> WarpPoints { get { return warpPoints; } }
        public List<Enemy> InViewEnemies { get { return inViewEnemies; } }
        private GaltaVik.NavGraph.DenseNavGraph navGraph;
        public GaltaVik.NavGraph.DenseNavGraph NavGraph { get { return navGraph; } }
        /// <summary>
        /// True while the shared MoveCameraToPlayer event sits anywhere in the queue, found by
        /// reference comparison.
        /// </summary>
        public bool MoveCameraRunning
        {
            get
            {
                for (int i = 0; i < eventQueue.Count; i++)
                    if (eventQueue[i] == reuseableEvents.MoveCameraToPlayer)
                        return true;
                return false;
            }
        }
        /// <summary>
        /// ChaosShift forces shaking regardless of the stored flag, so clearing shakeScreen has no
        /// visible effect while it is on.
        /// </summary>
        public bool ShakeScreen
        {
            get
            {
                if (ChaosShift)
                    return true;
                return shakeScreen;
            }
            set { shakeScreen = value; }
        }
        public List<JumpZone> JumpZones { get { return jumpZones; } }
        public List<Trigger> Triggers { get { return triggers; } }
        public List<SavePoint> SavePoints { get { return savePoints; } }
        public Effect CurrentEffect
        {
            get { return currentEffect; }
            set { currentEffect = value; }
        }

        /// <summary>
        /// Each read resets the Colorize effect's technique and parameters before returning it; a
        /// null result makes SpriteBatch use its default shader.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Effect DefaultEffect
        {
            get 
            {
                if (ChaosShift)
                {
                    chaosShiftEffect.CurrentTechnique = chaosShiftEffect.Techniques["Colorize"];
                    chaosShiftEffect.Parameters["xDesaturate"].SetValue(false);
                    chaosShiftEffect.Parameters["xColorPercent"].SetValue(0);
                    chaosShiftEffect.Parameters["xInvert"].SetValue(true);   
                    return chaosShiftEffect;
                }
                return null; 
            }
        }
        /// <summary>
        /// Reads map, so it is only valid after LoadMap has run.
        /// </summary>
        public bool InGameMapEnabled
        {
            get
            {
                return !map.FixedCamera && !map.AttackDisabled && !CameraLocked;
            }
        }
        public bool CameraLocked { get { return cameraLocked; } set { cameraLocked = value; } }
        public bool BGMusicLocked { get { return bgMusicLocked; } set { bgMusicLocked = value; } }
        public List<Switch> Switches { get { return switches; } }
        /// <summary>
        /// The music volume sent to the game is BGMusicVolume times this modifier, e.g. 0.8 * 0.5
        /// gives 0.4; both setters reapply the product at once.
        /// </summary>
        public float VolumeModifier { get { return volumeModifier; } set { volumeModifier = value; GaltaVikGame.SetBGMusicVolume(BGMusicVolume * volumeModifier); } }
        public float BGMusicVolume { get { return GaltaVikGame.BGMusicVolume; } set { GaltaVikGame.BGMusicVolume = value; GaltaVikGame.SetBGMusicVolume(BGMusicVolume * volumeModifier); } }
        public bool EnemiesEnabled { get { return enemiesEnabled; } set { enemiesEnabled = value; } }
        public Dictionary<int, MapObject> Waypoints { get { return waypoints; } }
        public bool ShowHUD { get { return showHUD; } set { showHUD = value; } }
        public Vector2 Camera { get { return camera; } }
        public float Opacity { get { return opacity; } set { opacity = value; } }
        public List<NPC> NPCs { get { return npcs; } }
        public List<TreasureChest> TreasureChests { get { return treasureChests; } }
        public GaltaVikGame GaltaVikGame { get { return (GaltaVikGame)game; } }
        public Player Player { get { return player; } set { player = value; } }
        public Rectangle CameraBounds { get { return cameraBounds; } }
        /// <summary>
        /// Camera bounds grown by half their size on each side, e.g. (100, 50, 320, 240) becomes
        /// (-60, -70, 640, 480).
        /// </summary>
        public Rectangle ActivityBounds { get { return new Rectangle(cameraBounds.X - cameraBounds.Width / 2, cameraBounds.Y - cameraBounds.Height / 2, cameraBounds.Width*2, cameraBounds.Height*2); } }
        public TiledLib.Map Map { get { return map; } }
        /// <summary>
        /// Rebuilds the 1x1 overlay texture in the new color, disposing the old one; GraphicsDevice
        /// must already exist.
        /// </summary>
        public Color FadeColor 
        {
            get { return fadeColor; }
            set
            {
                this.fadeColor = value;
                if (this.fadeColorTexture != null)
                    this.fadeColorTexture.Dispose();
                this.fadeColorTexture = new Texture2D(GraphicsDevice, 1, 1);
                fadeColorTexture.SetData(new Color[] { fadeColor });
            }
        }
        public Dictionary<int, Door> Doors { get { return doors; } }
        public List<Fence> Fences { get { return fences; } }
        public Texture2D EnemyProjectiles { get { return enemyProjectiles; } }
        #endregion

        #region Initialization
        /// <summary>
        /// All setup happens in Initialize, LoadContent and LoadMap, in that order.
        /// </summary>
        public FieldScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
        }


        /// <summary>
        /// Uses the NavGraph to find a path between two points
        /// </summary>
        public bool FindPath(Vector2 source, Vector2 target, List<GaltaVik.NavGraph.NavNode> nodes)
        {
            // Pixel positions become tile coordinates by dividing and truncating, e.g. (70, 40)
            // with 16x16 tiles gives tile (4, 2); the nodes list receives the path found by the
            // graph's BFS.
            int sourceX = (int)(source.X / map.TileWidth);
            int targetX = (int)(target.X / map.TileWidth);
            int sourceY = (int)(source.Y / map.TileHeight);
            int targetY = (int)(target.Y / map.TileHeight);
                
            return navGraph.BFS(sourceX, sourceY, targetX, targetY, nodes);
        }

        /// <summary>
        /// Creates the entire NavGraph (called by LoadMap)
        /// </summary>
        private void CreateNavGraph()
        {
            // Builds one node per tile, then links them with RebuildEdges; it reads only
            // map.Walkable, so fences and other MapWalkable rules do not affect the graph.
            navGraph = new GaltaVik.NavGraph.DenseNavGraph(map.Width, map.Height, this);
            for (int x = 0; x < map.Width; ++x)
                for (int y = 0; y < map.Height; ++y)
                {
                    Vector2 position = new Vector2((float)(x * map.TileWidth), (float)(y * map.TileHeight));
                    // A node counts as walkable only if the 2x2 block of tiles starting at (x, y)
                    // is walkable, so a 2x2-tile mover placed there fits.
                    bool walkable = map.Walkable(x, y);
                    if (walkable) walkable = map.Walkable(x + 1, y);
                    if (walkable) walkable = map.Walkable(x, y + 1);
                    if (walkable) walkable = map.Walkable(x + 1, y + 1);
                    navGraph.CreateNode(x, y, position, walkable);
                }
            navGraph.RebuildEdges();
        }

        /// <summary>
        /// Changes maps like LoadMap but shows a dissolve effect (typically used for the warp items)
        /// </summary>
        public void WarpTo(string mapName, int startPointID)
        {
            // Queues the shared Warp event rather than loading now; the event performs the load
            // when it reaches the front of the queue.
            var loadMapEvent = reuseableEvents.Warp;
            loadMapEvent.BeginEvent(mapName, startPointID);
            AddEventToQueue(loadMapEvent);
        }


        /// <summary>
        /// Loads a TMX file and all dependant content (images, startpoints, warppoints, NPCs, monsters, etc.)
        /// </summary>
        public void LoadMap(string mapName, int startPointID)
        {
            // The name is uppercased so MapStates and GameLog.MapName keys match however the
            // caller spells it.
            mapName = mapName.ToUpper();
            foreGroundOffset = Vector2.Zero;
            backGround2Offset = Vector2.Zero;
            backGroundOffset = Vector2.Zero;
            currentEffect = null;
            

            // Pooled tiles keep references to the old map's tiles, so the pool is emptied and
            // refilled on the next draw.
            sortedTilePool.Clear();
            // Unhooks the outgoing map so its draw callbacks stop reaching this screen; ClearSFX
            // is read from the outgoing map, so it silences sounds when leaving that map.
            if (this.map != null)
            {
                this.map.OnDrawSpriteLayer -= DrawSpriteLayer;
                this.map.OnAddSortedTile -= AddSortedTile;
                if (map.Properties["ClearSFX"] != null)
                {
                    GaltaVikGame.EndAllSFX();
                }
            }
            // Hooks the new map so that drawing it adds sorted tiles and invokes DrawSpriteLayer;
            // the sprite layer defaults to 3 unless the map sets SpriteLayer.
            this.map = Content.Load<TiledLib.Map>(mapName);
            map.OnDrawSpriteLayer += DrawSpriteLayer;
            map.OnAddSortedTile += AddSortedTile;
            if (map.Properties["SpriteLayer"] != null)
                map.SpriteLayer = int.Parse(map.Properties["SpriteLayer"].RawValue);
            else
                map.SpriteLayer = 3;


            // A MapState is created on the first visit to a map and kept in GameLog afterwards,
            // then applied to the freshly loaded map.
            if (!GaltaVikGame.GameLog.MapStates.ContainsKey(mapName))
                GaltaVikGame.GameLog.MapStates[mapName] = new MapState(mapName);
            GaltaVikGame.GameLog.MapStates[mapName].LoadMapData(this.map);
            
            if (map.Properties["BackgroundContent"] != null)
                backGround = Content.Load<Texture2D>(map.Properties["BackgroundContent"].RawValue);
            else
                backGround = null;
            
            if (map.Properties["Background2Content"] != null)
                backGround2 = Content.Load<Texture2D>(map.Properties["Background2Content"].RawValue);
            else
                backGround2 = null;
            
            if (map.Properties["ForegroundContent"] != null)
                foreGround = Content.Load<Texture2D>(map.Properties["ForegroundContent"].RawValue);
            else
                foreGround = null;

            // Without a ParallaxRatio property the ratio keeps the value from the previous map.
            if (map.Properties["ParallaxRatio"] != null)
                parallaxRatio = GaltaVikGame.ParseFloat(map.Properties["ParallaxRatio"].RawValue);

            
            // Must be set before LoadMapObjects, which reads MapStates[GameLog.MapName] to restore
            // switch, fence and chest states.
            GaltaVikGame.GameLog.MapName = mapName;

            // Objects are loaded before the nav graph is built, and before start points are looked
            // up below.
            LoadMapObjects();
            CreateNavGraph();

            String prevLevelName = GaltaVikGame.GameLog.LevelName;

            // The level name comes from the start point first, then the map, then the map file
            // name; a positive startPointID must name a STARTPOINT on this map or the lookup
            // throws.
            if (startPointID > 0 && startPoints[startPointID].Properties["LevelName"] != null)
                GaltaVikGame.GameLog.LevelName = startPoints[startPointID].Properties["LevelName"].RawValue;
            else if (map.Properties["LevelName"] != null)
                GaltaVikGame.GameLog.LevelName = map.Properties["LevelName"].RawValue;
            else
                GaltaVikGame.GameLog.LevelName = mapName;

            // The banner only shows when the level name differs from the previous one, so moving
            // between maps of one level stays quiet.
            if (prevLevelName != GaltaVikGame.GameLog.LevelName)
                showLevelNameTimer.Play(2000);
                
            
            // Drops left on the previous map are hidden rather than carried over.
            for (int i = 0; i < coinDrops.Length; i++)
            {
                if (coinDrops[i] != null)
                    coinDrops[i].Enabled = false;
            }
            for (int i = 0; i < itemDrops.Length; i++)
            {
                if (itemDrops[i] != null)
                    itemDrops[i].Enabled = false;
            }
            if (Player != null)
                Player.ClearState();

            // With music locked the map's track is ignored, but a start point's MusicName below
            // still loads regardless of the lock.
            if (BGMusicLocked == false)
            {
                if (map.Properties["MusicName"] != null)
                    LoadMusic(map.Properties["MusicName"].RawValue);
                else
                {
                    GaltaVikGame.StopBGMusic();
                    currentMusic = string.Empty;
                }
            }            

            // The map's event is put in front of any events already waiting.
            if (map.Properties["EventID"] != null)
            {                
                GaltaVikGame.PrependEvent(int.Parse(map.Properties["EventID"].RawValue));
            }

            // A startPointID of 0 or less leaves the player where they are; the Direction property
            // is parsed case-insensitively into AvatarDirection.
            if (startPointID > 0)
            {
                SetPlayerPosition(GetStartPointPosition(startPointID));
                if (startPoints[startPointID].Properties["Direction"] != null)
                {
                    Player.Direction = (AvatarDirection)Enum.Parse(typeof(AvatarDirection), startPoints[startPointID].Properties["Direction"].RawValue, true);
                    Player.UpdateSpriteSheet();
                }
                // LoadMusic does nothing when this track is already current, so it plays on
                // uninterrupted.
                if (startPoints[startPointID].Properties["MusicName"] != null)
                    LoadMusic(startPoints[startPointID].Properties["MusicName"].RawValue);
            }
            // The in-game map is rebuilt for each map, using the player's position after
            // placement.
            if (player != null)
            {
                inGameMap = new InGameMap(this);
                inGameMap.LoadContent();
                inGameMap.BuildMap(map, GaltaVikGame.GameLog.MapStates[mapName], player.Position, graphicsDevice);
            }
            // Offsets were zeroed at the top, so scrolling layers restart from their origin on
            // every load.
            BackgroundVelocity = map.BackgroundVelocity;
             background2Velocity = map.Background2Velocity;
        }
        #endregion

        #region Draw
               
        protected void DrawPlayer()
        { 
        
        }

        /// <summary>
        /// This function is called every time a (partially) transparacy tile is drawn
        /// it makes sure that the player is drawn in front or behind the tile.
        /// </summary>
        protected void AddSortedTile(Vector2 position, TiledLib.Tile tile, int layer)
        {
            // Takes the next pooled tile, creating and loading a new one only when the pool has
            // run out; the tile is then queued in drawList so it is sorted with the sprites.
            SortedTile newTile = null;
            if (sortedTilePool.Count <= nextAvailableSortedTile)
            {
                newTile = new SortedTile(this);
                newTile.Initialize();
                newTile.LoadContent();
                sortedTilePool.Add(newTile);
            }
            newTile = sortedTilePool[nextAvailableSortedTile];
            newTile.Position = position;
            newTile.Tile = tile;
            newTile.Layer = layer;

            drawList.Add(newTile);
            nextAvailableSortedTile++;

        }

        /// <summary>
        /// Draws pickups, save points and chests straight away, then gathers switches, animations,
        /// enemies, doors, coins, NPCs and the player into drawList, sorts it by bottom edge and
        /// draws it so lower objects overlap higher ones.
        /// </summary>
        protected void DrawSpriteLayer(TiledLib.Map map)
        {

            #region Draw Items
            for (int i = 0; i < itemDrops.Length; i++)
            {
                if (itemDrops[i].Enabled)
                    itemDrops[i].Draw(null);
            }
            #endregion

            #region Draw Save Points
            for (int i = 0; i < savePoints.Count; i++)
            {
                savePoints[i].Draw(null);
            }
            #endregion
            #region Draw Treasure Chests
            for (int i = 0; i < treasureChests.Count; i++)
            {
                treasureChests[i].Draw(null);                
            }
            #endregion
            #region Draw Switches
            // Switches and doors are always queued; only sprite animations are filtered by InView
            // here.
            for (int i = 0; i < switches.Count; i++)
            {                
                drawList.Add(switches[i]);                
            }
            #endregion
            #region Draw SpriteAnimations
            for (int i = 0; i < spriteAnimations.Count; i++)
            {
                if (spriteAnimations[i].InView)
                    drawList.Add(spriteAnimations[i]);
            }
            #endregion
            #region Draw Monsters
            // Enemies are shown when enemies are enabled or they are bosses; those with
            // environment collision disabled are drawn separately in Draw, but their shadows still
            // draw here.
            for (int i = 0; i < activeEnemies.Count; i++)
            {
                Enemy enemy = activeEnemies[i];
                if (enemiesEnabled || enemy.IsBoss)
                {
                    if (enemy.Enabled)
                    {
                        if (!enemy.EnvironmentCollisionDisabled)
                            drawList.Add(enemy);

                        enemy.DrawShadow(null);
                    }
                }
            }
            #endregion
            #region Draw Doors
            foreach (Door door in doors.Values)
            {
                drawList.Add(door);
            }
            #endregion                        
            #region Draw GP
            for (int i = 0; i < coinDrops.Length; i++)
            {
                if (coinDrops[i].Enabled)
                    drawList.Add(coinDrops[i]);
            }
            #endregion

            #region Draw NPCs
            for (int i = 0; i < npcs.Count; i++)
            {
                drawList.Add(npcs[i]);
                npcs[i].DrawShadow(null);
            }
            #endregion
            #region Draw Player
            drawList.Add(Player);
            #endregion

            // Tracks the draw order of the previous entry; starting at -1 lets the player's shadow
            // draw before the first entry at the player's order.
            int itemLayer = -1;
            
            //Sort the draw list
            drawList.Sort(drawableObjectBottomRectComparer);

            //Draw the sorted draw list
            if (ChaosShift)
            {
                // With ChaosShift on, the sorted sprites are drawn with no effect so they are not
                // inverted; afterwards the inverting batch is restarted for the rest of the map.
                spriteBatch.End();
                BeginSpriteBatch(null, BlendState.AlphaBlend);
            }
            for (int i = 0; i < drawList.Count; i++)
            {
                // The player's shadow is drawn just before entering the player's draw order, so it
                // lies under sprites of that order.
                if (drawList[i].DesiredDrawOrder == player.DesiredDrawOrder && itemLayer < drawList[i].DesiredDrawOrder)
                    Player.DrawShadow(null);

                itemLayer = drawList[i].DesiredDrawOrder;
                drawList[i].Draw(null);                                          
            }
            if (ChaosShift)
            {
                spriteBatch.End();
                BeginSpriteBatch(this.DefaultEffect, BlendState.AlphaBlend);
            }
        }
        #endregion

        /// <summary>
        /// Use this method to set any variables that need to be explicitly reset to their default values
        /// when switching screens
        /// </summary>
        public override void Initialize()
        {
            // Resets per-session state when the screen is reused; the old map is unhooked so its
            // callbacks stop reaching this screen.
            if (this.map != null)
            {
                this.map.OnDrawSpriteLayer -= DrawSpriteLayer;
                this.map.OnAddSortedTile -= AddSortedTile;
            }
            this.map = null;
            GaltaVikGame.GameLog.LevelName = string.Empty;
            currentMusic = string.Empty;
            if (this.fadeColorTexture != null)
                this.fadeColorTexture.Dispose();
            // FadeColor is set again below, which replaces this texture once more.
            this.fadeColorTexture = new Texture2D(GraphicsDevice, 1, 1);
            fadeColorTexture.SetData(new Color[] { Color.Black });
            popupTextList.Clear();
            showHUD = true;
            currentEffect = null;
            shakeScreen = false;
            cameraLocked = false;
            bgMusicLocked = false;
            enemiesEnabled = true;
            backGround = null;
            foreGround = null;
            backGround2 = null;
            opacity = 1.0f;
            ChaosShift = false;

            mapOpacity = 1.0f;
            // The setter rebuilds fadeColorTexture, so GraphicsDevice must be ready here.
            this.FadeColor = Color.Black;
            popupTip = new PopupText(this);
            popupTip.Initialize();
            popupTip.LoadContent();
            this.eventQueue.Clear();
            wrapSamplerState = new SamplerState();
            wrapSamplerState.AddressU = TextureAddressMode.Wrap;
            wrapSamplerState.AddressV = TextureAddressMode.Wrap;
            wrapSamplerState.AddressW = TextureAddressMode.Wrap;
            // Each pool starts with two disabled slots; DropCoin and DropItem grow the arrays as
            // needed.
            coinDrops = new CoinDrop[2];
            
            for (int i = 0; i < coinDrops.Length; i++)
            {
                coinDrops[i] = new CoinDrop(this);
                coinDrops[i].Initialize();
                coinDrops[i].Enabled = false;
            }
            itemDrops = new ItemDrop[2];

            for (int i = 0; i < itemDrops.Length; i++)
            {
                itemDrops[i] = new ItemDrop(this);
                itemDrops[i].Initialize();
                itemDrops[i].Enabled = false;

            }            
            GaltaVikGame.StopBGMusic();
            HUD = Content.Load<Texture2D>("HUD//HUD");
            XButton = Content.Load<Texture2D>("HUD//XButton");
            YButton = Content.Load<Texture2D>("HUD//YButton");
            HPMeter = Content.Load<Texture2D>("HUD//HPMeter");
            HPMeterRed = Content.Load<Texture2D>("HUD//HPMeterRed");
            MPMeter = Content.Load<Texture2D>("HUD//MPMeter");
            Charge0 = Content.Load<Texture2D>("HUD//DarkAxeCharge");
            ItemIcons = Content.Load<Texture2D>("Menu//ItemIcons");
            SpellIcons = Content.Load<Texture2D>("Menu//SpellIcons");
            messageFont = Content.Load<SpriteFont>("FieldScreenMessage");
            messageFont.Spacing = 1; 
            hudFont = Content.Load<SpriteFont>("040b03Outline");
            // The player and reusable events are created here, and LoadContent and LoadMap rely on
            // them existing.
            this.Player = new Player(this);
            this.Player.Initialize();
            reuseableEvents = new FieldScreenEvents(this);
            reuseableEvents.Initialize();
            base.Initialize();

        }
        public Vector2 GetStartPointPosition(int id)
        {
            // Uses the top-left of the start point's bounds; the ID must have been loaded by
            // LoadMapObjects or the lookup throws.
            return new Vector2(startPoints[id].Bounds.X, startPoints[id].Bounds.Y);
        }
        protected void LoadMapObjects()
        {            
            #region Clear Object Lists
            // Every per-map collection is emptied first so objects from the previous map do not
            // linger.
            enemySpawnPoints.Clear();
            warpPoints.Clear();
            triggers.Clear();
            fences.Clear();
            startPoints.Clear();
            treasureChests.Clear();            
            npcs.Clear();
            switches.Clear();
            doors.Clear();
            waypoints.Clear();
            savePoints.Clear();
            jumpZones.Clear();
            spriteAnimations.Clear();
            #endregion
            #region Load New Objects
            // Object types are matched by exact uppercase string; objects of any other type are
            // ignored.
            foreach (MapObject obj in map.GetAllObjects())
            {
                #region Monster
                if (obj.Type == "MONSTER")                
                {                                        
                    EnemySpawnPoint spawnPoint = new EnemySpawnPoint();
                    // TypeID is required and indexes GaltaVikGame.EnemyTypes; the enemy ID is
                    // optional and kept at its default otherwise.
                    Enemy enemy = new Enemy(this, GaltaVikGame.EnemyTypes[int.Parse(obj.Properties["TypeID"].RawValue)]);

                    if (obj.Properties["InvertDirection"] != null)
                        spawnPoint.InvertDirection = Boolean.Parse(obj.Properties["InvertDirection"].RawValue);
                    if (obj.Properties["ID"] != null)
                        enemy.ID = int.Parse(obj.Properties["ID"].RawValue);
                    
                    enemy.Position = new Vector2(obj.Bounds.X, obj.Bounds.Y);
                    enemy.InvertDirection = spawnPoint.InvertDirection;
                    enemy.Initialize();
                    enemy.LoadContent();
                    enemy.Respawn();
                    enemy.Enabled = true;
                    enemy.SpawnPoint = spawnPoint;
                    spawnPoint.Enemy = enemy;                    
                    spawnPoint.Position = new Vector2(obj.Bounds.X, obj.Bounds.Y);
                    this.enemySpawnPoints.Add(spawnPoint);
                }
                #endregion                                
                #region Switch
                if (obj.Type == "SWITCH")                
                {                    
                    Switch sw = new Switch(obj, this);
                    sw.Initialize();
                    sw.LoadContent();
                    switches.Add(sw);
                    // Restores a switch that was on when the map was last left, looked up by
                    // switch ID in the current map's saved state.
                    if (GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].SwitchStates.ContainsKey(sw.ID) &&
                        GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].SwitchStates[sw.ID])
                    {
                        sw.On = true;
                    }
                }
                #endregion
                #region SpriteAnimation
                if (obj.Type == "SPRITEANIMATION")
                {
                    SpriteAnimation spriteAnimation = new SpriteAnimation(obj, this);
                    spriteAnimation.Initialize();
                    spriteAnimation.LoadContent();
                    spriteAnimations.Add(spriteAnimation);
                }
                #endregion
                #region Door
                if (obj.Type == "DOOR")
                {
                    Door door = new Door(obj, this);
                    door.Initialize();
                    door.LoadContent();
                    // Doors are keyed by ID, so a second door with the same ID replaces the first.
                    doors[door.ID] = door;
                }
                #endregion
                #region Warp Point				
                if (obj.Type == "WARP")
                {
                    // MapName and StartPointID are required; the warp fires when the player's foot
                    // box touches Bounds in CheckObjectCollisions.
                    WarpPoint warpPoint = new WarpPoint(obj.Properties["MapName"].RawValue, int.Parse(obj.Properties["StartPointID"].RawValue), obj.Bounds);
                    warpPoints.Add(warpPoint);
                }
                #endregion
                #region Jump Zone
                if (obj.Type == "JUMPZONE")                
                {
                    jumpZones.Add(new JumpZone(obj.Bounds));
                }
                #endregion
                #region Trigger
                if (obj.Type == "TRIGGER")                 
                {
                    // TriggerType and EventID are required; CheckObjectCollisions decides when
                    // each trigger fires.
                    Trigger trigger = new Trigger(obj.Properties["TriggerType"].RawValue, int.Parse(obj.Properties["EventID"].RawValue), obj.Bounds, this);                                        
                    triggers.Add(trigger);
                }
                #endregion

                #region Fence
                if (obj.Type == "FENCE")                                
                {
                    Fence fence = new Fence(obj.Bounds, this, int.Parse(obj.Properties["ID"].RawValue));
                    fences.Add(fence);
                    // A fence stays enabled unless the saved state records it as false, so fences
                    // never touched keep their map default.
                    if (GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].FenceStates.ContainsKey(fence.ID))
                        if (!GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].FenceStates[fence.ID])
                            fence.Enabled = false;
                }
                #endregion
                #region Start Points
                if (obj.Type == "STARTPOINT")                
                {
                    startPoints[int.Parse(obj.Properties["ID"].RawValue)] = obj;                    
                }
                #endregion

                #region Treasure Chests
                if (obj.Type == "TREASURECHEST")
                {
                    // A chest either holds an item (ItemID, Quantity optional) or, when ItemID is
                    // absent, an amount in Quantity that GiveItem later pays out as gold.
                    int itemID = 0;
                    int quantity = 0;                    
                    if (obj.Properties["ItemID"] != null)
                    {
                        itemID = int.Parse(obj.Properties["ItemID"].RawValue);

                        if (obj.Properties["Quantity"] != null)
                            quantity = int.Parse(obj.Properties["Quantity"].RawValue);
                    }
                    else
                    {
                        quantity = int.Parse(obj.Properties["Quantity"].RawValue);
                    }
                    int keyItemID = 0;
                    int eventID = 0;

                    if (obj.Properties["KeyItemID"] != null)
                        keyItemID = int.Parse(obj.Properties["KeyItemID"].RawValue);

                    if (obj.Properties["EventID"] != null)
                        eventID = int.Parse(obj.Properties["EventID"].RawValue);

                    TreasureChest newChest = new TreasureChest(
                        int.Parse(obj.Properties["ChestID"].RawValue),
                        new Vector2(obj.Bounds.X, obj.Bounds.Y),
                        itemID, quantity, keyItemID, eventID, this);
                    newChest.Initialize();
                    newChest.LoadContent();

                    // Chest IDs key the saved opened state, so a duplicate ID on one map throws.
                    for (int i = 0; i < treasureChests.Count; i++)
                        if (treasureChests[i].ID == newChest.ID)
                            throw new Exception("Duplicate chest ID: " + newChest.ID);                    
                    treasureChests.Add(newChest);
                    if (GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].ChestStates.ContainsKey(newChest.ID) &&
                        GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].ChestStates[newChest.ID] == true)
                        newChest.Opened = true;
                }
                #endregion

                #region NPC
                if (obj.Type == "NPC")                
                {
                    // NPCs come from the shared GaltaVikGame.NPCS table, so the same instance is
                    // reused each time the map loads; CirclePoint is scaled by TileWidth on both
                    // axes, e.g. (2, 3) with 16-pixel tiles becomes (32, 48).
                    NPC npc = GaltaVikGame.NPCS[int.Parse(obj.Properties["ID"].RawValue)];
                    if (obj.Properties["CirclePoint"] != null)
                        npc.CirclePoint = GaltaVik.GaltaVikGame.Vector2FromString(obj.Properties["CirclePoint"].RawValue) * map.TileWidth;
                    if (obj.Properties["CircleRadius"] != null)
                        npc.CircleRadius = float.Parse(obj.Properties["CircleRadius"].RawValue);
                    npc.Initialize();
                    npc.LoadContent();
                    npc.Spawn(new Vector2(obj.Bounds.X, obj.Bounds.Y));                     
                    npcs.Add(npc);
                }
                #endregion

                #region Way Point
                if (obj.Type == "WAYPOINT")
                {
                    waypoints[int.Parse(obj.Properties["ID"].RawValue)] = obj;
                }
                #endregion
                #region Save Point
                if (obj.Type == "SAVEPOINT")
                {
                    SavePoint savePoint = new SavePoint(obj, this);
                    savePoint.Initialize();
                    savePoint.LoadContent();
                    savePoints.Add(savePoint);
                }
                #endregion

            }
            #endregion

            // Doors check their state only after every switch exists, and animations are sorted
            // once so their order is fixed for the map.
            foreach (Door d in doors.Values) d.CheckOpen(false);
            spriteAnimations.Sort(this.spriteAnimationDesiredDrawOrderComparer);
        }
        /// <summary>
        /// Linear search; returns the first match or null.
        /// </summary>
        public NPC GetNPCByInstanceID(int instanceID)
        {
            for (int i = 0; i < npcs.Count; i++)
                if (npcs[i].InstanceID == instanceID)
                    return npcs[i];

            return null;
        }
        /// <summary>
        /// Returns the first spawned enemy with this ID, or null.
        /// </summary>
        public Enemy GetEnemyByEnemyID(int enemyID)
        {
            for (int i = 0; i < enemySpawnPoints.Count; i++)
                if (enemySpawnPoints[i].Enemy.ID == enemyID)
                    return enemySpawnPoints[i].Enemy;
            return null;
        }
        public void LoadMusic(string musicName)
        {
            // Reloads and restarts only when the name changes; ContentManager caches the asset,
            // but a fresh instance is created and handed to the game.
            if (currentMusic != musicName)
            {                
                bgMusic = Content.Load<SoundEffect>(musicName).CreateInstance();
                GaltaVikGame.PlayBGMusic(bgMusic);
                currentMusic = musicName;
            }
        }
        public override void LoadContent()
        {

            // Needs Initialize first, since it loads content for the player, drop pools and
            // reusable events created there.
            Player.LoadContent();
            enemyProjectiles = Content.Load<Texture2D>("SpellSprites//ProjectileSheet1");
            levelNameBackground = Content.Load<Texture2D>("HUD//promptMessageWindow");

            
            // Cleared first so a second LoadContent call does not throw on duplicate keys.
            globalMusic.Clear();
            globalMusic.Add("MinorBossMusic", Content.Load<SoundEffect>("MinorBossMusic").CreateInstance());
            globalMusic.Add("MajorBossMusic", Content.Load<SoundEffect>("MajorBossMusic").CreateInstance());
            globalMusic.Add("BossDialogMusic", Content.Load<SoundEffect>("BossDialogMusic").CreateInstance());


            for (int i = 0; i < coinDrops.Length; i++)            
                coinDrops[i].LoadContent();                            
            for (int i = 0; i < itemDrops.Length; i++)
                itemDrops[i].LoadContent();                              

            reuseableEvents.LoadContent();
            // The Colorize effect is configured here and again in DefaultEffect each time it is
            // read.
            chaosShiftEffect = Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Colorize");
            chaosShiftEffect.CurrentTechnique = chaosShiftEffect.Techniques["Colorize"];
            chaosShiftEffect.Parameters["xInvert"].SetValue(true);


            base.LoadContent();
            
        }
        



        #region World Manipulation
        /// <summary>
        /// Set the player's position and camera (player takes priority)
        /// </summary>
        public void SetPlayerPosition(Vector2 position)
        {
            // Places the player, then lets UpdateCamera follow, unless the camera is locked or the
            // player is hidden.
            Player.Position = position;
            UpdateCamera();
        }
        /// <summary>
        /// Sets the camera to an exact position
        /// </summary>
        public void SetCamera(Vector2 position)
        {
            // Rounding uses banker's rounding, e.g. 10.5 becomes 10 and 11.5 becomes 12, keeping
            // the view on whole pixels.
            camera.X = (float)Math.Round(position.X, MidpointRounding.ToEven);
            camera.Y = (float)Math.Round(position.Y, MidpointRounding.ToEven);
            this.cameraBounds = new Rectangle((int)camera.X, (int)camera.Y, GaltaVikGame.RenderWidth, GaltaVikGame.RenderHeight);

            
        }
        #endregion



        /// <summary>
        /// The camera follows the player only while the player is visible and the camera is
        /// unlocked; otherwise it keeps its last position.
        /// </summary>
        protected void UpdateCamera()
        {
            if (Player.Visible && cameraLocked == false)
            {
                camera = GetCameraPosition();
                
                cameraBounds = new Rectangle((int)camera.X, (int)camera.Y, GaltaVikGame.RenderWidth, GaltaVikGame.RenderHeight);
                previousCamera = camera;
            }
            
        }


        protected void DefaultUpdate(GameTime gameTime)
        {
            // Runs only when no event is queued: moves the player and camera, checks pickups and
            // map objects, updates enemies and NPCs, and opens menus.
            popupTip.Update(gameTime);
            
            // Once the death sequence is done, everything but the popup tip freezes.
            if (player.Dead && reuseableEvents.PlayerDeath.DeathState == GaltaVik.Events.PlayerDeath.PlayerDeathState.Done)
            {                
                return;
            }

            Player.Update(gameTime);                                      
            
            GaltaVikGame.GameLog.ElapsedTime = (GaltaVikGame.GameLog.ElapsedTime.Add(gameTime.ElapsedGameTime));

            UpdateCamera();

            if (inGameMap != null)
                inGameMap.Update(gameTime);

            // Object checks run before UpdateEnemies, so an event they queue (such as a warp) can
            // stop enemy updates in this same frame.
            CheckObjectCollisions(gameTime);
            UpdateEnemies(gameTime);
            UpdateNPCs(gameTime);            

            // Menus cannot be opened while the player is dying or dead.
            if (player.CurrentStateType != AvatarStateType.Dying && player.CurrentStateType != AvatarStateType.Dead)
            {
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.StatMenuButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.StatMenuKeys))
                    this.GaltaVikGame.ShowStatScreen(Player);

                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.UseMenuButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.UseMenuKeys))
                    this.GaltaVikGame.ShowUseScreen(Player);
            }
            
        }
                
        /// <summary>
        /// Takes world pixel coordinates and reports whether that point can be entered: inside the
        /// view when the camera is locked, outside enabled fences, on the map, and free of blocking
        /// tiles.
        /// </summary>
        public bool MapWalkable(int x, int y)
        {

            // A locked camera turns the screen edges into walls; points on the edge itself also
            // count as blocked.
            if (CameraLocked)
            {
                if (x <= camera.X || x >= camera.X + GaltaVikGame.RenderWidth ||
                    y <= camera.Y || y >= camera.Y + GaltaVikGame.RenderHeight)
                {
                    return false;
                }
            }

            for (int i = 0; i < Fences.Count; i++)
            {                
                if (Fences[i].Enabled && Fences[i].Bounds.Contains(x, y))
                {
                    return false;
                }
            }


            

            // Converts pixels to tiles by integer division, e.g. (70, 40) with 16x16 tiles becomes
            // (4, 2).
            x = x / map.TileWidth;
            y = y / map.TileHeight;

            // Layer 0 is treated as the collision layer, where any tile blocks; it must be a tile
            // layer or the cast throws.
            TileLayer collisionLayer = (TileLayer)Map.Layers[0];
            //Object has moved off map
            if (x < 0 || y < 0 || x >= Map.Width || y >= Map.Height) return false;


            //Check the collision layer for anything in the game world
            if (collisionLayer.Tiles[x, y] != null)
                return false;

            //Check all other layers for "Collision" properties in the game world
            for (int i = 0; i < Map.Layers.Count; i++)
            {
                //Ignore object layers
                if (!(Map.Layers[i] is TileLayer)) continue;
                // On every tile layer, a tile whose WALKABLE property is "0" blocks; tiles without
                // the property leave the point walkable.
                TiledLib.Tile tile = ((TileLayer)Map.Layers[i]).Tiles[x, y];
                if (tile != null && tile.Properties["WALKABLE"] != null)
                {
                    if (tile.Properties["WALKABLE"].RawValue == "0")
                        return false;
                }
            }
            return true;

        }
        /// <summary>
        /// Tests each enabled projectile against an in-view enemy with a box check, then a pixel
        /// check; returns true once a hit deals damage or reports negative damage.
        /// </summary>
        private bool CheckProjectilesCollision(List<Projectile> projectiles, Enemy target)
        {
            if (!target.InView)
                return false;
            for (int x = 0; x < projectiles.Count; x++)
            {
                if (projectiles[x].Enabled == false)
                    continue;
                if (projectiles[x].WorldSpaceCollisionBox.Intersects(target.WorldSpaceCollisionBox) &&
                    projectiles[x].PixelCollision(target.SpriteCollisionSheet, target.CollisionType, target.WorldSpaceCollisionBox, target.CollisionWorldSpaceRectangle, target.SpriteSheetX, target.SpriteSheetY, target.SpriteSheetWidth))
                {
                    // The projectile is marked as impacted even when the enemy takes no damage.
                    projectiles[x].Impacted = true;
                    projectiles[x].Attack.UpdatePosition(projectiles[x].Position);
                    int damage = target.TakeDamage(projectiles[x].Attack);
                    // Non-boss enemies may gain the projectile's ailment with probability
                    // AilmentChance, e.g. 0.3 applies it on about three hits in ten.
                    if (damage > 0)
                    {
                        if (!target.IsBoss && projectiles[x].AilmentType != AilmentType.None && GaltaVikGame.Random.NextDouble() <= projectiles[x].AilmentChance)
                            target.ApplyAilment(projectiles[x].AilmentType);

                        GaltaVikGame.PlaySFX("WeaponSlash");
                        return true;
                    }
                    else
                    {
                        GaltaVikGame.PlaySFX("PlayerShielded");
                    }
                    // A damage of 0 plays the shield sound and keeps checking the remaining
                    // projectiles, while a negative result also ends the check.
                    if (damage < 0)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing before a map is loaded.
        /// </summary>
        protected void UpdateNPCs(GameTime gameTime)
        {
            if (map == null)
                return;
            for (int i = 0; i < NPCs.Count; i++)
            {
                npcs[i].Update(gameTime);                                     
            }
        }
        /// <summary>
        /// Applies player hits to enemies, updates them, then applies enemy contact, weapon and
        /// projectile damage to the player; the first hit on the player ends the whole pass for
        /// this frame.
        /// </summary>
        protected void UpdateEnemies(GameTime gameTime)
        {
            if (map == null)
                return;



            // The front event can freeze enemies, including one queued earlier in this frame by
            // CheckObjectCollisions.
            if (eventQueue.Count > 0 && eventQueue[0].UpdateEnemies == false)
                return;

            for (int j = 0; j < enemySpawnPoints.Count; j++)
            {
                Enemy enemy = enemySpawnPoints[j].Enemy;
                // While the player is dead, enemies keep animating but no damage is checked in
                // either direction.
                if (player.Dead)                
                {
                    enemy.Update(gameTime);
                    enemySpawnPoints[j].Update(gameTime);
                    continue;
                }                
                // An enemy that is disabled or filtered out still runs this block while it has
                // live projectiles.
                if ((enemy.Enabled && (enemiesEnabled || enemy.IsBoss)) || enemy.HasActiveProjectiles)
                {
                    #region Check For Attack Collision
                    //If player is attacking
                    if (enemy.CurrentStateType != AvatarStateType.TakingDamage &&
                        enemy.CurrentStateType != AvatarStateType.Dead &&
                        enemy.CurrentStateType != AvatarStateType.Dying)
                    {
                        bool takeDamage = false;
                        if (enemy.Attackable)
                        {
                            // Player projectiles are checked first, then the equipped spell's
                            // projectiles, then the melee weapon, so one frame deals at most one
                            // of these hits.
                            takeDamage = CheckProjectilesCollision(player.Projectiles, enemy);
                            if(!takeDamage && player.EquippedSpell != null && player.EquippedSpell.Running)
                                takeDamage = CheckProjectilesCollision(player.EquippedSpell.Projectiles, enemy);

                            if (!takeDamage && !player.WeaponDamageDisabled && player.IsAttacking)
                            {

                                //If intersects bounding box, do per pixel collision test
                                if (enemy.CollisionWorldSpaceRectangle.Intersects(player.WeaponWorldRectangle) &&
                                    player.WeaponPixelCollision(enemy.SpriteCollisionSheet, enemy.CollisionType, enemy.WorldSpaceCollisionBox, enemy.CollisionWorldSpaceRectangle, enemy.SpriteSheetX, enemy.SpriteSheetY, enemy.SpriteSheetWidth))
                                {

                                    int damage;
                                    // Melee damage uses 1.5 times the player's attack, truncated,
                                    // e.g. Attack 21 gives 31 before CalcPhysicalDamage.
                                    damage = enemy.TakeDamage(new Attack(Stats.CalcPhysicalDamage((int)(player.Attack * 1.5f)), player.Position, player.EquippedWeapon.Element, DamageType.Phyicical));

                                    if (damage > 0)
                                        GaltaVikGame.PlaySFX("WeaponSlash");
                                    else
                                        GaltaVikGame.PlaySFX("PlayerShielded");



                                    takeDamage = true;
                                }
                            }
                        }
                    }
                    enemy.Update(gameTime);
                    #endregion
                    #region Check for Weapon Collision
                    // Enemies that are hurt, dead, dying, petrified, frozen or have zero attack
                    // cannot harm the player.
                    if (player.TakingDamage == false && enemy.CurrentStateType != AvatarStateType.TakingDamage
                        && enemy.CurrentStateType != AvatarStateType.Dead
                        && enemy.CurrentStateType != AvatarStateType.Dying
                        && enemy.CurrentStateType != AvatarStateType.Petrified
                        && enemy.CurrentStateType != AvatarStateType.Frozen
                        && enemy.Attack > 0)
                    {

                        if (enemy.IsAttacking && player.WorldSpaceCollisionBox.Intersects(enemy.WeaponWorldRectangle) &&
                            enemy.WeaponPixelCollision(player.SpriteCollisionSheet, AvatarCollisionType.Box, player.WorldSpaceCollisionBox, player.CollisionWorldSpaceRectangle, player.SpriteSheetX, player.SpriteSheetY, player.SpriteSheetWidth))
                        {
                            enemy.SuccessfulAttack = true;
                            // A true result ends the pass at once, so later enemies and this spawn
                            // point skip their update until the next frame.
                            if (player.TakeDamage(enemy.Attack, enemy.Position, 3))
                                return;
                        }
                        if (player.WorldSpaceCollisionBox.Intersects(enemy.WorldSpaceCollisionBox))
                        {

                            // Touching an enemy while jumping is harmless unless the enemy is a
                            // boss; contact ailments apply only when the damage lands.
                            if (!player.Jumping || enemy.IsBoss)
                            {
                                if (enemy.PixelCollision(enemy.Position, player.SpriteCollisionSheet, player.WorldSpaceCollisionBox, player.SpriteSheetX, player.SpriteSheetY, player.SpriteSheetWidth))
                                {
                                    enemy.SuccessfulAttack = true;

                                    if (player.TakeDamage(enemy.Attack, enemy.Position, 3))
                                    {
                                        //Do ailments here
                                        if (enemy.AilmentType != AilmentType.None)
                                            player.ApplyAilment(enemy.AilmentType);
                                        return;
                                    }
                                }

                            }
                        }
                    }
                    #endregion
                }
                #region Check Projectile Collision
                // Enemy projectiles are checked for every spawn point, even when the enemy itself
                // is disabled.
                if (!player.TakingDamage)
                {
                    for (int i = 0; i < enemy.Projectiles.Count; i++)
                    {
                        // A projectile goes inert after its first hit, so it cannot hit again on
                        // later frames.
                        if (enemy.Projectiles[i].Enabled == false || enemy.Projectiles[i].Inert)
                            continue;
                        if (enemy.Projectiles[i].WorldSpaceCollisionBox.Intersects(player.WorldSpaceCollisionBox) &&
                            enemy.Projectiles[i].PixelCollision(player.SpriteCollisionSheet, AvatarCollisionType.PerPixel, player.WorldSpaceCollisionBox, player.CollisionWorldSpaceRectangle, player.SpriteSheetX, player.SpriteSheetY, player.SpriteSheetWidth))
                        {
                            Attack a = enemy.Projectiles[i].Attack;
                            if (a.BaseDamage > 0)
                                player.TakeDamage(enemy.Projectiles[i].Attack.BaseDamage, enemy.Projectiles[i].Position, 2);

                            // The ailment roll happens even when the projectile deals no base
                            // damage, and a chance of 0 never applies.
                            if (GaltaVikGame.Random.NextDouble() < enemy.Projectiles[i].AilmentChance)
                                player.ApplyAilment(enemy.Projectiles[i].AilmentType);
                            enemy.Projectiles[i].Inert = true;

                            // Only one projectile hit is applied per frame, and the remaining
                            // spawn points skip their update.
                            return;

                        }
                    }
                }
                #endregion
                enemySpawnPoints[j].Update(gameTime);
            }
        }
        /// <summary>
        /// Restarts the shared event before queuing it; AddEventToQueue throws if it is already
        /// waiting.
        /// </summary>
        public void MoveCameraToPlayer()
        {
            this.reuseableEvents.MoveCameraToPlayer.BeginEvent();
            AddEventToQueue(this.reuseableEvents.MoveCameraToPlayer);
        }
        

        /// <summary>
        /// Handles switches, coin and item pickups, warp points and triggers; queuing an event or
        /// firing a trigger returns at once, so at most one such action starts per frame.
        /// </summary>
        protected void CheckObjectCollisions(GameTime gameTime)
        {

            for (int i = 0; i < switches.Count; i++)
            {
                Switch sw = switches[i];
                // Disabled, locked, already switching, and one-way switches that are already on
                // are skipped.
                if (sw.Enabled == false || sw.AllowPlayerSwitch == false || sw.Switching)
                    continue;
                if (sw.OneWay && sw.On)
                    continue;
                // A projectile hit flips the switch without the key check that melee hits need
                // below.
                if (sw.AllowProjectileHit)
                {
                    for (int j = 0; j < player.Projectiles.Count; j++)
                    {
                        if (player.Projectiles[j].Enabled)
                        {

                            if (player.Projectiles[j].WorldSpaceCollisionBox.Intersects(sw.WorldSpaceCollisionBox) &&
                                    player.Projectiles[j].PixelCollision(null, AvatarCollisionType.Box, sw.WorldSpaceCollisionBox, sw.WorldSpaceCollisionBox, 0, 0, sw.SpriteWidth))
                            {
                                GaltaVik.Events.SwitchTriggered se = reuseableEvents.SwitchTriggered;
                                se.SwitchID = sw.ID;
                                se.BeginEvent();
                                AddEventToQueue(se);
                                return;
                            }
                                                        
                        }
                    }
                }
                if (player.IsAttacking)
                {
                    if (sw.WorldSpaceCollisionBox.Intersects(player.WeaponWorldRectangle) && sw.AllowPlayerSwitch &&
                        player.WeaponPixelCollision(null, AvatarCollisionType.Box, sw.WorldSpaceCollisionBox, sw.WorldSpaceCollisionBox, 0, 0, sw.SpriteWidth))
                    {
                        // A KeyItemID of 0 or less means no key is needed; otherwise the player
                        // must hold at least one.
                        if (sw.KeyItemID <= 0 || player.GetItemQuantity(sw.KeyItemID) > 0)
                        {
                            GaltaVik.Events.SwitchTriggered se = reuseableEvents.SwitchTriggered;
                            se.SwitchID = sw.ID;
                            se.BeginEvent();
                            AddEventToQueue(se);
                            return;
                        }
                        else
                        {
                            // Ends the swing so the same swing does not show the message again on
                            // the next frame.
                            this.player.EndAttack();
                            ShowDialog("You need a key to open this door");

                        }

                    }
                }

            }
            for (int i = 0; i < coinDrops.Length; i++)
            {
                if (coinDrops[i].Enabled == false)
                    continue;
                // Pickups in their Birth state cannot be collected yet and only animate.
                if (coinDrops[i].CurrentState != CoinDrop.CoinDropState.Birth)
                {
                    // Collected by touching the player's box, or by the weapon test against a box
                    // 8 pixels wide.
                    if (player.WorldSpaceCollisionBox.Intersects(coinDrops[i].WorldSpaceCollisionBox) ||
                        player.WeaponPixelCollision(null, AvatarCollisionType.Box, coinDrops[i].WorldSpaceCollisionBox, coinDrops[i].WorldSpaceCollisionBox, 0, 0, 8))
                    {
                        GaltaVikGame.PlaySFX("CoinPickup");
                        coinDrops[i].Enabled = false;
                        player.Gold += coinDrops[i].Amount;
                        // The reusable builder formats the amount plus "GP" for the status text,
                        // e.g. 25 becomes "25GP".
                        coinDropStringBuilder.Set(string.Empty);
                        coinDropStringBuilder.Append(coinDrops[i].Amount, 0);
                        coinDropStringBuilder.Append("GP");
                        player.SetStatusText(coinDropStringBuilder.ToString(), Color.LawnGreen);
                    }
                    else
                        coinDrops[i].Update(gameTime);
                }
                else
                    coinDrops[i].Update(gameTime);
            }
            for (int i = 0; i < itemDrops.Length; i++)
            {
                if (itemDrops[i].Enabled == false)
                    continue;                
                if (itemDrops[i].CurrentState != ItemDrop.ItemDropState.Birth)
                {
                    if (player.WorldSpaceCollisionBox.Intersects(itemDrops[i].WorldSpaceCollisionBox) ||
                        player.WeaponPixelCollision(null, AvatarCollisionType.Box, itemDrops[i].WorldSpaceCollisionBox, itemDrops[i].WorldSpaceCollisionBox, 0, 0, 8))
                    {
                        // Food is eaten on the spot; any other item goes into the inventory with a
                        // popup tip.
                        if (GaltaVikGame.ItemList[itemDrops[i].ItemID].IsFood)
                        {
                            GaltaVikGame.PlaySFX("Eating");
                            player.EatFood(GaltaVikGame.ItemList[itemDrops[i].ItemID]);
                            itemDrops[i].Enabled = false;
                        }
                        else
                        {
                            ShowPopupTip("Picked up " + GaltaVikGame.ItemList[itemDrops[i].ItemID].Name);
                            GaltaVikGame.PlaySFX("ItemPickup");
                            player.AddItemQuantity(itemDrops[i].ItemID, 1);
                            itemDrops[i].Enabled = false;
                        }
                    }
                    else
                        itemDrops[i].Update(gameTime);
                }
                else
                    itemDrops[i].Update(gameTime);
            }
            
            
            #region Check For Warp Point Collision
            for (int i = 0; i < warpPoints.Count; i++)
            {
                // Warps fire on foot-box contact but not while the player is taking damage.
                if (warpPoints[i].Bounds.Intersects(this.player.WorldSpaceFootBox) && !player.TakingDamage)
                {
                    var loadMap = reuseableEvents.LoadMap;
                    loadMap.BeginEvent(warpPoints[i].MapName, warpPoints[i].StartPointID);
                    AddEventToQueue(loadMap);
                    return;
                }
            }
            #endregion
            #region Check For Trigger Collision
            for (int i = 0; i < triggers.Count; i++)
            {
                // A FootTouch trigger fires once and stays latched until the foot box leaves it.
                if (triggers[i].Bounds.Intersects(this.player.WorldSpaceFootBox) && triggers[i].TriggerType == TriggerType.FootTouch)
                {
                    if (!triggers[i].Intersected)
                    {
                        triggers[i].Intersected = true;
                        triggers[i].BeginEvent();
                        return;
                    }
                }
                else
                {
                    // Examine triggers fire from the weapon rectangle while attacking; the latch
                    // stays set while that continues, so one swing fires at most once.
                    if (!map.AttackDisabled)
                    {
                        if (triggers[i].Bounds.Intersects(this.player.WeaponWorldRectangle) && triggers[i].TriggerType == TriggerType.Examine && this.player.IsAttacking)
                        {
                            if (triggers[i].Intersected)
                                continue;
                            triggers[i].Intersected = true;
                            triggers[i].BeginEvent();
                            return;

                        }
                    }
                    // Any trigger not touched this way has its latch cleared, ready to fire again.
                    triggers[i].Intersected = false;
                }
            }
            #endregion
            
        }
        
        private void UpdateActiveEnemies()
        {
            // An enemy counts as active when it is enabled, allowed (enemies on, or a boss) and in
            // its active area; in-view enemies are a subset.
            activeEnemies.Clear();
            inViewEnemies.Clear();
            for (int j = 0; j < enemySpawnPoints.Count; j++)
            {
                Enemy enemy = enemySpawnPoints[j].Enemy;

                if (enemy.Enabled == false)
                    continue;

                if (enemiesEnabled == false && enemy.IsBoss == false)
                    continue;

                if (!enemy.InActiveArea)
                    continue;

                activeEnemies.Add(enemy);
                if (enemy.InView)
                    inViewEnemies.Add(enemy);
            }
        }
        /// <summary>
        /// Per-frame order: timers and enemy lists, ambient objects, projectiles and popups, then
        /// either DefaultUpdate or the front event, death handling, layer scrolling and map
        /// animation.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            showLevelNameTimer.Update(gameTime);
            UpdateActiveEnemies();
            // Below 25% HP the red overlay pulses with a 1.5-second period: alpha (1 + sin(pi * t
            // / 750)) / 2 peaks at 1 when t = 375 ms and falls to 0 at 1125 ms.
            if ((float)player.HP / (float)player.MaxHP < 0.25f)
                hpMeterRedOpacity = (1.0f + (float)Math.Sin(Math.PI * gameTime.TotalGameTime.TotalMilliseconds / 750)) / 2.0f;
            else
                hpMeterRedOpacity = 0.0f;


            if (currentEffect != null)
                currentEffect.Update(gameTime);

            for (int i = 0; i < savePoints.Count; i++)
            {
                savePoints[i].Update(gameTime);
            }
            for (int i = 0; i < switches.Count; i++)
            {
                switches[i].Update(gameTime);
            }
            for (int i = 0; i < spriteAnimations.Count; i++)
            {
                spriteAnimations[i].Update(gameTime); 
            }
            if(!player.Dead)
                player.UpdateProjectiles(gameTime);

            for (int i = 0; i < popupTextList.Count; i++)
            {
                popupTextList[i].Update(gameTime);
            }

            // With an event queued, the front event decides whether enemies and NPCs update, and
            // only it receives Update.
            if (eventQueue.Count == 0)
            {
                DefaultUpdate(gameTime);
                
            }
            else
            {
                if (eventQueue[0].UpdateEnemies)
                    UpdateEnemies(gameTime);
                if (eventQueue[0].UpdateNPCs)
                    UpdateNPCs(gameTime);
                eventQueue[0].Update(gameTime);
            }
            // The death sequence updates every frame while the player is dead, whatever is queued.
            if (player.Dead)            
                reuseableEvents.PlayerDeath.Update(gameTime);
            


            // Offsets grow by the velocity each frame, or twice as fast under ChaosShift; they are
            // reset only in LoadMap.
            if (foreGround != null)
            {
                foreGroundOffset += map.ForegroundVelocity;
                if(ChaosShift)
                    foreGroundOffset += map.ForegroundVelocity;
            }
            if (backGround != null)
            {
                backGroundOffset += BackgroundVelocity;
                if (ChaosShift)
                    backGroundOffset += BackgroundVelocity;
            }
            if (backGround2 != null)
            {
                backGround2Offset += Background2Velocity;
                if (ChaosShift)
                    backGround2Offset += Background2Velocity;
            }

            if (map != null)
            {
                // Map animations advance by elapsed milliseconds.
                map.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);
            }
            base.Update(gameTime);            
        }

        /// <summary>
        /// Centers the view on the player's sprite, rounds to whole pixels and clamps to the map;
        /// fixed-camera maps always return the origin.
        /// </summary>
        public Vector2 GetCameraPosition()
        {
            if (map.FixedCamera)
                return Vector2.Zero;
            // For example, a 16x32 sprite at (300, 200) with a 320x240 render size gives (148,
            // 96).
            Vector2 cameraPosition = Player.Position + new Vector2(Player.SpriteWidth / 2, Player.SpriteHeight / 2);
            cameraPosition.X = cameraPosition.X - GaltaVikGame.RenderWidth / 2;
            cameraPosition.Y = cameraPosition.Y - GaltaVikGame.RenderHeight / 2;
            cameraPosition.X = (float)Math.Round(cameraPosition.X, MidpointRounding.ToEven);
            cameraPosition.Y = (float)Math.Round(cameraPosition.Y, MidpointRounding.ToEven);

            // The largest camera position keeps the view's far edge on the map's far edge, e.g. a
            // 640-pixel-wide map with a 320-pixel view allows X up to 320.
            Vector2 max = new Vector2(map.Width * map.TileWidth - GaltaVikGame.RenderWidth, map.Height * map.TileHeight - GaltaVikGame.RenderHeight);

            return Vector2.Clamp(cameraPosition, Vector2.Zero, max);

        }
        /// <summary>
        /// Starts a deferred batch translated by the camera so callers draw in world coordinates;
        /// the caller must End it.
        /// </summary>
        public void BeginSpriteBatch(Microsoft.Xna.Framework.Graphics.Effect effect, BlendState blendState)
        {
            Matrix cameraTransform = Matrix.CreateTranslation(-camera.X, -camera.Y, 0);

            spriteBatch.Begin(SpriteSortMode.Deferred, blendState, GaltaVikGame.SamplerState, null, null, effect, cameraTransform);


        }
                

        /// <summary>
        /// Draws a black copy at the given position and the colored text one pixel up and left,
        /// giving a drop shadow.
        /// </summary>
        public void DrawString(string text, Vector2 textPosition, Color color)
        {
            spriteBatch.DrawString(messageFont, text, textPosition, Color.Black);
            textPosition.X = textPosition.X - 1;
            textPosition.Y = textPosition.Y - 1;
            spriteBatch.DrawString(messageFont, text, textPosition, color);
        }

        /// <summary>
        /// Centers the text horizontally on the render width, then draws the same shadowed text as
        /// DrawString.
        /// </summary>
        public void DrawCenteredString(string text, float y, Color color)
        {
            Vector2 textPosition = new Vector2((GaltaVikGame.RenderWidth - messageFont.MeasureString(text).X) / 2, y);
            spriteBatch.DrawString(messageFont, text, textPosition, Color.Black);
            textPosition.X = textPosition.X - 1;
            textPosition.Y = textPosition.Y - 1;
            spriteBatch.DrawString(messageFont, text, textPosition, color);
        }

        /// <summary>
        /// Scrolls a repeating foreground with LinearWrap: the whole-pixel offset plus the camera
        /// picks the source start, and the fractional part shifts the position for sub-pixel
        /// movement.
        /// </summary>
        private void DrawForeground()
        {
            if (foreGround != null)
            {
                Matrix cameraTransform = Matrix.CreateTranslation(-camera.X, -camera.Y, 0);
                int tileOffsetX = (int)Math.Floor(foreGroundOffset.X);
                int tileOffsetY = (int)Math.Floor(foreGroundOffset.Y);
                Vector2 position = camera - new Vector2(foreGroundOffset.X - tileOffsetX, foreGroundOffset.Y - tileOffsetY);
                Rectangle src;

                tileOffsetX += (int)(camera.X);
                tileOffsetY += (int)(camera.Y);
                


                // For example, offset 10.75 with the camera at X 100 gives a source X of 110 and a
                // draw X of 99.25, which is -0.75 on screen; the width is the texture width times
                // the map's repeat count.
                src = new Rectangle(tileOffsetX, tileOffsetY, foreGround.Width * map.ForegroundRepeat.X, foreGround.Height * map.ForegroundRepeat.Y);

                SpriteBatch.Begin(SpriteSortMode.Immediate, map.ForegroundBlendMode, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, null, cameraTransform);
                spriteBatch.Draw(foreGround, position, src, Color.White * map.ForegroundOpacity * mapOpacity);
                SpriteBatch.End();
            }
        }
        /// <summary>
        /// Same wrap scrolling as the foreground, using the second background's offset, repeat,
        /// blend mode and opacity.
        /// </summary>
        private void DrawBackground2()
        {
            if (backGround2 != null)
            {
                
                Matrix cameraTransform = Matrix.CreateTranslation(-camera.X, -camera.Y, 0);
                int tileOffsetX = (int)Math.Floor(backGround2Offset.X);
                int tileOffsetY = (int)Math.Floor(backGround2Offset.Y);
                Vector2 position = camera - new Vector2(backGround2Offset.X - tileOffsetX, backGround2Offset.Y - tileOffsetY);
                Rectangle src;


                tileOffsetX += (int)(camera.X);
                tileOffsetY += (int)(camera.Y);

                src = new Rectangle(tileOffsetX, tileOffsetY, backGround2.Width* map.Background2Repeat.X, backGround2.Height * map.Background2Repeat.Y);


                SpriteBatch.Begin(SpriteSortMode.Immediate, map.Background2BlendMode, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, null, cameraTransform);
                spriteBatch.Draw(backGround2, position, src, Color.White * map.Background2Opacity * mapOpacity);
                SpriteBatch.End(); 
            }
        }
        /// <summary>
        /// A background with zero velocity is drawn once at the screen origin with no camera
        /// transform; otherwise it scrolls with wrap like the other layers.
        /// </summary>
        private void DrawBackground()
        {
            if (backGround != null)
            {
                if (BackgroundVelocity == Vector2.Zero)
                {
                    
                    SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                    
                    spriteBatch.Draw(backGround, Vector2.Zero, Color.White*mapOpacity);
                    SpriteBatch.End();
                }
                else
                {
                    Matrix cameraTransform = Matrix.CreateTranslation(-camera.X, -camera.Y, 0);
                    int tileOffsetX = (int)Math.Floor(backGroundOffset.X);
                    int tileOffsetY = (int)Math.Floor(backGroundOffset.Y);
                    Vector2 position = camera - new Vector2(backGroundOffset.X - tileOffsetX, backGroundOffset.Y - tileOffsetY);
                    Rectangle src;
                    
                    tileOffsetX += (int)(camera.X);
                    tileOffsetY += (int)(camera.Y);

                    src = new Rectangle(tileOffsetX, tileOffsetY, backGround.Width*map.BackgroundRepeat.X, backGround.Height*map.BackgroundRepeat.Y);

                    
                    SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone,DefaultEffect, cameraTransform);
                    spriteBatch.Draw(backGround, position, src, Color.White * mapOpacity);
                    SpriteBatch.End();
                }
            }
            // The second background is drawn only from here, so it appears only on maps with a
            // primary background and FixedBackground set.
            DrawBackground2();
        }
        /// <summary>
        /// Everything that moved the camera this frame must already be done: shake is applied on
        /// top and then undone before returning.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {        
            GraphicsDevice.Clear(Color.Black);



            // Resets the per-frame draw list and sorted-tile pool before the map's callbacks
            // refill them.
            drawList.Clear();

            nextAvailableSortedTile = 0;

            if (map == null)
            {
                //Draw current event
                if (eventQueue.Count > 0)
                    eventQueue[0].Draw(gameTime);
                return;
            }

            // Shake adds 0 to 2 pixels on each axis, on a copy that is restored at the end of the
            // method.
            Vector2 tempCamera = this.camera;
            if (ShakeScreen)
                camera += new Vector2((float)(GaltaVikGame.Random.Next() % 3), (float)(GaltaVikGame.Random.Next() % 3));
            if (backGround != null)
            {

                Vector3 backgroundPosition = Vector3.Zero;
                // A non-fixed background moves at a rate that brings its far edge in with the
                // map's, e.g. a 640-pixel map, 320-pixel view and 480-pixel image give ratio 2, so
                // the camera at 320 puts the image at -160.
                if (!map.FixedBackground)
                {
                    float ratioX;
                    float ratioY;
                    ratioX = (float)(map.TileWidth * map.Width - GaltaVikGame.RenderWidth) / (float)(backGround.Width - GaltaVikGame.RenderWidth);
                    ratioY = (float)(map.TileHeight * map.Height - GaltaVikGame.RenderHeight) / (float)(backGround.Height - GaltaVikGame.RenderHeight);
                    backgroundPosition = new Vector3(-camera.X / ratioX, -camera.Y / ratioY, 0);

                    Matrix transform = Matrix.CreateTranslation(backgroundPosition);


                    
                    SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, transform);
                    spriteBatch.Draw(backGround, Vector2.Zero, Color.White);
                    SpriteBatch.End();
                }
                else
                    this.DrawBackground();
            }
            
            // One batch spans enemy pre-draw, the map and projectiles; map.Draw triggers
            // DrawSpriteLayer, which may restart it.
            BeginSpriteBatch(DefaultEffect, BlendState.AlphaBlend);


            for (int i = 0; i < activeEnemies.Count; i++)
            {
                Enemy enemy = activeEnemies[i];
                enemy.PreMapDraw(gameTime);                
            }
            // Map opacity follows mapOpacity each frame.
            map.Opacity = this.mapOpacity;
            map.Draw(spriteBatch, camera, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            
            //Draw all projectiles before the collision layer (so they don't get drawn in front of walls)
            if (ChaosShift)
            {
                // Under ChaosShift, projectiles and free-moving enemies are drawn without the
                // inverting effect.
                spriteBatch.End();
                BeginSpriteBatch(null, BlendState.AlphaBlend);
            }

            // Projectiles draw for every spawn point, so those of disabled enemies still show.
            for (int i = 0; i < enemySpawnPoints.Count; i++)
            {
                Enemy enemy = enemySpawnPoints[i].Enemy;
                enemy.DrawProjectiles(gameTime);

                if (enemiesEnabled || enemy.IsBoss)
                {
                    if (enemy.Enabled && enemy.EnvironmentCollisionDisabled)
                        enemy.Draw(null);
                }
            }
            //Draw all player spells and projectiles
            Player.DrawSpellsAndProjectiles(null);
            // Closes the world batch; effect, foreground, HUD, popups and the event each open
            // their own batches after this.
            spriteBatch.End();

            if (currentEffect != null)
                currentEffect.Draw(gameTime);

            DrawForeground();
            //Draw HUD
            DrawHUD(gameTime);
            DrawPopupText(gameTime);

            if (eventQueue.Count > 0)
                eventQueue[0].Draw(gameTime);
            // The overlay uses alpha 1 - opacity, e.g. opacity 0.25 covers the screen at 75%.
            if (opacity < 1.0f)
            {
                SpriteBatch.Begin();
                Color color = Color.White * (1.0f - opacity);
                SpriteBatch.Draw(fadeColorTexture, new Rectangle(0, 0, GaltaVikGame.RenderWidth, GaltaVikGame.RenderHeight), color);
                
                SpriteBatch.End();
            }
            // A dead player is drawn last, over the death sequence, in world coordinates.
            if (player.Dead)
            {
                reuseableEvents.PlayerDeath.Draw(gameTime);
                BeginSpriteBatch(null, BlendState.AlphaBlend);
                player.Draw(gameTime);
                spriteBatch.End();
            }
            camera = tempCamera;
        }

        public int GetTextWidth(string text)
        {
            return (int)messageFont.MeasureString(text).X;
        }
        public int GetTextHeight(string text)
        {
            return (int)messageFont.MeasureString(text).Y;
        }
        /// <summary>
        /// Checks for any collision along a line from startPosition and endPosition
        /// returns null if no collision occured, otherwise returns the object that intersected the line
        /// </summary>
        public object CheckCollision(Vector2 startPosition, Vector2 endPosition)
        {
            // Steps one pixel at a time along the line and returns the map at the first point
            // MapWalkable rejects, or null if the end is reached; equal start and end points
            // return null without testing.
            Vector2 direction = endPosition - startPosition;

            direction.Normalize();
            Vector2 testPosition = startPosition;
            while (testPosition != endPosition)
            {
                if (!MapWalkable((int)testPosition.X, (int)testPosition.Y))
                    return map;
                // Within one pixel of the end the step snaps to it, so the loop ends exactly
                // there.
                if ((testPosition - endPosition).Length() < 1)
                    testPosition = endPosition;
                else
                    testPosition += direction;
            }
            return null;

        }

        /// <summary>
        /// Draws all popupText objects
        /// </summary>
        protected void DrawPopupText(GameTime gameTime)
        {
            // Opens its own screen-space batch, so text positions are not shifted by the camera.
            if (popupTextList.Count == 0)
                return;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, GaltaVikGame.SamplerState, null, null, null);
            for (int i = 0; i < popupTextList.Count; i++)
            {
                popupTextList[i].Draw(gameTime);
            }
            spriteBatch.End();
        }


        protected void DrawHUD(GameTime gameTime)
        {
            // Bars span 0.25 pixels per point of the maximum, capped at 160, e.g. MaxHP 200 gives
            // a 50-pixel bar and MaxHP 640 or more fills 160.
            int meterLength = 160;
            float percentPerPixel = 0.250f;

            if (!showHUD)
            {
                return;
            }
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, GaltaVikGame.SamplerState, null, null, null);
            spriteBatch.Draw(HUD, Vector2.Zero, Color.White);


            #region Key Display Strings
            // Shows button images when a controller is available, or the first bound spell and
            // item keys in brackets.
            if (InputManager.ControllerAvailable)
            {                
                spriteBatch.Draw(XButton, new Vector2(232, 28), Color.White);
                spriteBatch.Draw(YButton, new Vector2(277, 28), Color.White);
            }
            else
            {
                var text = "[" + GaltaVikGame.Settings.SpellKeys[0].ToString() + "]";
                var textSize = hudFont.MeasureString(text).X;

                spriteBatch.DrawString(hudFont, text, new Vector2(242 - textSize, 28), Color.White);
                spriteBatch.DrawString(hudFont, "[" + GaltaVikGame.Settings.ItemKeys[0].ToString() + "]", new Vector2(310, 28), Color.White);
            }
            #endregion
            #region HP
            int displayX = 51;
            int displayY = 21;
            // The fill is that length scaled by the current ratio, e.g. 100 of 200 HP in a
            // 50-pixel bar gives 25 pixels.
            int displayBarLength = (int)Math.Min(Player.MaxHP * percentPerPixel, meterLength);
            int innerLengthHP = (int)(displayBarLength * ((float)player.HP / (float)player.MaxHP));

            // Each bar is built from one-pixel columns of the meter texture: column 0 as the left
            // cap, column 1 stretched as the empty bar, column 3 stretched as the fill and column
            // 4 as the right cap.
            Rectangle sourceRect = new Rectangle(0, 0, 1, 6);
            Rectangle targetRect = new Rectangle(displayX, displayY, 1, 6);

            spriteBatch.Draw(HPMeter, targetRect, sourceRect, Color.White);
            sourceRect = new Rectangle(1, 0, 1, 6);
            targetRect = new Rectangle(displayX + 1, displayY, displayBarLength, 6);
            spriteBatch.Draw(HPMeter, targetRect, sourceRect, Color.White);
            sourceRect = new Rectangle(3, 0, 1, 6);
            targetRect = new Rectangle(displayX + 1, displayY, innerLengthHP, 6);
            spriteBatch.Draw(HPMeter, targetRect, sourceRect, Color.White);
            // The red copy of the fill pulses over it with the alpha computed in Update.
            spriteBatch.Draw(HPMeterRed, targetRect, sourceRect, Color.White * hpMeterRedOpacity);

            sourceRect = new Rectangle(4, 0, 1, 6);
            targetRect = new Rectangle(displayX + 1 + displayBarLength, displayY, 1, 6);

            spriteBatch.Draw(HPMeter, targetRect, sourceRect, Color.White);
            #endregion
            #region MP
            displayX = 59;
            displayY = 32;
            displayBarLength = (int)Math.Min(Player.MaxMP * percentPerPixel, meterLength);
            int innerLengthMP = (int)(displayBarLength * ((float)player.MP / (float)player.MaxMP));
            sourceRect = new Rectangle(0, 0, 1, 6);
            targetRect = new Rectangle(displayX, displayY, 1, 6);
            spriteBatch.Draw(MPMeter, targetRect, sourceRect, Color.White);
            sourceRect = new Rectangle(1, 0, 1, 6);
            targetRect = new Rectangle(displayX + 1, displayY, displayBarLength, 6);
            spriteBatch.Draw(MPMeter, targetRect, sourceRect, Color.White);
            sourceRect = new Rectangle(3, 0, 1, 6);
            targetRect = new Rectangle(displayX + 1, displayY, innerLengthMP, 6);
            spriteBatch.Draw(MPMeter, targetRect, sourceRect, Color.White);

            sourceRect = new Rectangle(4, 0, 1, 6);
            targetRect = new Rectangle(displayX + 1 + displayBarLength, displayY, 1, 6);

            spriteBatch.Draw(MPMeter, targetRect, sourceRect, Color.White);
            #endregion

            // An ItemID or SpellID of 0 or less means nothing is equipped; icons are 16x16 cells
            // chosen by sprite-sheet index.
            if (Player.ItemID > 0)
            {
                Point pos = new Point(291, 21);
                GaltaVik.Items.Item item = GaltaVikGame.ItemList[Player.ItemID];
                spriteBatch.Draw(ItemIcons, new Rectangle(pos.X, pos.Y, 16, 16), new Rectangle(item.SpriteSheetIndex.X * 16, item.SpriteSheetIndex.Y * 16, 16, 16), Color.White);
                HUDstringBuilder.Set("x");
                HUDstringBuilder.Append(Player.GetItemQuantity(item.ID), 2);
                spriteBatch.DrawString(hudFont, HUDstringBuilder.ToString(), new Vector2(pos.X, pos.Y + 18), Color.White);
            }
            if (Player.SpellID > 0)
            {
                Point pos = new Point(246, 21);
                Spell spell = GaltaVikGame.SpellList[Player.SpellID];
                spriteBatch.Draw(SpellIcons, new Rectangle(pos.X, pos.Y, 16, 16), new Rectangle(spell.IconSpriteSheetIndex.X * 16, spell.IconSpriteSheetIndex.Y * 16, 16, 16), Color.White);
            }
            // The minimap needs the map to allow it, a built texture and the player's ShowMapInHUD
            // setting.
            if (InGameMapEnabled)
            {
                if (inGameMap != null && inGameMap.Texture != null && player.ShowMapInHUD)
                { 
                    inGameMap.Draw(gameTime);
                }
            }

            // The banner texture is drawn at the screen origin, and the name is centered at Y 30
            // over it.
            if (showLevelNameTimer.Running && GaltaVikGame.GameLog.LevelName != null)
            {
                Vector2 textSize = messageFont.MeasureString(GaltaVikGame.GameLog.LevelName);
                Vector2 textPosition = new Vector2((GaltaVikGame.RenderWidth - textSize.X) / 2, 30);
                spriteBatch.Draw(levelNameBackground, Vector2.Zero, Color.White);
                DrawString(GaltaVikGame.GameLog.LevelName, textPosition, Color.White);

            }


            popupTip.Draw(gameTime);
            spriteBatch.End();
        }
        public void GiveXP(int amount)
        {
            // Experience is capped at MaxExperience; a call once the cap is reached does nothing.
            if (Player.Experience >= GaltaVikGame.MaxExperience)
            {
                //Maxed
                return;
            }

            Player.Experience = Math.Min(Player.Experience + amount, GaltaVikGame.MaxExperience);
            // A level-up screen appears once the total reaches NextLevelExperience.
            if (Player.Experience >= Player.NextLevelExperience)
            {
                AdvanceLevel();
                GaltaVikGame.ShowLevelUpScreen(Player);
            }
            
        }
        
        public void AdvanceLevel()
        {
            // Pauses the level music so the level-up sound plays alone.
            GaltaVikGame.PauseBGMusic();
            GaltaVikGame.PlaySFX("LevelUp");

        }

        public void AddEnemySpawnPoint(EnemySpawnPoint spawnPoint)
        {
            // Spawn points added later are updated and drawn like those from the map, but LoadMap
            // clears them.
            enemySpawnPoints.Add(spawnPoint);
        }
        public void ShowShop(int shopID)
        {
            // The shared OpenShop event takes the shop ID, is restarted and then queued.
            var openShop = reuseableEvents.OpenShop;
            openShop.ShopID = shopID;
            openShop.BeginEvent();
            AddEventToQueue(openShop);
        }

        public void ShowDialog(string message)
        {
            // The shared dialog is placed in front of the queue so it shows before anything
            // already waiting.
            var showDialog = reuseableEvents.ShowDialog;
            showDialog.Message = message;
            showDialog.BeginEvent();

            PrependEventToQueue(showDialog);
        }
        public void PlayerDeath()
        {
            // Only starts the death sequence; Update and Draw run it every frame while the player
            // is dead.
            reuseableEvents.PlayerDeath.BeginEvent();
        }

        public void PrependEventToQueue(GaltaVik.Events.Event nextEvent)
        {            
            // Inserts at the front without the duplicate check or ClearState that AddEventToQueue
            // applies.
            eventQueue.Insert(0, nextEvent);
        }

        //Begins a new Event
        public void AddEventToQueue(GaltaVik.Events.Event nextEvent)
        {
            // Clears the player's state first when the event asks for it, then refuses an instance
            // already in the queue.
            if (nextEvent.ClearState)
                Player.ClearState();
            for (int i = 0; i < eventQueue.Count; i++)
            {
                if (eventQueue[i] == nextEvent)
                {
                    throw new Exception("Duplicate Event!");
                }
            }
            eventQueue.Add(nextEvent);
        }

        public void ClearEventQueue()
        {
            eventQueue.Clear();
        }

        public void RemoveEventFromQueue(GaltaVik.Events.Event removeEvent)
        {
            // Removing the front event restarts the next one via BeginEvent as it becomes active;
            // removing an event not in the queue does nothing.
            if (eventQueue.Contains(removeEvent))
            {
                eventQueue.Remove(removeEvent);
                if (eventQueue.Count > 0)
                    eventQueue[0].BeginEvent();
            }
        }
        public SpriteAnimation GetSpriteAnimation(int id)
        {
            for (int i = 0; i < spriteAnimations.Count; i++)
                if (spriteAnimations[i].ID == id)
                    return spriteAnimations[i];
            return null;
        }
        public void GiveSpell(int spellID)
        {
            // Two prepends put the dialog first and EndKeyItemRecieved right after it, ahead of
            // anything already queued.
            string message = "You learned the spell \"" + GaltaVikGame.SpellList[spellID].Name + "\"";

            this.Player.KeySpellRecieved = spellID;
            Player.GiveSpell(spellID);
            PrependEventToQueue(reuseableEvents.EndKeyItemRecieved);
            ShowDialog(message);
        }
        public void GiveItem(int itemID, int quantity)
        {
            string message = string.Empty;
            // An item of any quantity below 1 is given as 1; with no item, a positive quantity is
            // paid as gold, and otherwise the message is "Empty.".
            if (itemID > 0)
            {
                quantity = Math.Max(quantity, 1);
                reuseableEvents.GiveItem.ItemID = itemID;
                reuseableEvents.GiveItem.Quantity = quantity;
                reuseableEvents.GiveItem.BeginEvent();
                if (quantity > 1)
                    message = "Obtained " + quantity + "x " + GaltaVikGame.ItemList[itemID].Name + ".";
                else
                    message = "Obtained " + GaltaVikGame.ItemList[itemID].Name + ".";
            }
            else if (quantity > 0)
            {
                message = "Obtained " + quantity + " Gold.";
                Player.Gold += quantity;
            }
            else
            {
                message = "Empty.";
            }

            // The dialog goes to the front and EndKeyItemRecieved to the back, so anything already
            // queued runs between them.
            ShowDialog(message);
            AddEventToQueue(reuseableEvents.EndKeyItemRecieved);
        }



      public void DropCoin(Vector2 position, int amount)
        {

            // Reuses the first free slot; only when every slot is busy does the array grow by one
            // new, loaded coin.
            for (int i = 0; i < coinDrops.Length; i++)
            {
                if (!coinDrops[i].Enabled)
                {                    
                    coinDrops[i].Spawn(position, amount);
                    return;
                }
            }
            Array.Resize<CoinDrop>(ref coinDrops, coinDrops.Length + 1);
            coinDrops[coinDrops.Length - 1] = new CoinDrop(this);
            coinDrops[coinDrops.Length - 1].Initialize();
            coinDrops[coinDrops.Length - 1].LoadContent();
            coinDrops[coinDrops.Length - 1].Spawn(position, amount);
        }
        public void DropItem(Vector2 position, int itemID)
        {
            // Uses a default idle length of 8000.
            DropItem(position, itemID, 8000);
        }


public void DropItem(Vector2 position, int itemID, float itemDuration)
{

            // Same pooling as DropCoin; IdleLength is set after Spawn on the chosen slot.
            for (int i = 0; i < itemDrops.Length; i++)
            {
                if (!itemDrops[i].Enabled)
                {                    
                    itemDrops[i].Spawn(position, itemID);
                    itemDrops[i].IdleLength = itemDuration;
                    return;
                }
            }
            Array.Resize<ItemDrop>(ref itemDrops, itemDrops.Length + 1);
            itemDrops[itemDrops.Length - 1] = new ItemDrop(this);
            itemDrops[itemDrops.Length - 1].Initialize();
            itemDrops[itemDrops.Length - 1].LoadContent();
            itemDrops[itemDrops.Length - 1].Spawn(position, itemID);
            itemDrops[itemDrops.Length - 1].IdleLength = itemDuration;
        }
        
        public override void PauseMusic()
        {
            GaltaVikGame.PauseBGMusic();
            base.PauseMusic();
        }
        public override void ResumeMusic()
        {
            GaltaVikGame.ResumeBGMusic();
            base.ResumeMusic();
        }


        public void PlayMusic(string name)
        {

            // The name must be one of the keys loaded in LoadContent, or the dictionary lookup
            // throws.
            GaltaVikGame.PlayBGMusic(globalMusic[name]);
        }
        public void PlayLevelMusic()
        {
            // Replays the instance from the last LoadMusic call.
            GaltaVikGame.PlayBGMusic(bgMusic);
        }
        public void ShowPopupTip(string text)
        {
            // Uses the single popup tip object, separate from the ID-keyed popupTextList.
            popupTip.LoadText(text);
            
        }
        public PopupText GetPopupText(int id)
        {
            for (int i = 0; i < popupTextList.Count; i++)            
                if (popupTextList[i].ID == id)
                    return popupTextList[i];
            return null;
        }
        public void RemovePopupTextByID(int id)
        {
            // Removes the first popup with this ID, if one is found.
            popupTextList.Remove(GetPopupText(id));
        }
        public void AddPopupText(PopupText text)
        {
            popupTextList.Add(text);
        }
        public void ClearPopupText()
        {
            popupTextList.Clear();
        }
        public void KillInViewEnemies()
        {
            
            // Kills every in-view enemy across all spawn points, whether or not it is enabled.
            for (int i = 0; i < enemySpawnPoints.Count; i++)
            {
                if (enemySpawnPoints[i].Enemy.InView)
                    enemySpawnPoints[i].Enemy.Kill();
            }
        }
    }
}
