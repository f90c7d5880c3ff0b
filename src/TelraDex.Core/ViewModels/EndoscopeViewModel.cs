/*
 * Drives the live endoscope screen: it waits for a Wi-Fi link to the device, streams MJPEG frames
 * from Context.EndoscopeUrl into EndoscopeService.CurrentFrame, and saves the shown frame as a PNG
 * plus a media record. ViewAppeared subscribes to IsConnectedMessage; a connected message leads
 * through getFlux to startVideoStream, and a failed stream falls back to waitForNetwork and a new
 * ConnectWifiEndoscope attempt. ViewDisappeared sets exited, drops the subscription and cancels
 * the stream token. Frame and battery updates arrive as PropertyChanged events from the two
 * services and are re-raised as bindable properties.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using TelraDex.Common.Consts;
using TelraDex.Core.Enums;
using TelraDex.Core.Services;
using TelraDex.Dto;
using TelraDex.Service.Media;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;
using static TelraDex.Core.Tools.SimpleMJPEGDecoder;
using AppResources = TelraDex.Resources.AppResources;
using Timer = System.Timers.Timer;

namespace TelraDex.Core.ViewModels
{
    public class EndoscopeViewModel
        : BaseViewModel<bool>
    {
        /// <summary>
        /// Both semaphores are static, so they are shared by every instance: semaphorePhoto lets
        /// only one photo save run at a time, and semaphoreSlim lets only one video stream run at a
        /// time.
        /// </summary>
        private static readonly SemaphoreSlim semaphorePhoto = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Read from preferences and parsed on every access, with "15" as the default; a stored
        /// value that is not an integer makes int.Parse throw.
        /// </summary>
        public int framerate => int.Parse(Preferences.Get("FRAMERATE", "15"));

        #region Fields

        /// <summary>
        /// In milliseconds: the window in which a second tap counts as a double tap, and also the
        /// pause getFlux takes before streaming and before falling back to a reconnect.
        /// </summary>
        private const int DoubleClickDelay = 200;

        private readonly BatteryService batteryService;
        private readonly CommunicationService communicationService;
        public readonly DisplayService displayService;
        private readonly EndoscopeService endoscopeService;
        public readonly FileSystemService fileSystemService;
        public readonly IMediaService mediaService;
        private readonly IMvxNavigationService navigationService;

        /// <summary>
        /// Null means no reading is known and -1 means the device is charging;
        /// BatteryService_PropertyChanged maps these values to Unknown and Charging.
        /// </summary>
        private decimal? batteryLevelEndoscope;
        private decimal batteryLevelPhone;
        private bool charging;
        private string chargingIcon;
        /// <summary>
        /// Its Enabled flag alone marks that a first tap happened less than DoubleClickDelay ago;
        /// clickOnImage replaces the instance on each first tap.
        /// </summary>
        private Timer clickTimer;
        private bool droitier;
        private IDisposable eventSubscription;
        private bool exited;
        private bool gotoParameters;
        private bool imageIsDisplayed;
        private bool isRecording;
        private string photoIcon;
        private string pistoletIcon;
        private string recordingTime;
        private MvxCommand retryCommand;
        private string retryIcon;
        private bool retrying;
        private bool showRetryCommand;
        /// <summary>
        /// Token source of the current stream: stopVideoStream cancels it, and the next
        /// startVideoStream disposes it and creates a new one.
        /// </summary>
        private CancellationTokenSource source;
        private bool unknown;
        private string videoIcon;
        private bool waitingForNetwork;

        #endregion

        #region Properties

        public decimal? BatteryLevelEndoscope
        {
            get => batteryLevelEndoscope;
            set => SetProperty(ref batteryLevelEndoscope, value);
        }

        public decimal BatteryLevelPhone
        {
            get => batteryLevelPhone;
            set => SetProperty(ref batteryLevelPhone, value);
        }

        public bool Charging
        {
            get => charging;
            set => SetProperty(ref charging, value);
        }

        public string ChargingIcon
        {
            get => chargingIcon;
            private set => SetProperty(ref chargingIcon, value);
        }

        /// <summary>
        /// A new command is built on each read; every tap goes to clickOnImage, which decides
        /// between arming the timer and taking a photo.
        /// </summary>
        public IMvxCommand ClickOnImage => new MvxCommand(async () =>
        {
            await clickOnImage();
        });

        public bool Droitier
        {
            get => droitier;
            private set => SetProperty(ref droitier, value);
        }

        public bool ImageIsDisplayed
        {
            get => imageIsDisplayed;
            private set => SetProperty(ref imageIsDisplayed, value);
        }

        /// <summary>
        /// Change notification for this property comes from EndoscopeService_PropertyChanged, so
        /// the view reads the latest frame each time the service stores one.
        /// </summary>
        public byte[] ImageToDisplay => endoscopeService.CurrentFrame;

        public bool IsRecording
        {
            get => isRecording;
            set => SetProperty(ref isRecording, value);
        }

        public string PhotoIcon
        {
            get => photoIcon;
            private set => SetProperty(ref photoIcon, value);
        }

        public string PistoletIcon
        {
            get => pistoletIcon;
            private set => SetProperty(ref pistoletIcon, value);
        }

        public string RecordingTime
        {
            get => recordingTime;
            set => SetProperty(ref recordingTime, value);
        }

        /// <summary>
        /// Created on first read and cached in retryCommand, unlike ClickOnImage and TakePhoto,
        /// which build a new command on every read.
        /// </summary>
        public MvxCommand RetryCommand => retryCommand ?? (retryCommand = new MvxCommand(async () =>
                {
                    await onRetryCommand();
                }));

        public string RetryIcon
        {
            get => retryIcon;
            private set => SetProperty(ref retryIcon, value);
        }

        public bool Retrying
        {
            get => retrying;
            set => SetProperty(ref retrying, value);
        }

        public bool ShowRetryCommand
        {
            get => showRetryCommand;
            set => SetProperty(ref showRetryCommand, value);
        }

        public IMvxCommand TakePhoto => new MvxCommand(async () =>
        {
            await takePhoto();
        });

        public bool Unknown
        {
            get => unknown;
            set => SetProperty(ref unknown, value);
        }

        public string VideoIcon
        {
            get => videoIcon;
            set => SetProperty(ref videoIcon, value);
        }

        public bool WaitingForNetwork
        {
            get => waitingForNetwork;
            private set => SetProperty(ref waitingForNetwork, value);
        }

        #endregion Properties

        public EndoscopeViewModel(FileSystemService fileSystemService,
            EndoscopeService endoscopeService,
            CommunicationService communicationService,
            DisplayService displayService,
            BatteryService batteryService,
            IMediaService mediaService,
            IMvxNavigationService navigationService) : base(typeof(EndoscopeViewModel))
        {
            this.fileSystemService = fileSystemService;
            this.endoscopeService = endoscopeService;
            this.communicationService = communicationService;
            this.displayService = displayService;
            this.batteryService = batteryService;
            this.mediaService = mediaService;
            this.navigationService = navigationService;
            // Created here so that clickOnImage can read Enabled on the very first tap; a fresh
            // timer is not enabled.
            clickTimer = new Timer(DoubleClickDelay) { AutoReset = false };

            endoscopeService.PropertyChanged += EndoscopeService_PropertyChanged;
            batteryService.PropertyChanged += BatteryService_PropertyChanged;

            PhotoIcon = "{md-photo-camera}";
            VideoIcon = "{md-videocam}";
            RetryIcon = "{md-refresh}";
            PistoletIcon = "eb-pistolet";
            ChargingIcon = "fa-bolt";

            // Set through the field, so no change notification is raised; it starts true because
            // no endoscope battery reading exists yet.
            unknown = true;
        }

        ~EndoscopeViewModel()
        {
            // Releases the messenger subscription, if any, and detaches from the events of both
            // services.
            eventSubscription?.Dispose();

            endoscopeService.PropertyChanged -= EndoscopeService_PropertyChanged;
            batteryService.PropertyChanged -= BatteryService_PropertyChanged;
        }

        /// <summary>
        /// The flag is only stored here; ViewCreated reads it to open the parameters screen right
        /// after this one is created.
        /// </summary>
        public override void Prepare(bool gotoParameters)
        {
            this.gotoParameters = gotoParameters;
        }

        public async Task ShowMenuAsync()
        {
            await navigationService.Navigate<MenuViewModel>();
        }

        public async override void ViewAppeared()
        {
            base.ViewAppeared();

            // Reset so that a stream started after this appearance is not refused by the exited
            // check in startVideoStream.
            exited = false;
            communicationService.SetIsConnecting(false);
            eventSubscription = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<IsConnectedMessage>(async message =>
            {
                // The prompt appears only when the message asks for a reconnection while no image
                // is on screen, so a running live view is never interrupted by it.
                if (message.ReinitConnexion && !imageIsDisplayed)
                {
                    bool confirmResult = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                    {
                        Message = AppResources.Endo_Indispo,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.Non
                    });
                    if (confirmResult)
                    {
                        Preferences.Remove("previousSsid");    // To force reconnection
                        // Shows the retry button without the timed waiting phase while the new
                        // connection attempt runs.
                        waitForNetwork(retry: true, retrying: false);
                        await communicationService.tryNewConnection();
                    }
                }
                // Checked independently of the branch above, so a message that both asks for a
                // reconnection and reports a connection does both.
                if (message.IsConnected)
                {
                    await getFlux();
                }
            });

            // Initial state: waiting with the timed phase on and no retry button; if no image
            // appears within 15 s, waitForNetwork switches to the retry button.
            waitForNetwork(retry: false, retrying: true);

            BatteryLevelPhone = batteryService.GetBatteryLevelPhone();
            // Keeps BatteryLevelPhone current after the one-off read above.
            batteryService.WatchBatteryLevelPhone(phone => { BatteryLevelPhone = phone; });
            communicationService.EnsureConnectedEndoscopeIsInList();

            // On iOS the connection is started on every appearance; with OS.Undefined only if the
            // user has not cancelled a connection; for any other OS value this method starts none.
            if (Context.OS == OS.iOS)
            {
                communicationService.ConnectWifiEndoscope();
            }
            else if (Context.OS == OS.Undefined && !communicationService.hasCancelledConnection)
            {
                communicationService.ConnectWifiEndoscope();
            }
        }

        public async override void ViewAppearing()
        {
            base.ViewAppearing();
            // Without a selected animal, and outside the light version, the screen navigates to
            // the main screen.
            if (Animal == null && !ContextService.isVersionLight)
            {
                await navigationService.Navigate<MainViewModel>();
            }

            // The preference is stored as text and parsed; with no stored value, Droitier is true.
            Droitier = bool.Parse(Preferences.Get("droitier", "true"));
        }

        public async override void ViewCreated()
        {
            base.ViewCreated();
            if (gotoParameters)
            {
                await navigationService.Navigate<ParametresViewModel>();
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Set before the stream is cancelled so a startVideoStream call still waiting on the
            // semaphore returns without starting a new stream. Disposing eventSubscription expects
            // ViewAppeared to have run first.
            exited = true;

            eventSubscription.Dispose();
            stopVideoStream();

            communicationService.Unregister();
        }

        private void BatteryService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Null leaves the level unknown and not charging, -1 means charging with the level
            // known, and any other value is an actual level, neither unknown nor charging.
            if (e.PropertyName == "BatteryLevelEndoscope")
            {
                BatteryLevelEndoscope = batteryService.BatteryLevelEndoscope;
                if (BatteryLevelEndoscope == null)
                {
                    Charging = false;
                    Unknown = true;
                }
                else if (BatteryLevelEndoscope == -1)
                {
                    Charging = true;
                    Unknown = false;
                }
                else
                {
                    Unknown = false;
                    Charging = false;
                }
            }
        }

        /// <summary>
        /// A single tap only arms the timer, and its Elapsed handler does nothing further, so only
        /// a double tap acts. Example: taps at 0 and 150 ms find the timer enabled and take a
        /// photo; taps at 0 and 250 ms find it already elapsed, because with AutoReset false it
        /// disables itself, so the second tap just arms a new one.
        /// </summary>
        private async Task clickOnImage()
        {
            if (clickTimer.Enabled)
            {
                //In this case the timer is already activated,
                //so this means the user has clicked on the image
                //two times.

                //Stop the timer. The user has double clicked!
                clickTimer.Stop();
                await takePhoto();
            }
            else
            {
                //The timer has not yet been activated, so this
                //is the first time the user has clicked.

                //The previous timer, stopped, is released.
                clickTimer.Dispose();

                //This creates a new timer. After the specified
                //delay in the constructor, the timer will run
                //the code specified in the delegate.
                clickTimer = new Timer(DoubleClickDelay) { AutoReset = false };

                //Add the event handler. After the timer has
                //completed its delay, this subroutine will
                //execute.
                clickTimer.Elapsed += (s, e) =>
                {
                    //Stop the timer. This won't have
                    //any effect since AutoReset is False,
                    //but better safe than sorry.
                    clickTimer.Stop();
                };

                //Now that the timer has been created and the
                //delay specified, start the timer.
                clickTimer.Start();
            }
        }

        /// <summary>
        /// Builds the media base name from the local time in StaticValues.FileNameDateFormat: in
        /// the light version, read here from preferences rather than from ContextService, it is the
        /// date, "_9999999999_" and the login; otherwise the date, "_" and the selected animal's
        /// official number, which needs Animal to be set.
        /// </summary>
        public string createMediaName()
        {
            string login = Preferences.Get("login", "error@error.fr");
            DateTime now = System.DateTime.Now;
            string date = now.ToString(StaticValues.FileNameDateFormat);

            if (Preferences.Get("isVersionLight", false))
            {
                return date + "_9999999999_" + login;
            }
            return date + "_" + Animal.NumeroOfficiel;
        }

        /// <summary>
        /// Switches the view from the waiting state to the image state; clearing Retrying also
        /// makes any pending 15 s check in waitForNetwork do nothing.
        /// </summary>
        private void displayImage()
        {
            ImageIsDisplayed = true;

            WaitingForNetwork = false;
            Retrying = false;

            ShowRetryCommand = false;
        }

        private void EndoscopeService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentFrame")
            {
                RaisePropertyChanged("ImageToDisplay");
            }
        }

        /// <summary>
        /// Cancellation shows the retry button only; any other failure waits DoubleClickDelay,
        /// re-enters the timed waiting phase, clears the connecting flag and starts a new Wi-Fi
        /// connection, which can lead to another IsConnectedMessage and another call here.
        /// </summary>
        private async Task getFlux()
        {
            try
            {
                Console.WriteLine($"{DateTime.Now:s} - getFlux() =====> startVideoStream()");
                await Task.Delay(DoubleClickDelay);
                await startVideoStream(Context.EndoscopeUrl);
            }
            catch (OperationCanceledException)
            {
                waitForNetwork(retry: true, retrying: false);
            }
            catch
            {
                await Task.Delay(DoubleClickDelay);
                waitForNetwork(retry: false, retrying: true);
                communicationService.SetIsConnecting(false);
                Console.WriteLine($"{DateTime.Now:s} - getFlux() =====> catch -> connectWifi()");
                communicationService.ConnectWifiEndoscope();
            }
        }

        /// <summary>
        /// A retry is attempted only when localization is on, because the connection search itself
        /// goes through ConnectWifiEndoscope; otherwise the user only gets an alert.
        /// </summary>
        private async Task onRetryCommand()
        {
            //Si localisation activée et wifi désactivé
            if (communicationService.IsLocalizationActivated())
            {
                //On force la recherche à reprendre à 0
                communicationService.SetIsConnecting(false); // On reinitialise le fait que l'on recherche
                waitForNetwork(retry: false, retrying: true);
                communicationService.ConnectWifiEndoscope();
            }
            else
            {
                UserDialogs.Instance.Alert(Resources.AppResources.LocalisationNonActive);
            }
        }

        /// <summary>
        /// Returns false on any exception, including a missing Cheptel or Animal outside the light
        /// version, and when the file write fails, so the caller shows one error message for every
        /// failure. In the light version the media record gets fixed herd, country and number
        /// values instead of the selected animal's.
        /// </summary>
        private async Task<bool> saveImage(byte[] image)
        {
            var fileName = createMediaName();
            var imageName = fileName + ".png";

            try
            {
                MediaDto media = Preferences.Get("isVersionLight", false)
                    ? new MediaDto(imageName, "fc0e3ed4-0444-4232-a410-c3fdce397de6", "FR", "9999999999")
                    : new MediaDto(imageName, Cheptel.Id, Animal.Pays.Code, Animal.NumeroOfficiel);

                // Le média n'est gardé que si l'image est écrite
                if (!fileSystemService.EnregistrerImage(image, imageName))
                    return false;
                // Reached only after the PNG is on disk, so the record added here always has a
                // file written before it.
                await mediaService.AddAsync(media);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private async Task startVideoStream(string url)
        {
            // The view shows the image state before this call waits for the semaphore, so a second
            // caller appears as streaming while it waits for the first stream to end.
            displayImage();

            await semaphoreSlim.WaitAsync();

            // Checked after the semaphore is acquired: if the view disappeared while this call was
            // waiting, no stream is started and the semaphore is handed back.
            if (exited)
            {
                semaphoreSlim.Release();
                return;
            }

            batteryService.ConnectClient();

            try
            {
                source?.Dispose(); // celle du flux précédent, terminé
                source = new System.Threading.CancellationTokenSource();

                // Buffer sizes passed to StartAsync: 4096 bytes and 1024 * 1024 = 1,048,576 bytes.
                int sizeTcpBuffer = 4096;
                int initialByteArraySize = 1024 * 1024;

                // The semaphore is held for as long as this await lasts, so a later call only
                // starts once this stream has ended or been cancelled.
                await StartAsync(frame =>
                {
                    // Each decoded frame goes to the service, which raises CurrentFrame, and that
                    // in turn raises ImageToDisplay here.
                    endoscopeService.CurrentFrame = frame;
                }, url, null, null, source.Token, sizeTcpBuffer, initialByteArraySize);
            }
            catch (System.OperationCanceledException)
            {
                Log.Debug("Streaming annulé");
                // Both catch blocks log and rethrow so that getFlux can choose between showing the
                // retry button (cancellation) and reconnecting (any other error).
                throw;
            }
            catch (System.Exception ex)
            {
                Log.Debug(ex, "Erreur streaming");
                throw;
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        private void stopVideoStream()
        {
            // Only cancels; the source is disposed when the next stream starts.
            source?.Cancel();
        }

        private async Task takePhoto()
        {
            // The frame is read only after the semaphore is acquired, so a queued save stores the
            // frame current at that moment, not the one shown at the tap.
            await semaphorePhoto.WaitAsync();
            try
            {
                if (await saveImage(ImageToDisplay))
                {
                    displayService.DisplayMessage(AppResources.Endoscope_ImageEnregistree);
                }
                else
                {
                    displayService.DisplayMessage(AppResources.Endoscope_ErreurEnregistrementImage);
                }
            }
            finally
            {
                // The one-second pause runs while the semaphore is still held, so saves requested
                // in quick succession run at least 1 s apart: three double taps give saves about 0
                // s, 1 s and 2 s apart.
                await Task.Delay(1000);
                semaphorePhoto.Release();
            }
        }

        /// <summary>
        /// Puts the view in the waiting state. With retrying true, a background task checks after
        /// 15 s and, if Retrying is still set (no displayImage or other call has cleared it),
        /// switches to the retry button; that follow-up call passes retrying false, so it starts no
        /// further timer.
        /// </summary>
        private void waitForNetwork(bool retry, bool retrying)
        {
            ShowRetryCommand = retry;
            Retrying = retrying;

            ImageIsDisplayed = false;
            WaitingForNetwork = true;

            if (Retrying)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(15000);
                    if (Retrying)
                    {
                        waitForNetwork(retry: true, retrying: false);
                    }
                });
            }
        }
    }
}
