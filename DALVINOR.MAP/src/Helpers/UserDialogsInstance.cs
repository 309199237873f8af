/*
 * Holds the dialog service, reading UserDialogs.Instance on first access unless another
 * implementation was assigned; assigning null brings that fallback back.
 */
using Acr.UserDialogs;

namespace DALVINOR.MAP.Helpers
{
    public static class UserDialogsInstance
    {
        private static IUserDialogs _userDialogs;

        public static IUserDialogs Instance
        {
            get { return _userDialogs ?? (_userDialogs = UserDialogs.Instance); }
            set { _userDialogs = value; }
        }
    }
}
