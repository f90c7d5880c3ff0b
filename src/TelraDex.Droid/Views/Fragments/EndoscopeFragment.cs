/*
 * Shows a toolbar-less endoscope screen that records the endoscope's network stream to MP4 files.
 * A LibVLC instance, its player and a VideoView are built on each resume and disposed on each
 * pause. Two save buttons and a long press on the camera-switch image all go to one toggle.
 * Starting opens the stream with a transcode-to-file output, marks the view model as recording,
 * starts a timer loop and registers the new file through the media service. Stopping halts the
 * player and resets the flags. The view model's IsRecording flag is the state shared by the
 * toggle, the timer loop and the stop routine.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using TelraDex.Core.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using TelraDex.Droid.Views.Base;
using MvvmCross.Plugin.Messenger;
using n2jSoft.Iconify.Droid.Widget;
using TelraDex.Core.Services;
using System.Threading.Tasks;
using System.IO;
using TelraDex.Dto;
using TelraDex.Common.Enums;
using Android.Net;
using Google.Android.Material.FloatingActionButton;
using TelraDex.Droid.Helpers;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Graphics.Drawable;
using LibVLCSharp.Shared;

using View = Android.Views.View;
using Media = LibVLCSharp.Shared.Media;
using LibVLCSharp.Platforms.Android;

namespace TelraDex.Droid.Views.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), "contentFrame", true)]
    public class EndoscopeFragment : BaseMvxFragment<EndoscopeViewModel>
    {
        #region Champs privés

        IconButton saveVideoButtonLeft;

        IconButton saveVideoButtonRight;

        DynamicImageView dynamicImageView;

        /// <summary>
        /// libVLC, videoRec and mediaPlayerRec are recreated in InitVlc on every resume and
        /// disposed in OnPause. mediaRec is created anew for each recording.
        /// </summary>
        LibVLC libVLC;
        VideoView videoRec;

        MediaPlayer mediaPlayerRec;
        Media mediaRec;

        #endregion


        #region Propriétés

        protected override int FragmentId => Resource.Layout.endoscope_fragment;

        protected override bool ShowToolBar => false;

        /// <summary>
        /// Obtient le titre du fragement courant.
        /// </summary>
        protected override string Title => null;
        #endregion

        #region Méthodes de cycle de vie

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // Loads the native LibVLC library. This runs in OnCreateView, before OnResume
            // constructs the LibVLC instance.
            LibVLCSharp.Shared.Core.Initialize();

            saveVideoButtonLeft = view.FindViewById<IconButton>(Resource.Id.Endoscope_SaveVideoButtonLeft);
            saveVideoButtonRight = view.FindViewById<IconButton>(Resource.Id.Endoscope_SaveVideoButtonRight);
            dynamicImageView = view.FindViewById<DynamicImageView>(Resource.Id.Endoscope_CameraSwitchButton);

            // The long press and both button clicks share one handler, so any of them toggles
            // recording on or off.
            dynamicImageView.LongClick += OnButtonClicked;
            saveVideoButtonLeft.Click += OnButtonClicked;
            saveVideoButtonRight.Click += OnButtonClicked;
            view.FindViewById<IconButton>(Resource.Id.Endoscope_MenuButton).Click += async (s, e) => await ViewModel.ShowMenuAsync();

            return view;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Recording is stopped first so the file output ends before the player and LibVLC are
            // disposed in the steps below.
            stopVideoRecording();

            if (videoRec != null) { videoRec.Dispose(); }

            if (mediaPlayerRec != null)
            {
                mediaPlayerRec.Dispose();
            }

            if (libVLC != null)
            {
                libVLC.Dispose();
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Fresh VLC objects are built on every resume because OnPause disposed the previous
            // ones.
            InitVlc();
        }

        #endregion


        private async void OnButtonClicked(object sender, EventArgs args)
        {
            // IsRecording decides the branch: false starts a new recording and true stops the
            // current one.
            if (!ViewModel.IsRecording)
            {
                String nomVideo = ViewModel.createMediaName();
                string nomFichier = nomVideo + ".mp4";

                var dossierMedias = ViewModel.fileSystemService.DossierMedias;
                // The output is the generated media name plus ".mp4", placed in the application's
                // media folder.
                var pathMedia = Path.Combine(dossierMedias, nomFichier);

                mediaRec = new Media(libVLC, new System.Uri(ViewModel.Context.EndoscopeUrl));
                // The stream output transcodes video to mp4v at the view model's frame rate and
                // writes it to the file path. With a frame rate of 25, the option reads
                // ":sout=#transcode{vcodec=mp4v,fps=25}:file{dst=<path>}".
                mediaRec.AddOption(":sout=#transcode{vcodec=mp4v,fps="+ ViewModel.framerate + "}:file{dst=" + pathMedia + "}");
                mediaRec.AddOption(":sout-keep");
                // Plays through the VideoView's player, which is mediaPlayerRec as set in InitVlc.
                videoRec.MediaPlayer.Play(mediaRec);

                // IsRecording is set before the timer starts, because the timer loop exits as soon
                // as the flag is false.
                ViewModel.IsRecording = true;
                ViewModel.VideoIcon = "{md-videocam-off}";

                // Not awaited, so the timer runs alongside the rest of this handler.
                videoTimeRecording();

                try
                {
                    // The isVersionLight preference, false by default, chooses between the fixed
                    // identifiers below and the view model's current herd and animal for the media
                    // record.
                    if(Xamarin.Essentials.Preferences.Get("isVersionLight", false))
                    {
                        String idCheptel = "fc0e3ed4-0444-4232-a410-c3fdce397de6";
                        String numero = "9999999999";
                        String codeFr = "FR";
                        MediaDto mediaDto = new MediaDto(nomFichier, idCheptel, codeFr, numero);
                        
                        await ViewModel.mediaService.AddAsync(mediaDto);
                    }
                    else
                    {
                        MediaDto mediaDto = new MediaDto(nomFichier, ViewModel.Cheptel.Id, ViewModel.Animal.Pays.Code, ViewModel.Animal.NumeroOfficiel);
                        await ViewModel.mediaService.AddAsync(mediaDto);
                    }
                }
                catch
                {
                    // Any exception while building or saving the record shows an error message and
                    // stops the recording, which has already started writing the file.
                    ViewModel.displayService.DisplayMessage(TelraDex.Resources.AppResources.Endoscope_ErreurEnregistrementVideo);
                    stopVideoRecording();
                }
            }
            else
            {
                stopVideoRecording();
            }
        }


        /// <summary>
        /// Stopping the player ends the file output. Clearing IsRecording makes the timer loop end
        /// at its next tick.
        /// </summary>
        private void stopVideoRecording()
        {
            videoRec.MediaPlayer.Stop();

            if (mediaRec != null) { mediaRec.Dispose(); }

            ViewModel.IsRecording = false;
            ViewModel.VideoIcon = "{md-videocam}";
        }


        /// <summary>
        /// Creates LibVLC with fixed options, then a hardware-decoding player on it, then a
        /// VideoView holding that player. OnButtonClicked and stopVideoRecording reach the player
        /// through the VideoView.
        /// </summary>
        private void InitVlc()
        {
            List<string> options = new List<string>();

            //Param lecture video fluide
            options.Add("--aout=opensles");
            options.Add("--vout=android_display");

            options.Add("--audio-time-stretch");
            options.Add("--no-sub-autodetect-file");

            options.Add("--swscale-mode=0");
            // Buffers 500 ms of the network stream before playback.
            options.Add("--network-caching=500");

            options.Add("--no-drop-late-frames");
            options.Add("--no-skip-frames");
            options.Add("--avcodec-skip-frame");
            options.Add("--avcodec-hw=any");

            libVLC = new LibVLC(options.ToArray());

            mediaPlayerRec = new MediaPlayer(libVLC)
            {
                EnableHardwareDecoding = true
            };

            videoRec = new VideoView(Context)
            {
                MediaPlayer = mediaPlayerRec,
            };
        }

        /// <summary>
        /// Elapsed time is counted from 200 ms ticks, not read from a clock. After 325 ticks, mil
        /// is 65000 and the label reads "01:05".
        /// </summary>
        private async void videoTimeRecording()
        {
            int mil = 0;
            int interval = 200;
            while (ViewModel.IsRecording)
            {
                await Task.Delay(interval);
                mil += interval;
                TimeSpan t = TimeSpan.FromMilliseconds(mil);

                ViewModel.RecordingTime = string.Format("{0:D2}:{1:D2}",
                                t.Minutes,
                                t.Seconds);
                // At 300 s (1500 ticks), recording is stopped, which clears IsRecording and ends
                // the loop.
                if (t.TotalSeconds >= 300)
                {
                    stopVideoRecording();
                }
            }
        }

    }
}
