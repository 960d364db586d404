/*
 * Supplies photos taken at a chosen place. The user's text is resolved to a place id by
 * ValidateParam or DropUrl, and Photos then searches by that id. Setting Param to new text clears
 * the id, so the next validation looks the name up again. A single match is taken directly, and
 * several matches open a chooser dialog. Save and Load keep the id and name in a settings
 * dictionary under keys prefixed with the class's full name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FlickrNet;
using Renverio.FlickrWall.Interfaces;

namespace Renverio.FlickrWall.PhotoSource {
	public class Place : IPhotoSource, IPhotos {
		private Flickr f;

		string placeId;
		string placeName;

		public Place(Flickr f) {
			this.f = f;
		}

		#region IPhotoSource Members

		public string Name {
			get { return "Place"; }
		}

		public bool NeedsParam {
			get { return true; }
		}

		/// <summary>
		/// Returns up to 60 safe-search photos, most interesting first, for the resolved place id.
		/// Signed-in users also get private photos visible to friends and family.
		/// </summary>
		public PhotoCollection Photos {
			get {
				PhotoSearchOptions o = new PhotoSearchOptions();
				o.PlaceId = placeId;
				o.Accuracy = GeoAccuracy.World;
				o.SafeSearch = SafetyLevel.Safe;
				o.ContentType = ContentTypeSearch.PhotosOnly;
				o.SortOrder = PhotoSearchSortOrder.InterestingnessDescending;
				o.PerPage = 60;
				o.MinTakenDate = new DateTime(1970, 1, 1);

				if (f.IsAuthenticated)
					o.PrivacyFilter = PrivacyFilter.PrivateVisibleToFriendsFamily;

				return f.PhotosSearch(o);
			}
		}

		public string ParamText {
			get { return "near"; }
		}

		public string Param {
			get { return placeName; }
			set {
				// Writing back the same text keeps the resolved id, so ValidateParam then returns
				// success without another lookup.
				if (value != placeName) {
					placeName = value;
					placeId = string.Empty;
				}
			}
		}

		private static bool IsDisplayable(FlickrNet.Place p) {
			if (string.IsNullOrEmpty(p.PlaceId))
				return false;
			return true;
		}

		public string ValidateParam() {
			// A known id means the name has already been resolved.
			if (!string.IsNullOrEmpty(placeId))
				return string.Empty;

			if (placeName == null || placeName.Length == 0)
				return "Please provide a place";

			PlaceCollection places;
			try {
				places = f.PlacesFind(placeName);
			}
			catch (FlickrException ex) {
				return "Cannot verify place name. " + ex.Message;
			}
			if (places.Count == 0)
				return "There is no place named like " + placeName;

			if (places.Count == 1) {
				placeId = places[0].PlaceId;
				// The stored name becomes the place's URL, which the form then writes back into
				// its text box.
				placeName = places[0].PlaceUrl;
				return string.Empty;
			}

			using (PlaceChooser pc = new PlaceChooser()) {
				pc.Places = places;
				if (pc.ShowDialog() == DialogResult.OK && pc.SelectedPlace != null) {
					placeId = pc.SelectedPlace.PlaceId;
					placeName = pc.SelectedPlace.Description != null
						? pc.SelectedPlace.Description
						: pc.SelectedPlace.PlaceUrl;
					return string.Empty;
				}
			}
			// This is also returned when the chooser is cancelled or closes with nothing selected.
			return "There is no place named " + placeName;
		}

		public bool DropUrl(string url) {
			string[] parts = url.ToLower().Split('/');
			if (parts.Length < 4)
				return false;
			if (!parts[3].StartsWith("map?place_id="))
				return false;
			string pid = parts[3].Replace("map?place_id=", string.Empty);

			PlaceInfo p;
			try {
				p = f.PlacesGetInfo(pid, null);
			}
			catch (FlickrException) {
				return false;
			}

			if (p == null)
				return false;
			
			placeId = p.PlaceId;
			placeName = p.Description != null
				? p.Description
				: p.PlaceUrl;

			return true;
		}
		
		public void Save(Dictionary<string, object> settings) {
			string prefix = this.GetType().FullName + '.';
			settings[prefix + "placeId"] = placeId;
			settings[prefix + "placeName"] = placeName;
		}

		public void Load(Dictionary<string, object> settings) {
			string prefix = this.GetType().FullName + '.';
			// The dictionary indexer throws if either key is absent, and a non-string value fails
			// the cast.
			placeId = (string) settings[prefix + "placeId"];
			placeName = (string) settings[prefix + "placeName"];
		}

		#endregion
	}
}
