using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin;
using Xamarin.Forms;
using System.Diagnostics;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// Class to handle standard key event manager
	/// </summary>
	public class KeyEventManager
	{
		#region Events
		/// <summary>
		/// Delegate to define barcode entered event handler
		/// </summary>
		public delegate void BarcodeEnteredEventHandler(object sender, BarcodeScannedEventArgs e);
		/// <summary>
		/// Barcodes the entered event handler.
		/// </summary>
		public event BarcodeEnteredEventHandler BarcodeEntered;

		/// <summary>
		/// Delegate to define enter press event handler
		/// </summary>
		public delegate void EnterPressedEventHandler(object sender, KeyPressedEventArgs e);
		/// <summary>
		/// Occurs when enter pressed.
		/// </summary>
		public event EnterPressedEventHandler EnterPressed;

		/// <summary>
		/// Delegate to define up press event handler
		/// </summary>
		public delegate void UpPressedEventHandler(object sender);
		/// <summary>
		/// Occurs when up pressed.
		/// </summary>
		public event UpPressedEventHandler UpPressed;

		/// <summary>
		/// Delegate for down press event handler
		/// </summary>
		public delegate void DownPressedEventHandler(object sender);
		/// <summary>
		/// Occurs when down pressed.
		/// </summary>
		public event DownPressedEventHandler DownPressed;

		/// <summary>
		/// Delegate for left press event handler
		/// </summary>
		public delegate void LeftPressedEventHandler(object sender);
		/// <summary>
		/// Occurs when left pressed.
		/// </summary>
		public event LeftPressedEventHandler LeftPressed;

		/// <summary>
		/// Delegate for right press event handler
		/// </summary>
		public delegate void RightPressedEventHandler(object sender);
		/// <summary>
		/// Occurs when right pressed.
		/// </summary>
		public event RightPressedEventHandler RightPressed;


		/// <summary>
		/// Delegate to handle all other key press event handler
		/// </summary>
		public delegate void KeyPressedEventHandler(object sender, KeyPressedEventArgs e);
		/// <summary>
		/// Occurs when key pressed.
		/// </summary>
		public event KeyPressedEventHandler KeyPressed;
		#endregion

		/// <summary>
		/// When true, characters below 32 are turned into empty strings before barcode tracking, so
		/// control codes never land in a barcode.
		/// </summary>
		public bool IgnoreNonPrintable { get; set; }
		/// <summary>
		/// Milliseconds of keyboard silence that end a timed barcode; read from config only for the
		/// KeyboardWithTimer wedge, otherwise left at zero.
		/// </summary>
		private long KeyStrokeInterval { get; set; }

		public string BarcodePrefix { get; set; }
		public string BarcodeSuffix { get; set; }

		public string LastScannedBarcode { get; set; }

		public string LastScannedBarcodeWithCase { get; set; }

		/// <summary>
		/// Left false by the constructor, so a timed burst of one character is dropped rather than
		/// sent as a barcode.
		/// </summary>
		private bool AllowOneCharBarcodes { get; set; }

		private Stopwatch _lastKeyPressStopWatch = new Stopwatch();
		/// <summary>
		/// Set while the timer is flushing so that characters arriving in that moment are not
		/// appended to the buffer being sent.
		/// </summary>
		private bool _receivedFullBarcode;
		/// <summary>
		/// Guards against starting a second timer loop while one is already waiting for the
		/// keystroke gap.
		/// </summary>
		private bool _timerExecuting;

		private SyvaZa.WarehouseInsight.Portable.Enums.BarcodeWedgeType BarcodeWedge { get; set; }
		private string _barcode = "";
		/// <summary>
		/// Mirrors _barcode but keeps the original letter case; both buffers must grow and be
		/// cleared together so their lengths agree.
		/// </summary>
		private string _caseUnAlteredBarcode = "";
		private bool _bTrackingBarCode = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SyvaZa.WarehouseInsight.Portable.KeyEventManager"/> class.
		/// </summary>
		public KeyEventManager()
		{
			IgnoreNonPrintable = true;
			BarcodeWedge = ConfigManager.Instance.BarcodeWedge;
			// Only the wedge type chosen at construction is read; changing the config later has no
			// effect on an existing instance.
			if (BarcodeWedge == SyvaZa.WarehouseInsight.Portable.Enums.BarcodeWedgeType.KeyboardWithTimer)
			{
				KeyStrokeInterval = ConfigManager.Instance.BarcodeKeystrokeInterval;
				AllowOneCharBarcodes = false;
			}
			else if (BarcodeWedge == SyvaZa.WarehouseInsight.Portable.Enums.BarcodeWedgeType.KeyboardWithPrefix)
			{
				// Prefix and suffix are compared against upper-cased characters, so they must be
				// stored in upper case to match letters.
				BarcodePrefix = ConfigManager.Instance.BarcodePrefix;
				BarcodeSuffix = ConfigManager.Instance.BarcodeSuffix;
			}
		}

		#region Events
		/// <summary>
		/// Method to trigger barcode entered event
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="barcode">Barcode.</param>
		public virtual void OnBarcodeEntered(object sender, string barcode)
		{
			// The sender passed in is forwarded as is; keyboard scans pass null and camera scans
			// pass the scanner page.
			BarcodeEntered?.Invoke(sender, new BarcodeScannedEventArgs(barcode));
		}

		/// <summary>
		/// Method to trigger enter pressed event
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected virtual void OnEnterPressed(object sender, KeyPressedEventArgs e)
		{
			EnterPressed?.Invoke(sender, e);
		}

		/// <summary>
		/// Method to trigger enter key handling event
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		public void ProcessEnterKey(object sender, KeyPressedEventArgs e)
		{
			OnEnterPressed(sender, e);
		}

		/// <summary>
		/// Method to trigger up pressed event
		/// </summary>
		/// <param name="sender">Sender.</param>
		protected virtual void OnUpPressed(object sender)
		{
			UpPressed?.Invoke(sender);
		}
		/// <summary>
		/// Method to trigger down pressed event
		/// </summary>
		/// <param name="sender">Sender.</param>
		protected virtual void OnDownPressed(object sender)
		{
			DownPressed?.Invoke(sender);
		}
		/// <summary>
		/// Method to trigger left pressed event
		/// </summary>
		/// <param name="sender">Sender.</param>
		protected virtual void OnLeftPressed(object sender)
		{
			LeftPressed?.Invoke(sender);
		}
		/// <summary>
		/// Method to trigger right pressed event
		/// </summary>
		/// <param name="sender">Sender.</param>
		protected virtual void OnRightPressed(object sender)
		{
			RightPressed?.Invoke(sender);
		}

		/// <summary>
		/// Method to handle up key event
		/// </summary>
		/// <returns><c>true</c>, if up key was processed, <c>false</c> otherwise.</returns>
		/// <param name="sender">Sender.</param>
		public bool ProcessUpKey(object sender)
		{
			OnUpPressed(sender);
			// Returns whether anyone was subscribed, which callers can use to decide if the key
			// was consumed.
			return UpPressed != null;
		}
		/// <summary>
		/// Method to handle down key event
		/// </summary>
		/// <returns><c>true</c>, if down key was processed, <c>false</c> otherwise.</returns>
		/// <param name="sender">Sender.</param>
		public bool ProcessDownKey(object sender)
		{
			OnDownPressed(sender);
			return DownPressed != null;
		}
		/// <summary>
		/// Method to handle left key event
		/// </summary>
		/// <returns><c>true</c>, if left key was processed, <c>false</c> otherwise.</returns>
		/// <param name="sender">Sender.</param>
		public bool ProcessLeftKey(object sender)
		{
			OnLeftPressed(sender);
			return LeftPressed != null;
		}
		/// <summary>
		/// Method to handle right key event
		/// </summary>
		/// <returns><c>true</c>, if right key was processed, <c>false</c> otherwise.</returns>
		/// <param name="sender">Sender.</param>
		public bool ProcessRightKey(object sender)
		{
			OnRightPressed(sender);
			return RightPressed != null;
		}


		/// <summary>
		/// Method to handle Alpha key event
		/// </summary>
		/// <returns><c>true</c>, if Alpha key was processed, <c>false</c> otherwise.</returns>
		/// <param name="sender">Sender.</param>
		public bool ProcessKeyPress(object sender, string s)
		{
			// Always returns false, so this overload never reports a key as handled.
			return false;
		}
		/// <summary>
		/// Method to handle key press eventees
		/// </summary>
		/// <returns>The key press.</returns>
		/// <param name="sender">Sender.</param>
		/// <param name="c">C.</param>
		public async Task<bool> ProcessKeyPress(char c, string key, bool altPressed, bool shiftPressed, bool ctrlPressed)
		{

			// Barcode detection runs first; only characters it does not claim reach KeyPressed
			// subscribers.
			var retVal = await DetectBarcode(c);
			if (retVal == false)
			{
				KeyPressed?.Invoke(this, new KeyPressedEventArgs(key, altPressed, ctrlPressed, shiftPressed));
			}

			return retVal;
		}

		#endregion

		#region Barcode Logic

		/// <summary>
		/// Tracks the prefixed barcode.
		/// </summary>
		/// <returns><c>true</c>, if prefixed barcode was tracked, <c>false</c> otherwise.</returns>
		/// <param name="inputChar">Input char.</param>
		private bool TrackPrefixedBarcode(string inputChar, string genericInputChar)
		{
			bool isBarcodeData = false;

			// Non-short-circuit OR, so both sides are always evaluated. An empty prefix never
			// starts tracking, and once tracking starts every character is buffered until the
			// suffix arrives.
			if (_bTrackingBarCode | (inputChar.Equals(BarcodePrefix) && BarcodePrefix != ""))
			{
				isBarcodeData = true;
				_bTrackingBarCode = true;
				_barcode += inputChar;
				_caseUnAlteredBarcode += genericInputChar;

				// The suffix check comes after appending, so the buffer holds prefix, data and
				// suffix; SendBarcode trims one character from each end.
				if (inputChar.Equals(BarcodeSuffix))
					SendBarcode();
			}

			return isBarcodeData;
		}

		/// <summary>
		/// Detects the barcode.
		/// </summary>
		/// <returns><c>true</c>, if barcode was detected, <c>false</c> otherwise.</returns>
		/// <param name="keyChar">Key char.</param>
		private async Task<bool> DetectBarcode(char keyChar)
		{
			bool barcode = false;
			if (BarcodeWedge != SyvaZa.WarehouseInsight.Portable.Enums.BarcodeWedgeType.HardwareScannerNoInput)
			{
				string stringChar = Convert.ToString(keyChar);
				string upperStringChar = stringChar.ToUpper();


				if (IgnoreNonPrintable)
				{
					// The input is reduced to empty strings rather than skipped, so in timer mode
					// the character is not counted as barcode data.
					if (keyChar < 32)
					{
						stringChar = "";
						upperStringChar = "";
					}
				}

				if (BarcodeWedge == SyvaZa.WarehouseInsight.Portable.Enums.BarcodeWedgeType.KeyboardWithPrefix)
				{
					barcode = TrackPrefixedBarcode(upperStringChar, stringChar);
				}
				else if (BarcodeWedge == SyvaZa.WarehouseInsight.Portable.Enums.BarcodeWedgeType.KeyboardWithTimer)
				{
					// Only the timer mode goes through timer-based detection; other modes leave
					// keys to KeyPressed.
					barcode = await TrackUnPrefixedBarcode(upperStringChar, stringChar);
				}
			}
			return barcode;
		}

		/// <summary>
		/// Sends the barcode.
		/// </summary>
		private void SendBarcode()
		{
			// Tracking is reset before the event fires, so a handler that feeds keys back in
			// starts a fresh barcode.
			_bTrackingBarCode = false;

			LastScannedBarcode = string.Empty;
			LastScannedBarcodeWithCase = string.Empty;

			if (BarcodeWedge == SyvaZa.WarehouseInsight.Portable.Enums.BarcodeWedgeType.KeyboardWithPrefix)
			{
				// A prefix and a suffix with nothing between them, or a shorter buffer, yields an
				// empty barcode and no event. For example, "[ABC]" gives "ABC".
				if (_barcode.Length > 2 && _caseUnAlteredBarcode.Length > 2)
				{
					LastScannedBarcode = _barcode.Substring(1, _barcode.Length - 2);
					LastScannedBarcodeWithCase = _caseUnAlteredBarcode.Substring(1, _caseUnAlteredBarcode.Length - 2);
				}
			}
			else
			{
				LastScannedBarcode = _barcode;
				LastScannedBarcodeWithCase = _caseUnAlteredBarcode;
			}


			// Empty results are not raised, but LastScannedBarcode is still cleared to empty.
			if (!string.IsNullOrEmpty(LastScannedBarcode))
			{
				OnBarcodeEntered(null, LastScannedBarcode);
			}
			// The buffers are cleared after the event, so a handler still sees the old buffers if
			// it inspects them.
			_barcode = "";
			_caseUnAlteredBarcode = "";

		}

		/// <summary>
		/// Tracks the un prefixed barcode.
		/// </summary>
		/// <returns><c>true</c>, if un prefixed barcode was tracked, <c>false</c> otherwise.</returns>
		/// <param name="inputChar">Input char.</param>
		private async Task<bool> TrackUnPrefixedBarcode(string inputChar, string genericInputChar)
		{
			bool IsBarcodeData = false;
			// Checks the original-case input, which is empty only for filtered control characters;
			// such characters return false and go to KeyPressed.
			if (genericInputChar != "")
			{
				if (!_receivedFullBarcode)
				{
					_barcode += inputChar;
					_caseUnAlteredBarcode += genericInputChar;
					// Each accepted character restarts the gap timer, so the barcode ends only
					// after KeyStrokeInterval ms with no new key.
					RestartStopWatch();

				}
				if (!_timerExecuting)
				{
					_timerExecuting = true;
					// The first character awaits the whole timer loop, so its ProcessKeyPress call
					// returns only after the barcode is flushed; later characters return at once.
					await Barcodetimer_tick(null);
				}
				IsBarcodeData = true;
			}

			return IsBarcodeData;
		}


		/// <summary>
		/// Stops and resets the stop watch.
		/// </summary>
		private void StopAndResetStopWatch()
		{
			_lastKeyPressStopWatch.Stop();
			_lastKeyPressStopWatch.Reset();
		}

		/// <summary>
		/// Restarts the stop watch.
		/// </summary>
		private void RestartStopWatch()
		{
			_lastKeyPressStopWatch.Stop();
			_lastKeyPressStopWatch.Reset();
			_lastKeyPressStopWatch.Start();
		}

		/// <summary>
		/// Sends the buffer.
		/// </summary>
		private void SendBuffer()
		{
			if (!string.IsNullOrEmpty(_barcode))
			{
				bool send = (_barcode.Length > 0);
				// A single character followed by a pause is treated as ordinary typing and
				// discarded, unless one-character barcodes are allowed.
				if (_barcode.Length == 1 && !AllowOneCharBarcodes)
				{
					send = false;
					_barcode = "";
					_caseUnAlteredBarcode = "";
				}

				if (send)
				{
					SendBarcode();
					Task.Delay(50);
				}
			}
		}

		/// <summary>
		/// Barcodes the timer tick.
		/// </summary>
		/// <returns>The timer tick.</returns>
		/// <param name="objectValue">Object value.</param>
		private async Task Barcodetimer_tick(object objectValue)
		{
			try
			{
				var startTime = DateTime.Now;
				long interval = 0;
				interval = _lastKeyPressStopWatch.ElapsedMilliseconds;

				// Always starts at zero because both reads come almost together; the loop then
				// compares the raw elapsed time since the last key.
				long waitTime = _lastKeyPressStopWatch.ElapsedMilliseconds - interval;

				// RestartStopWatch from later keystrokes resets the elapsed time, which keeps this
				// loop waiting until the keys stop.
				while (waitTime < KeyStrokeInterval)
				{
					await Task.Delay(1);
					waitTime = _lastKeyPressStopWatch.ElapsedMilliseconds;
					var currentTime = DateTime.Now;
					// A hard limit of 120 seconds that flushes the buffer even if the elapsed time
					// never reaches the interval.
					if ((currentTime - startTime).TotalSeconds >= 120)
					{
						//we're stuck in a loop we didn't expect, because the last keypress was more than 120 seconds ago
						//we still want to send the buffer
						break;
					}
				}
				// Setting this before flushing stops new characters from joining the buffer while
				// it is sent; the finally block clears it again for the next scan.
				_receivedFullBarcode = true;
				StopAndResetStopWatch();
				SendBuffer();
			}
			finally
			{
				// Reset in finally so that an exception during the flush cannot block all future
				// timer runs.
				_timerExecuting = false;
				_receivedFullBarcode = false;
			}
		}

		#endregion

		public async Task Scan()
		{

			// If the camera page is already the top modal, a second one is not pushed; repeated
			// scan requests are ignored.
			var currPage = Application.Current.MainPage.Navigation.ModalStack;
			if (currPage.Count > 0)
			{
				var bResult = ( ((object)currPage[currPage.Count - 1]).GetType() == typeof(ZXingScannerPage));
				if (bResult) return;
			}

			MobileBarcodeScanningOptions scanOptions = new MobileBarcodeScanningOptions
			{
				AutoRotate = false,
				UseFrontCameraIfAvailable = false,
				TryHarder = true,
				UseCode39ExtendedMode = false
			};

			// Only the formats enabled in config are decoded; if none are enabled, the list is
			// empty.
			List<ZXing.BarcodeFormat> formats = new List<ZXing.BarcodeFormat>();

			var config = ConfigManager.Instance;
			if (config.BCFormat_Aztec) formats.Add(ZXing.BarcodeFormat.AZTEC);

			if (config.BCFormat_CODABAR) formats.Add(ZXing.BarcodeFormat.CODABAR);

			if (config.BCFormat_CODE_39) formats.Add(ZXing.BarcodeFormat.CODE_39);

			if (config.BCFormat_CODE_93) formats.Add(ZXing.BarcodeFormat.CODE_93);
			if (config.BCFormat_CODE_128) formats.Add(ZXing.BarcodeFormat.CODE_128);

			if (config.BCFormat_DATA_MATRIX) formats.Add(ZXing.BarcodeFormat.DATA_MATRIX);

			if (config.BCFormat_EAN_8) formats.Add(ZXing.BarcodeFormat.EAN_8);

			if (config.BCFormat_EAN_13) formats.Add(ZXing.BarcodeFormat.EAN_13);

			if (config.BCFormat_ITF) formats.Add(ZXing.BarcodeFormat.ITF);

			if (config.BCFormat_MAXICODE) formats.Add(ZXing.BarcodeFormat.MAXICODE);

			if (config.BCFormat_PDF_417) formats.Add(ZXing.BarcodeFormat.PDF_417);

			if (config.BCFormat_QR_CODE) formats.Add(ZXing.BarcodeFormat.QR_CODE);

			if (config.BCFormat_RSS_14) formats.Add(ZXing.BarcodeFormat.RSS_14);

			if (config.BCFormat_RSS_EXPANDED) formats.Add(ZXing.BarcodeFormat.RSS_EXPANDED);

			if (config.BCFormat_UPC_A) formats.Add(ZXing.BarcodeFormat.UPC_A);

			if (config.BCFormat_UPC_E) formats.Add(ZXing.BarcodeFormat.UPC_E);

			if (config.BCFormat_UPC_EAN_EXTENSION) formats.Add(ZXing.BarcodeFormat.UPC_EAN_EXTENSION);

			if (config.BCFormat_MSI) formats.Add(ZXing.BarcodeFormat.MSI);

			if (config.BCFormat_Plessey) formats.Add(ZXing.BarcodeFormat.PLESSEY);
			if (config.BCFormat_IMB) formats.Add(ZXing.BarcodeFormat.IMB);


			scanOptions.PossibleFormats = formats;

			var scanPage = new ZXingScannerPage(scanOptions);

			scanPage.OnScanResult += (result) =>
			{
				// Stop scanning
				scanPage.IsScanning = false;
				// Pop the page and show the result
				Device.BeginInvokeOnMainThread(async () =>
				{
					// The page is popped on the main thread, and the barcode is raised only
					// afterwards, so handlers run against the underlying page.
					await Application.Current.MainPage.Navigation.PopModalAsync();
					await Task.Delay(200);
					// Goes through the app-wide App.KeyManager rather than this instance, so its
					// subscribers receive camera scans.
					App.KeyManager.LastScannedBarcode = result.Text;
					App.KeyManager.LastScannedBarcodeWithCase = result.Text;
					App.KeyManager.OnBarcodeEntered(scanPage, result.Text);

				});

			};

			scanPage.Appearing += (sender, e) =>
			{
				// Hide the overlay
				DependencyService.Get<ICameraScannerOverlay>().SetOverlayVisible(false);
			};

			scanPage.Disappearing += async (sender, e) =>
			{
				// Show the overlay
				DependencyService.Get<ICameraScannerOverlay>().SetOverlayVisible(true);
			};


			await Application.Current.MainPage.Navigation.PushModalAsync(scanPage);


		}

	}
}
