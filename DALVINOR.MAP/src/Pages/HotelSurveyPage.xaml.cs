/*
 * Sets up the hotel transport survey page: the constructor builds one view model from the answered
 * survey and its remote notification, adds the survey to the app-wide list of displayed surveys if
 * needed, then passes the stored city code, hotel name and layover date answers to Init.
 */
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Logging;
using Microsoft.AppCenter.Crashes;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HotelSurveyPage : ContentPage
    {
        private readonly HotelTransportSurveyViewModel _viewModel;
        private AnswerBeingShown _currentAnswersBeingShown = AnswerBeingShown.None;
        private ContentView _popupBackground;
        private Frame _answerListViewFrame;
        private ListView _answerListView;
        private Button _okButton;
        private bool _infoFilled;
        private DALVINOR.MAP.Logging.ILogger Logger = DALVINOR.MAP.Logging.Logger.Instance;
        public HotelSurveyPage(HotelTransportAnsweredSurvey answeredSurvey, RemoteNotification hotelSurveyRemoteNotification)
        {
            InitializeComponent();
            // One instance serves as both the binding context and _viewModel, so XAML bindings and
            // code-behind share the same state.
            BindingContext = _viewModel = new HotelTransportSurveyViewModel(answeredSurvey, hotelSurveyRemoteNotification);
            // Matching is by NotificationId rather than object identity, so reopening the same
            // survey adds no second entry.
            if (!App.CurrentlyDisplayedSurveys.Any(x => x.NotificationId == answeredSurvey.NotificationId))
            {
                App.CurrentlyDisplayedSurveys.Add(answeredSurvey);
            }
            Init(answeredSurvey.CityCodeAnswer, answeredSurvey.HotelNameAnswer, answeredSurvey.LayoverDateAnswer);
        }
    }
}
