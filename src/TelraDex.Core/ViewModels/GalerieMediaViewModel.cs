/*
 * Shows one gallery media item and lets the user edit its note or delete it. Prepare copies the
 * navigation parameters into the backing fields and then looks up the MediaDto by the file name
 * taken from MediaPath; Comment and Delete both work on the record found by that lookup. Comment
 * writes the edited note through IMediaService, and Delete removes the file on disk, then the
 * record, then closes the screen. GalerieMediaViewModelParameters carries the image bytes, the
 * image flag and the path from the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelraDex.Dto;
using TelraDex.Service.Media;
using MvvmCross;
using MvvmCross.Navigation;

namespace TelraDex.Core.ViewModels
{
    public class GalerieMediaViewModel : BaseViewModel<GalerieMediaViewModelParameters>
    {
        #region Fields

        private readonly IMediaService mediaService;

        private byte[] image;
        private bool isImage;
        private MediaDto media;
        private string mediaPath;

        #endregion

        #region Properties

        public byte[] Image
        {
            get => image;
            set => SetProperty(ref image, value);
        }

        public bool IsImage
        {
            get => isImage;
            set => SetProperty(ref isImage, value);
        }

        public MediaDto Media
        {
            get => media;
            set => SetProperty(ref media, value);
        }

        public string MediaPath
        {
            get => mediaPath;
            set => SetProperty(ref mediaPath, value);
        }

        #endregion Properties

        public GalerieMediaViewModel(IMediaService mediaService) : base(typeof(GalerieMediaViewModel))
        {
            this.mediaService = mediaService;
        }

        public void Comment()
        {
            // Le média n'est pas (encore) trouvé par Prepare : pas de note à montrer ni à garder
            if (Media == null)
                return;

            // The prompt opens prefilled with the current note and limited to 500 characters;
            // nothing changes unless the user confirms with Ok.
            UserDialogs.Instance.Prompt(new PromptConfig
            {
                Title = Resources.AppResources.Commentaire,
                OkText = Resources.AppResources.Ok,
                CancelText = Resources.AppResources.Annuler,
                InputType = InputType.Default,
                MaxLength = 500,
                Text = media.Note,
                OnAction = async result =>
                {
                    if (result.Ok)
                    {
                        Media.Note = result.Text;
                        await mediaService.UpdateMediaNoteAsync(Media.Id, Media.Note);
                        // Note was changed inside the same MediaDto instance, so the Media setter
                        // never runs and the change has to be raised by hand for bindings to
                        // refresh.
                        await RaisePropertyChanged("Media");
                    }
                }
            });
        }

        public void Delete()
        {
            // After confirmation the file is deleted first and then the record; any exception in
            // these steps, or in the toast or closing, shows the error alert instead. If the
            // record deletion throws after the file was removed, the file stays deleted.
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = Resources.AppResources.Media_SuppressionQuestion,
                OkText = Resources.AppResources.Oui,
                CancelText = Resources.AppResources.Non,
                OnAction = async result =>
                {
                    if (result)
                    {
                        try
                        {
                            if (File.Exists(MediaPath))
                            {
                                File.Delete(MediaPath);
                            }

                            await mediaService.DeleteAsync(Media.Id, true, true);
                            UserDialogs.Instance.Toast(new ToastConfig(Resources.AppResources.MediaSupprime) { Position = ToastPosition.Top });
                            // The screen closes 300 ms after the toast is requested.
                            await Task.Delay(300);
                            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
                        }
                        catch
                        {
                            UserDialogs.Instance.Alert(Resources.AppResources.Media_SuppressionErreur);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The three fields are set without change notifications, since the view is not bound yet.
        /// Being async void, Prepare returns before the lookup ends, and Media raises its change
        /// only once the record arrives. The lookup key is the last path segment, for example
        /// "x.png" from "/media/x.png".
        /// </summary>
        public override async void Prepare(GalerieMediaViewModelParameters parameters)
        {
            image = parameters.Image;
            mediaPath = parameters.MediaPath;
            isImage = parameters.IsImage;
            Media = await mediaService.GetByFileNameAsync(System.IO.Path.GetFileName(mediaPath));
        }
    }

    /// <summary>
    /// Navigation payload for GalerieMediaViewModel: the image bytes, whether the item is an image,
    /// and the media file path, whose file name Prepare uses to find the record.
    /// </summary>
    public class GalerieMediaViewModelParameters
    {
        #region Properties

        public byte[] Image { get; set; }

        public bool IsImage { get; set; }

        public string MediaPath { get; set; }

        #endregion Properties
    }
}
