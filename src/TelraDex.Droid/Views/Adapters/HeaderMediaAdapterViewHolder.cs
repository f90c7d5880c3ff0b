/*
 * Holds the one caption view of a header row in the media list. MediaAdapter creates it for header
 * view types and writes the item's file-name field into it.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using n2jSoft.Iconify.Droid.Widget;

namespace TelraDex.Droid.Views.Adapters
{
    public class HeaderMediaAdapterViewHolder : RecyclerView.ViewHolder
    {

        #region Propriétés

        public TextView Caption { get; set; }

        #endregion

        #region Constructeur

        public HeaderMediaAdapterViewHolder(View itemView) : base(itemView)
        {
            Caption = itemView.FindViewById<TextView>(Resource.Id.tvDate);
        }

        #endregion

    }

}
