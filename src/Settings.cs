using System;

namespace Renverio.FlickrWall
{
    /// <summary>
    /// Global settings, persisted to disk
    /// </summary>
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// The picture source: index in a hardcoded list
        /// </summary>
        public int Source;
        /// <summary>
        /// Tags to filter the image list
        /// </summary>
        public string Tags = string.Empty;
        /// <summary>
        /// The user to filter the image list
        /// </summary>
        public string UserId = string.Empty;
        /// <summary>
        /// The user name
        /// </summary>
        public string UserName = string.Empty;
        /// <summary>
        /// The group to filter the image list
        /// </summary>
        public string GroupId = string.Empty;
        /// <summary>
        /// The group name
        /// </summary>
        public string GroupName = string.Empty;
        /// <summary>
        /// Shuffle timer
        /// </summary>
        public int Interval;
        /// <summary>
        /// Time for the next wallpaper update
        /// </summary>
        public DateTime NextUpdate = DateTime.MaxValue;
    }
}
