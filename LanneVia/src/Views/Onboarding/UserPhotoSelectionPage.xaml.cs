/*
 * Lets the user set a profile photo by taking one with the camera, picking one from the device
 * library, or falling back to an avatar, both inside the onboarding carousel and as a modal page,
 * switched on Settings.IsInOnboardingProcess. Both photo handlers check device support and
 * permission, obtain a MediaFile, pass it to UploadImage, then call ShowHeader and, during
 * onboarding, ask the parent carousel to refresh. ShowHeader sets hasPhotoSelected from the
 * current user's picture, SetButton turns that flag into the next button's colour, and
 * GoToNextPage_Clicked compares that colour to decide whether moving on is allowed.
 */
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace LanneVia.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserPhotoSelectionPage : ContentPage
	{
		/// <summary>
		/// Set only to true, and only in ShowHeader when the current user has a non-empty Picture;
		/// SetButton reads it to pick the button colour.
		/// </summary>
		public bool hasPhotoSelected;
		/// <summary>
		/// Set to "taken" after a camera photo uploads; the library path leaves it unchanged.
		/// </summary>
		public string lastPhotoAction;
		readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		public UserPhotoSelectionPage ()
		{
			InitializeComponent();
			// On iOS this keeps the page content inside the safe area, clear of the status bar and
			// screen edges.
			On<iOS>().SetUseSafeArea(true);
			
			// During onboarding the button starts in the disabled colour because hasPhotoSelected
			// is still false; outside onboarding ShowHeader loads any existing picture, which can
			// enable it at once.
			if(Settings.IsInOnboardingProcess)
			{
				SetButton();
			}
			else
			{
				ShowHeader();
			}
		}

		/// <summary>
		/// Every branch ends in SetButton, so the button colour always follows the flag; only a
		/// user with a non-empty Picture sets the flag first. Example: Picture "" leaves the flag
		/// as it was, a non-empty Picture shows that picture and enables the button.
		/// </summary>
		public void ShowHeader()
		{
			 User UserObj = Settings.CurrentUser;
			if(UserObj == null)
			{
				SetButton();
			}
			else
			{
				if (string.IsNullOrEmpty(UserObj.Picture))
				{
					SetButton();
				}
				else
				{
					HeaderUserImage.Source = UserObj.Picture;
					hasPhotoSelected = true;
					SetButton();
				}
			}
			// The footer counter belongs to the carousel, so it is shown only during onboarding.
			FooterCounter.IsVisible = Settings.IsInOnboardingProcess;

			Logger.Debug("UserPhoto Header on UserPhoto Page: '" + HeaderUserImage.Source.ToString() + "'.");
		}

		void SetButton()
		{
			// This colour is the only record of whether moving on is allowed, because
			// GoToNextPage_Clicked compares the background against the same resource key. Both
			// keys must exist and hold Color values, or the lookup or cast fails.
			GoToNextPage.BackgroundColor = hasPhotoSelected ? (Color)Application.Current.Resources["OnboardingButtonEnabledBackground"] : (Color)Application.Current.Resources["OnboardingButtonDisabledBackground"];
		}

		/// <summary>
		/// Each failure ends in an alert or a silent return rather than an exception escaping this
		/// async void handler: media setup, camera support, permission, capture, then upload.
		/// </summary>
		protected async void TakePhoto_Clicked(object sender, EventArgs e)
		{
			Logger.Debug("OnTakePictureButtonClicked starting...");

			bool continueProc = true;
			try
			{
				// Initialize must finish before the camera availability and support properties
				// below are read.
				await CrossMedia.Current.Initialize();
			}
			catch(Exception cex)
			{
				continueProc = false;

				if (Settings.IsInOnboardingProcess)
				{
					General.TrackException("Error initialising CrossMedia for Phototaking during onboarding.", cex);
				}
				else
				{
					General.TrackException("Error initialising CrossMedia for Phototaking.", cex);
				}
			}
			
			if (continueProc == false)
			{
				Logger.Debug("Error appearing while initializing CrossMedia.");
				await UserDialogs.Instance.AlertAsync("Beim Zugriff auf die Kamera ist leider ein Fehler aufgetreten. Bitte probiere es später erneut oder lade ein Bild aus deiner Bibliothek hoch.", "Fehler beim Zugriff", null, null);
			}
			else
			{
				// Either a missing camera or no photo support stops here with an alert pointing to
				// the library instead.
				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					if (Settings.IsInOnboardingProcess)
					{
						General.TrackEvent("User wants to take picture during onboarding but device has no camera.");
					}
					else
					{
						General.TrackEvent("User wants to take picture but device has no camera.");
					}

					await DisplayAlert("Keine Kamera", "Du hast leider keine Kamera. Bitte wähle ein Bild aus deiner Fotobibliothek.", "OK");
					return;
				}

				PermissionStatus cameraPermissionStatus;
				try
				{
					Logger.Debug("Camera available.");
					cameraPermissionStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
					Logger.Debug(string.Format("Camera Status: {0}.", cameraPermissionStatus));

					// A permission request is made only when the status is not already Granted;
					// any other final status falls to the settings prompt below.
					if (cameraPermissionStatus != Xamarin.Essentials.PermissionStatus.Granted)
					{
						cameraPermissionStatus = await Permissions.RequestAsync<Permissions.Camera>();
						Logger.Debug(string.Format("New Camera Status: {0}.", cameraPermissionStatus));
					}
				}
				catch(Exception cex)
				{
					continueProc = false;

					if (Settings.IsInOnboardingProcess)
					{
						General.TrackException("Error checking permission for camera to take picture during onboarding.", cex);
					}
					else
					{
						General.TrackException("Error checking permission for camera to take picture.", cex);
					}
					// Unknown routes a failed permission check into the denied branch, so the user
					// is offered the app settings.
					cameraPermissionStatus = PermissionStatus.Unknown;
				}

				if (cameraPermissionStatus == Xamarin.Essentials.PermissionStatus.Granted)
				{
					MediaFile _taken;

					try
					{
						Logger.Debug("Taking photo....");
						// Medium size at quality 92 with the front camera and cropping keeps the
						// image small before the size check in UploadImage.
						_taken = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
						{
							PhotoSize = PhotoSize.Medium,
							CompressionQuality = 92,
							SaveToAlbum = false,
							DefaultCamera = CameraDevice.Front,
							AllowCropping = true
						});
						Logger.Debug("Finished taking photo.");
					}
					catch (Exception tex)
					{
						if (Settings.IsInOnboardingProcess)
						{
							General.TrackException("Error taking picture during onboarding.", tex);
						}
						else
						{
							General.TrackException("Error taking picture.", tex);
						}
						// A null result makes the next block log and return without any alert.
						_taken = null;
					}

					try
					{
						if (_taken != null)
						{   
							Logger.Debug("Photo taken successfully.");
							// The loading overlay opened here is hidden on every later path,
							// including the catch below.
							UserDialogs.Instance.ShowLoading("Dein Foto wird gespeichert...");

							if (await UploadImage(_taken, false))
							{
								Logger.Debug("Photo uploaded successfully.");

								lastPhotoAction = "taken";
								ShowHeader();

								if (Settings.IsInOnboardingProcess)
								{
									General.TrackEvent("User uploaded taken photo during onboarding.");
									// During onboarding this page's Parent must be an
									// OnboardingCarouselPage; a failed cast throws inside this try
									// and is handled by the catch below.
									OnboardingCarouselPage ParentPage = (OnboardingCarouselPage)this.Parent;

									Logger.Debug("Refreshing Carousel Pages.");
									await ParentPage.RefreshCarouselPagesList(false);
									Logger.Debug("Finished refreshing Carousel Pages.");
								}
								else
								{
									General.TrackEvent("User uploaded taken photo on userprofile.");
								}

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Logger.Debug("Error uploading photo.");
								UserDialogs.Instance.HideLoading();
								await UserDialogs.Instance.AlertAsync("Beim Speichern deines Bildes ist leider ein Fehler aufgetreten. Bitte probiere es später nochmal.", "Nicht erfolgreich", null, null);
							}
						}
						else
						{
							Logger.Debug("Taken photo is NULL.");
							return;
						}
					}
					catch (Exception ex)
					{
						UserDialogs.Instance.HideLoading();
						Logger.Debug(string.Format("Error processing picture: {0}", ex.Message));
						Logger.Debug(ex.StackTrace);

						if (Settings.IsInOnboardingProcess)
						{
							General.TrackException("Error uploading taken picture from camera during onboarding.", ex);
						}
						else
						{
							General.TrackException("Error uploading taken picture from camera.", ex);
						}
						await DisplayAlert("Fehler", "Beim Verarbeiten der Aufnahme ist leider ein Fehler aufgetreten. Bitte probiere es später erneut.", "OK");
					}
				}
				else
				{
					Logger.Debug("Camera access denied.");
					// DisplayAlert returns true for the accept button, here "Jetzt ändern", which
					// opens the app settings.
					if (await DisplayAlert("Zugriff verweigert", "Bitte genehmige den Zugriff auf deine Kamera um ein Foto aufzunehmen.", "Jetzt ändern", "Vielleicht später"))
					{
						Logger.Debug("Opening App Settings.");
						General.OpenAppSettings();
					}
				}
			}

			Logger.Debug("OnTakePictureButtonClicked finished.");
		}

		/// <summary>
		/// Mirrors TakePhoto_Clicked for the library, but a denied permission returns early and
		/// passes true as fromLibrary to UploadImage.
		/// </summary>
		protected async void LoadPhoto_Clicked(object sender, EventArgs e)
		{
			Logger.Debug("Start loading photo from local gallery.");

			bool canLoadPhoto;
			try
			{
				canLoadPhoto = CrossMedia.Current.IsPickPhotoSupported;
			}
			catch(Exception cex)
			{
				canLoadPhoto = false;
				if (Settings.IsInOnboardingProcess)
				{
					General.TrackException("Error checking whether pick photo from library is supported during onboarding.", cex);
				}
				else
				{
					General.TrackException("Error checking whether pick photo from library is supported.", cex);
				}
			}

			if (canLoadPhoto == false)
			{
				await UserDialogs.Instance.AlertAsync("Das Auswählen eines vorhandenen Bildes wird leider von deinem Gerät nicht unterstützt.", "Kein Upload", "OK", null);
			}
			else
			{
				Logger.Debug("Picking photos is supported by current device.");

				PermissionStatus photosPermissionStatus;

				try
				{
					// Check status
					photosPermissionStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
					if (photosPermissionStatus != Xamarin.Essentials.PermissionStatus.Granted)
					{
						photosPermissionStatus = await Permissions.RequestAsync<Permissions.Photos>();
						Logger.Debug(string.Format("New Camera Status: {0}.", photosPermissionStatus));
					}
				}
				catch(Exception cex)
				{
					if (Settings.IsInOnboardingProcess)
					{
						General.TrackException("Error checking permission to pick photo from library during onboarding.", cex);
					}
					else
					{
						General.TrackException("Error checking permission to pick photo from library.", cex);
					}
					// Unknown sends a failed check to the denied branch, which offers the settings
					// and returns.
					photosPermissionStatus = PermissionStatus.Unknown;
				}
				
				MediaFile selectedImage = null;

				if (photosPermissionStatus == Xamarin.Essentials.PermissionStatus.Granted)
				{
					try
					{
						// The picked photo is scaled so neither side exceeds 500 pixels, and its
						// metadata is dropped.
						selectedImage = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
						{
							SaveMetaData = false,
							PhotoSize = PhotoSize.MaxWidthHeight,
							MaxWidthHeight = 500,
						});
					}
					catch(Exception pex)
					{
						if (Settings.IsInOnboardingProcess)
						{
							General.TrackException("Error picking photo from photo library during onboarding.", pex);
						}
						else
						{
							General.TrackException("Error picking photo from photo library.", pex);
						}
					}
				}
				else
				{
					if (Settings.IsInOnboardingProcess)
					{
						General.TrackEvent("Access to Photo Library is denied during onboarding.");
					}
					else
					{
						General.TrackEvent("Access to Photo Library is denied.");
					}

					if (await DisplayAlert("Zugriff verweigert", "Bitte genehmige den Zugriff auf deine Foto-Bibliothek um ein Foto zu laden.", "Jetzt ändern", "Vielleicht später"))
					{
						Logger.Debug("Opening App Settings.");
						General.OpenAppSettings();
					}
					return;
				}

				// selectedImage stays null when picking threw or returned nothing, and then only a
				// log entry is written.
				if (selectedImage != null)
				{
					try
					{
						UserDialogs.Instance.ShowLoading("Dein gewähltes Bild wird gespeichert...");

						if (await UploadImage(selectedImage, true))
						{
							ShowHeader();

							if (Settings.IsInOnboardingProcess)
							{
								Logger.Debug("Refreshing Carousel Pages.");
								General.TrackEvent("User uploaded photo from library during onboarding.");
								await ((OnboardingCarouselPage)this.Parent).RefreshCarouselPagesList(false);
							}
							else
							{
								General.TrackEvent("User uploaded photo from library on userprofile.");
							}

							UserDialogs.Instance.HideLoading();
						}
						else
						{
							UserDialogs.Instance.HideLoading();
							await UserDialogs.Instance.AlertAsync("Beim Speichern deines Bildes ist leider ein Fehler aufgetreten. Bitte probiere es später nochmal.", "Nicht erfolgreich", null, null);
						}
					}
					catch (Exception ex)
					{
						if (Settings.IsInOnboardingProcess)
						{
							General.TrackException("Error uploading image from library during onboarding.", ex);
						}
						else
						{
							General.TrackException("Error uploading image from library.", ex);
						}
						UserDialogs.Instance.HideLoading();
						await UserDialogs.Instance.AlertAsync("Beim Speichern deines Bildes ist leider ein Fehler aufgetreten. Bitte probiere es später nochmal.", "Nicht erfolgreich", null, null);
					}
				}
				else
				{
					Logger.Debug("No photo selected.");
				}
			}
		}


        #region delegate functions
        /// <summary>
        /// Returns true only when the bytes are within the size limit and UpdateUserPhotoAsync
        /// reports success; callers own the loading overlay and show their own failure alert when
        /// this returns false.
        /// </summary>
        private async Task<bool> UploadImage(MediaFile selectedImage, bool fromLibrary)
		{
			Logger.Debug("Uploading image...");

			byte[] imageBytes = General.ImageToByteArray(selectedImage);
            // The "###,###,###" format adds group separators according to the current culture,
            // e.g. 2500000 becomes "2,500,000" with a comma separator.
            Logger.Debug("Photo size: " + imageBytes.Length.ToString("###,###,###") + " Bytes.");

            bool updated;
            // The limit is 4,000,000 bytes: 3,999,999 bytes are uploaded, while 4,000,001 bytes
            // give this alert and return false, after which the caller also shows its generic
            // failure alert.
            if (imageBytes.Length > 4000000) // 4 Megabyte
            {
                updated = false;
                await DisplayAlert("Foto zu groß", "Das ausgewählte Foto ist zu groß. Bitte wähle ein kleineres Foto aus.", "OK");
            }
            else
            {
                // fromLibrary is passed through unchanged: true from the library handler, false
                // from the camera handler.
                updated = await App.dbConnectionManager.UpdateUserPhotoAsync(imageBytes, fromLibrary);
                Logger.Debug("Uploaded image to server: " + updated.ToString() + ".");

                // The reload is awaited before returning, so any refreshed user data is in place
                // before the caller's ShowHeader reads Settings.CurrentUser.
                if (updated)
                {
                    // Reload data locally for now. Not the best approach but user doesn't need to wait like this...
                    await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                }
            }

            return updated;
		}
		#endregion

		#region event handling
		// Event Functions
		private async void GoToNextPage_Clicked(object sender, EventArgs e)
		{
			Logger.Debug(String.Format("User wants to go to next page. It's ok: {0}.", GoToNextPage.BackgroundColor == (Color)Application.Current.Resources["OnboardingButtonEnabledBackground"]));

			// Uses the colour set by SetButton as the gate, so a button coloured as disabled only
			// shows a hint to pick a picture.
			if (GoToNextPage.BackgroundColor == (Color)Application.Current.Resources["OnboardingButtonEnabledBackground"])
			{
				if (Settings.IsInOnboardingProcess == false)
				{
					Logger.Debug("User Photo Selection Page is opened as popup so close popup now.");
					// Outside onboarding the page is shown modally, so accepting closes it.
					await Navigation.PopModalAsync();
				}
				else
				{
					Logger.Debug("User Photo Selection Page is part of Onboarding Carousel so switch to next page.");
					// The button stays disabled while the carousel refreshes, so repeated taps
					// cannot start a second refresh.
					GoToNextPage.IsEnabled = false;

					OnboardingCarouselPage ParentPage = (OnboardingCarouselPage)this.Parent;
					await ParentPage.RefreshCarouselPagesList(true);
					GoToNextPage.IsEnabled = true;
				}
			}
			else
			{
				await UserDialogs.Instance.AlertAsync("Bitte entscheide dich erst für ein Profilbild. Mit einem eigenen Bild können dich deine Freunde leichter erkennen.", "Profilbild wählen");
			}
		}

		private async void UseAvatar_Clicked(object sender, EventArgs e)
		{
			if (Settings.IsInOnboardingProcess)
			{
				// During onboarding no photo is cleared; users are reloaded only when the current
				// picture is null, empty or whitespace, before ShowHeader reads it.
				if (string.IsNullOrWhiteSpace(Settings.CurrentUser?.Picture))
				{
					Logger.Debug("Reload users from server because picture of current user is empty.");
					await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
				}

				ShowHeader();
				General.TrackEvent("User selected avatar as user photo during onboarding.");
				OnboardingCarouselPage ParentPage = (OnboardingCarouselPage)this.Parent;

				Logger.Debug("Refreshing Carousel Pages.");
				UserDialogs.Instance.ShowLoading("Auswahl wird gespeichert...");
				await ParentPage.RefreshCarouselPagesList(false);
				UserDialogs.Instance.HideLoading();
				Logger.Debug("Finished refreshing Carousel Pages.");
			}
			else
			{
				Logger.Debug("Clear current image and use default avatar instead.");
				UserDialogs.Instance.ShowLoading("Aktuelles Bild wird entfernt...");
				// Passing null bytes asks the data layer to clear the stored photo, and the header
				// is refreshed only if that reports success.
				if (await App.dbConnectionManager.UpdateUserPhotoAsync(null, false))
				{
					General.TrackEvent("User selected avatar as user photo.");
					await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
					ShowHeader();
				}
				else
				{
					General.TrackEvent("Error setting avatar as user image.");
				}
				UserDialogs.Instance.HideLoading();
			}
		}
        #endregion
    }
}
