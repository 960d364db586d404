using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FlickrNet;
using Renverio.FlickrWall.Interfaces;

namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// A single-photo source that exposes a photo id through IPhotoInfo instead of a photo
    /// collection.
    /// </summary>
    class OnePhoto : IPhotoSource, IPhotoInfo
    {
        /// <summary>
        /// Construct an uninitialized instance
        /// </summary>
        /// <param name="f"></param>
        public OnePhoto(Flickr f)
        {
        }
        /// <summary>
        /// Source name
        /// </summary>
        public string Name
        {
            get { return "Only one photo"; }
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
            get { return "from this address:"; }
        }
        string url;
        string photoId;
        /// <summary>
        /// The link to the photo
        /// </summary>
        public string Param
        {
            get { return url; }
            set
            {
                // some browsers drop breaks at the end of URLs
                var newUrl = value.ToLower().Trim();
                if (newUrl == url)
                {
                    return;
                }
                url = newUrl;
                // A changed URL clears photoId, so ValidateParam parses it again.
                photoId = string.Empty;
            }
        }
        /// <summary>
        /// Return the photo id
        /// </summary>
        public string PhotoId
        {
            get { return photoId; }
        }
        /// <summary>
        /// If <see cref="Param"/> is an URL to a photo, return string.Empty, otherwise provide some error message
        /// </summary>
        /// <returns></returns>
        public string ValidateParam()
        {
            // A non-empty photoId means the URL is already parsed.
            if (!string.IsNullOrEmpty(photoId))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(url))
            {
                return "Please provide a photo address";
            }
            var elements = url.ToLower().Split('/');
            if (elements.Length < 4)
            {
                return "Please use a photo address";
            }
            // Matches hosts containing the form "farm9.static.flickr.com", with one digit after
            // "farm".
            var farm = new Regex(@"farm\d\.static\.flickr\.com");
            // A photo page is "/photos/<user>/<id>/...", so the id is taken from index 5 and any
            // later parts are ignored.
            if (elements[3] == "photos") // some user's one
            {
                if (elements.Length < 6)
                {
                    return "This address is too short to be a specific photo address";
                }
                // The host part must contain "flickr.com".
                if (elements[2].IndexOf("flickr.com") == -1)
                {
                    return "Please use a flickr.com address";
                }
                // http://www.flickr.com/photos/foo/tags/bar is not a photo address
                if (elements[4] == "tags")
                {
                    return "Please use a photo address";
                }
                if (elements[5] == "tags")
                {
                    return "Please use a photo address";
                }
                if (elements[5] == "favorites")
                {
                    return "Please use a photo address";
                }
                // A photo id is a number: "/photos/<user>/albums" or ".../page2" is no photo address
                if (!Regex.IsMatch(elements[5], @"^\d*$"))
                {
                    return "Please use a photo address";
                }
                // https://secure.flickr.com/photos/exampleuser/7841129544/in/photostream/lightbox/
                photoId = elements[5];
            }
            else if (farm.Match(elements[2]).Success)
            {
                // A static image needs host, server and file. The id is the file name up to the
                // first underscore, so "7841129544_354a121928.jpg" gives "7841129544".
                if (elements.Length < 5)
                {
                    return "This address is too short to be a specific photo address";
                }
                // http://farm9.static.flickr.com/8068/7841129544_354a121928.jpg
                photoId = elements[4].Split('_')[0];
            }
            else
            {
                return "Please use a photo address";
            }
            // An empty segment, such as "/photos/user//", leaves the id empty.
            if (photoId.Length == 0)
            {
                return "This address is too short to be a specific photo address";
            }
            return string.Empty;
        }
        /// <summary>
        /// A dropped URL is parsed exactly like a typed one. It is accepted only when a photo id
        /// comes out.
        /// </summary>
        public bool DropUrl(string url)
        {
            Param = url;
            return ValidateParam().Length == 0;
        }
        public void Save(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            // Keys carry the full type name as a prefix, so sources can share one dictionary.
            settings[prefix + "url"] = url;
            settings[prefix + "photoId"] = photoId;
        }
        public void Load(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            url = (string)settings[prefix + "url"];
            photoId = (string)settings[prefix + "photoId"];
        }
    }
}
