// Stand-in for Acr.UserDialogs: the loading indicator, whose text the host's screen shows while it is up.
namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string message = null);
        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        // Text of the loading indicator; null when none is shown. Read by the screen.
        public static string LoadingMessage { get; private set; }

        public void ShowLoading(string message = null) => LoadingMessage = message ?? "";

        public void HideLoading() => LoadingMessage = null;
    }
}
