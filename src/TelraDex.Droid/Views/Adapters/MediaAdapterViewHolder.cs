/*
 * Holds the views of one media tile, which are the image, the type or duration label, the caption
 * and the selection icon, for MediaAdapter to fill on binding. It also turns taps and long presses
 * on the whole row into calls to the two listener callbacks the adapter passes in.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using n2jSoft.Iconify.Droid.Widget;

namespace TelraDex.Droid.Views.Adapters
{
    public class MediaAdapterViewHolder : RecyclerView.ViewHolder
    {
        #region Propriétés



        /// <summary>
        /// Titre de la galerie.
        /// </summary>
        /// <value>The caption.</value>
        public TextView Caption { get; private set; }

        /// <summary>
        /// Image de la galerie (Photo ou vidéo).
        /// </summary>
        /// <value>The image.</value>
        public ImageView Image { get; private set; }

        /// <summary>
        /// Label du type de la galerie.
        /// </summary>
        /// <value>The type.</value>
        public IconTextView ImageType { get; private set; }


        /// <summary>
        /// Icon view that MediaAdapter shows in selection mode and sets to a checked or unchecked
        /// icon.
        /// </summary>
        public IconTextView SelectedBox { get; private set; }

        #endregion

        #region Constructeur
        /// <summary>
        /// The two callbacks come from MediaAdapter, which forwards them to its ItemClick and
        /// ItemLongClick events.
        /// </summary>
        public MediaAdapterViewHolder(View itemView, Action<MediaAdapterClickEventArgs> clickListener,
                            Action<MediaAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            Image = itemView.FindViewById<ImageView>(Resource.Id.galleryItem_image);
            ImageType = itemView.FindViewById<IconTextView>(Resource.Id.galleryItem_imageType);
            Caption = itemView.FindViewById<TextView>(Resource.Id.galleryItem_caption);
            SelectedBox = itemView.FindViewById<IconTextView>(Resource.Id.galleryItem_Checkbox);

            // AdapterPosition is read when the click happens, not at construction, so a recycled
            // holder reports the row it is currently bound to. RecyclerView returns NO_POSITION
            // (-1) while a layout update is pending.
            itemView.Click += (sender, e) => clickListener(new MediaAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new MediaAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
        #endregion
    }
}
