/*
 * Full-screen activity that plays the video at the URI passed in the intent extra
 * IntentKeyVideoUri. It uses a media controller whose close action finishes the activity, keeps
 * the screen on while resumed, and stops playback when paused.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Android.Controls;
using DorleVan.Shared;
using System;

namespace DorleVan.UI.Android.Views
{
    [Activity(Label = "VideoActivity")]
    public sealed class VideoActivity : Activity
    {
        public const string IntentKeyVideoUri = "intent_key_video_uri";

        public VideoActivity()
        {
        }

        public VideoActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        VideoView _videoView;
        CloseableMediaController mediaController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            UiUtils.OptOutOfEdgeToEdgeEnforcement(this);
            // Fullscreen is set on the window before base.OnCreate and before the content view is
            // inflated.
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_video);

            InitVideoView();
        }

        void InitVideoView()
        {
            var videoUri = Intent.GetStringExtra(IntentKeyVideoUri);

            mediaController = new CloseableMediaController(this);
            mediaController.Close += Close;
            
            _videoView = FindViewById<VideoView>(Resource.Id.VideoView);
            // The URI string comes straight from the extra and is parsed without a check.
            _videoView.SetVideoURI(global::Android.Net.Uri.Parse(videoUri));
            _videoView.SetMediaController(mediaController);
            _videoView.Start();

            _videoView.SetAccessibilityLabel(Shared.Translations.acc_label_video);
            _videoView.SetAccessibilityHint(Shared.Translations.acc_hint_video);
        }

        void Close(object sender, EventArgs e)
        {
            // The handler is detached after Finish, so the controller holds no reference back to
            // this activity.
            Finish();

            mediaController.Close -= Close;
        }

        protected override void OnResume()
        {
            base.OnResume();

            this.KeepScreenOn(true);
        }

        protected override void OnPause()
        {
            base.OnPause();

            this.KeepScreenOn(false);
        
            // Playback is stopped here, and OnResume only restores keep-screen-on; it does not
            // start the video again.
            _videoView.StopPlayback();
        }
    }
}
