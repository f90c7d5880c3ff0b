// Stand-in for Android, Material and Iconify widgets and LibVLCSharp's Android VideoView (no .NET Android workload here).
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Widget
{
    // android:text gives the first text; a change of Text raises TextChanged.
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
            => Text = attrs.GetAttributeValue(ResourceTable.AndroidNs, "text") ?? "";

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                value ??= "";
                // Setting the same text raises nothing here, whereas Android notifies its text
                // watchers on every SetText call.
                if (_text == value) return;
                _text = value;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(value));
            }
        }
        // The error shown on the field (null = none).
        public string Error { get; set; }

        /// <summary>
        /// The body is empty, so the colour is not kept; Android's TextView applies it to the text.
        /// </summary>
        public void SetTextColor(Color color) { }
    }

    // What the user types: setting Text, as the keyboard does, raises TextChanged.
    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    // Checked raises CheckedChange when it changes; PerformClick toggles it, then the click listeners run.
    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Instrumentation.Execute(Toggle);
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    // A click checks it; only code unchecks it.
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public override void Toggle()
        {
            if (!Checked) Checked = true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        // A bitmap set with SetImageBitmap is kept as a BitmapDrawable.
        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class VideoView : View
    {
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        // Plays nothing here: nothing reads the video back.
        public void SetVideoURI(Android.Net.Uri uri) { }
        public void Start() { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum LayoutRules
    {
        Below = 3
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams();

        public new class LayoutParams : MarginLayoutParams
        {
            /// <summary>
            /// AddRule and RemoveRule keep nothing in this stub, while Android's
            /// RelativeLayout.LayoutParams stores the rule for layout.
            /// </summary>
            public void AddRule(LayoutRules verb, int subject) { }
            public void RemoveRule(LayoutRules verb) { }
        }
    }

    // A list whose item views are its children. PerformItemClick raises ItemClick, SetSelection raises ItemSelected
    // (on the stand-in's main thread).
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public bool PerformItemClick(View view, int position, long id)
        {
            var handled = false;
            Instrumentation.Execute(() =>
            {
                var handler = ItemClick;
                handled = handler != null;
                handler?.Invoke(this, new ItemClickEventArgs(position));
            });
            return handled;
        }

        /// <summary>
        /// ItemSelected is raised on every call, even for the position already selected. A Spinner
        /// on Android reports only a change of selection.
        /// </summary>
        public void SetSelection(int position) => Instrumentation.Execute(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position)));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) => Position = position;

            public int Position { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(int position) : base(position) { }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    // Stars; a change of Rating (the user's tap) raises RatingBarChange.
    public class RatingBar : View
    {
        private float _rating;

        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler RatingBarChange;

        public float Rating
        {
            get => _rating;
            set
            {
                if (_rating == value) return;
                _rating = value;
                RatingBarChange?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public enum ToastLength
    {
        Short = 0
    }

    // Show() prints "[toast] text" and adds the text to Instrumentation.Toasts.
    public class Toast : Java.Lang.Object
    {
        private Toast(string text) => Text = text;

        public string Text { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Instrumentation.ShowToast(Text);
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) => Text = text;

        public string Text { get; }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageView
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Internal
{
    public class ScrimInsetsFrameLayout
    {
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout
    {
        public string Error { get; set; }
    }
}

namespace n2jSoft.Iconify.Droid
{
    // Registers icon fonts: Iconify.With<FontAwesomeIcons>("...ttf").With<MaterialIcons>("...ttf"). T is an enum of
    // icon names. Nothing is drawn here.
    public static class Iconify
    {
        public static IconifyInitializer With<T>(string fontPath) where T : struct, Enum => IconifyInitializer.Instance;

        public sealed class IconifyInitializer
        {
            internal static readonly IconifyInitializer Instance = new IconifyInitializer();

            private IconifyInitializer() { }

            public IconifyInitializer With<T>(string fontPath) where T : struct, Enum => Iconify.With<T>(fontPath);
        }
    }

    // An icon ("md-add", "fa-bolt"...) as a drawable; nothing is drawn here.
    public class IconDrawable : Drawable
    {
        public IconDrawable(Context context, string iconKey) { }

        public IconDrawable SizeDp(int size) => this;

        public IconDrawable Color(global::Android.Graphics.Color color) => this;
    }
}

namespace n2jSoft.Iconify.Droid.Widget
{
    // Text holding {md-...} / {fa-...} tokens; kept as written.
    public class IconTextView : TextView
    {
        public IconTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class IconButton : Button
    {
        public IconButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace n2jSoft.Iconify.Fonts
{
    public enum FontAwesomeIcons
    {
    }

    public enum MaterialIcons
    {
    }
}

namespace LibVLCSharp.Platforms.Android
{
    // The surface a LibVLC MediaPlayer draws into; here it only holds the player.
    public class VideoView : View, LibVLCSharp.Shared.IVideoView
    {
        public VideoView(Context context) : base(context) { }
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public LibVLCSharp.Shared.MediaPlayer MediaPlayer { get; set; }
    }
}
