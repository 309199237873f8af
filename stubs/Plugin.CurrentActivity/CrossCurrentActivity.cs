// Stand-in for Plugin.CurrentActivity: follows the activity in front through the application's
// activity lifecycle callbacks.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Application application);

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : Java.Lang.Object, ICurrentActivity, IActivityLifecycleCallbacks
        {
            bool _registered;

            public Activity Activity { get; set; }

            public void Init(Application application)
            {
                if (_registered)
                    return;
                _registered = true;
                application.RegisterActivityLifecycleCallbacks(this);
            }

            public void Init(Activity activity, Bundle bundle)
            {
                Init(activity.Application);
                Activity = activity;
            }

            public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

            public void OnActivityResumed(Activity activity) => Activity = activity;

            public void OnActivityPaused(Activity activity)
            {
            }

            public void OnActivityDestroyed(Activity activity)
            {
            }
        }
    }
}
