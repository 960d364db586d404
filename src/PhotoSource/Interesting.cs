using System;
using System.Collections.Generic;
using System.Web;

using FlickrNet;
using Renverio.FlickrWall.Interfaces;

namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// Represent the top 100 pictures which have been taken with certain tags, ordered by interestingness.
    /// </summary>
    class Interesting : IPhotoSource, IPhotos
    {
        private string tags;
        private Flickr f;
        /// <summary>
        /// Construct a source with an uninitialized parameter
        /// </summary>
        /// <param name="f"></param>
        public Interesting(Flickr f)
        {
            this.f = f;
        }
        /// <summary>
        /// Source name
        /// </summary>
        public string Name
        {
            get { return "Tag top 100"; }
        }
        /// <summary>
        /// This source requires a parameter
        /// </summary>
        public bool NeedsParam
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Prompt for the <see cref="Param"/>
        /// </summary>
        public string ParamText
        {
            get { return "&Using the following tags"; }
        }
        /// <summary>
        /// The tags to constrain the photo search
        /// </summary>
        public string Param
        {
            get
            {
                return tags;
            }
            // Tags need no lookup, so there is no resolved state to reset.
            set
            {
                tags = value;
            }
        }
        /// <summary>
        /// Return the photos matching the tags in <see cref="Param"/>
        /// </summary>
        public PhotoCollection Photos
        {
            get
            {
                // Tag search, most interesting first. PerPage is left unset here, unlike the 500
                // used by PhotoStream.
                var opt = new PhotoSearchOptions();
                opt.Tags = tags;
                opt.SortOrder = PhotoSearchSortOrder.InterestingnessDescending;
                return f.PhotosSearch(opt);
            }
        }
        /// <summary>
        /// If <see cref="Param"/> is not empty, return string.Empty, otherwise provide some error message
        /// </summary>
        /// <returns></returns>
        public string ValidateParam()
        {
            // Only empty text is rejected; whitespace passes through to the search.
            if (tags.Length == 0)
            {
                return "Please write a least one tag to search for";
            }
            return string.Empty;
        }
        /// <summary>
        /// Check if the url is the address of a tag search
        /// </summary>
        public bool DropUrl(string url)
        {
            // Two shapes are accepted. "/photos/tags/<tags>" puts the tags at index 5, and
            // "/photos/<user>/tags/<tags>" puts them at index 6.
            var elements = url.ToLower().Split('/');
            if (elements.Length < 6)
            {
                return false;
            }
            var first = elements[4];
            if (first != "tags")
            {
                if (elements.Length < 7)
                {
                    return false;
                }
                first = elements[5];
                if (first != "tags")
                {
                    return false;
                }
                // The user part is ignored, and the tags are kept lowercased as they appear in the
                // URL.
                tags = elements[6];
            }
            else
            {
                tags = elements[5];
            }
            // No service call is made, so any URL of either shape is accepted.
            return true;
        }
        /// <summary>
        /// Save this source state in the settings
        /// </summary>
        public void Save(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            // Keys carry the full type name as a prefix, so sources can share one dictionary.
            settings[prefix + "tags"] = tags;
        }
        /// <summary>
        /// Load this source state from the settings
        /// </summary>
        public void Load(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            tags = (string)settings[prefix + "tags"];
        }
    }
}
