/*
 * Builds and draws a minimap. BuildMap flood-fills the tile map from the player's start tile to
 * colour each reachable cell. It then expands every cell into a scale-by-scale block of a texture,
 * with brightness taken from the map state's visit data. UpdateColor rewrites one cell's block in
 * the shared colors array and only raises a flag; Update uploads the array and re-centres the
 * camera on the player each frame. Draw copies the camera window of that texture into a small
 * fixed screen rectangle and puts a player dot over it. BuildMap must run before Update or
 * UpdateColor, since both use the map and arrays it sets; Draw does nothing while the texture is
 * null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using System.Collections.Generic;
using TiledLib;

namespace GaltaVik
{
    public class InGameMap : DrawableEntity
    {
        /// <summary>
        /// Size of the drawn minimap window in screen pixels; Draw shows one pixel per tile, so
        /// this is also the window size in tiles.
        /// </summary>
        private int mapWidth = 75;
        private int mapHeight = 50;
        /// <summary>
        /// Texture pixels per tile on each axis; the camera source rectangle is scale times the
        /// window size, so drawing shrinks it back by this factor.
        /// </summary>
        private int scale = 3;

        private Texture2D playerDot;

        Map map;
        MapCell[] cells;
        public Texture2D Texture { get { return texture;}}
        Texture2D texture;
        private Vector2 cameraPosition;
        private Color[] colors;
        private bool colorsChanged;

        protected Texture2D mapFrame;

		public InGameMap(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		public override void LoadContent()
		{
            mapFrame = FieldScreen.Content.Load<Texture2D>("HUD/mapFrame");
            // A 1x2 red texture drawn as the player marker.
            playerDot = new Texture2D(FieldScreen.GraphicsDevice, 1, 2);
            playerDot.SetData(new Color[] { Color.Red, Color.Red });
			base.LoadContent();
		}

		public void BuildMap(Map map, MapState mapState, Vector2 position,GraphicsDevice device)		{
            //load the map data
            cells = new MapCell[map.Width * map.Height];

            // Every cell starts black and unvisited; cells the flood fill never reaches keep this
            // colour.
            for (int i = 0; i < cells.Length; i++)
                cells[i] = new MapCell(Color.Black, false, Point.Zero);

            //find the start point
            int x = (int)(position.X / map.TileWidth);
            // The position is moved down 24 pixels before it is converted to a tile; if that tile
            // is not walkable, the fill starts one tile to the right instead.
            int y = (int)((position.Y + 24f) / map.TileHeight);

            if (!map.Walkable(x, y))
            {
                x++;
            }

            // The field must be set before CreateCellMap runs, and UpdateColor and
            // GetDesiredPosition read it later; the assignment to map at the end of this method
            // changes only the parameter.
            this.map = map;
            CreateCellMap(new Point(x, y));

            texture = new Texture2D(device, map.Width * scale, map.Height * scale);
            colors = new Color[(map.Width * scale) * (map.Height * scale)];

            for (int i = 0; i < map.Width * scale; i++)
            {
                for (int j = 0; j < map.Height * scale; j++)
                {
                    // Each pixel maps back to its cell by integer division: with scale 3, pixel
                    // (7, 4) reads cell (2, 1), which is index Width + 2.
                    int c = j / scale * map.Width + i / scale;
                    // VisitData is read on a 0..255 scale: 0 leaves the pixel black and 255 gives
                    // the cell's full colour.
                    colors[j*map.Width * scale + i] =
                        Color.Lerp(Color.Black, cells[c].Color, ((float)mapState.VisitData[c]) / 255);
                    
                }
            }

            texture.SetData(colors);
            cameraPosition = GetDesiredPosition();
            map = null;

		}

        /// <summary>
        /// Recolours the scale-by-scale block of one cell, with amount on the same 0..255 scale as
        /// VisitData. It changes only the colors array; the texture is updated on the next Update.
        /// </summary>
        public void UpdateColor(int startX, int startY, float amount)
        {
            for (int k = 0; k < scale; k++)
                for (int m = 0; m < scale; m++)
                {
                    // This is row startY * scale + m and column startX * scale + k, in rows that
                    // are Width * scale wide; with scale 3, cell (2, 1), m = 0 and k = 0, it gives
                    // 9 * Width + 6.
                    int i = startY * map.Width * scale * scale + startX * scale + m * map.Width * scale + k;
                    colors[i] =
                        Color.Lerp(Color.Black, cells[(startY * map.Width + startX)].Color,amount / 255);
                }
            colorsChanged = true;
        }

        /// <summary>
        /// Depth-first flood fill over the four neighbours, using an explicit stack. Walkable cells
        /// turn silver and are expanded. Non-walkable cells turn white and stop the fill, unless
        /// they are minimap links, which turn black and let the fill pass through. Only expanded
        /// cells are marked visited, so a wall can be popped many times and is skipped each time.
        /// </summary>
        protected void CreateCellMap(Point startPoint)
        {
            Stack<Point> openSet = new Stack<Point>();

            openSet.Push(startPoint);
            //grab each item off the openset;
            while(openSet.Count > 0)
            {
                Point testPoint = openSet.Pop();

                //if the point is in the map and hasn't been visited yet
                if(testPoint.X >= 0 && testPoint.X < map.Width && testPoint.Y >= 0 && testPoint.Y < map.Height)
                {
                    int index = testPoint.Y * map.Width + testPoint.X;
                    // MapCell is a struct, so this is a copy; each change takes effect only once
                    // it is written back to cells[index].
                    MapCell mapCell = cells[index];
                    mapCell.Point = testPoint;


                    if(!mapCell.Visited)
                    {

                        bool walkable = map.Walkable(testPoint.X, testPoint.Y);
                        mapCell.Walkable = walkable;                        
                        //if the cell is walkable
                        if(walkable)
                        {
                            mapCell.Color = Color.Silver;
                        }
                        else
                        {
                            mapCell.Color = Color.White;
                            // Stored before the link check, so walls that end the fill keep their
                            // white colour and Walkable flag.
                            cells[index] = mapCell;
                            if (!map.IsMiniMapLink(testPoint.X, testPoint.Y))
                            {
                                continue;
                            }
                            mapCell.Color = Color.Black;

                        }
                        mapCell.Visited = true;
                        cells[index] = mapCell;
                        //now we need to add it's neighbors
                        openSet.Push(new Point(testPoint.X + 1, testPoint.Y));
                        openSet.Push(new Point(testPoint.X - 1, testPoint.Y));
                        openSet.Push(new Point(testPoint.X, testPoint.Y + 1));
                        openSet.Push(new Point(testPoint.X, testPoint.Y - 1));
                    }
                }
            }
            // Second pass: any non-walkable cell with a minimap link anywhere in its 3x3
            // neighbourhood, including itself, turns black.
            for(int i = 0; i < cells.Length; i++)
            {
                //if this is a non walkable tile, check the surrounding tiles to see if they are map links
                if(!cells[i].Walkable)
                {
                    for(int xIndex = -1; xIndex <= 1; xIndex++)
                        for(int yIndex = -1; yIndex <= 1; yIndex++)
                        {
                            //if a cell needs to be changed
                            if (map.IsMiniMapLink(cells[i].Point.X + xIndex, cells[i].Point.Y + yIndex))
                            {
                                //set it's color
                                cells[i].Color = Color.Black;
                            }
                        }

                }
            }
        }

        private Vector2 GetDesiredPosition()
        {
            // Converts world pixels to texture pixels: a player at (320, 160) with 16-pixel tiles
            // and scale 3 gives (60, 30).
            Vector2 desired = scale * FieldScreen.Player.Position / map.TileWidth;
            
           // Centres the window on that point; with the defaults the half sizes are 112 and 75, so
           // the example gives (-52, -45).
           Vector2 cameraTopLeft = new Vector2(desired.X - mapWidth * scale / 2, desired.Y - scale * mapHeight / 2);           
            //cap it if we're beyond the edge of the texture
            cameraTopLeft.X = Math.Min(Math.Max(0, cameraTopLeft.X), map.Width * scale - mapWidth * scale);
            // Clamps both axes to keep the window inside the texture, which turns the example into
            // (0, 0); if the map is smaller than the window, the upper bound is negative and takes
            // precedence over 0.
            cameraTopLeft.Y = Math.Min(Math.Max(0, cameraTopLeft.Y), map.Height * scale - mapHeight * scale);

            return cameraTopLeft;

        }

		public override void Update(GameTime gameTime)
		{

            // The colour array is uploaded at most once per frame, however many UpdateColor calls
            // raised the flag.
            cameraPosition = GetDesiredPosition();
            if(colorsChanged)
            {
                colorsChanged = false;
                texture.SetData(colors);
            }

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
            // Fixed screen spot for the minimap; the frame is drawn one pixel up and to the left
            // of it.
            position = new Vector2(314, 20);
            

            Vector2 framePos = position - Vector2.One;
            if (Texture != null)
            {
                // World pixels divided by 16 give tiles, which is screen pixels at this size; the
                // camera is in texture pixels, so it is divided by scale before being subtracted.
                Vector2 playerPosition = FieldScreen.Player.Position / 16f - cameraPosition / scale + position; 
                // The camera rounded to whole texture pixels, 225 by 150 with the defaults, is
                // drawn into a 75 by 50 destination, so each tile becomes one screen pixel.
                Rectangle camera = new Rectangle((int)(Math.Round(cameraPosition.X,0)), (int)(Math.Round(cameraPosition.Y, 0)), scale * mapWidth, scale * mapHeight);
                Vector2 offset = new Vector2(cameraPosition.X - camera.X, cameraPosition.Y - camera.Y);
                Rectangle destination = new Rectangle((int)position.X, (int)position.Y, mapWidth, mapHeight);

                FieldScreen.SpriteBatch.Draw(mapFrame, framePos, Color.White);
                FieldScreen.SpriteBatch.Draw(Texture, destination, camera, Color.White * 0.5f, 0,
                    Vector2.Zero, SpriteEffects.None, 0);
                FieldScreen.SpriteBatch.Draw(playerDot, playerPosition, Color.White * 0.5f);

            }
		}


        /// <summary>
        /// Flood fill result for one tile: display colour, whether the fill expanded from it, its
        /// coordinates (set when it is popped) and whether it is walkable.
        /// </summary>
        struct MapCell
        {
            public Color Color;
            public bool Visited;
            public Point Point;
            public bool Walkable;

            public MapCell(Color color, bool visited, Point point)
            {
                Color = color;
                Visited = visited;
                Point = point;
                Walkable = false;
            }

        }

	}
}
