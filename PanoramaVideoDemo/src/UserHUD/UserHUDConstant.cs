/*
 * Holds global HUD settings: a text display time and a fixed ranking of command types.
 * GetOrderIndex returns a command's position in that ranking.
 */
using System.Collections.Generic;

using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.UserHUD
{
    // 全局设定
    public static class UserHUDConstant
    {
        public const float USER_TEXT_SHOW_TIME = 10f;

        public static int GetOrderIndex(CommandType key)
        {
            // List.IndexOf gives the first position, or -1 for a command not in the list. For
            // example, clearWatchCount gives 0 and none gives 3.
            return orderIndexList.IndexOf(key);
        }

        #region privares

        private static List<CommandType> orderIndexList = new List<CommandType>() {
            CommandType.clearWatchCount,
            CommandType.reStart,
            CommandType.backToLibrary,
                CommandType.none, // NOTE as 3rd

            CommandType.back,
            CommandType.home,
            CommandType.previous,
            CommandType.fastForward,
            CommandType.play,
            CommandType.pause,
            CommandType.playPause,
            CommandType.playbackSpeed,
            CommandType.fastBackward,
            CommandType.forward,
            CommandType.audioVolume,
            CommandType.playbackPosition };

        #endregion
    }
}
