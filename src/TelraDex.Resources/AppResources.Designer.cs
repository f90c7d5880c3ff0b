namespace TelraDex.Resources {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou regénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TelraDex.Resources.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string About_Titre {
            get {
                return ResourceManager.GetString("About_Titre", resourceCulture);
            }
        }
        
        public static string Affichage {
            get {
                return ResourceManager.GetString("Affichage", resourceCulture);
            }
        }
        
        public static string Animal {
            get {
                return ResourceManager.GetString("Animal", resourceCulture);
            }
        }
        
        public static string Animal_Suppression {
            get {
                return ResourceManager.GetString("Animal_Suppression", resourceCulture);
            }
        }
        
        public static string Animal_SuppressionConfirm {
            get {
                return ResourceManager.GetString("Animal_SuppressionConfirm", resourceCulture);
            }
        }
        
        public static string Animal_SuppressionOK {
            get {
                return ResourceManager.GetString("Animal_SuppressionOK", resourceCulture);
            }
        }
        
        public static string AnimalCourant {
            get {
                return ResourceManager.GetString("AnimalCourant", resourceCulture);
            }
        }
        
        public static string AnimalCreation_CorrigerErreurs {
            get {
                return ResourceManager.GetString("AnimalCreation_CorrigerErreurs", resourceCulture);
            }
        }
        
        public static string AnimalCreation_MessageLongueur {
            get {
                return ResourceManager.GetString("AnimalCreation_MessageLongueur", resourceCulture);
            }
        }
        
        public static string AnimalInexistant {
            get {
                return ResourceManager.GetString("AnimalInexistant", resourceCulture);
            }
        }
        
        public static string AnimalSpecifique {
            get {
                return ResourceManager.GetString("AnimalSpecifique", resourceCulture);
            }
        }
        
        public static string Annuler {
            get {
                return ResourceManager.GetString("Annuler", resourceCulture);
            }
        }
        
        public static string Appuyez_Encore {
            get {
                return ResourceManager.GetString("Appuyez_Encore", resourceCulture);
            }
        }
        
        public static string Appuyez_Encore_Fin {
            get {
                return ResourceManager.GetString("Appuyez_Encore_Fin", resourceCulture);
            }
        }
        
        public static string AttenteConnexion {
            get {
                return ResourceManager.GetString("AttenteConnexion", resourceCulture);
            }
        }
        
        public static string AucunAnimal {
            get {
                return ResourceManager.GetString("AucunAnimal", resourceCulture);
            }
        }
        
        public static string Autres_Taureaux {
            get {
                return ResourceManager.GetString("Autres_Taureaux", resourceCulture);
            }
        }
        
        public static string Avertissement {
            get {
                return ResourceManager.GetString("Avertissement", resourceCulture);
            }
        }
        
        public static string Besoin_Synchro_Races {
            get {
                return ResourceManager.GetString("Besoin_Synchro_Races", resourceCulture);
            }
        }
        
        public static string ChargementConfigurationErreur {
            get {
                return ResourceManager.GetString("ChargementConfigurationErreur", resourceCulture);
            }
        }
        
        public static string CleWifi {
            get {
                return ResourceManager.GetString("CleWifi", resourceCulture);
            }
        }
        
        public static string CodePays {
            get {
                return ResourceManager.GetString("CodePays", resourceCulture);
            }
        }
        
        public static string Commentaire {
            get {
                return ResourceManager.GetString("Commentaire", resourceCulture);
            }
        }
        
        public static string ConfigurationErreur {
            get {
                return ResourceManager.GetString("ConfigurationErreur", resourceCulture);
            }
        }
        
        public static string Connecte {
            get {
                return ResourceManager.GetString("Connecte", resourceCulture);
            }
        }
        
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        public static string Creertaureau_Titre {
            get {
                return ResourceManager.GetString("Creertaureau_Titre", resourceCulture);
            }
        }
        
        public static string Creervache_Titre {
            get {
                return ResourceManager.GetString("Creervache_Titre", resourceCulture);
            }
        }
        
        public static string DateCapture {
            get {
                return ResourceManager.GetString("DateCapture", resourceCulture);
            }
        }
        
        public static string DateDernierVelage {
            get {
                return ResourceManager.GetString("DateDernierVelage", resourceCulture);
            }
        }
        
        public static string Deconnecte {
            get {
                return ResourceManager.GetString("Deconnecte", resourceCulture);
            }
        }
        
        public static string defaultSsid {
            get {
                return ResourceManager.GetString("defaultSsid", resourceCulture);
            }
        }
        
        public static string Droitier {
            get {
                return ResourceManager.GetString("Droitier", resourceCulture);
            }
        }
        
        public static string Endo_Indispo {
            get {
                return ResourceManager.GetString("Endo_Indispo", resourceCulture);
            }
        }
        
        public static string Endoscope_DebutCapture {
            get {
                return ResourceManager.GetString("Endoscope_DebutCapture", resourceCulture);
            }
        }
        
        public static string Endoscope_ErreurEnregistrementImage {
            get {
                return ResourceManager.GetString("Endoscope_ErreurEnregistrementImage", resourceCulture);
            }
        }
        
        public static string Endoscope_ErreurEnregistrementVideo {
            get {
                return ResourceManager.GetString("Endoscope_ErreurEnregistrementVideo", resourceCulture);
            }
        }
        
        public static string Endoscope_FinCapture {
            get {
                return ResourceManager.GetString("Endoscope_FinCapture", resourceCulture);
            }
        }
        
        public static string Endoscope_ImageEnregistree {
            get {
                return ResourceManager.GetString("Endoscope_ImageEnregistree", resourceCulture);
            }
        }
        
        public static string Endoscope_NonImplementeEnregistrementVideo {
            get {
                return ResourceManager.GetString("Endoscope_NonImplementeEnregistrementVideo", resourceCulture);
            }
        }
        
        public static string Endoscope_PremiereCo {
            get {
                return ResourceManager.GetString("Endoscope_PremiereCo", resourceCulture);
            }
        }
        
        public static string Endoscope_Titre {
            get {
                return ResourceManager.GetString("Endoscope_Titre", resourceCulture);
            }
        }
        
        public static string Erreur {
            get {
                return ResourceManager.GetString("Erreur", resourceCulture);
            }
        }
        
        public static string ErreurInterne {
            get {
                return ResourceManager.GetString("ErreurInterne", resourceCulture);
            }
        }
        
        public static string ErreurSauvegarde {
            get {
                return ResourceManager.GetString("ErreurSauvegarde", resourceCulture);
            }
        }
        
        public static string ErreurSQL {
            get {
                return ResourceManager.GetString("ErreurSQL", resourceCulture);
            }
        }
        
        public static string EtatNotif_Deporte {
            get {
                return ResourceManager.GetString("EtatNotif_Deporte", resourceCulture);
            }
        }
        
        public static string EtatNotif_EnAttente {
            get {
                return ResourceManager.GetString("EtatNotif_EnAttente", resourceCulture);
            }
        }
        
        public static string EtatNotif_EnErreur {
            get {
                return ResourceManager.GetString("EtatNotif_EnErreur", resourceCulture);
            }
        }
        
        public static string EtatNotif_Envoye {
            get {
                return ResourceManager.GetString("EtatNotif_Envoye", resourceCulture);
            }
        }
        
        public static string EtatNotif_Externe {
            get {
                return ResourceManager.GetString("EtatNotif_Externe", resourceCulture);
            }
        }
        
        public static string EtatNotif_Ignore {
            get {
                return ResourceManager.GetString("EtatNotif_Ignore", resourceCulture);
            }
        }
        
        public static string EtatNotif_Renvoyer {
            get {
                return ResourceManager.GetString("EtatNotif_Renvoyer", resourceCulture);
            }
        }
        
        public static string EtatNotif_Valide {
            get {
                return ResourceManager.GetString("EtatNotif_Valide", resourceCulture);
            }
        }
        
        public static string Favs_Cheptel {
            get {
                return ResourceManager.GetString("Favs_Cheptel", resourceCulture);
            }
        }
        
        public static string FicVache_Media {
            get {
                return ResourceManager.GetString("FicVache_Media", resourceCulture);
            }
        }
        
        public static string FicVache_Mere {
            get {
                return ResourceManager.GetString("FicVache_Mere", resourceCulture);
            }
        }
        
        public static string FicVache_Pere {
            get {
                return ResourceManager.GetString("FicVache_Pere", resourceCulture);
            }
        }
        
        public static string FicVache_Titre {
            get {
                return ResourceManager.GetString("FicVache_Titre", resourceCulture);
            }
        }
        
        public static string FiltrerPar {
            get {
                return ResourceManager.GetString("FiltrerPar", resourceCulture);
            }
        }
        
        public static string FonctionnaliteAbsente {
            get {
                return ResourceManager.GetString("FonctionnaliteAbsente", resourceCulture);
            }
        }
        
        public static string Galerie_Titre {
            get {
                return ResourceManager.GetString("Galerie_Titre", resourceCulture);
            }
        }
        
        public static string Gaucher {
            get {
                return ResourceManager.GetString("Gaucher", resourceCulture);
            }
        }
        
        public static string Gerer_Connexion {
            get {
                return ResourceManager.GetString("Gerer_Connexion", resourceCulture);
            }
        }
        
        public static string Historique {
            get {
                return ResourceManager.GetString("Historique", resourceCulture);
            }
        }
        
        public static string IANull {
            get {
                return ResourceManager.GetString("IANull", resourceCulture);
            }
        }
        
        public static string Langage_Choix {
            get {
                return ResourceManager.GetString("Langage_Choix", resourceCulture);
            }
        }
        
        public static string Langage_Titre {
            get {
                return ResourceManager.GetString("Langage_Titre", resourceCulture);
            }
        }
        
        public static string Langue {
            get {
                return ResourceManager.GetString("Langue", resourceCulture);
            }
        }
        
        public static string Last_IA {
            get {
                return ResourceManager.GetString("Last_IA", resourceCulture);
            }
        }
        
        public static string Liste_taureaux {
            get {
                return ResourceManager.GetString("Liste_taureaux", resourceCulture);
            }
        }
        
        public static string ListeIA_DernierMois {
            get {
                return ResourceManager.GetString("ListeIA_DernierMois", resourceCulture);
            }
        }
        
        public static string ListeIA_EnErreur {
            get {
                return ResourceManager.GetString("ListeIA_EnErreur", resourceCulture);
            }
        }
        
        public static string ListeIA_Menu {
            get {
                return ResourceManager.GetString("ListeIA_Menu", resourceCulture);
            }
        }
        
        public static string ListeIA_NonTransmise {
            get {
                return ResourceManager.GetString("ListeIA_NonTransmise", resourceCulture);
            }
        }
        
        public static string ListeIA_Titre {
            get {
                return ResourceManager.GetString("ListeIA_Titre", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string LocalisationNonActive {
            get {
                return ResourceManager.GetString("LocalisationNonActive", resourceCulture);
            }
        }
        
        public static string Login_ActionButton {
            get {
                return ResourceManager.GetString("Login_ActionButton", resourceCulture);
            }
        }
        
        public static string Login_DialogErreur {
            get {
                return ResourceManager.GetString("Login_DialogErreur", resourceCulture);
            }
        }
        
        public static string Login_DialogTitre {
            get {
                return ResourceManager.GetString("Login_DialogTitre", resourceCulture);
            }
        }
        
        public static string Login_Identifiant {
            get {
                return ResourceManager.GetString("Login_Identifiant", resourceCulture);
            }
        }
        
        public static string Login_Login {
            get {
                return ResourceManager.GetString("Login_Login", resourceCulture);
            }
        }
        
        public static string Login_MotDePasse {
            get {
                return ResourceManager.GetString("Login_MotDePasse", resourceCulture);
            }
        }
        
        public static string Login_Organisme {
            get {
                return ResourceManager.GetString("Login_Organisme", resourceCulture);
            }
        }
        
        public static string Login_Titre {
            get {
                return ResourceManager.GetString("Login_Titre", resourceCulture);
            }
        }
        
        public static string LoginCreerCompte {
            get {
                return ResourceManager.GetString("LoginCreerCompte", resourceCulture);
            }
        }
        
        public static string LoginMdPIncorrect {
            get {
                return ResourceManager.GetString("LoginMdPIncorrect", resourceCulture);
            }
        }
        
        public static string LoginMdpOublie {
            get {
                return ResourceManager.GetString("LoginMdpOublie", resourceCulture);
            }
        }
        
        public static string Main_Quit {
            get {
                return ResourceManager.GetString("Main_Quit", resourceCulture);
            }
        }
        
        public static string Maj_Infos {
            get {
                return ResourceManager.GetString("Maj_Infos", resourceCulture);
            }
        }
        
        public static string Media_SuppressionAll {
            get {
                return ResourceManager.GetString("Media_SuppressionAll", resourceCulture);
            }
        }
        
        public static string Media_SuppressionErreur {
            get {
                return ResourceManager.GetString("Media_SuppressionErreur", resourceCulture);
            }
        }
        
        public static string Media_SuppressionQuestion {
            get {
                return ResourceManager.GetString("Media_SuppressionQuestion", resourceCulture);
            }
        }
        
        public static string MediaNull {
            get {
                return ResourceManager.GetString("MediaNull", resourceCulture);
            }
        }
        
        public static string MediaSupprime {
            get {
                return ResourceManager.GetString("MediaSupprime", resourceCulture);
            }
        }
        
        public static string Nb_jours_abrev {
            get {
                return ResourceManager.GetString("Nb_jours_abrev", resourceCulture);
            }
        }
        
        public static string Nom {
            get {
                return ResourceManager.GetString("Nom", resourceCulture);
            }
        }
        
        public static string NomWifi {
            get {
                return ResourceManager.GetString("NomWifi", resourceCulture);
            }
        }
        
        public static string Non {
            get {
                return ResourceManager.GetString("Non", resourceCulture);
            }
        }
        
        public static string Notif_IA_Texte {
            get {
                return ResourceManager.GetString("Notif_IA_Texte", resourceCulture);
            }
        }
        
        public static string Notif_IA_Titre {
            get {
                return ResourceManager.GetString("Notif_IA_Titre", resourceCulture);
            }
        }
        
        public static string Notif_Synchro_Texte {
            get {
                return ResourceManager.GetString("Notif_Synchro_Texte", resourceCulture);
            }
        }
        
        public static string Notif_Synchro_Texte_SansNombre {
            get {
                return ResourceManager.GetString("Notif_Synchro_Texte_SansNombre", resourceCulture);
            }
        }
        
        public static string Notif_Synchro_Titre {
            get {
                return ResourceManager.GetString("Notif_Synchro_Titre", resourceCulture);
            }
        }
        
        public static string NumeroAnimal {
            get {
                return ResourceManager.GetString("NumeroAnimal", resourceCulture);
            }
        }
        
        public static string NumeroAnimalDejaAttribue {
            get {
                return ResourceManager.GetString("NumeroAnimalDejaAttribue", resourceCulture);
            }
        }
        
        public static string NumeroOfficiel {
            get {
                return ResourceManager.GetString("NumeroOfficiel", resourceCulture);
            }
        }
        
        public static string NumeroTravail {
            get {
                return ResourceManager.GetString("NumeroTravail", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string Oui {
            get {
                return ResourceManager.GetString("Oui", resourceCulture);
            }
        }
        
        public static string Parametres_Autorisations {
            get {
                return ResourceManager.GetString("Parametres_Autorisations", resourceCulture);
            }
        }
        
        public static string Parametres_Avances {
            get {
                return ResourceManager.GetString("Parametres_Avances", resourceCulture);
            }
        }
        
        public static string Parametres_ConnexionEndoscope {
            get {
                return ResourceManager.GetString("Parametres_ConnexionEndoscope", resourceCulture);
            }
        }
        
        public static string Parametres_Ecran {
            get {
                return ResourceManager.GetString("Parametres_Ecran", resourceCulture);
            }
        }
        
        public static string Parametres_IPAdresse {
            get {
                return ResourceManager.GetString("Parametres_IPAdresse", resourceCulture);
            }
        }
        
        public static string Parametres_MasqueSSID {
            get {
                return ResourceManager.GetString("Parametres_MasqueSSID", resourceCulture);
            }
        }
        
        public static string Parametres_PortMJPEG {
            get {
                return ResourceManager.GetString("Parametres_PortMJPEG", resourceCulture);
            }
        }
        
        public static string Parametres_PortTCP {
            get {
                return ResourceManager.GetString("Parametres_PortTCP", resourceCulture);
            }
        }
        
        public static string Parametres_Profils {
            get {
                return ResourceManager.GetString("Parametres_Profils", resourceCulture);
            }
        }
        
        public static string Parametres_Synchronisation {
            get {
                return ResourceManager.GetString("Parametres_Synchronisation", resourceCulture);
            }
        }
        
        public static string Parametres_Titre {
            get {
                return ResourceManager.GetString("Parametres_Titre", resourceCulture);
            }
        }
        
        public static string Params_Avances_Actives {
            get {
                return ResourceManager.GetString("Params_Avances_Actives", resourceCulture);
            }
        }
        
        public static string Params_Avances_Deja_Actives {
            get {
                return ResourceManager.GetString("Params_Avances_Deja_Actives", resourceCulture);
            }
        }
        
        public static string Preferences_Auth_Recuperer_IA_Externes {
            get {
                return ResourceManager.GetString("Preferences_Auth_Recuperer_IA_Externes", resourceCulture);
            }
        }
        
        public static string Preferences_Auth_Save_Medias {
            get {
                return ResourceManager.GetString("Preferences_Auth_Save_Medias", resourceCulture);
            }
        }
        
        public static string Preferences_Auth_Send_Notifs {
            get {
                return ResourceManager.GetString("Preferences_Auth_Send_Notifs", resourceCulture);
            }
        }
        
        public static string Quit {
            get {
                return ResourceManager.GetString("Quit", resourceCulture);
            }
        }
        
        public static string Race {
            get {
                return ResourceManager.GetString("Race", resourceCulture);
            }
        }
        
        public static string Rechercher {
            get {
                return ResourceManager.GetString("Rechercher", resourceCulture);
            }
        }
        
        public static string ReinitAllParams {
            get {
                return ResourceManager.GetString("ReinitAllParams", resourceCulture);
            }
        }
        
        public static string ReinitAllParamsQuestion {
            get {
                return ResourceManager.GetString("ReinitAllParamsQuestion", resourceCulture);
            }
        }
        
        public static string SaisieIA_Commentaire {
            get {
                return ResourceManager.GetString("SaisieIA_Commentaire", resourceCulture);
            }
        }
        
        public static string SaisieIA_CreerTaureau {
            get {
                return ResourceManager.GetString("SaisieIA_CreerTaureau", resourceCulture);
            }
        }
        
        public static string SaisieIA_Date {
            get {
                return ResourceManager.GetString("SaisieIA_Date", resourceCulture);
            }
        }
        
        public static string SaisieIA_Difficile {
            get {
                return ResourceManager.GetString("SaisieIA_Difficile", resourceCulture);
            }
        }
        
        public static string SaisieIA_Facile {
            get {
                return ResourceManager.GetString("SaisieIA_Facile", resourceCulture);
            }
        }
        
        public static string SaisieIA_IgnorerErreur {
            get {
                return ResourceManager.GetString("SaisieIA_IgnorerErreur", resourceCulture);
            }
        }
        
        public static string SaisieIA_Note {
            get {
                return ResourceManager.GetString("SaisieIA_Note", resourceCulture);
            }
        }
        
        public static string SaisieIA_Sexage {
            get {
                return ResourceManager.GetString("SaisieIA_Sexage", resourceCulture);
            }
        }
        
        public static string SaisieIA_Sexage_Femelle {
            get {
                return ResourceManager.GetString("SaisieIA_Sexage_Femelle", resourceCulture);
            }
        }
        
        public static string SaisieIA_Sexage_Male {
            get {
                return ResourceManager.GetString("SaisieIA_Sexage_Male", resourceCulture);
            }
        }
        
        public static string SaisieIA_Sexage_Non_Sexe {
            get {
                return ResourceManager.GetString("SaisieIA_Sexage_Non_Sexe", resourceCulture);
            }
        }
        
        public static string SaisieIA_SuppressionErreur {
            get {
                return ResourceManager.GetString("SaisieIA_SuppressionErreur", resourceCulture);
            }
        }
        
        public static string SaisieIA_SuppressionQuestion {
            get {
                return ResourceManager.GetString("SaisieIA_SuppressionQuestion", resourceCulture);
            }
        }
        
        public static string SaisieIA_Supprime {
            get {
                return ResourceManager.GetString("SaisieIA_Supprime", resourceCulture);
            }
        }
        
        public static string SaisieIA_SynchroQuestion {
            get {
                return ResourceManager.GetString("SaisieIA_SynchroQuestion", resourceCulture);
            }
        }
        
        public static string SaisieIA_Taureau {
            get {
                return ResourceManager.GetString("SaisieIA_Taureau", resourceCulture);
            }
        }
        
        public static string SaisieIA_Titre {
            get {
                return ResourceManager.GetString("SaisieIA_Titre", resourceCulture);
            }
        }
        
        public static string SaisieIA_Vache {
            get {
                return ResourceManager.GetString("SaisieIA_Vache", resourceCulture);
            }
        }
        
        public static string Selectionner {
            get {
                return ResourceManager.GetString("Selectionner", resourceCulture);
            }
        }
        
        public static string Selvache_NoAnimal {
            get {
                return ResourceManager.GetString("Selvache_NoAnimal", resourceCulture);
            }
        }
        
        public static string Selvache_NoCheptel {
            get {
                return ResourceManager.GetString("Selvache_NoCheptel", resourceCulture);
            }
        }
        
        public static string Selvache_Titre {
            get {
                return ResourceManager.GetString("Selvache_Titre", resourceCulture);
            }
        }
        
        public static string Setup_AvertissementGooglePlaysService_NeedUpdate {
            get {
                return ResourceManager.GetString("Setup_AvertissementGooglePlaysService_NeedUpdate", resourceCulture);
            }
        }
        
        public static string Setup_AvertissementGooglePlaysService_NotInstalled {
            get {
                return ResourceManager.GetString("Setup_AvertissementGooglePlaysService_NotInstalled", resourceCulture);
            }
        }
        
        public static string Setup_RefusLocalisation {
            get {
                return ResourceManager.GetString("Setup_RefusLocalisation", resourceCulture);
            }
        }
        
        public static string Setup_RefusPermission {
            get {
                return ResourceManager.GetString("Setup_RefusPermission", resourceCulture);
            }
        }
        
        public static string Show_Param_Avances {
            get {
                return ResourceManager.GetString("Show_Param_Avances", resourceCulture);
            }
        }
        
        public static string Start_Without_Endo {
            get {
                return ResourceManager.GetString("Start_Without_Endo", resourceCulture);
            }
        }
        
        public static string SuppressionEnCours {
            get {
                return ResourceManager.GetString("SuppressionEnCours", resourceCulture);
            }
        }
        
        public static string Supprimer {
            get {
                return ResourceManager.GetString("Supprimer", resourceCulture);
            }
        }
        
        public static string Synchro_AvecErreurs {
            get {
                return ResourceManager.GetString("Synchro_AvecErreurs", resourceCulture);
            }
        }
        
        public static string Synchro_Complete {
            get {
                return ResourceManager.GetString("Synchro_Complete", resourceCulture);
            }
        }
        
        public static string Synchro_ConnexionServeur {
            get {
                return ResourceManager.GetString("Synchro_ConnexionServeur", resourceCulture);
            }
        }
        
        public static string Synchro_DateDerniereSynchro {
            get {
                return ResourceManager.GetString("Synchro_DateDerniereSynchro", resourceCulture);
            }
        }
        
        public static string Synchro_DejaEnCours {
            get {
                return ResourceManager.GetString("Synchro_DejaEnCours", resourceCulture);
            }
        }
        
        public static string Synchro_DonneesUtilisateur {
            get {
                return ResourceManager.GetString("Synchro_DonneesUtilisateur", resourceCulture);
            }
        }
        
        public static string Synchro_EnAttente {
            get {
                return ResourceManager.GetString("Synchro_EnAttente", resourceCulture);
            }
        }
        
        public static string Synchro_EnCours {
            get {
                return ResourceManager.GetString("Synchro_EnCours", resourceCulture);
            }
        }
        
        public static string Synchro_EnCours_Loading {
            get {
                return ResourceManager.GetString("Synchro_EnCours_Loading", resourceCulture);
            }
        }
        
        public static string Synchro_Envoi {
            get {
                return ResourceManager.GetString("Synchro_Envoi", resourceCulture);
            }
        }
        
        public static string Synchro_EnvoiDonneesGestion {
            get {
                return ResourceManager.GetString("Synchro_EnvoiDonneesGestion", resourceCulture);
            }
        }
        
        public static string Synchro_EnvoiIAs {
            get {
                return ResourceManager.GetString("Synchro_EnvoiIAs", resourceCulture);
            }
        }
        
        public static string Synchro_EnvoiInfosEdel {
            get {
                return ResourceManager.GetString("Synchro_EnvoiInfosEdel", resourceCulture);
            }
        }
        
        public static string Synchro_EnvoiMedias {
            get {
                return ResourceManager.GetString("Synchro_EnvoiMedias", resourceCulture);
            }
        }
        
        public static string Synchro_EnvoiTaureauxLocaux {
            get {
                return ResourceManager.GetString("Synchro_EnvoiTaureauxLocaux", resourceCulture);
            }
        }
        
        public static string Synchro_Erreur {
            get {
                return ResourceManager.GetString("Synchro_Erreur", resourceCulture);
            }
        }
        
        public static string Synchro_Fait {
            get {
                return ResourceManager.GetString("Synchro_Fait", resourceCulture);
            }
        }
        
        public static string Synchro_MajDonnees {
            get {
                return ResourceManager.GetString("Synchro_MajDonnees", resourceCulture);
            }
        }
        
        public static string Synchro_ModeConnection {
            get {
                return ResourceManager.GetString("Synchro_ModeConnection", resourceCulture);
            }
        }
        
        public static string Synchro_Parametres {
            get {
                return ResourceManager.GetString("Synchro_Parametres", resourceCulture);
            }
        }
        
        public static string Synchro_Races {
            get {
                return ResourceManager.GetString("Synchro_Races", resourceCulture);
            }
        }
        
        public static string Synchro_Reinit {
            get {
                return ResourceManager.GetString("Synchro_Reinit", resourceCulture);
            }
        }
        
        public static string Synchro_ReinitConfirm {
            get {
                return ResourceManager.GetString("Synchro_ReinitConfirm", resourceCulture);
            }
        }
        
        public static string Synchro_Succes {
            get {
                return ResourceManager.GetString("Synchro_Succes", resourceCulture);
            }
        }
        
        public static string Synchro_SuppressionMedias {
            get {
                return ResourceManager.GetString("Synchro_SuppressionMedias", resourceCulture);
            }
        }
        
        public static string Synchro_Synchroniser {
            get {
                return ResourceManager.GetString("Synchro_Synchroniser", resourceCulture);
            }
        }
        
        public static string Synchro_Taureaux {
            get {
                return ResourceManager.GetString("Synchro_Taureaux", resourceCulture);
            }
        }
        
        public static string Synchro_Taureaux_Insertion {
            get {
                return ResourceManager.GetString("Synchro_Taureaux_Insertion", resourceCulture);
            }
        }
        
        public static string Synchro_Taureaux_Recuperation {
            get {
                return ResourceManager.GetString("Synchro_Taureaux_Recuperation", resourceCulture);
            }
        }
        
        public static string Synchro_TaureauxFavs {
            get {
                return ResourceManager.GetString("Synchro_TaureauxFavs", resourceCulture);
            }
        }
        
        public static string Synchro_ValidationIA {
            get {
                return ResourceManager.GetString("Synchro_ValidationIA", resourceCulture);
            }
        }
        
        public static string SynchroniserDonnees {
            get {
                return ResourceManager.GetString("SynchroniserDonnees", resourceCulture);
            }
        }
        
        public static string Taureau_Ajout {
            get {
                return ResourceManager.GetString("Taureau_Ajout", resourceCulture);
            }
        }
        
        public static string Taureau_AjoutFav {
            get {
                return ResourceManager.GetString("Taureau_AjoutFav", resourceCulture);
            }
        }
        
        public static string Taureau_CreerMontePrivée {
            get {
                return ResourceManager.GetString("Taureau_CreerMontePrivée", resourceCulture);
            }
        }
        
        public static string Taureau_SupprimerFav {
            get {
                return ResourceManager.GetString("Taureau_SupprimerFav", resourceCulture);
            }
        }
        
        public static string TentativeConnexion {
            get {
                return ResourceManager.GetString("TentativeConnexion", resourceCulture);
            }
        }
        
        public static string TrierPar {
            get {
                return ResourceManager.GetString("TrierPar", resourceCulture);
            }
        }
        
        public static string Txtlg_Erreur {
            get {
                return ResourceManager.GetString("Txtlg_Erreur", resourceCulture);
            }
        }
        
        public static string Txtlg_texte {
            get {
                return ResourceManager.GetString("Txtlg_texte", resourceCulture);
            }
        }
        
        public static string Txtlg_titre {
            get {
                return ResourceManager.GetString("Txtlg_titre", resourceCulture);
            }
        }
        
        public static string Txtlg_validation {
            get {
                return ResourceManager.GetString("Txtlg_validation", resourceCulture);
            }
        }
        
        public static string Validator_Required {
            get {
                return ResourceManager.GetString("Validator_Required", resourceCulture);
            }
        }
        
        public static string VelageNoDate {
            get {
                return ResourceManager.GetString("VelageNoDate", resourceCulture);
            }
        }
        
        public static string VersionLight {
            get {
                return ResourceManager.GetString("VersionLight", resourceCulture);
            }
        }
        
        public static string WS_ConnexionImpossible {
            get {
                return ResourceManager.GetString("WS_ConnexionImpossible", resourceCulture);
            }
        }
        
        public static string WS_ServeurIndisponible {
            get {
                return ResourceManager.GetString("WS_ServeurIndisponible", resourceCulture);
            }
        }
        
        public static string WS_StreamErreur {
            get {
                return ResourceManager.GetString("WS_StreamErreur", resourceCulture);
            }
        }
        
        public static string WS_Timeout {
            get {
                return ResourceManager.GetString("WS_Timeout", resourceCulture);
            }
        }
    }
}
