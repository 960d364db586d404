// Stand-in for the FlickrNet client of the online photo service: only the members the program
// calls. Every call reads catalog.xml of the photo-service stand-in (stubs/flickr, served over HTTP
// at the address in the environment variable FLICKR_STANDIN) and computes its answer from it.
// Sign-in is a plain stand-in of the service's OAuth: the verifier is the code of a catalog user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace FlickrNet
{
    public class Flickr
    {
        /// <summary>
        /// The API key and shared secret are ignored here; FlickrNet keeps them and signs each
        /// request with them.
        /// </summary>
        public Flickr(string apiKey, string sharedSecret)
        {
        }

        public string OAuthAccessToken { get; set; }

        public string OAuthAccessTokenSecret { get; set; }

        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(OAuthAccessToken); }
        }

        /// <summary>
        /// This stub ignores the callback and makes a random token locally after reading the
        /// catalog, where FlickrNet asks the service for a request token.
        /// </summary>
        public OAuthRequestToken OAuthGetRequestToken(string callback)
        {
            Catalog();
            return new OAuthRequestToken { Token = Guid.NewGuid().ToString("N") };
        }

        public string OAuthCalculateAuthorizationUrl(string token, AuthLevel level)
        {
            return Absolute("authorize?oauth_token=" + token + "&perms=" + level.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// FlickrNet exchanges the request token and verifier with the service. In this stub the
        /// request token is only checked for null, and the access token is built locally.
        /// </summary>
        public OAuthAccessToken OAuthGetAccessToken(OAuthRequestToken requestToken, string verifier)
        {
            XElement user = Catalog().Elements("user").FirstOrDefault(u => verifier != null && (string)u.Attribute("code") == verifier.Trim());
            if (requestToken == null || user == null)
                throw new FlickrApiException("Invalid verifier: the code belongs to no account");
            var access = new OAuthAccessToken
            {
                Token = (string)user.Attribute("id") + "|" + requestToken.Token,
                TokenSecret = Guid.NewGuid().ToString("N"),
                UserId = (string)user.Attribute("id"),
                Username = (string)user.Attribute("name"),
            };
            OAuthAccessToken = access.Token;
            OAuthAccessTokenSecret = access.TokenSecret;
            return access;
        }

        public FoundUser TestLogin()
        {
            if (!IsAuthenticated)
                throw new FlickrApiException("Not signed in");
            return ToFoundUser(Find(Catalog(), "user", OAuthAccessToken.Split('|')[0], "Invalid auth token"));
        }

        public FoundUser PeopleFindByUserName(string userName)
        {
            return ToFoundUser(Find(Catalog(), "user", "name", userName, "User not found"));
        }

        public FoundUser UrlsLookupUser(string url)
        {
            return ToFoundUser(Find(Catalog(), "user", PathPart(url, "photos|people"), "User not found"));
        }

        public Person PeopleGetInfo(string userId)
        {
            return new Person { BuddyIconUrl = Absolute((string)Find(Catalog(), "user", userId, "User not found").Attribute("icon")) };
        }

        /// <summary>
        /// Accuracy, SafeSearch and ContentType are ignored in this stub; FlickrNet sends them to
        /// the service as search arguments.
        /// </summary>
        public PhotoCollection PhotosSearch(PhotoSearchOptions options)
        {
            string[] tags = (options.Tags ?? string.Empty).ToLowerInvariant().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool withPrivate = IsAuthenticated && options.PrivacyFilter == PrivacyFilter.PrivateVisibleToFriendsFamily;
            IEnumerable<XElement> photos = Catalog().Elements("photo").Where(p =>
                (tags.Length == 0 || List(p, "tags").Intersect(tags).Any())
                && (string.IsNullOrEmpty(options.UserId) || (string)p.Attribute("owner") == options.UserId)
                && (string.IsNullOrEmpty(options.PlaceId) || Same((string)p.Attribute("place"), options.PlaceId))
                && Date(p, "taken") >= options.MinTakenDate
                && (withPrivate || !IsPrivate(p)));
            if (options.SortOrder == PhotoSearchSortOrder.InterestingnessDescending)
                photos = MostInterestingFirst(photos);
            return ToPhotos(photos.Take(options.PerPage == 0 ? 100 : options.PerPage));
        }

        public PhotoCollection InterestingnessGetList(DateTime date)
        {
            return Explored(Catalog(), date.Date);
        }

        public PhotoCollection InterestingnessGetList()
        {
            XElement catalog = Catalog();
            return Explored(catalog, catalog.Elements("photo").Where(p => p.Attribute("explored") != null).Max(p => Date(p, "explored")));
        }

        public PhotoCollection FavoritesGetList(string userId, int page, int perPage)
        {
            return Favorites(userId, true, page, perPage);
        }

        /// <summary>
        /// The minimum and maximum favorite dates and the extras are ignored in this stub;
        /// FlickrNet passes them to the service.
        /// </summary>
        public PhotoCollection FavoritesGetPublicList(string userId, DateTime minFavoriteDate, DateTime maxFavoriteDate, PhotoSearchExtras extras, int page, int perPage)
        {
            return Favorites(userId, false, page, perPage);
        }

        public GroupSearchResultCollection GroupsSearch(string text)
        {
            var groups = new GroupSearchResultCollection();
            foreach (XElement g in Catalog().Elements("group").Where(g => Holds((string)g.Attribute("name"), text)))
                groups.Add(new GroupSearchResult { GroupId = (string)g.Attribute("id"), GroupName = (string)g.Attribute("name"), EighteenPlus = (bool?)g.Attribute("eighteenplus") ?? false });
            return groups;
        }

        public PhotoCollection GroupsPoolsGetPhotos(string groupId)
        {
            XElement catalog = Catalog();
            return ToPhotos(Photos(catalog, List(Find(catalog, "group", groupId, "Group not found"), "pool")).Where(p => !IsPrivate(p)));
        }

        public string UrlsLookupGroup(string url)
        {
            return (string)Find(Catalog(), "group", PathPart(url, "groups"), "Group not found").Attribute("id");
        }

        public GroupFullInfo GroupsGetInfo(string groupId)
        {
            XElement g = Find(Catalog(), "group", groupId, "Group not found");
            return new GroupFullInfo { GroupId = (string)g.Attribute("id"), GroupName = (string)g.Attribute("name") };
        }

        public PlaceCollection PlacesFind(string text)
        {
            var places = new PlaceCollection();
            foreach (XElement p in Catalog().Elements("place").Where(p => Holds((string)p.Attribute("description"), text)))
                places.Add(ToPlace(p, new Place()));
            return places;
        }

        public PlaceInfo PlacesGetInfo(string placeId, string woeId)
        {
            return (PlaceInfo)ToPlace(Find(Catalog(), "place", placeId, "Place not found"), new PlaceInfo());
        }

        public SizeCollection PhotosGetSizes(string photoId)
        {
            var sizes = new SizeCollection();
            foreach (XElement s in FindPhoto(Catalog(), photoId).Elements("size").OrderBy(s => (int)s.Attribute("width")))
                sizes.Add(new Size { Width = (int)s.Attribute("width"), Height = (int)s.Attribute("height"), Source = Absolute((string)s.Attribute("source")) });
            return sizes;
        }

        public PhotoInfo PhotosGetInfo(string photoId)
        {
            XElement catalog = Catalog();
            XElement photo = FindPhoto(catalog, photoId);
            XElement owner = Find(catalog, "user", (string)photo.Attribute("owner"), "User not found");
            return new PhotoInfo
            {
                Title = (string)photo.Attribute("title"),
                OwnerUserName = (string)owner.Attribute("name"),
                WebUrl = "http://www.flickr.com/photos/" + (string)owner.Attribute("alias") + "/" + photoId + "/",
            };
        }

        private static Uri BaseAddress
        {
            get
            {
                string address = Environment.GetEnvironmentVariable("FLICKR_STANDIN");
                if (string.IsNullOrEmpty(address))
                    throw new FlickrException("FLICKR_STANDIN is not set: no address of the photo service");
                return new Uri(address);
            }
        }

        private static string Absolute(string address)
        {
            return new Uri(BaseAddress, address).ToString();
        }

        private static XElement Catalog()
        {
            try
            {
                using (var client = new WebClient())
                    return XElement.Parse(client.DownloadString(Absolute("catalog.xml")));
            }
            catch (WebException ex)
            {
                throw new FlickrWebException("Request to the photo service failed (" + ex.Message + ")", ex);
            }
        }

        private static XElement Find(XElement catalog, string kind, string attribute, string value, string error)
        {
            XElement found = catalog.Elements(kind).FirstOrDefault(e => Same((string)e.Attribute(attribute), value));
            if (found == null)
                throw new FlickrApiException(error + ": " + value);
            return found;
        }

        /// <summary>Finds by id, or else by path alias.</summary>
        private static XElement Find(XElement catalog, string kind, string idOrAlias, string error)
        {
            XElement found = catalog.Elements(kind).FirstOrDefault(e => Same((string)e.Attribute("alias"), idOrAlias));
            return found ?? Find(catalog, kind, "id", idOrAlias, error);
        }

        private XElement FindPhoto(XElement catalog, string photoId)
        {
            XElement photo = Find(catalog, "photo", "id", photoId, "Photo not found");
            if (IsPrivate(photo) && !IsAuthenticated)
                throw new FlickrApiException("Photo not found: " + photoId);
            return photo;
        }

        private static string PathPart(string url, string after)
        {
            Match m = Regex.Match(url ?? string.Empty, "/(?:" + after + ")/([^/?#]+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new FlickrApiException("Address not recognized: " + url);
            return m.Groups[1].Value;
        }

        private PhotoCollection Favorites(string userId, bool withPrivate, int page, int perPage)
        {
            XElement catalog = Catalog();
            IEnumerable<XElement> photos = Photos(catalog, List(Find(catalog, "user", userId, "User not found"), "favorites"));
            return ToPhotos(photos.Where(p => withPrivate || !IsPrivate(p)).Skip((Math.Max(page, 1) - 1) * perPage).Take(perPage));
        }

        private static PhotoCollection Explored(XElement catalog, DateTime day)
        {
            return ToPhotos(MostInterestingFirst(catalog.Elements("photo").Where(p => p.Attribute("explored") != null && Date(p, "explored") == day && !IsPrivate(p))));
        }

        private static IEnumerable<XElement> Photos(XElement catalog, IEnumerable<string> ids)
        {
            return ids.Select(id => Find(catalog, "photo", "id", id, "Photo not found"));
        }

        private static IEnumerable<XElement> MostInterestingFirst(IEnumerable<XElement> photos)
        {
            return photos.OrderByDescending(p => (int?)p.Attribute("interestingness") ?? 0);
        }

        private static PhotoCollection ToPhotos(IEnumerable<XElement> photos)
        {
            var collection = new PhotoCollection();
            foreach (XElement p in photos)
                collection.Add(new Photo { PhotoId = (string)p.Attribute("id") });
            return collection;
        }

        private static FoundUser ToFoundUser(XElement user)
        {
            return new FoundUser { UserId = (string)user.Attribute("id"), UserName = (string)user.Attribute("name") };
        }

        private static Place ToPlace(XElement p, Place place)
        {
            place.PlaceId = (string)p.Attribute("id");
            place.PlaceUrl = (string)p.Attribute("url");
            place.Description = (string)p.Attribute("description");
            return place;
        }

        private static IEnumerable<string> List(XElement e, string attribute)
        {
            return ((string)e.Attribute(attribute) ?? string.Empty).ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static DateTime Date(XElement e, string attribute)
        {
            string text = (string)e.Attribute(attribute);
            return text == null ? DateTime.MinValue : DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static bool IsPrivate(XElement photo)
        {
            return (bool?)photo.Attribute("private") ?? false;
        }

        private static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Holds(string a, string b)
        {
            return a != null && !string.IsNullOrEmpty(b) && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
