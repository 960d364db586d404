// Stand-in for the data types of the FlickrNet client library: only the members the program calls.
using System;
using System.Collections.ObjectModel;

namespace FlickrNet
{
    /// <summary>
    /// Only Read is defined here; FlickrNet also has levels for writing and deleting.
    /// </summary>
    public enum AuthLevel { Read }
    public enum PhotoSearchSortOrder { None, InterestingnessDescending }
    public enum PrivacyFilter { None, PrivateVisibleToFriendsFamily }
    public enum PhotoSearchExtras { None }
    public enum GeoAccuracy { None, World }
    public enum SafetyLevel { None, Safe }
    public enum ContentTypeSearch { None, PhotosOnly }

    public class FlickrException : Exception
    {
        public FlickrException(string message) : base(message) { }
        public FlickrException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The service answered with an error: unknown id, user, group, place, address or code.</summary>
    public class FlickrApiException : FlickrException
    {
        public FlickrApiException(string message) : base(message) { }
    }

    /// <summary>The HTTP request to the service failed.</summary>
    public class FlickrWebException : FlickrException
    {
        public FlickrWebException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class OAuthRequestToken
    {
        public string Token { get; set; }
    }

    public class OAuthAccessToken
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public string UserId { get; set; }
        public string Username { get; set; }
    }

    public class FoundUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    public class Person
    {
        public string BuddyIconUrl { get; set; }
    }

    public class Photo
    {
        public string PhotoId { get; set; }
    }

    public class PhotoCollection : Collection<Photo> { }

    public class PhotoInfo
    {
        public string Title { get; set; }
        public string OwnerUserName { get; set; }
        public string WebUrl { get; set; }
    }

    public class Size
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string Source { get; set; }
    }

    public class SizeCollection : Collection<Size> { }

    public class PhotoSearchOptions
    {
        public string Tags { get; set; }
        public string UserId { get; set; }
        public string PlaceId { get; set; }
        public DateTime MinTakenDate { get; set; }
        public PhotoSearchSortOrder SortOrder { get; set; }
        public PrivacyFilter PrivacyFilter { get; set; }
        public int PerPage { get; set; }
        public GeoAccuracy Accuracy { get; set; }
        public SafetyLevel SafeSearch { get; set; }
        public ContentTypeSearch ContentType { get; set; }
    }

    public class GroupSearchResult
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public bool EighteenPlus { get; set; }
    }

    /// <summary>
    /// Total here is just the count of results held, where FlickrNet reports the total the service
    /// gives across all pages.
    /// </summary>
    public class GroupSearchResultCollection : Collection<GroupSearchResult>
    {
        public int Total { get { return Count; } }
    }

    public class GroupFullInfo
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
    }

    public class Place
    {
        public string PlaceId { get; set; }
        public string PlaceUrl { get; set; }
        public string Description { get; set; }
    }

    public class PlaceCollection : Collection<Place> { }

    public class PlaceInfo : Place { }
}
