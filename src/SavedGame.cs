/*
 * Pairs a player with a game log and stores the log's elapsed play time as an "HH:MM:SS" string,
 * built once in the constructor.
 */
using System;

namespace GaltaVik
{
    public class SavedGame
    {
        protected Player player;
        protected GameLog gameLog;
        protected string time;

        public Player Player
        {
            get { return player; }
        }

        public GameLog GameLog
        {
            get { return gameLog; }
        }

        public string Time
        {
            get { return time; }
        }

        public SavedGame(Player player, GameLog gameLog)
        {
            int hours, minutes, seconds;
            this.player = player;
            this.gameLog = gameLog;
            // Hours come from the floored TotalHours, so time past a day keeps counting. For
            // example, 26h 5m 7s gives "26:05:07". PadLeft only adds zeros, so 100 or more hours
            // show three digits.
            hours = (int)Math.Floor(gameLog.ElapsedTime.TotalHours);
            minutes = gameLog.ElapsedTime.Minutes;
            seconds = gameLog.ElapsedTime.Seconds;

            time = hours.ToString().PadLeft(2, '0') + ":"
                 + minutes.ToString().PadLeft(2, '0') + ":"
                 + seconds.ToString().PadLeft(2, '0');
        }
    }
}
