using System.Collections.Generic;
using System.Windows.Forms;
using FlickrNet;

using Renverio.FlickrWall.Interfaces;


namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// The (public) photos in an group pool
    /// </summary>
    public class Group : IPhotoSource, IPhotos
    {
        private Flickr f;
        private string groupId;
        private string groupName;
        /// <summary>
        /// Construct an uninitialized source
        /// </summary>
        /// <param name="f"></param>
        public Group(Flickr f)
        {
            this.f = f;
        }
        /// <summary>
        /// Source name
        /// </summary>
        public string Name
        {
            get { return "Group"; }
        }
        /// <summary>
        /// This source requires a parameter
        /// </summary>
        public bool NeedsParam
        {
            get { return true; }
        }
        /// <summary>
        /// Return the photos in the pool of the group identified by <see cref="Param"/>
        /// </summary>
        public PhotoCollection Photos
        {
            get
            {
                // Reads the pool of the resolved groupId, which ValidateParam, DropUrl or Load
                // must have set.
                return f.GroupsPoolsGetPhotos(this.groupId);
            }
        }
        /// <summary>
        /// Prompt for the <see cref="Param"/>
        /// </summary>
        public string ParamText
        {
            get { return "named"; }
        }
        /// <summary>
        /// Name of a group whose public photos are to be the content of the wall
        /// </summary>
        public string Param
        {
            get { return this.groupName; }
            set
            {
                // Only a changed name clears groupId, forcing a new search in ValidateParam.
                if (value != this.groupName)
                {
                    this.groupName = value;
                    this.groupId = string.Empty;
                }
            }
        }
        /// <summary>
        /// If <see cref="Param"/> identifies a group, return string.Empty, otherwise provide some error message
        /// </summary>
        /// <returns></returns>
        public string ValidateParam()
        {
            // A non-empty groupId means the group is already resolved, so no search is made.
            if (!string.IsNullOrEmpty(groupId))
            {
                return string.Empty;
            }
            if (groupName == null || groupName.Length == 0)
            {
                return "Please provide a group name";
            }
            GroupSearchResultCollection groups;
            try
            {
                groups = f.GroupsSearch(this.groupName);
            }
            catch (FlickrException ex)
            {
                return "Cannot verify group name. " + ex.Message;
            }
            // A Total of zero means the search matched nothing.
            if (groups.Total == 0)
            {
                return "There is no group named like " + this.groupName;
            }
            GroupSearchResultCollection settled = new GroupSearchResultCollection();
            // Groups flagged EighteenPlus are left out of the settled list.
            foreach (var group in groups)
            {
                if (group.EighteenPlus)
                {
                    // don't want them
                    continue;
                }
                settled.Add(group);
            }
            // Matches that are all flagged EighteenPlus count as no match.
            if (settled.Count == 0)
            {
                return "There is no group named like " + this.groupName;
            }
            // Exactly one remaining group is taken without asking, and its name replaces the typed
            // one.
            if (settled.Count == 1)
            {
                groupId = settled[0].GroupId;
                groupName = settled[0].GroupName;
                return string.Empty;
            }
            // Otherwise the user picks from a modal list of the settled groups. A selection
            // confirmed with Ok fills both the id and the name.
            using (var dialog = new GroupChooser())
            {
                dialog.Groups = settled;
                if (dialog.ShowDialog() == DialogResult.OK && dialog.SelectedGroup != null)
                {
                    groupId = dialog.SelectedGroup.GroupId;
                    groupName = dialog.SelectedGroup.GroupName;
                    return string.Empty;
                }
            }
            // Closing the chooser without a selection gives the same message as no match.
            return "There is no group named like " + this.groupName;
        }
        /// <summary>
        /// Check if the url looks like the address of a group
        /// </summary>
        public bool DropUrl(string url)
        {
            // Expects ".../groups/<name>": index 3 must be "groups" and at least one more part
            // must follow.
            var elements = url.ToLower().Split('/');
            if (elements.Length < 5)
            {
                return false;
            }
            if (elements[3] != "groups")
            {
                return false;
            }
            GroupFullInfo info;
            try
            {
                // The URL is resolved to an id, then the full info supplies the canonical name.
                // Any service error rejects the URL and keeps the state.
                string id = f.UrlsLookupGroup(url);
                info = f.GroupsGetInfo(id);
            }
            catch (FlickrException)
            {
                return false;
            }
            groupId = info.GroupId;
            groupName = info.GroupName;
            return true;
        }
        /// <summary>
        /// Save this source state in the settings
        /// </summary>
        public void Save(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            settings[prefix + "groupId"] = groupId;
            settings[prefix + "groupName"] = groupName;
        }
        /// <summary>
        /// Retrieve the parameter from a dictionary
        /// </summary>
        public void Load(Dictionary<string, object> settings)
        {
            string prefix = GetType().FullName + '.';
            groupId = (string)settings[prefix + "groupId"];
            groupName = (string)settings[prefix + "groupName"];
        }
    }
}
