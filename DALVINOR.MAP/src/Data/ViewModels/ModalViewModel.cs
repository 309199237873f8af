/*
 * Holds plain settable values for a modal: a label text and two answer flags.
 */
namespace DALVINOR.MAP.Data.ViewModels
{
    public class ModalViewModel : ViewModelBase
    {
        public bool SaveAnswerSetting { get; set; }
        public bool GetLatestAnswer { get; set; }
        public string LabelText { get; set; }
    }
}
