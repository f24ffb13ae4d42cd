/*
 * Does no credential check: running LoginCommand only raises LoginSuccessful with a null argument.
 * An empty default handler keeps that raise from failing when nothing has subscribed.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using System;

namespace PribeVio.TESSALink.ViewModels.Login {
    public class LoginViewModel : ViewModel, ILoginViewModel {
        public LoginViewModel(ICurrentUser currentUser) : base(currentUser) {
            LoginCommand = new RelayCommand(OnLogin);
        }

        public event Action<object> LoginSuccessful = e => { };

        public RelayCommand LoginCommand { get; private set; }

        public void OnLogin() {
            LoginSuccessful(null);
        }
    }
}
