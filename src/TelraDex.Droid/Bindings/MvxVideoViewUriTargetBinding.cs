/*
 * Target binding that loads a new video path or address into the VideoView and starts playback at
 * once.
 */
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;

namespace TelraDex.Droid.Bindings
{
    /// <summary>
    /// Liaison "VideoUri" : lit la vidéo (chemin ou adresse) dans la VideoView.
    /// </summary>
    public class MvxVideoViewUriTargetBinding : IMvxTargetBinding
    {
        private readonly VideoView videoView;

        public MvxVideoViewUriTargetBinding(VideoView videoView)
        {
            this.videoView = videoView;
        }

        public void SetValue(object value)
        {
            // Null, empty or non-string values are ignored, so the video already loaded is left as
            // it is.
            if (value is string uri && !string.IsNullOrEmpty(uri))
            {
                videoView.SetVideoURI(Android.Net.Uri.Parse(uri));
                videoView.Start();
            }
        }

        public void Dispose()
        {
        }
    }
}
