/*
 * Keeps a case-insensitive cache of menu icons, fetched once from the back end as base64 XML, and
 * resolves icon names against it with a fallback to embedded resources. It also converts base64
 * strings to bytes and splits a base64 blob into numbered fields for outbound transactions. The
 * cache dictionary is static, while access goes through a lazily created singleton whose
 * constructor replaces the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	public	class ImageManager : IImageManagement
	{
		#region Singleton Object for the class

		static ImageManager _instance;

		#endregion

		#region Internal cache for menu item images
		/// <summary>
		/// Keys are lowercased names; a value can be null when its image had no content.
		/// </summary>
		static Dictionary<string, Xamarin.Forms.Image> _menuImages;
		#endregion

		#region Class constructor

		private ImageManager()
		{
            _menuImages = new Dictionary<string, Image>(StringComparer.InvariantCultureIgnoreCase);
		}

		#endregion

		#region Singleton methods

		public static ImageManager Instance {
			get {
				if (_instance == null) {
					_instance = new ImageManager ();
				}

				return _instance;
			}
		}


		#endregion
		#region Initialize/Cleanup images

		/// <summary>
		/// Load images from the web server
		/// </summary>
		public async Task LoadImagesFromNAV()
		{
			// The fetch happens only while the cache is empty, so a call after a successful load
			// does nothing; an empty reply leaves the cache empty and the next call asks again.
			if (_menuImages.Count < 1) {
				ClearImageCache ();
				await GetMenuImagesFromNAV ();
			}
		}

        #endregion

        /// <summary>
        /// Get a cached image from the back end
        /// </summary>
        /// <param name="name">The name (unique) of the image</param>
        /// <returns></returns>
        public Image GetImageFromName(string name)
        {
			// Lowercasing matches the keys stored by ParseImageXML.
			name = name.ToLower ();
            if (_menuImages.ContainsKey(name))
            {
                return _menuImages[name];
            }
            return null;
        }

        public object GetMenuIconFromName(string imageName)
        {
            object image;

            Image menuImage = GetImageFromName(imageName);
            if (menuImage != null)
            {
                image = menuImage.Source;
            }
            else
            {
                // When there is no cached icon, or its entry is null, the name is resolved as an
                // embedded resource under the SyvaZa.WarehouseInsight.Resources prefix.
                image = ImageSource.FromResource("SyvaZa.WarehouseInsight.Resources." + imageName);
            }

            return image;
        }

        public static byte[] GetCustomImageBytes(string imageString)
        {
            byte[] bytes = null;
            if (!string.IsNullOrEmpty(imageString))
            {
                try
                {
                    // Invalid base64 is swallowed, so callers get null both for empty input and
                    // for undecodable text.
                    bytes = Convert.FromBase64String(imageString);
                }
                catch
                {
                }
            }

            return bytes;
        }

		#region Retrieval from the network

		static async Task GetMenuImagesFromNAV()
		{
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
            {
            };

            string xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getIcons, parameters);
            CommonFunctions.CheckError(xml, true);
            ParseImageXML(xml);
        }

		/// <summary>
		/// Remove any cached image data
		/// </summary>
		static void ClearImageCache()
		{
            
			// Creates the static cache if it is used before the singleton constructor has run.
			if (_menuImages == null) {
				_menuImages = new Dictionary<string, Xamarin.Forms.Image>(StringComparer.InvariantCultureIgnoreCase);
			}
			_menuImages.Clear ();
		}

		/// <summary>
		/// Parse the returned Image XML and create the image cache
		/// </summary>
		/// <param name="imagesXML">Image xml.</param>
		static void ParseImageXML(string imagesXML)
		{
			if (!string.IsNullOrEmpty (imagesXML)) {
				XDocument xdoc = XDocument.Parse (imagesXML);
				if (xdoc.Root != null) {
					var images = xdoc.Root.Descendants ("IMAGE");
					foreach (var image in images) {
						// A repeated NAME overwrites the earlier image. An IMAGE without NAME or
						// CONTENT throws NullReferenceException, and invalid base64 throws
						// FormatException.
						string name = image.Element ("NAME").Value.ToLower();
                        byte[] content = Convert.FromBase64String(image.Element ("CONTENT").Value);
						_menuImages [name] = LoadImageFromStream (content);
					}
				}
			}
		}

		/// <summary>
		/// Load an image from the stream.
		/// </summary>
		/// <returns>The image from stream.</returns>
		/// <param name="image">Image bytes.</param>
		public static Image LoadImageFromStream(byte[] image)
		{
			// Zero bytes yield null rather than an Image with an empty source.
			if (image.Length == 0) {
				return null;
			}
			return new Image () {
				Source=  ImageSource.FromStream (() => {
					// The factory builds a fresh MemoryStream over the same array each time the
					// source is read, so the image can be loaded more than once.
					return new MemoryStream(image);
				})
			};
		}
		#endregion

		#region Embed image into an outbound transaction

		/// <summary>
		/// Encode a Base64 string for sending to the server as individual transaction fields
		/// </summary>
		/// <param name="context">The transaction context</param>
		/// <param name="base64Blob">Base64 string to encode</param>
		public static void EncodeBlobInContext (System.Collections.Generic.Dictionary<string,object> context, string base64Blob)
		{
			// Splits the blob into fields of 250 characters. For example, 600 characters give
			// blob_0 and blob_1 of 250, blob_2 of 100, blob_count "3" and blob "1"; an empty blob
			// gives blob_count "0".
			int blobCount = 0;
			int blobSize = 250;
			int totalLen = 0;

			using (StringReader stringReader = new System.IO.StringReader(base64Blob)) {
				char[] buffer = new char[blobSize];
				int numRead = 0;
				while ( (numRead = stringReader.Read(buffer, 0, blobSize)) > 0)
				{
					totalLen += numRead;
					context [string.Format ("blob_{0}", blobCount)] = new String(buffer, 0, numRead);
					blobCount++;
				}
			}

			context ["blob_count"] = Convert.ToString (blobCount);
			context ["blob"] = "1";
		}
		#endregion

        /// <summary>
        /// Builds an FFImageLoading CachedImage and discards it without returning or attaching it.
        /// </summary>
        public static void CacheFFImage()
        {
            //This is just a dummy call to cache the image lib.
            FFImageLoading.Forms.CachedImage img = new FFImageLoading.Forms.CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                HeightRequest = 300,
                CacheDuration = System.TimeSpan.FromDays(30),
                DownsampleToViewSize = true,
                RetryCount = 0,
                RetryDelay = 250,
                LoadingPlaceholder = "loading.png",
                ErrorPlaceholder = "error.png",
                Source = "http://loremflickr.com/600/600/nature?filename=simple.jpg"
            };
        }
    }
}
