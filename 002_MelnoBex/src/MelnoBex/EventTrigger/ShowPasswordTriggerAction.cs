/*
 * Trigger action for an ImageButton. Each tap flips HidePassword and sets the button image to
 * HideIcon while it is true, ShowIcon otherwise. HidePassword starts true, so the first tap sets
 * it false and shows ShowIcon. Every set raises PropertyChanged, so a binding to HidePassword
 * follows the toggle.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace MelnoBex.EventTrigger
{
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        private bool _hidePassword = true;

        public string ShowIcon { get; set; }
        public string HideIcon { get; set; }

        public bool HidePassword
        {
            get => _hidePassword;
            set
            {
                _hidePassword = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void Invoke(ImageButton sender)
        {
            HidePassword = !HidePassword;
            sender.Source = HidePassword ? HideIcon : ShowIcon;
        }
    }
}
