/*
 * Feeds a RecyclerView from the gallery view model's Medias list, mixing header rows and media
 * tiles according to each item's presentation type. GetItemViewType, OnCreateViewHolder and
 * OnBindViewHolder all compare that type with MediaPresentationType.header, so the holder cast
 * during binding matches the layout inflated at creation. Media tiles get a bitmap, decoded from
 * the file or taken as a video thumbnail, scaled to the available width. Non-image tiles also get
 * a duration label, and every tile gets a selection icon. Any change to Medias triggers a full
 * refresh on the UI thread, and tile clicks are re-raised as ItemClick and ItemLongClick.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using TelraDex.Common.Enums;
using TelraDex.Core.ViewModels;
using TelraDex.Dto;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using Uri = Android.Net.Uri;

namespace TelraDex.Droid.Views.Adapters
{
    class MediaAdapter : RecyclerView.Adapter
    {
        public event EventHandler<MediaAdapterClickEventArgs> ItemClick;
        public event EventHandler<MediaAdapterClickEventArgs> ItemLongClick;
        private readonly Android.App.Activity activity;
        private readonly GalerieViewModel viewModel;
        /// <summary>
        /// Width in pixels that tiles fill. In selection mode, twice the spacing is taken off it
        /// before scaling.
        /// </summary>
        private readonly int viewWidth;

        /// <summary>
        /// Read live from the view model, so the count always follows the current collection.
        /// </summary>
        public override int ItemCount => viewModel.Medias.Count;

        /// <summary>
        /// Read at bind time only. Changing it affects rows as they are next bound.
        /// </summary>
        public bool Selectionable { get; set; }

        public MediaAdapter(Android.App.Activity activity, GalerieViewModel viewModel, int viewWidth, bool isSelectionVisible)
        {
            this.viewModel = viewModel;
            this.viewWidth = viewWidth;
            this.activity = activity;

            this.Selectionable = isSelectionVisible;

            // listen to the data changing, and update the UI accordingly
            this.viewModel.Medias.CollectionChanged += (sender, args) => activity.RunOnUiThread(NotifyDataSetChanged);
        }

        public override int GetItemViewType(int position)
        {
            MediaDto item = viewModel.Medias[position];

            // This value also picks the layout in OnCreateViewHolder. A header type gets the
            // header holder, and any other value gets a media tile.
            return item.PresentationType;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            MediaDto item = viewModel.Medias[position];

            int viewType = this.GetItemViewType(position);

            if (viewType == MediaPresentationType.header)
            {
                // This cast holds because OnCreateViewHolder built a HeaderMediaAdapterViewHolder
                // for this same view type.
                HeaderMediaAdapterViewHolder castedHolder = (HeaderMediaAdapterViewHolder)viewHolder;

                castedHolder.Caption.Text = item.NomFichier;
            }
            else
            {
                MediaAdapterViewHolder castedHolder = (MediaAdapterViewHolder)viewHolder;

                castedHolder.Caption.Text = item.Libelle;

                Bitmap bitmap;

                // Only MediaType.Image is decoded as a picture. Every other type is handled as a
                // video: it gets a thumbnail and a duration read from the file's metadata.
                if (item.Type == MediaType.Image)
                {

                    bitmap = BitmapFactory.DecodeFile(item.FullPath);

                    // Images carry no type label, so text left over from a recycled video row is
                    // cleared.
                    castedHolder.ImageType.Text = "";
                }
                else
                {

                    bitmap = ThumbnailUtils.CreateVideoThumbnail(item.FullPath, Android.Provider.ThumbnailKind.MicroKind);

                    MediaMetadataRetriever metaRetriever = new MediaMetadataRetriever();

                    metaRetriever.SetDataSource(activity, Android.Net.Uri.Parse(item.FullPath));

                    string time = metaRetriever.ExtractMetadata(MetadataKey.Duration);

                    // The retriever is released right after the one value is read, before the
                    // string is parsed.
                    metaRetriever.Release();

                    long timeInMilliSec = long.Parse(time);

                    long minutes = Java.Util.Concurrent.TimeUnit.Milliseconds.ToMinutes(timeInMilliSec);

                    // Minutes and leftover seconds come from the millisecond duration. For
                    // example, 125000 ms gives 2 minutes and 125 % 60 = 5 seconds, which format as
                    // "2:05".
                    long seconds = Java.Util.Concurrent.TimeUnit.Milliseconds.ToSeconds(timeInMilliSec) % 60;

                    string duration = minutes.ToString("#0") + ":" + seconds.ToString("00");

                    // The brace token is an icon name that the IconTextView draws after the
                    // duration.
                    castedHolder.ImageType.Text = duration + " {md-play-circle-filled}";
                }

                ViewGroup.MarginLayoutParams marginParam = (ViewGroup.MarginLayoutParams)(castedHolder.Image.LayoutParameters);

                // On calcule le ratio de l'image existante dans la suite
                double imageRatio = (double)bitmap.Height / (double)bitmap.Width;

                int elementSpacing = 0;
                

                if (this.Selectionable)
                {
                    castedHolder.SelectedBox.Visibility = ViewStates.Visible;

                    castedHolder.Caption.SetTextColor(Android.Graphics.Color.Black);

                    // The 50 px spacing only applies in selection mode. Otherwise the spacing
                    // stays 0, giving no margins and the full view width.
                    elementSpacing = 50;// Spacing pour prendre en compte les elements superieurs
                }
                else
                {
                    castedHolder.SelectedBox.Visibility = ViewStates.Gone;

                    castedHolder.Caption.SetTextColor(Android.Graphics.Color.White);
                }

                // The icon and its colour reflect the item's Selected flag. They are set even when
                // the box is hidden, so a recycled row never shows a stale state.
                if (item.Selected)
                {
                    castedHolder.SelectedBox.Text = "{md-check-circle}";
                    castedHolder.SelectedBox.SetTextColor(Android.Graphics.Color.Blue);
                }
                else
                {
                    castedHolder.SelectedBox.Text = "{md-radio-button-unchecked}";
                    castedHolder.SelectedBox.SetTextColor(Android.Graphics.Color.Black);
                }

                // Vertical margins follow the image's aspect. With spacing 50 and ratio 0.5625,
                // the top and bottom margins are 28 (28.125 truncated), and the side margins are
                // 50.
                int imageMargin = (Int32)(elementSpacing * imageRatio);
                marginParam.SetMargins(elementSpacing, imageMargin, elementSpacing, imageMargin);

                // With a view width of 1080 in selection mode, the container is 1080 - 100 = 980
                // px wide.
                int containerWidth = viewWidth - (elementSpacing * 2);

                castedHolder.Image.SetImageBitmap(this.transform(bitmap, containerWidth));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            View itemView;

            if (viewType == MediaPresentationType.header)
            {
                itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.library_header_card, parent, false);

                return new HeaderMediaAdapterViewHolder(itemView);
            }
            else
            {
                itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.library_item, parent, false);

                return new MediaAdapterViewHolder(itemView, OnClick, OnLongClick);
            }
        }

        /// <summary>
        /// Only sets the flag. Rows show the new mode once they are rebound, for example after the
        /// next collection change.
        /// </summary>
        public void SetSelectionMode(bool selectable)
        {
            this.Selectionable = selectable;
        }

        /// <summary>
        /// Null-conditional invoke, so a click with no subscriber does nothing.
        /// </summary>
        void OnClick(MediaAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);

        void OnLongClick(MediaAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);

        /// <summary>
        /// Scales to the container width while keeping the aspect. A 1920x1080 source at width 980
        /// becomes 980x551 (551.25 truncated). CreateScaledBitmap can hand back the source itself,
        /// so the source is recycled only when a different bitmap was produced.
        /// </summary>
        private Bitmap transform(Bitmap source, int containerWidth)
        {
            double ratio = (double)source.Height / (double)source.Width;
            int imageHeight = (int)(containerWidth * ratio);

            Bitmap bitmap = Bitmap.CreateScaledBitmap(source, containerWidth, imageHeight, false);

            if (bitmap != source)
            {
                source.Recycle();
            }

            return bitmap;
        }
    }
}
