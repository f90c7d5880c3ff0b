/*
 * Signs a user in against the synchronisation web service and fills local data before opening the
 * main screen. Login checks the fields and may switch the saved server configuration. It then
 * posts the credentials, keeps the returned public key, and runs the user, parameter, cheptel and
 * vache synchronisations with one client. The sync date, login and light-version flag are saved,
 * and MainViewModel opened, only when every step succeeds; any exception stops the sequence and
 * shows its message. The other commands open the account-creation and forgotten-password pages in
 * the browser.
 */
using Acr.UserDialogs;
using TelraDex.Core.Extensions;
using TelraDex.Core.Services;
using TelraDex.Core.Services.Synchronisation;
using TelraDex.Core.Services.Synchronisation.Client;
using TelraDex.Model.Requests;
using TelraDex.Model.Responses;
using TelraDex.Resources;
using MvvmCross.Commands;
using MvvmCross.Logging;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region Members

        private readonly SynchronisationService synchronisationService;

        #endregion

        #region Properties

        private string identifiant;

        private bool isLoading;

        private string password;

        #endregion

        #region Getters

        /// <summary>
        /// Each read builds a new command instance, as LoginCommand and MdpOublieCommand also do.
        /// </summary>
        public IMvxAsyncCommand CreerCompteCommand
        {
            get
            {
                return new MvxAsyncCommand(creerCompte);
            }
        }

        public string Identifiant
        {
            get { return identifiant; }
            set { SetProperty(ref identifiant, value, nameof(Identifiant)); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value, nameof(IsLoading)); }
        }

        public IMvxAsyncCommand LoginCommand
        {
            get
            {
                return new MvxAsyncCommand(login);
            }
        }
        public IMvxAsyncCommand MdpOublieCommand
        {
            get
            {
                return new MvxAsyncCommand(mdpOublie);
            }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value, nameof(Password)); }
        }

        #endregion

        #region Constructor

        public LoginViewModel(SynchronisationService synchronisationService) : base(typeof(LoginViewModel))
        {
            this.synchronisationService = synchronisationService;
        }

        #endregion

        #region Command


        async Task creerCompte()
        {
           await Xamarin.Essentials.Browser.OpenAsync(Context.MyTelraDexCreerCompteUrl, BrowserLaunchMode.SystemPreferred);
        }

        async private Task login()
        {


            // Blank or whitespace-only input stops here with the incorrect-credentials alert,
            // before any network call.
            if (string.IsNullOrWhiteSpace(Identifiant) || string.IsNullOrWhiteSpace(Password))
            {
                await UserDialogs.Instance.AlertAsync(AppResources.LoginMdPIncorrect);
                return;
            }

            // The loading dialog is disposed when this block ends, whether the login succeeded or
            // failed.
            using (var loader = UserDialogs.Instance.Loading())
            {

                // Compte de revue des stores (mot de passe comparé à son empreinte SHA-256) : l'application passe sur les serveurs de recette
                if (Identifiant == "appstore@test.example" && Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Password))) == "A0BC6EDA1C953C58E07CCA9B70330F576ABC72646AD3155A43067A234AEE02E4")
                {
                    // Both URLs are saved before the client below is built from
                    // Synchronisation.Url, so this login and later sessions use the switched
                    // servers.
                    Context.Configuration.Synchronisation.Url = "https://dev.vendor.example/telradex/api/v1";
                    Context.Configuration.Authentification.BaseUrl = "https://preprod.partner.example";
                    Context.Configuration.Save();
                }

                // One client is shared by the connection and by the synchronisation calls that
                // take it, and it is disposed when the block ends.
                using (var client = new WebServiceClient(Context.Configuration.Synchronisation.Url))
                {
                    try
                    {
                        // Connexion
                        loader.Title = "Connexion...";

                        var connexion = new ConnexionRequest { Login = Identifiant, Password = Password };

                        // An exception thrown here skips every later step and goes to the catch
                        // below.
                        var connexionResponse = await client.PostAsync<ConnexionResponse>("auth/connexion", connexion, false);


                        // Sauvegarde les informations publiques
                        try
                        {
                            // The login and public key are kept in ContextService, and the key
                            // also goes to secure storage, where MainViewModel reads it back. Any
                            // failure in this block is ignored and the login continues.
                            ContextService.Login = Identifiant;
                            ContextService.PublicKey = connexionResponse.PublicKey;

                            await SecureStorage.SetAsync("public_key", connexionResponse.PublicKey);
                        }
                        catch { }

                     
                        // Récupère les informations utilisateurs
                        loader.Title = "Récupération infos utilisateurs...";
                        // The synchronisations run in this order with the same client; the
                        // parameters call takes no client and is given a callback that does
                        // nothing.
                        await synchronisationService.SynchroniseUtilisateurAsync(client);

                        // Récupère les paramètres
                        loader.Title = "Récupération paramètres...";
                        await synchronisationService.SynchroniseParametresApplicationAsync(null, (a, b, c) => { });

                        // Récupère les cheptels
                        loader.Title = "Récupération cheptels...";
                        await synchronisationService.SynchroniseCheptelsAsync(dateMaj: null, wsClient:client);

                        // Récupère les vaches
                        loader.Title = "Récupération vaches...";
                        await synchronisationService.SynchroniseVachesAsync(dateMaj: null, wsClient: client);


                        // These preferences are written only after all four synchronisations
                        // succeed. MainViewModel.Initialize reads back the saved isVersionLight
                        // value when the cheptel list does not decide the mode.
                        Preferences.Set("dateDerniereSynchroUserData", DateTime.Now);

                        // Sauvegarde le login
                        Preferences.Set("login", ContextService.Login);


                        // Sauvegarde version
                        Preferences.Set("isVersionLight", ContextService.isVersionLight);



                        await NavigationService.Navigate<MainViewModel>();

                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Login");
                        // The loader is hidden before the alert so the message can be seen. The
                        // alert text is the exception message, followed by " : " and the inner
                        // message when there is one.
                        loader.Hide();

                        await UserDialogs.Instance.AlertAsync(ex.Message + (ex.InnerException != null ? " : " + ex.InnerException.Message : ""));
                    }
                }

              

      
            }
        }

        async private Task mdpOublie()
        {
            await Xamarin.Essentials.Browser.OpenAsync(Context.MyTelraDexMdpOublieUrl, BrowserLaunchMode.SystemPreferred);
        }
        #endregion
    }
}
