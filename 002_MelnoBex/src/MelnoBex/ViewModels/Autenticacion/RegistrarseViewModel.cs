using MelnoBex.ViewModels.Base;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MelnoBex.ViewModels.Autenticacion
{
    partial class RegistrarseViewModel : BaseViewModel
    {
        string _correoUsuario;
        string _nombreUsuario;
        int _numeroIdentificacion;
        string _contraseñaUsuario;
        string _telefonoCelular;

        string _sexo;
        public string CorreoUsuario
        {
            get => _correoUsuario;
            set
            {
                _correoUsuario = value;
                OnPropertyChanged(nameof(CorreoUsuario));
            }
        }
        public string NombreUsuario
        {
            get => _nombreUsuario;
            set
            {
                _nombreUsuario = value;
                OnPropertyChanged(nameof(NombreUsuario));
            }
        }
        public int NumeroIdentificacion
        {
            get => _numeroIdentificacion;
            set
            {
                _numeroIdentificacion = value;
                OnPropertyChanged(nameof(NumeroIdentificacion));
            }
        }
        public string ContraseñaUsuario
        {
            get => _contraseñaUsuario;
            set
            {
                _contraseñaUsuario = value;
                OnPropertyChanged(nameof(ContraseñaUsuario));
            }
        }
        public string TelefonoCelular
        {
            get => _telefonoCelular;
            set
            {
                _telefonoCelular = value;
                OnPropertyChanged(nameof(TelefonoCelular));
            }
        }
        public string Sexo
        {
            get => _sexo;
            set
            {
                _sexo = value;
                OnPropertyChanged(nameof(Sexo));
            }
        }
        public IAsyncCommand SignupCommand { get; }

        public RegistrarseViewModel()
        {
            SignupCommand = new AsyncCommand(Signup);
        }
    }
}
