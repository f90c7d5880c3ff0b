/*
 * Lists the media files of one animal, or of the animal currently held in Context, and lets the
 * user open, multi-select and delete them. Prepare stores the animal filter, and RecupererMedias
 * loads from FileSystemService into a flat Medias list on Android or a sectioned SectionedList on
 * iOS. Selection toggles the Selected flag on those same items. Deletion then reads that flag
 * back, removes each file and its media record, and raises NeedRefresh. Picking another animal
 * only changes FiltreNumeroOfficiel; the lists are reloaded only when RecupererMedias is called
 * again.
 */
using TelraDex.Core.Enums;
using TelraDex.Core.Extensions;
using TelraDex.Core.Models;
using TelraDex.Core.Services;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class GalerieViewModel
        : BaseViewModel<string>
    {
        #region FIELDS

        private readonly FileSystemService accesFichiersService;
        private readonly IMediaService mediaService;
        private readonly IMvxNavigationService navigationService;

        private IMvxCommand deleteSelectedCommand;
        private string filtreNumeroOfficiel;
        private IMvxAsyncCommand<MediaDto> mediaSelectedCommand;
        private string mediasSelectedCount;
        private MvxCommand selectAnimalCommand;
        private bool triParAnimal;

        #endregion FIELDS

        #region EVENTS

        /// <summary>
        /// Raised after every confirmed delete run, whether it succeeded or failed; the view model
        /// does not reload Medias or SectionedList itself.
        /// </summary>
        public event Action NeedRefresh;

        #endregion EVENTS

        #region CONSTRUCTEURS

        public GalerieViewModel(FileSystemService accesFichiersService, IMediaService mediaService, IMvxNavigationService navigationService)
            : base(typeof(GalerieViewModel))
        {
            this.accesFichiersService = accesFichiersService;
            this.mediaService = mediaService;
            this.navigationService = navigationService;

            // Both collections start empty so bindings and the delete and selection queries have a
            // list to enumerate before RecupererMedias first runs.
            Medias = new ObservableCollection<MediaDto>();
            SectionedList = new ObservableCollection<SectionItem>();
        }

        #endregion CONSTRUCTEURS

        #region PROPRIETES

        public IMvxCommand DeleteSelectedCommand =>
            deleteSelectedCommand ?? (deleteSelectedCommand = new MvxCommand(onDeleteSelectedCommand));

        public string FiltreNumeroOfficiel
        {
            get => filtreNumeroOfficiel;
            set => SetProperty(ref filtreNumeroOfficiel, value);
        }

        public ObservableCollection<MediaDto> Medias { get; set; }
        public IMvxAsyncCommand<MediaDto> MediaSelectedCommand =>
            mediaSelectedCommand ?? (mediaSelectedCommand = new MvxAsyncCommand<MediaDto>(onMediaSelectedCommand));

        public string MediasSelectedCount
        {
            get => mediasSelectedCount;
            set => SetProperty(ref mediasSelectedCount, value);
        }

        public bool MultiSelectionMode { get; set; }
        public ObservableCollection<SectionItem> SectionedList { get; set; }
        public MvxCommand SelectAnimalCommand =>
                selectAnimalCommand ?? (selectAnimalCommand = new MvxCommand(async () => await onSelectAnimalCommand()));

        public bool TriParAnimal
        {
            get => triParAnimal;
            set => SetProperty(ref triParAnimal, value);
        }

        #endregion PROPRIETES

        #region METHODES

        /// <summary>
        /// Receives the navigation parameter, which is either an official number or the value
        /// "__current__".
        /// </summary>
        public override void Prepare(string numeroOfficiel)
        {
            FiltreNumeroOfficiel = numeroOfficiel;
        }

        public void RecupererMedias()
        {
            // "__current__" is resolved at load time to the animal selected in Context, so a later
            // change of that selection is picked up on the next call.
            var animal = FiltreNumeroOfficiel == "__current__" ? Context.AnimalSelected.NumeroOfficiel : FiltreNumeroOfficiel;

            // Only one list is filled per platform; on any other OS value neither list nor the
            // count changes.
            if (Context.OS == OS.Android)
                Medias = accesFichiersService.GetMedias<MediaDto>(TriParAnimal, animal);

            if (Context.OS == OS.iOS)
            {
                SectionedList = accesFichiersService.GetMedias<SectionItem>(TriParAnimal, animal);
                // The counter is reset because the freshly loaded iOS items are treated as
                // unselected.
                MediasSelectedCount = "0";
            }
        }

        private void onDeleteSelectedCommand()
        {
                // The deletion runs inside the confirm callback, and only when the user answers
                // OK.
                Acr.UserDialogs.UserDialogs.Instance.Confirm(new Acr.UserDialogs.ConfirmConfig{Message = AppResources.Media_SuppressionAll, OkText = AppResources.Oui, CancelText = AppResources.Non, OnAction = new Action<bool>(async result => {
                        if (result)
                        {
                            try
                            {
                                IEnumerable<MediaDto> selectedMedias = null;

                                // The Android flat list also holds section header rows as MediaDto
                                // items, so IsHeader keeps them out of the deletion.
                                if (Context.OS == TelraDex.Core.Enums.OS.Android)
                                    selectedMedias = Medias.Where(o => !o.IsHeader && o.Selected);

                                if (Context.OS == TelraDex.Core.Enums.OS.iOS)
                                    selectedMedias = SectionedList.SelectMany(o => o.Collection).Where(o => o.Selected);

                                // On a platform other than Android or iOS the selection stays
                                // null, so nothing is deleted but NeedRefresh is still raised.
                                if (selectedMedias != null)
                                    foreach (var media in selectedMedias)
                                    {
                                        // The media record is found by file name alone, before the
                                        // file itself is removed.
                                        var mediaAudit = await mediaService.GetByFileNameAsync(Path.GetFileName(media.FullPath));

                                        // A file already missing from disk is skipped, but its
                                        // record is still deleted.
                                        if (File.Exists(media.FullPath))
                                            File.Delete(media.FullPath);

                                        await mediaService.DeleteAsync(mediaAudit.Id, true, true);
                                    }

                                onNeedRefresh();
                            }
                            catch (Exception error)
                            {
                                Log.Error(error, "onDeleteSelectedCommand()");
                                Acr.UserDialogs.UserDialogs.Instance.Alert(AppResources.Media_SuppressionErreur);
                                onNeedRefresh();
                            }
                        }
                    })
                });
        }

        private async Task onMediaSelectedCommand(MediaDto media)
        {
            // In multi-selection mode a tap toggles selection instead of opening the media.
            if (MultiSelectionMode)
            {
                // The tapped item is matched by FullPath against every section, so a path that is
                // not found changes nothing.
                var selectedMedia = SectionedList.SelectMany(o => o.Collection).FirstOrDefault(o => o.FullPath == media.FullPath);
                if (selectedMedia != null)
                    selectedMedia.Selected = !selectedMedia.Selected;

                // The count is recomputed over all sections on each tap rather than incremented,
                // so it stays exact after repeated toggles.
                MediasSelectedCount = SectionedList.SelectMany(o => o.Collection).Count(o => o.Selected).ToString();
            }
            else
            {
                // Only images are read into memory here, as a full byte array; other media types
                // pass just their path.
                var param = new GalerieMediaViewModelParameters{ MediaPath = media.FullPath, IsImage = media.Type == TelraDex.Common.Enums.MediaType.Image, Image = media.Type == TelraDex.Common.Enums.MediaType.Image ? File.ReadAllBytes(media.FullPath) : null};
                await NavigationService.Navigate<GalerieMediaViewModel, GalerieMediaViewModelParameters>(param);
            }
        }

        private void onNeedRefresh()
        {
            NeedRefresh?.Invoke();
        }

        private async Task onSelectAnimalCommand()
        {
                // The selection screen returns null when closed without a choice, and in that case
                // the current filter is kept.
                var animal = await navigationService.Navigate<AnimalSelectionViewModel, bool, AnimalDto>(true);

                if (animal != null)
                    FiltreNumeroOfficiel = animal.NumeroOfficiel;
        }

        #endregion METHODES
    }
}
