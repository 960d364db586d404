using System;
using System.Collections.Generic;
using FlickrNet;

using Renverio.FlickrWall.Interfaces;

namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// Represent the addition of all the favorited photos of an user
    /// </summary>
    class Favorites : IPhotoSource, IPhotos
    {
        private Flickr f;
        /// <summary>
        /// Construct an uninitialized instance
        /// </summary>
        /// <param name="f"></param>
        public Favorites(Flickr f)
        {
            this.f = f;
        }
        /// <summary>
        /// Source name
        /// </summary>
        public string Name
        {
            get { return "Public favorites"; }
        }
        /// <summary>
        /// This source requires a parameter
        /// </summary>
        public bool NeedsParam
        {
            get { return true; }
        }
        /// <summary>
        /// Prompt for the <see cref="Param"/>
        /// </summary>
        public string ParamText
        {
            get { return "Of the following &user"; }
        }
        private string userName;
        private string userId;
        /// <summary>
        /// The user name whose favorites to add to the wall
        /// </summary>
        public string Param
        {
            get { return userName; }
            // Setting the same name keeps the resolved userId. A new name clears it, forcing a
            // fresh lookup.
            set
            {
                if (value == userName)
                {
                    return;
                }
                userName = value;
                userId = string.Empty;
            }
        }
        /// <summary>
        /// Return all favorited photos in user's favorites
        /// </summary>
        public PhotoCollection Photos
        {
            get
            {
                // Authenticated sessions read page 1 of the favorites, 500 per page. Otherwise the
                // public list is read with DateTime.MinValue for both dates, no extras and 500 per
                // page.
                if (f.IsAuthenticated)
                {
                    return f.FavoritesGetList(userId, 1, 500);
                }
                return f.FavoritesGetPublicList(userId, DateTime.MinValue, DateTime.MinValue, PhotoSearchExtras.None, 0, 500);
            }
        }
        /// <summary>
        /// If <see cref="Param"/> identifies an user, return string.Empty, otherwise provide some error message
        /// </summary>
        /// <returns></returns>
        public string ValidateParam()
        {
            // A non-empty userId means the name is already resolved, so no lookup is made.
            if (userId.Length != 0)
            {
                return string.Empty;
            }
            if (userName.Length == 0)
            {
                return "Please specify an user name";
            }
            try
            {
                // Any exception, not only a service error, is turned into the returned message.
                FoundUser u = f.PeopleFindByUserName(userName);
                userId = u.UserId;
                userName = u.UserName;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }
        /// <summary>
        /// Check if the url looks like an user's favorites address
        /// </summary>
        public bool DropUrl(string url)
        {
            // Expects ".../photos/<user>/favorites", where "favorites" sits at index 5. Shorter
            // URLs are rejected before indexing.
            var elements = url.ToLower().Split('/');
            if (elements.Length < 6)
            {
                return false;
            }
            if (elements[5] != "favorites")
            {
                return false;
            }
            if (elements[4] == "tags")
            {
                return false;
            }
            if (elements.Length >= 6 && elements[5] == "tags")
            {
                return false;
            }
            FoundUser u;
            try
            {
                // Only a URL the service maps to a user changes the fields; on failure the state
                // is kept.
                u = f.UrlsLookupUser(url);
            }
            catch (FlickrException)
            {
                return false;
            }
            userId = u.UserId;
            userName = u.UserName;
            return true;
        }
        /// <summary>
        /// Save this source state in the settings
        /// </summary>
        public void Save(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            settings[prefix + "userName"] = userName;
            settings[prefix + "userId"] = userId;
        }
        /// <summary>
        /// Retrieve the parameter from a dictionary
        /// </summary>
        public void Load(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            // Both keys must be present, because the dictionary indexer throws for a missing key.
            userName = (string)settings[prefix + "userName"];
            userId = (string)settings[prefix + "userId"];
        }
    }
}
