using System;
using System.Collections.Generic;
using System.Web;

using FlickrNet;
using Renverio.FlickrWall.Interfaces;

namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// Represent the top 100 pictures of a specific date, ordered by interestingness.
    /// </summary>
    class Explore : IPhotoSource, IPhotos
    {
        private Flickr f;
        /// <summary>
        /// Construct an uninitialized instance
        /// </summary>
        /// <param name="f"></param>
        public Explore(Flickr f)
        {
            this.f = f;
        }
        /// <summary>
        /// Source name
        /// </summary>
        public string Name
        {
            get { return "Explore top 100"; }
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
            get { return "Of this day (leave empty for today)"; }
        }
        /// <summary>
        /// Defaults to today, so Photos returns the current list until a date is validated.
        /// </summary>
        private DateTime date = DateTime.Now;
        /// <summary>
        /// Only the calendar day is compared with the local clock; the time of day is ignored.
        /// </summary>
        private static bool IsToday(DateTime date)
        {
            if (date.Year != DateTime.Now.Year)
            {
                return false;
            }
            if (date.Month != DateTime.Now.Month)
            {
                return false;
            }
            if (date.Day != DateTime.Now.Day)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The date as a string
        /// </summary>
        public string Param
        {
            get
            {
                // Today reads back as empty text, which matches the prompt's "leave empty for
                // today".
                if (IsToday(date))
                {
                    return string.Empty;
                }
                return date.ToShortDateString();
            }
            // The setter only stores the trimmed text. date does not change until ValidateParam
            // parses it.
            set { dateString = value.Trim(); }
        }
        /// <summary>
        /// Get the top100 for that day, or the current top100 
        /// </summary>
        public PhotoCollection Photos
        {
            get
            {
                // A past day asks for that day's list. Today uses the call without a date.
                if (!IsToday(this.date))
                {
                    return f.InterestingnessGetList(this.date);
                }
                return f.InterestingnessGetList();
            }
        }
        private string dateString;
        /// <summary>
        /// If <see cref="Param"/> is compatible with <see cref="DateTime.Parse(string)"/> and is not in the future, return string.Empty, otherwise provide some error message. An empty date is ok and means today.
        /// </summary>
        /// <returns></returns>
        public string ValidateParam()
        {
            if (dateString == null || dateString.Length == 0)
            {
                // empty string mean today
                date = DateTime.Now;
                return string.Empty;
            }
            try
            {
                // Today's date parses to midnight, which is not later than Now, so it passes the
                // future check below.
                date = DateTime.Parse(dateString);
            }
            catch (FormatException)
            {
                // On unparsable text the date falls back to today, and the message is still
                // returned.
                date = DateTime.Now;
                return string.Format("'{0}' is not a date for me. Use someting like '{1}' or leave empty for today's top 100", dateString, DateTime.Now.ToShortDateString());
            }
            if (date > DateTime.Now)
            {
                return string.Format("{0} is in the future. Can't tell the future (yet).", dateString);
            }
            return string.Empty;
        }
        /// <summary>
        /// Check if the url is the address for a specific top100
        /// </summary>
        public bool DropUrl(string url)
        {
            var elements = url.ToLower().Split('/');
            if (elements.Length < 4)
            {
                return false;
            }
            if (elements[3] != "explore")
            {
                return false;
            }
            if (elements.Length < 5)
            {
                // http://www.flickr.com/explore
                dateString = string.Empty;
                return ValidateParam().Length == 0;
            }
            if (elements[4] != "interesting")
            {
                return false;
            }
            if (elements.Length < 8)
            {
                // http://www.flickr.com/explore/interesting
                dateString = string.Empty;
                return ValidateParam().Length == 0;
            }
            // http://www.flickr.com/explore/interesting/2011/01/01
            dateString = string.Format("{0}/{1}/{2}", elements[5], elements[6], elements[7]);
            // The rebuilt "2011/01/01" goes through the same parse and future check as typed text.
            // A bad or future date rejects the URL.
            return ValidateParam().Length == 0;
        }
        /// <summary>
        /// Save this source state in the settings
        /// </summary>
        public void Save(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            settings[prefix + "date"] = dateString;
        }
        /// <summary>
        /// Retrieve the parameter from a dictionary
        /// </summary>
        public void Load(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            // Parses the stored text again so date is restored. Null or empty text means today.
            dateString = (string)settings[prefix + "date"];
            ValidateParam();
        }
    }
}
