// Stand-in for the Facebook SDK (a sign-in service, not rebuilt). Signing in opens the stand-in's
// sign-in screen; the Device completes or cancels it, and the result reaches the app through the
// activity's OnActivityResult and the callback manager, as with the real SDK. A name always signs in
// as the same user id.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Xamarin.Facebook
{
    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message) { }
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public static class FacebookSdk
    {
        public static void SdkInitialize(Context applicationContext) { }
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        class CallbackManager : ICallbackManager
        {
            public bool OnActivityResult(int requestCode, int resultCode, Intent data)
                => Login.LoginManager.Instance.OnActivityResult(this, requestCode, resultCode);
        }

        public static ICallbackManager Create() => new CallbackManager();
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public string Token { get; internal set; }
    }

    public class Profile
    {
        public static Profile CurrentProfile { get; internal set; }
        public string Name { get; internal set; }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        public AccessToken AccessToken { get; internal set; }
    }

    public class LoginManager
    {
        public const int RequestCode = 64206;
        public static LoginManager Instance { get; } = new LoginManager();

        readonly Dictionary<ICallbackManager, IFacebookCallback> callbacks = new Dictionary<ICallbackManager, IFacebookCallback>();
        Activity signingIn;

        /// <summary>True while the sign-in screen is open.</summary>
        public bool SignInShown => signingIn != null;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) { callbacks[callbackManager] = callback; }

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions) { signingIn = activity; }

        /// <summary>The user signs in as name on the sign-in screen (null: the user cancels it).</summary>
        public void CompleteSignIn(string name)
        {
            var activity = signingIn ?? throw new InvalidOperationException("no sign-in screen is open");
            signingIn = null;
            if (name != null)
            {
                AccessToken.CurrentAccessToken = new AccessToken { UserId = BitConverter.ToUInt32(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(name)), 0).ToString(), Token = Guid.NewGuid().ToString("N") };
                Profile.CurrentProfile = new Profile { Name = name };
            }
            Android.OS.Looper.Run(() => activity.DeliverResult(RequestCode, name != null ? Result.Ok : Result.Canceled, new Intent("sign-in")));
        }

        internal bool OnActivityResult(ICallbackManager manager, int requestCode, int resultCode)
        {
            if (requestCode != RequestCode || !callbacks.TryGetValue(manager, out var callback))
                return false;
            if (resultCode == (int)Result.Ok) callback.OnSuccess(new LoginResult { AccessToken = AccessToken.CurrentAccessToken });
            else callback.OnCancel();
            return true;
        }
    }
}
