// Stand-in for Android.Views (views, window, touch events): only the members LorraZo calls.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    [Flags]
    public enum SystemUiFlags
    {
        LightNavigationBar = 0x10,
        LayoutStable = 0x100,
        LightStatusBar = 0x2000
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public class MotionEvent
    {
        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            X = x;
            Y = y;
        }

        public MotionEventActions Action { get; }

        public float X { get; }

        public float Y { get; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // Only the action and coordinates are kept; the times and meta state are ignored,
            // unlike Android's MotionEvent.
            return new MotionEvent(action, x, y);
        }
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundDrawable(Drawable background)
        {
            Background = background;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Always false in this stub, and nothing is delivered, while Android's View passes the
            // event to its touch listener and onTouchEvent.
            return false;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>
        /// Readout: whether a child asked this view not to intercept its touches.
        /// </summary>
        public bool DisallowInterceptTouchEvent { get; private set; }

        public void AddView(View child)
        {
            // Only sets Parent, while Android's ViewGroup also keeps the child in its list and
            // requests a new layout.
            child.Parent = this;
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowInterceptTouchEvent = disallowIntercept;
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public WindowManagerFlags Flags { get; set; }
    }

    /// <summary>
    /// The activity's window. Readouts for the device: Attributes.Flags (Fullscreen hides the status bar),
    /// StatusBarColor and DecorView.SystemUiVisibility (LightStatusBar draws dark icons).
    /// </summary>
    public class Window
    {
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        public Window(Context context)
        {
            DecorView = new ViewGroup(context);
        }

        public ViewGroup DecorView { get; }

        public Color StatusBarColor { get; private set; } = Color.Black;

        public WindowManagerLayoutParams Attributes
        {
            get { return attributes; }
            // Only Flags are copied here, while Android's setAttributes copies the other window
            // parameters too.
            set { attributes = new WindowManagerLayoutParams { Flags = value.Flags }; }
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            attributes.Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            attributes.Flags &= ~flags;
        }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }
    }
}
