/*
 * Carries the clicked row's root view and adapter position from a view holder to MediaAdapter's
 * click events.
 */
using System;
using Android.Views;

namespace TelraDex.Droid.Views.Adapters
{
    public class MediaAdapterClickEventArgs : EventArgs
    {
        #region Propriétés

        public int Position { get; set; }

        public View View { get; set; }

        #endregion
    }
}
