// Stand-in for Plugin.Badge: the number on the launcher icon of the stand-in phone.
namespace Plugin.Badge.Abstractions
{
    public interface IBadge
    {
        int Count { get; }

        void SetBadge(int badgeNumber, string title = null);

        void ClearBadge();
    }
}

namespace Plugin.Badge
{
    using Plugin.Badge.Abstractions;

    public static class CrossBadge
    {
        public static IBadge Current { get; } = new LauncherBadge();

        sealed class LauncherBadge : IBadge
        {
            public int Count { get; private set; }

            public void SetBadge(int badgeNumber, string title = null) => Count = badgeNumber;

            public void ClearBadge() => Count = 0;
        }
    }
}
