using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;

namespace TelraDex.Droid.Bindings
{
    /// <summary>
    /// Liaison "ByteImage" : une image JPEG/PNG en octets (image de l'endoscope) affichée dans l'ImageView.
    /// </summary>
    public class BytesToImageBinding : IMvxTargetBinding
    {
        private readonly ImageView imageView;

        public BytesToImageBinding(ImageView imageView)
        {
            this.imageView = imageView;
        }

        public void SetValue(object value)
        {
            var octets = value as byte[];
            // A null or non-byte-array value clears the image, and so do bytes that
            // DecodeByteArray cannot decode, because it returns null.
            imageView.SetImageBitmap(octets == null ? null : BitmapFactory.DecodeByteArray(octets, 0, octets.Length));
        }

        public void Dispose()
        {
        }
    }
}
