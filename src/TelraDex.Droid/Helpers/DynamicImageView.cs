using Android.Content;
using Android.Util;
using Android.Widget;

namespace TelraDex.Droid.Helpers
{
    /// <summary>
    /// Image du flux de l'endoscope (liée à ByteImage) ; un appui long lance ou arrête l'enregistrement vidéo.
    /// </summary>
    public class DynamicImageView : ImageView
    {
        /// <summary>
        /// This constructor is needed so the view can be inflated from a layout.
        /// </summary>
        public DynamicImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
