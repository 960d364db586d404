using System.Collections.Generic;
using FlickrNet;

namespace Renverio.FlickrWall.Interfaces
{
    /// <summary>
    /// Interface that describes a source of photos
    /// 
    /// The source types are mixins, becasue they are used together with the photo source, and all their properties are vinculed together.
    /// </summary>
    public interface IPhotoSource
    {
        /// <summary>
        /// Name of this source
        /// </summary>
        string Name { get; }
        /// <summary>
        /// If true, this source needs a parameter
        /// </summary>
        bool NeedsParam { get; }
        /// <summary>
        /// Prompt for <see cref="IPhotoSource.Param"/>
        /// </summary>
        string ParamText { get; }
        /// <summary>
        /// If your source needs a name, group, other parameter, this is it.
        /// </summary>
        string Param { get; set; }
        /// <summary>
        /// If your source needs a parameter, check that <see cref="IPhotoSource.Param"/> contains a valid value.
        /// </summary>
        /// <returns>string.Empty if parameter is ok, otherwise an error message</returns>
        string ValidateParam();
        /// <summary>
        /// If a source can recognize an URL, it can take the parameter from it and populate <see cref="IPhotoSource.Param"/>.
        /// </summary>
        /// <returns>true if there is a parameter</returns>
        bool DropUrl(string url);
        /// <summary>
        /// Save your state
        /// </summary>
        /// <param name="settings">Where to persist state</param>
        void Save(Dictionary<string, object> settings);
        /// <summary>
        /// Load your state, as saved with <see cref="IPhotoSource.Save"/>.
        /// </summary>
        void Load(Dictionary<string, object> settings);
    }
}
