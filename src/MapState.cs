/*
 * Keeps per-map progress: one byte per tile recording how far the player has explored it, plus
 * chest, switch and fence flags keyed by integer IDs. LoadMapData must run for a map before
 * SetVisited. SetVisited reveals tiles around the player with a brightness that fades with
 * distance and pushes each raised value to the InGameMap.
 */
using System;
using System.Collections.Generic;

using TiledLib;
using Microsoft.Xna.Framework;

namespace GaltaVik
{
    public class MapState
    {
        protected string mapName;


        /// <summary>
        /// Row-major, indexed y * Width + x, from 0 for unseen up to 255 for fully seen.
        /// </summary>
        protected byte[] visitData;
        public byte[] VisitData
        {
            get 
            {
                return visitData; 
            }
            set
            {
                visitData = value;
            }
        }

        protected Dictionary<int, bool> chestStates = new Dictionary<int, bool>();
        public Dictionary<int, bool> ChestStates
        {
            get { return chestStates; }
        }

        protected Dictionary<int, bool> switchStates = new Dictionary<int, bool>();
        public Dictionary<int, bool> SwitchStates
        {
            get { return switchStates; }
        }

        protected Dictionary<int, bool> fenceStates = new Dictionary<int, bool>();
        public Dictionary<int, bool> FenceStates
        {
            get { return fenceStates; }
        }

        public string MapName
        {
            get { return mapName; }
        }

        public MapState(string mapName)
        {
            this.mapName = mapName;
            
        }


        public void LoadMapData(Map map)
        {
            // Existing data is kept when its size matches the map, so earlier exploration survives
            // reloading. Otherwise it is replaced by a zeroed array, for example 1200 bytes for a
            // 40 by 30 map.
            if (visitData == null || visitData.Length != map.Width * map.Height)
            {
                visitData = new byte[map.Width * map.Height];

                for (int i = 0; i < visitData.Length; i++)
                {
                    visitData[i] = 0;
                }
            }            
            
        }

        public void SetVisited(Vector2 position, Map map, InGameMap inGameMap)
        {

            // Pixel position to tile coordinates; the int cast truncates toward zero.
            int x = (int)(position.X / map.TileWidth);
            int y = (int)(position.Y / map.TileHeight);

            int radius = 5;

            // Scans tiles x-5 through x+4 and y-5 through y+4; tiles outside the map are skipped
            // by the bounds check.
            for (int i = x - radius; i < x + radius; i++)
            {
                for (int j = y - radius; j < y + radius; j++)
                {
                    if (i >= 0 && i < map.Width && j >= 0 && j < map.Height)
                    {
                        // Squared distance in tiles, compared against radius squared (25) below.
                        float distance = (i - x) * (i - x) + (j - y) * (j - y);

                        // Brightness falls off linearly with squared distance. Offset (0,0) gives
                        // 255, (1,0) gives 255*0.96 = 244 after truncation, (2,1) gives 204, and
                        // (3,4) or farther gives 0.
                        byte desiredVal = (byte)(255 * Math.Max(0, 1-(distance / (radius * radius))));

                        // Values only rise, so revisiting never darkens a tile, and the InGameMap
                        // is told only about actual changes.
                        if(visitData[(j * map.Width) + i] < desiredVal)
                        {
                            visitData[(j * map.Width) + i] = desiredVal;
                            inGameMap.UpdateColor(i, j, desiredVal);
                        }
                    }
                }
            }
        }

    }
}
