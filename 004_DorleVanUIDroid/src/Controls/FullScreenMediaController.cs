/*
 * Adds a full-screen toggle to a VideoView's media controller. The constructor saves the video's
 * current layout params and builds a black backdrop view and an expand icon. SetAnchorView places
 * that icon at the controller's top right. Each tap of the icon flips between stretching the video
 * to its parent over the backdrop, centred vertically, and restoring the saved params with no
 * offset.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using DorleVan.UI.Android;
using DorleVan.UI.Android.Controls;

namespace DorleVan.UI.Droid.Controls
{
    public class FullScreenMediaController : MediaController
    {
        readonly VideoView _videoView;
        /// <summary>
        /// Captured once in the constructor, so the video view must already have its final layout
        /// params when the controller is created.
        /// </summary>
        ViewGroup.LayoutParams _initialVideoLayoutParams;
        ViewGroup.LayoutParams _fullScreenVideoLayoutParams;
        IconView _fullScreenIcon;
        View _backgroundView;
        /// <summary>
        /// Set by each icon tap and read right after to choose the branch.
        /// </summary>
        bool _isInFullScreen;

        public FullScreenMediaController(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public FullScreenMediaController(Context context, VideoView videoView) : base(context)
        {
            _videoView = videoView;

            InitLayoutParams();
            InitBackgroundView();
            InitFullScreenIcon();
        }

        void InitLayoutParams()
        {
            _initialVideoLayoutParams = _videoView.LayoutParameters;
            _fullScreenVideoLayoutParams = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        }

        void InitBackgroundView() 
        {
            _backgroundView = new View(Context);
            _backgroundView.SetBackgroundColor(Color.Black);
        }

        void InitFullScreenIcon()
        {
            // Ten density-independent units turned into pixels; for example, density 3 gives 30 px
            // on each side.
            int iconPadding = (int)(Context.Resources.DisplayMetrics.Density * 10);

            _fullScreenIcon = new IconView(Context);
            _fullScreenIcon.Icon = Context.GetString(Resource.String.iconExpand);
            _fullScreenIcon.IconSize = 28.ToDip(Context);
            _fullScreenIcon.SetPadding(iconPadding, iconPadding, iconPadding, iconPadding);
            _fullScreenIcon.SetTintColor(Color.White);

            _fullScreenIcon.Click += (sender, e) =>
            {
                HandleFullScreen();
            };
        }

        void HandleFullScreen()
        {
            _isInFullScreen = !_isInFullScreen;

            if (_isInFullScreen)
            {
                var parent = (ViewGroup)_videoView.Parent;
                // The black view is added to the video's own parent, and the video is brought in
                // front of it, so everything else in the parent is covered.
                parent.AddView(_backgroundView);
                parent.BringChildToFront(_videoView);

                _fullScreenIcon.Icon = Context.GetString(Resource.String.iconShrink);

                _videoView.LayoutParameters = _fullScreenVideoLayoutParams;
                // Height is read only after the new params have been laid out. For example, a 1920
                // px tall screen and a 1080 px tall video give a TranslationY of (1920 - 1080) / 2
                // = 420.
                _videoView.Post(() =>
                {
                    _videoView.TranslationY = (Context.Resources.DisplayMetrics.HeightPixels - _videoView.Height) / 2;
                });
            }
            else
            {
                var parent = (ViewGroup)_videoView.Parent;
                parent.RemoveView(_backgroundView);

                _fullScreenIcon.Icon = Context.GetString(Resource.String.iconExpand);

                // Returning the saved params and zeroing the offset undoes both changes made when
                // entering full screen.
                _videoView.LayoutParameters = _initialVideoLayoutParams;
                _videoView.TranslationY = 0;
            }
        }

        public override void SetAnchorView(View view)
        {
            // The base call runs first. The icon is then added as an extra child of the
            // controller, pinned to its top right corner.
            base.SetAnchorView(view);

            var anchorViewParams = new FrameLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) { Gravity = GravityFlags.Right | GravityFlags.Top };
            AddView(_fullScreenIcon, anchorViewParams);
        }
    }
}
