using System;
using System.Collections.Generic;
using FlickrNet;

using Renverio.FlickrWall.Interfaces;

namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// Represent the Photos of a user
    /// </summary>
    class PhotoStream : IPhotoSource, IPhotos
    {
        private Flickr f;
        /// <summary>
        /// Construct an uninitialized instance
        /// </summary>
        /// <param name="f"></param>
        public PhotoStream(Flickr f)
        {
            this.f = f;
        }
        /// <summary>
        /// Source name
        /// </summary>
        public string Name
        {
            get { return "Photostream"; }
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
        /// The user name whose stream to lookup
        /// </summary>
        public string Param
        {
            get { return userName; }
            // Setting the same name keeps the resolved userId. A new name clears it, so the next
            // ValidateParam looks the user up again.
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
        /// Return all photos in user's stream
        /// </summary>
        public PhotoCollection Photos
        {
            get
            {
                // Searches by userId, most interesting first, 500 per page. userId must already be
                // set by ValidateParam, DropUrl or Load.
                var opt = new PhotoSearchOptions();
                opt.UserId = userId;
                opt.SortOrder = PhotoSearchSortOrder.InterestingnessDescending;
                opt.PerPage = 500;
                // With an authenticated session, the search also returns photos visible to friends
                // and family.
                if (f.IsAuthenticated)
                {
                    opt.PrivacyFilter = PrivacyFilter.PrivateVisibleToFriendsFamily;
                }
                return f.PhotosSearch(opt);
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
                // The name the service returns replaces the typed one, so Param then reads back in
                // that form.
                FoundUser u = f.PeopleFindByUserName(userName);
                userId = u.UserId;
                userName = u.UserName;
            }
            catch (FlickrException ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }
        /// <summary>
        /// Check if the url looks like an user's photostream address
        /// </summary>
        public bool DropUrl(string url)
        {
            var elements = url.ToLower().Split('/');
            if (elements.Length < 5)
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
            if (elements.Length >= 6 && elements[5] == "favorites")
            {
                return false;
            }
            // Only a URL the service maps to a user changes the fields; on any service error the
            // current state stays as it was.
            FoundUser u;
            try
            {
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
            // Keys carry the full type name as a prefix, so several sources can share one
            // dictionary.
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
