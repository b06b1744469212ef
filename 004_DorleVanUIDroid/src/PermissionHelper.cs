/*
 * Runs an Android runtime permission check for an activity or a fragment and reports the outcome
 * through a granted or denied event. CheckPermission stores the request code, then either raises
 * the granted event at once or asks for the permission, first showing an explanation dialog when
 * Android recommends one and both dialog texts are set. Results come back through an observable of
 * (request code, permissions, grant results) tuples, filtered to the stored code. Instances come
 * from the nested Builder, which fills the private fields after the constructor subscribes.
 * Handlers should be attached before CheckPermission, since the granted event can fire during that
 * call.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.UI.Droid.ViewUtils;
using Splat;
using Fragment = AndroidX.Fragment.App.Fragment;
#nullable enable

namespace DorleVan.UI.Droid
{
    public class PermissionHelper
    {
        /// <summary>
        /// The request codes match results to requests, so each must stay distinct from the others.
        /// </summary>
        public const int RequestCodeDefault = 0;

        public const int RequestCodeAccessFineLocation = 1;

        public const int RequestCodeSendSms = 2;

        public const int RequestCodeWriteExternalStorage = 3;

        private Activity _activity;
        private Fragment? _fragment;
        private int _requestCode;
        private string? _explanationDialogTitle;
        private string? _explanationDialogMessage;

        public event EventHandler PermissionGrantedEvent;

        public event EventHandler PermissionDeniedEvent;
            
        /// <summary>
        /// The filter reads _requestCode each time a result arrives, so it follows the most recent
        /// CheckPermission call rather than the value held at construction. With a null observable,
        /// only the already-granted path can raise an event.
        /// </summary>
        private PermissionHelper(IObservable<Tuple<int, string[], Permission[]>> permissionsResult)
        {
            if (permissionsResult != null)
            {
                permissionsResult
                    .Where(result => result.Item1 == _requestCode && result.Item3.Any())
                    .Select(result => result.Item3[0])
                    .SubscribeSafe(HandlePermissionResult);
            }
        }

        /// <summary>
        /// The argument is a grant result, and anything other than Granted raises the denied event.
        /// </summary>
        private void HandlePermissionResult(Permission requestCode)
        {
            if (requestCode == Permission.Granted)
            {
                PermissionGrantedEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                PermissionDeniedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsPermissionGranted(string permission)
        {
            return IsPermissionGranted(_activity, permission);
        }
        
        public static bool IsPermissionGranted(Context context, string permission)
        {
            // Below API 23 permissions are granted at install time, so the check always reports
            // granted there.
            return global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.M ||
                   context.CheckSelfPermission(permission) == Permission.Granted;
        }

        public void CheckPermission(string permission, int requestCode)
        {
            // The code is stored before anything else so the result filter matches the request
            // about to be made.
            _requestCode = requestCode;
            
            if (IsPermissionGranted(permission))
            {
                PermissionGrantedEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                HandleRequestPermission(permission);
            }
        }

        private void HandleRequestPermission(string permission)
        {
            if (ShouldShowExplanationDialog(permission))
            {
                // Ignore discards the returned task; the dialog is awaited inside it, and the
                // permission is requested only after it closes.
                ShowPermissionExplanationDialog(permission).Ignore();
            }
            else
            {
                RequestPermission(permission);
            }
        }

        private bool ShouldShowExplanationDialog(string permission)
        {
            // The rationale dialog needs both a title and a message; without either, the
            // permission is requested directly.
            return _activity.ShouldShowRequestPermissionRationale(permission)
                   && !string.IsNullOrEmpty(_explanationDialogTitle)
                   && !string.IsNullOrEmpty(_explanationDialogMessage);
        }

        private async Task ShowPermissionExplanationDialog(string permission)
        {
            var userInteractionService = Locator.Current.GetService<IUserInteractionService>();
            var userInfo = new UserInfoBuilder()
                .WithTitle(_explanationDialogTitle)
                .WithMessage(_explanationDialogMessage)
                .WithDefaultButton(Translations.got_it)
                .Build();

            await userInteractionService.ShowAsDialogAsync(userInfo);
            RequestPermission(permission);
        }

        private void RequestPermission(string permission)
        {
            // A helper built from a fragment requests through that fragment so the result goes to
            // the fragment's callback; otherwise the activity is used.
            if (_fragment == null)
            {
                _activity.RequestPermissions(new[] {permission}, _requestCode);
            }
            else
            {
                _fragment.RequestPermissions(new[] {permission}, _requestCode);
            }
        }

        public class Builder
        {
            private readonly Activity _activity;
            private readonly Fragment? _fragment;
            private readonly IObservable<Tuple<int, string[], Permission[]>> _permissionsResult;
            private string? _explanationDialogTitle;
            private string? _explanationDialogMessage;

            public Builder(Activity activity, IObservable<Tuple<int, string[], Permission[]>> permissionsResult)
            {
                _activity = activity;
                _permissionsResult = permissionsResult;
            }

            public Builder(Fragment fragment, IObservable<Tuple<int, string[], Permission[]>> permissionsResult)
            {
                // The activity is read from the fragment when the Builder is created, so the
                // fragment should already be attached at that point.
                _activity = fragment.Activity;
                _fragment = fragment;
                _permissionsResult = permissionsResult;
            }

            public Builder SetExplanationDialogTitle(string title)
            {
                _explanationDialogTitle = title;
                return this;
            }
            
            public Builder SetExplanationDialogMessage(string message)
            {
                _explanationDialogMessage = message;
                return this;
            }

            /// <summary>
            /// Passing the observable to the constructor before the initializer sets the fields is
            /// workable because the subscription reads those fields only when a result arrives.
            /// </summary>
            public PermissionHelper Build()
            {
                return new PermissionHelper(_permissionsResult)
                {
                    _activity = _activity,
                    _fragment = _fragment,
                    _explanationDialogTitle = _explanationDialogTitle,
                    _explanationDialogMessage = _explanationDialogMessage
                };
            }
        }
    }
}
