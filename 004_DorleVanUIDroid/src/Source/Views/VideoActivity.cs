/*
 * A full-screen activity that plays the video whose URI string arrives in the intent under
 * IntentKeyVideoUri. Playback starts at once with a media controller whose close icon finishes the
 * activity. Playback is stopped on pause, and nothing here restarts it.
 */
using Android.App;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using DorleVan.UI.Droid.Source.Controls;
using DorleVan.Localization;

namespace DorleVan.UI.Droid.Source.Views
{
    [Activity (Label = "VideoActivity")]
    public sealed class VideoActivity : Activity
    {
        public const string IntentKeyVideoUri = "intent_key_video_uri";
        
        public VideoActivity()
        {
        }

        public VideoActivity(System.IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        private VideoView _videoView; 
        private CloseableMediaController _mediaController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The fullscreen flag is set before base.OnCreate and before the content is set, so
            // the window opens without the status bar.
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_video);

            InitVideoView();
        }

        private void InitVideoView()
        {
            var videoUri = Intent.GetStringExtra(IntentKeyVideoUri);
            _mediaController = new CloseableMediaController(this);
            // Close forwards to the controller icon's Click event, so tapping the icon calls Close
            // below.
            _mediaController.Close += Close;
            
            _videoView = FindViewById<VideoView>(Resource.Id.videoView);
            // Uri here is Android.Net.Uri, which parses the raw string from the intent extra.
            _videoView.SetVideoURI(Uri.Parse(videoUri));
            _videoView.SetMediaController(_mediaController);
            _videoView.Start();
            _videoView.SetAccessibilityLabel(Translations.acc_label_video);
            _videoView.SetAccessibilityHint(Translations.acc_hint_video, null);
        }

        private void Close(object sender, System.EventArgs e)
        {
            Finish();
            // The handler is removed after Finish so that the icon's click event no longer holds a
            // reference to this activity.
            _mediaController.Close -= Close;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Playback is stopped on every pause, and no OnResume is defined, so returning to the
            // activity does not restart the video.
            _videoView.StopPlayback();
        }
    }
}
