/*
 * Changes the desktop wallpaper to Flickr photos picked from one of several selectable photo
 * sources, either on demand, from a timer, or when a Flickr link is dropped. A pick runs on a
 * BackgroundWorker: it takes the selected source's single photo or a random photo from its cached
 * list, chooses the first size that covers the primary monitor, downloads it and applies it. The
 * timer and the saved next-update time are rescheduled after each pick. The selected source,
 * interval, next-update time, OAuth tokens and each source's own values are saved to user settings
 * on exit and restored by Init, which must run after construction.
 */
namespace Renverio.FlickrWall
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Timers;
    using System.Windows.Forms;
    using FlickrNet;
    using Interfaces;
    using PhotoSource;

    internal class Engine : IDisposable
    {
        public string VerificationCode { get; set; }

        /// <summary>
        /// Reading this property can complete sign-in. If no access token is set but a request
        /// token exists, it exchanges that token with VerificationCode, then fetches the user name
        /// and buddy icon. It also clears the cached photo list, so the next pick reloads it. If
        /// the service rejects the exchange, all sign-in state is reset and false is returned.
        /// </summary>
        public bool SignedIn {
            get {
                if (!String.IsNullOrEmpty(flickr.OAuthAccessToken))
                    return true; // OAuth
                if (requestToken == null)
                    return false;
                try {
                    OAuthAccessToken a = flickr.OAuthGetAccessToken(requestToken, VerificationCode);
                    username = a.Username;
                    FlickrNet.Person p = flickr.PeopleGetInfo(a.UserId);
                    buddyIcon = p.BuddyIconUrl;
                    photos = null;
                    return true;
                } catch (FlickrNet.FlickrApiException) {
                    this.requestToken = null;
                    flickr.OAuthAccessToken = null;
                    this.username = null;
                    this.buddyIcon = "http://www.flickr.com/images/buddyicon.jpg";
                    return false;
                }
            }
        }

        public string UserName {
            get { return username; }
        }

        public string BuddyIcon {
            get { return buddyIcon; }
        }

        public List<IPhotoSource> PhotoSources {
            get { return photoSources; }
        }

        public DateTime NextUpdate {
            get { return nextUpdate; }
        }

        public Image CurrentImage {
            get { return currentImage; }
        }

        public PhotoInfo CurrentPhoto {
            get { return currentPhoto; }
        }

        public IPhotoSource CurrentSource {
            get { return photoSources[selectedSource]; }
        }

        /// <summary>
        /// Builds a fresh list on each read. The one-minute choice is offered only while a debugger
        /// is attached. SixHours is labelled by count, since 24 / 6 = 4 changes a day.
        /// </summary>
        public List<KeyValuePair<UpdateInterval, String>> UpdateIntervals {
            get {
                List<KeyValuePair<UpdateInterval, string>> r = new List<KeyValuePair<UpdateInterval, string>>();
                r.Add(new KeyValuePair<UpdateInterval, string>(UpdateInterval.Never, "Manually"));
                if (Debugger.IsAttached)
                    r.Add(new KeyValuePair<UpdateInterval, string>(UpdateInterval.OneMinute, "One minute"));
                r.Add(new KeyValuePair<UpdateInterval, string>(UpdateInterval.OneHour, "Every hour"));
                r.Add(new KeyValuePair<UpdateInterval, string>(UpdateInterval.FourHours, "Every four hours"));
                r.Add(new KeyValuePair<UpdateInterval, string>(UpdateInterval.SixHours, "Four times a day"));
                r.Add(new KeyValuePair<UpdateInterval, string>(UpdateInterval.OneDay, "Once a day"));
                return r;
            }
        }

        public UpdateInterval Interval {
            get { return updateInterval; }
            // The changingInterval guard makes an IntervalChanged handler that assigns Interval
            // during the event a no-op, so it cannot re-enter and reschedule.
            set {
                if (changingInterval)
                    return;
                updateInterval = value;
                ResetTimer();
                OnIntervalChanged();
            }
        }

        public event EventHandler IntervalChanged;
        public event EventHandler SourceChanged;
        public event EventHandler DownloadingWallpaper;
        public event EventHandler WallpaperChanged;

        private Flickr flickr = new Flickr("YOUR_FLICKR_API_KEY", "YOUR_FLICKR_SHARED_SECRET");
        private PhotoCollection photos;
        private PhotoInfo currentPhoto;
        private Random r = new Random();
        private Image currentImage;
        private string buddyIcon = "http://www.flickr.com/images/buddyicon.jpg";
        private System.Timers.Timer timer = new System.Timers.Timer();
        private BackgroundWorker worker = new BackgroundWorker();
        private List<IPhotoSource> photoSources = new List<IPhotoSource>();
        private OAuthRequestToken requestToken;
        /// <summary>
        /// DateTime.MaxValue means no change is scheduled; Init never treats it as overdue.
        /// </summary>
        private DateTime nextUpdate = DateTime.MaxValue;
        private string username;
        /// <summary>
        /// An index into photoSources. It is persisted as a plain int, so the order of the list
        /// built in the constructor must stay stable.
        /// </summary>
        private int selectedSource = 0;
        private UpdateInterval updateInterval;
        private bool changingSource;
        private bool changingInterval;

        public Engine()
        {
            // The list order matters twice: saved selectedSource indexes refer to it, and DragDrop
            // offers a dropped URL to the last source first.
            photoSources.Add(new Explore(flickr));
            photoSources.Add(new Interesting(flickr));
            photoSources.Add(new Favorites(flickr));
            photoSources.Add(new PhotoStream(flickr));
            photoSources.Add(new Group(flickr));
            photoSources.Add(new PhotoSource.Place(flickr));
            photoSources.Add(new OnePhoto(flickr));
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        public void Init()
        {
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            Load();
            // Stored tokens are checked with TestLogin only when both the token and its secret are
            // present.
            if (!(String.IsNullOrEmpty(flickr.OAuthAccessToken) || String.IsNullOrEmpty(flickr.OAuthAccessTokenSecret)))
            {
                try
                {
                    FoundUser tl = flickr.TestLogin();
                    username = tl.UserName;
                    FlickrNet.Person p = flickr.PeopleGetInfo(tl.UserId);
                    buddyIcon = p.BuddyIconUrl;
                }
                catch (Exception ex)
                {
                    // Only tokens the service refuses are dropped; an unreachable service keeps
                    // them for the next start.
                    if (ex is FlickrApiException)
                    {
                        flickr.OAuthAccessToken = null;
                        flickr.OAuthAccessTokenSecret = null;
                    }
                    username = null;
                    buddyIcon = "http://www.flickr.com/images/buddyicon.jpg";
                }
            }

            // A change that fell due while the program was closed fires once, 1000 to 3999 ms
            // after start, because r.Next(3000) returns 0 to 2999.
            if (DateTime.Now > this.nextUpdate)
            {
                timer.AutoReset = false;
                timer.Interval = r.Next(3000) + 1000;
                timer.Enabled = true;
                timer.Start();
            }
            else
            {
                // Otherwise a one-shot timer waits for the remaining time. For example, if
                // nextUpdate is 90 minutes away, the interval is 5,400,000 ms. After it fires,
                // ResetTimer in worker_DoWork resumes the regular period.
                if (this.updateInterval != UpdateInterval.Never)
                {
                    TimeSpan dt = this.nextUpdate - DateTime.Now;
                    timer.Interval = dt.TotalMilliseconds;
                    timer.AutoReset = false;
                    timer.Enabled = true;
                    timer.Start();
                }
            }
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Save();
        }

        public IPhotoSource ChangePhotoSource(int newSourceIndex)
        {
            // A SourceChanged handler that calls back in gets the current source, with no change.
            if (changingSource)
                return CurrentSource;

            // Clearing the cache makes the next pick reload the list from the new source.
            photos = null;
            selectedSource = newSourceIndex;
            OnSourceChanged();

            return photoSources[selectedSource];
        }

        /// <summary>
        /// The argument is not used; any parameter change just drops the cached list.
        /// </summary>
        public void ParamUpdated(string param)
        {
            photos = null;
        }

        public void ChangeWallpaper()
        {
            try
            {
                // If a pick is already running, this request is dropped, so the timer and the user
                // cannot start overlapping downloads.
                if (worker.IsBusy)
                    return;

                if (DownloadingWallpaper != null)
                    DownloadingWallpaper(this, null);

                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Change wallpaper starter error");
                ResetTimer();
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised after every run, including runs where no new wallpaper was set or an error
            // was shown.
            if (this.WallpaperChanged != null)
                WallpaperChanged(this, null);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string nextPhoto = GetNextPhoto();
                // An empty result means no photo was chosen and the current wallpaper stays. The
                // timer is still reset below.
                if (!string.IsNullOrEmpty(nextPhoto))
                {
                    Image previous = currentImage;
                    currentImage = SetWallpaper(nextPhoto);
                    // The old image is disposed only after the new one is assigned. If
                    // SetWallpaper fails, it returns null, and CurrentImage becomes null.
                    if (previous != null)
                        previous.Dispose();
                }
                ResetTimer();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Change wallpaper error");
            }
        }

        public void DragDrop(DragEventArgs e)
        {
            String url = (String)e.Data.GetData(DataFormats.Text);

            // Text without "flickr.com/" is ignored entirely, with no change and no save.
            if (-1 == url.IndexOf("flickr.com/"))
                return;

            // Walks from the last source to the first. The first source that accepts the URL
            // becomes selected. A change and a save follow even if no source accepted it.
            for (int i = photoSources.Count - 1; i >= 0; i--)
            {
                IPhotoSource source = photoSources[i];
                if (source.DropUrl(url))
                {
                    photos = null;
                    selectedSource = i;
                    OnSourceChanged();
                    break;
                }
            }
            ChangeWallpaper();
            Save();
        }

        public void Save()
        {
            Dictionary<string, object> settings = new Dictionary<string, object>(3);
            // Load must use the same type-name prefix to find these keys.
            string prefix = GetType().FullName + '.';

            settings[prefix + "selectedSource"] = selectedSource;
            settings[prefix + "updateInterval"] = updateInterval;
            settings[prefix + "nextUpdate"] = nextUpdate;
            settings[prefix + "accesstoken"] = flickr.OAuthAccessToken;
            settings[prefix + "accesstokensecret"] = flickr.OAuthAccessTokenSecret;

            // Each source adds its own entries to the same dictionary. A failing source is
            // skipped, so the others and the engine's values are still stored.
            foreach (IPhotoSource source in photoSources)
            {
                try {
                    source.Save(settings);
                }
                catch {}
            }
            UserSettings.StoreObject(prefix + "settings", settings);
        }

        protected virtual void OnIntervalChanged()
        {
            // The flag is set only for the duration of the event. Handler exceptions are swallowed
            // so the flag is always cleared.
            changingInterval = true;
            try
            {
                if (IntervalChanged != null)
                    IntervalChanged(this, null);
            }
            catch (Exception) {}
            changingInterval = false;
        }

        protected virtual void OnSourceChanged()
        {
            changingSource = true;
            try
            {
                if (SourceChanged != null)
                    SourceChanged(this, null);
            }
            catch (Exception) {}
            changingSource = false;
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is null after Dispose. A late Elapsed then does nothing.
            if (timer == null)
                return;
            timer.Stop();
            ChangeWallpaper();
        }

        private void LoadPhotos()
        {
            IPhotos source = photoSources[selectedSource] as IPhotos;
            if (source != null)
                photos = source.Photos;
        }

        private void ResetTimer()
        {
            if (timer == null)
                return;
            timer.Stop();
            int milisec;
            // For example, FourHours gives 1000 × 60 × 60 × 4 = 14,400,000 ms. OneDay's 86,400,000
            // still fits in an int.
            switch (updateInterval) {
            case UpdateInterval.OneMinute:  milisec = 1000 * 60;  break;
            case UpdateInterval.OneHour:    milisec = 1000 * 60 * 60;  break;
            case UpdateInterval.FourHours:  milisec = 1000 * 60 * 60 * 4;  break;
            case UpdateInterval.SixHours:   milisec = 1000 * 60 * 60 * 6;  break;
            case UpdateInterval.OneDay:     milisec = 1000 * 60 * 60 * 24; break;
            // Never, or any unlisted value, stops scheduling and marks nextUpdate as never due.
            default: timer.Enabled = false; 
                nextUpdate = DateTime.MaxValue;
                return;
            }
            timer.Enabled = true;
            timer.Interval = milisec;
            timer.Start();
            // Saved by Save, so a restart can resume the countdown in Init.
            nextUpdate = DateTime.Now.AddMilliseconds(milisec);
        }

        private String GetBestSizeURL(string photoId)
        {
            FlickrNet.Size imgbestsize = null;
            SizeCollection sizes = flickr.PhotosGetSizes(photoId);
            System.Drawing.Size screensize = SystemInformation.PrimaryMonitorSize;
            // Sizes are tried in the order the service lists them. For a 1920×1080 monitor, a
            // 2048-wide size wins by width. Failing that, a 1600×1200 size would still win by
            // height.
            foreach (FlickrNet.Size size in sizes)
            {
                if (size.Width >= screensize.Width)
                {
                    imgbestsize = size;
                    break;
                }
            }
            if (null == imgbestsize)
                foreach (FlickrNet.Size size in sizes)
                {
                    if (size.Height >= screensize.Height)
                    {
                        imgbestsize = size;
                        break;
                    }
                }

            if (null == imgbestsize)
                return null;
            else
                return imgbestsize.Source;
        }

        private string GetNextPhoto()
        {
            try
            {
                // Single-photo sources skip the list and random choice entirely.
                IPhotoInfo photoInfoSource = photoSources[selectedSource] as IPhotoInfo;
                if (photoInfoSource != null)
                    return GetNextPhoto(photoInfoSource);

                if (null == photos)
                    LoadPhotos();

                // An empty list, either from the source or after removing every too-small photo,
                // ends the pick with a message.
                if (photos.Count == 0)
                {
                    MessageBox.Show("No more photos, use another source", "Get next photo");
                    return string.Empty;
                }

                int index = r.Next(photos.Count);

                string photoId = photos[index].PhotoId;
                // A photo with no id is not removed, so another random pick may land on it again.
                if (null == photoId)
                    return GetNextPhoto();

                String url = this.GetBestSizeURL(photoId);
                if (null == url)
                {
                    // A photo with no size large enough is dropped from the cache before retrying.
                    // The list therefore shrinks until a fit is found or it is empty.
                    photos.RemoveAt(index);
                    return GetNextPhoto();
                }

                currentPhoto = flickr.PhotosGetInfo(photoId);
                return url;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Get next photo error");
                return string.Empty;
            }
        }

        private string GetNextPhoto(IPhotoInfo photoInfo)
        {
            string id = photoInfo.PhotoId;
            String url = this.GetBestSizeURL(id);
            if (null == url)
            {
                // Unlike the list path, there is nothing else to try, so the pick ends here.
                MessageBox.Show("This photo is too small for your monitor");
                return string.Empty;
            }
            currentPhoto = flickr.PhotosGetInfo(id);
            return url;
        }

        /// <summary>
        /// Returns the image so the caller can keep it as CurrentImage. It returns null on an empty
        /// URL or on any download or decoding error, after showing the error.
        /// </summary>
        private Image SetWallpaper(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            try
            {
                Stream st = DownloadPicture(url);
                Image wallpaper = Image.FromStream(st);
                Renverio.FlickrWall.Wallpaper.Set(wallpaper);
                return wallpaper;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Set wallpaper error");
                return null;
            }
        }

        private Stream DownloadPicture(string url)
        {
            HttpWebRequest hwr = null;
            HttpWebResponse wr = null;
            try {
                hwr = (HttpWebRequest)WebRequest.Create(url);
                // Each download uses its own connection and follows redirects to the image's final
                // address.
                hwr.KeepAlive = false;
                hwr.AllowAutoRedirect = true;
                wr = (HttpWebResponse)hwr.GetResponse();
            }
            catch (WebException webEx) {
                // HTTP errors that carry a response report its status code and description.
                // Timeouts get their own message. Every other failure, including a protocol error
                // with no response, falls through to the generic message.
                if (webEx.Status == WebExceptionStatus.ProtocolError) {
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    if (response != null) {
                        throw new FlickrWebException(String.Format("HTTP Error while downloading photo: {0}, {1}", (int)response.StatusCode, response.StatusDescription), webEx);
                    }
                }
                else if (webEx.Status == WebExceptionStatus.Timeout) {
                    throw new FlickrWebException("The request timed-out", webEx);
                }

                throw new FlickrWebException("Picture download failed (" + webEx.Message + ")", webEx);
            }
            // The caller reads this stream with Image.FromStream.
            return wr.GetResponseStream();
        }

        private void Load()
        {
            try
            {
                string prefix = GetType().FullName + '.';
                Dictionary<string, object> settings = UserSettings.RestoreObject(prefix + "settings") as Dictionary<string, object>;
                if (settings == null)
                    return;

                // Sources restore their entries first. Engine values are read after them, so a
                // missing or mistyped engine key cannot stop the sources from loading.
                foreach (IPhotoSource source in photoSources)
                {
                    try
                    {
                        source.Load(settings);
                    }
                    catch {}
                }

                // Each cast throws if its key is absent. The outer catch then leaves this and
                // every later engine value at its default.
                flickr.OAuthAccessToken = (string)settings[prefix + "accesstoken"];
                flickr.OAuthAccessTokenSecret = (string)settings[prefix + "accesstokensecret"];
                nextUpdate = (DateTime)settings[prefix + "nextUpdate"];
                selectedSource = (int)settings[prefix + "selectedSource"];
                // Raising both events lets the UI show the restored source and interval. Timer
                // scheduling is left to Init.
                OnSourceChanged();
                this.updateInterval = (UpdateInterval)settings[prefix + "updateInterval"];
                OnIntervalChanged();
            }
            catch {}
        }

        internal void SignIn()
        {
            if (SignedIn)
                return;

            // The request token is reused across calls until sign-in completes or fails. The
            // out-of-band callback means the service shows a verification code, which is then set
            // in VerificationCode and exchanged on the next read of SignedIn.
            if (requestToken == null)
                requestToken = flickr.OAuthGetRequestToken("oob");

            // Opens the authorization page in the default browser, asking for read access only.
            string url = flickr.OAuthCalculateAuthorizationUrl(requestToken.Token, AuthLevel.Read);
            Process.Start(url);
        }

        internal void SignOut()
        {
            if (!this.SignedIn)
                return;

            // Dropping the cache keeps photos loaded under the signed-in identity from being
            // reused.
            this.photos = null;
            this.requestToken = null;
            flickr.OAuthAccessToken = null;
            this.username = null;
            this.buddyIcon = "http://www.flickr.com/images/buddyicon.jpg";
        }

        public void Dispose()
        {
            this.photos = null;

            if (this.currentImage != null)
            {
                this.currentImage.Dispose();
                this.currentImage = null;
            }

            // Nulling the timer and worker makes timer_Elapsed and ResetTimer return early if
            // called afterwards.
            if (this.timer != null) {
                timer.Dispose();
                timer = null;
            }

            if (this.worker != null) {
                worker.Dispose();
                worker = null;
            }
        }

        /// <summary>
        /// Saved as the enum value itself, so reordering or removing members changes what saved
        /// settings mean.
        /// </summary>
        public enum UpdateInterval
        {
            Never, OneMinute, OneHour, FourHours, SixHours, OneDay
        }
    }
}
