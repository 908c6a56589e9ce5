/*
 * Builds a one-window, per-user installer. It copies an application binary and its icon into a
 * chosen folder, writes two config files into the user profile, creates shortcuts and registers an
 * uninstall entry. The constructor lays out the controls, picks the starting language from the
 * system UI culture, and ends by calling ApplyTranslations, which fills the visible text through T
 * from the shared Translations table and currentLang. Picking another entry in the language combo
 * rewrites currentLang and reapplies the texts. Pressing install runs BtnInstall_Click
 * synchronously on the UI thread; it calls CreateShortcut and RegisterUninstall, then closes the
 * form on success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;

namespace MiviRia.Installer
{
    /// <summary>
    /// All state lives in the control fields plus currentLang. Nothing is written to disk or the
    /// registry until the install button is pressed, so closing the form through Cancel before that
    /// leaves the machine unchanged. After a failed install attempt, whatever was written before
    /// the failure stays in place.
    /// </summary>
    public class SetupForm : Form
    {
        /// <summary>
        /// Two-level lookup: the outer key is a lowercase two-letter language code, and the inner
        /// key is a text id such as "title" or "installBtn". The constructor matches the system
        /// culture against the outer keys, and each code here should also appear as a LanguageItem
        /// in the combo box. Otherwise a detected language would set currentLang while the combo
        /// falls back to its first item, so the shown selection and the texts would disagree. The
        /// dictionary is static and readonly, so all form instances share it, and nothing in this
        /// class modifies it after initialization.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Translations = new Dictionary<string, Dictionary<string, string>>
        {
            {
                "cs",
                new Dictionary<string, string>
                {
                    { "title", "Instalace MiviRia v1.0.1 - Bezpečná síť pro seniory a rodinu" },
                    { "badge", "v1.0.1 - Oficiální instalátor" },
                    { "server", "Připojení k oficiální rodinné síti: https://family-network.example" },
                    { "targetFolder", "Cílová složka instalace:" },
                    { "browse", "Procházet..." },
                    { "desktopShortcut", "Vytvořit zástupce s velkou ikonou MiviRia na ploše" },
                    { "startShortcut", "Vytvořit položku MiviRia v nabídce Start" },
                    { "launchAfter", "Spustit aplikaci MiviRia ihned po dokončení instalace" },
                    { "statusReady", "Aplikace bude nakonfigurována pro automatické připojení k https://family-network.example" },
                    { "installBtn", "Nainstalovat MiviRia" },
                    { "cancelBtn", "Zrušit" },
                    { "statusCopying", "Instalace souborů aplikace..." },
                    { "statusDone", "Instalace byla úspěšně dokončena!" },
                    { "msgDone", "Aplikace MiviRia v1.0.1 byla úspěšně nainstalována do Vašeho počítače!\n\nZástupce s logem naleznete na ploše a v nabídce Start.\nAplikace je připojena k síti https://family-network.example." },
                    { "langLabel", "Jazyk instalace / Language:" }
                }
            },
            {
                "sk",
                new Dictionary<string, string>
                {
                    { "title", "Inštalácia MiviRia v1.0.1 - Bezpečná sieť pre seniorov a rodinu" },
                    { "badge", "v1.0.1 - Oficiálny inštalátor" },
                    { "server", "Pripojenie k oficiálnej rodinnej sieti: https://family-network.example" },
                    { "targetFolder", "Cieľový priečinok inštalácie:" },
                    { "browse", "Prehľadávať..." },
                    { "desktopShortcut", "Vytvoriť zástupcu s veľkou ikonou MiviRia na ploche" },
                    { "startShortcut", "Vytvoriť položku MiviRia v ponuke Štart" },
                    { "launchAfter", "Spustiť aplikáciu MiviRia ihneď po dokončení inštalácie" },
                    { "statusReady", "Aplikácia bude nakonfigurovaná pre automatické pripojenie k https://family-network.example" },
                    { "installBtn", "Nainštalovať MiviRia" },
                    { "cancelBtn", "Zrušiť" },
                    { "statusCopying", "Inštalácia súborov aplikácie..." },
                    { "statusDone", "Inštalácia bola úspešne dokončená!" },
                    { "msgDone", "Aplikácia MiviRia v1.0.1 bola úspešne nainštalovaná do Vášho počítača!\n\nZástupcu s logom nájdete na ploche a v ponuke Štart.\nAplikácia je pripojená k sieti https://family-network.example." },
                    { "langLabel", "Jazyk inštalácie / Language:" }
                }
            },
            {
                "de",
                new Dictionary<string, string>
                {
                    { "title", "Installation von MiviRia v1.0.1 - Sicheres Netzwerk für Senioren und Familie" },
                    { "badge", "v1.0.1 - Offizielles Installationsprogramm" },
                    { "server", "Verbindung zum offiziellen Familiennetzwerk: https://family-network.example" },
                    { "targetFolder", "Zielordner für die Installation:" },
                    { "browse", "Durchsuchen..." },
                    { "desktopShortcut", "Verknüpfung mit großem MiviRia-Symbol auf dem Desktop erstellen" },
                    { "startShortcut", "MiviRia-Eintrag im Startmenü erstellen" },
                    { "launchAfter", "MiviRia-App sofort nach Abschluss der Installation starten" },
                    { "statusReady", "Die Anwendung wird für die automatische Verbindung zu https://family-network.example konfiguriert" },
                    { "installBtn", "MiviRia installieren" },
                    { "cancelBtn", "Abbrechen" },
                    { "statusCopying", "Anwendungsdateien werden installiert..." },
                    { "statusDone", "Installation erfolgreich abgeschlossen!" },
                    { "msgDone", "Die Anwendung MiviRia v1.0.1 wurde erfolgreich auf Ihrem Computer installiert!\n\nEine Verknüpfung mit dem Logo finden Sie auf dem Desktop und im Startmenü.\nDie Anwendung ist mit dem Netzwerk https://family-network.example verbunden." },
                    { "langLabel", "Sprache / Language:" }
                }
            },
            {
                "pl",
                new Dictionary<string, string>
                {
                    { "title", "Instalacja MiviRia v1.0.1 - Bezpieczna sieć dla seniorów i rodziny" },
                    { "badge", "v1.0.1 - Oficjalny instalator" },
                    { "server", "Połączenie z oficjalną siecią rodzinną: https://family-network.example" },
                    { "targetFolder", "Folder docelowy instalacji:" },
                    { "browse", "Przeglądaj..." },
                    { "desktopShortcut", "Utwórz skrót z dużą ikoną MiviRia na pulpicie" },
                    { "startShortcut", "Utwórz pozycję MiviRia w menu Start" },
                    { "launchAfter", "Uruchom aplikację MiviRia natychmiast po zakończeniu instalacji" },
                    { "statusReady", "Aplikacja zostanie skonfigurowana do automatycznego łączenia z https://family-network.example" },
                    { "installBtn", "Zainstaluj MiviRia" },
                    { "cancelBtn", "Anuluj" },
                    { "statusCopying", "Instalowanie plików aplikacji..." },
                    { "statusDone", "Instalacja zakończona pomyślnie!" },
                    { "msgDone", "Aplikacja MiviRia v1.0.1 została pomyślnie zainstalowana na Twoim komputerze!\n\nSkrót z logo znajdziesz na pulpicie oraz w menu Start.\nAplikacja jest połączona z siecią https://family-network.example." },
                    { "langLabel", "Język / Language:" }
                }
            },
            {
                "en",
                new Dictionary<string, string>
                {
                    { "title", "MiviRia v1.0.1 Setup - Safe network for seniors and family" },
                    { "badge", "v1.0.1 - Official Installer" },
                    { "server", "Connecting to official family network: https://family-network.example" },
                    { "targetFolder", "Target installation folder:" },
                    { "browse", "Browse..." },
                    { "desktopShortcut", "Create a desktop shortcut with large MiviRia icon" },
                    { "startShortcut", "Create MiviRia entry in the Start menu" },
                    { "launchAfter", "Launch MiviRia application immediately after setup completes" },
                    { "statusReady", "Application will be configured for automatic connection to https://family-network.example" },
                    { "installBtn", "Install MiviRia" },
                    { "cancelBtn", "Cancel" },
                    { "statusCopying", "Installing application files..." },
                    { "statusDone", "Installation successfully completed!" },
                    { "msgDone", "MiviRia v1.0.1 has been successfully installed on your computer!\n\nYou can find the shortcut with logo on your Desktop and in the Start Menu.\nThe application is connected to https://family-network.example." },
                    { "langLabel", "Language:" }
                }
            },
            {
                "uk",
                new Dictionary<string, string>
                {
                    { "title", "Встановлення MiviRia v1.0.1 - Безпечна мережа для людей похилого віку та родини" },
                    { "badge", "v1.0.1 - Офіційний інсталятор" },
                    { "server", "Підключення до офіційної сімейної мережі: https://family-network.example" },
                    { "targetFolder", "Цільова папка встановлення:" },
                    { "browse", "Огляд..." },
                    { "desktopShortcut", "Створити ярлик із великою піктограмою MiviRia на робочому столі" },
                    { "startShortcut", "Створити пункт MiviRia у меню Пуск" },
                    { "launchAfter", "Запустити програму MiviRia одразу після завершення встановлення" },
                    { "statusReady", "Програма буде налаштована на автоматичне підключення до https://family-network.example" },
                    { "installBtn", "Встановити MiviRia" },
                    { "cancelBtn", "Скасувати" },
                    { "statusCopying", "Встановлення файлів програми..." },
                    { "statusDone", "Встановлення успішно завершено!" },
                    { "msgDone", "Програму MiviRia v1.0.1 успішно встановлено на ваш комп'ютер!\n\nЯрлик із логотипом можна знайти на робочому столі та в меню Пуск.\nПрограма підключена до мережі https://family-network.example." },
                    { "langLabel", "Мова / Language:" }
                }
            },
            {
                "fr",
                new Dictionary<string, string>
                {
                    { "title", "Installation de MiviRia v1.0.1 - Réseau sécurisé pour les seniors et la famille" },
                    { "badge", "v1.0.1 - Installateur officiel" },
                    { "server", "Connexion au réseau familial officiel : https://family-network.example" },
                    { "targetFolder", "Dossier cible d'installation :" },
                    { "browse", "Parcourir..." },
                    { "desktopShortcut", "Créer un raccourci avec une grande icône MiviRia sur le bureau" },
                    { "startShortcut", "Créer une entrée MiviRia dans le menu Démarrer" },
                    { "launchAfter", "Lancer l'application MiviRia immédiatement après l'installation" },
                    { "statusReady", "L'application sera configurée pour se connecter automatiquement à https://family-network.example" },
                    { "installBtn", "Installer MiviRia" },
                    { "cancelBtn", "Annuler" },
                    { "statusCopying", "Installation des fichiers de l'application..." },
                    { "statusDone", "Installation terminée avec succès !" },
                    { "msgDone", "L'application MiviRia v1.0.1 a été installée avec succès sur votre ordinateur !\n\nVous trouverez le raccourci sur votre bureau et dans le menu Démarrer.\nL'application est connectée au réseau https://family-network.example." },
                    { "langLabel", "Langue / Language:" }
                }
            },
            {
                "es",
                new Dictionary<string, string>
                {
                    { "title", "Instalación de MiviRia v1.0.1 - Red segura para personas mayores y familias" },
                    { "badge", "v1.0.1 - Instalador oficial" },
                    { "server", "Conexión a la red familiar oficial: https://family-network.example" },
                    { "targetFolder", "Carpeta de destino de instalación:" },
                    { "browse", "Examinar..." },
                    { "desktopShortcut", "Crear un acceso directo con el icono grande de MiviRia en el escritorio" },
                    { "startShortcut", "Crear una entrada de MiviRia en el menú Inicio" },
                    { "launchAfter", "Iniciar la aplicación MiviRia inmediatamente después de la instalación" },
                    { "statusReady", "La aplicación se configurará para conectarse automáticamente a https://family-network.example" },
                    { "installBtn", "Instalar MiviRia" },
                    { "cancelBtn", "Cancelar" },
                    { "statusCopying", "Instalando archivos de la aplicación..." },
                    { "statusDone", "¡Instalación completada con éxito!" },
                    { "msgDone", "¡La aplicación MiviRia v1.0.1 se ha instalado correctamente en su ordenador!\n\nEncontrará el acceso directo en el escritorio y en el menú Inicio.\nLa aplicación está conectada a https://family-network.example." },
                    { "langLabel", "Idioma / Language:" }
                }
            },
            {
                "it",
                new Dictionary<string, string>
                {
                    { "title", "Installazione di MiviRia v1.0.1 - Rete sicura per anziani e famiglie" },
                    { "badge", "v1.0.1 - Installatore ufficiale" },
                    { "server", "Connessione alla rete familiare ufficiale: https://family-network.example" },
                    { "targetFolder", "Cartella di destinazione dell'installazione:" },
                    { "browse", "Sfoglia..." },
                    { "desktopShortcut", "Crea un collegamento con un'icona grande di MiviRia sul desktop" },
                    { "startShortcut", "Crea una voce MiviRia nel menu Start" },
                    { "launchAfter", "Avvia l'applicazione MiviRia immediatamente dopo l'installazione" },
                    { "statusReady", "L'applicazione sarà configurata per connettersi automaticamente a https://family-network.example" },
                    { "installBtn", "Installa MiviRia" },
                    { "cancelBtn", "Annulla" },
                    { "statusCopying", "Installazione dei file dell'applicazione..." },
                    { "statusDone", "Installazione completata con successo!" },
                    { "msgDone", "L'applicazione MiviRia v1.0.1 è stata installata con successo sul tuo computer!\n\nTroverai il collegamento sul desktop e nel menu Start.\nL'applicazione è connessa alla rete https://family-network.example." },
                    { "langLabel", "Lingua / Language:" }
                }
            },
            {
                "nl",
                new Dictionary<string, string>
                {
                    { "title", "Installatie van MiviRia v1.0.1 - Veilig netwerk voor senioren en familie" },
                    { "badge", "v1.0.1 - Officiële installer" },
                    { "server", "Verbinding met officieel familienetwerk: https://family-network.example" },
                    { "targetFolder", "Doelmap voor installatie:" },
                    { "browse", "Bladeren..." },
                    { "desktopShortcut", "Maak een snelkoppeling met een groot MiviRia-pictogram op het bureaublad" },
                    { "startShortcut", "Maak een MiviRia-item in het menu Start" },
                    { "launchAfter", "Start MiviRia-toepassing direct na voltooiing van de installatie" },
                    { "statusReady", "Applicatie wordt geconfigureerd voor automatische verbinding met https://family-network.example" },
                    { "installBtn", "MiviRia installeren" },
                    { "cancelBtn", "Annuleren" },
                    { "statusCopying", "Toepassingsbestanden installeren..." },
                    { "statusDone", "Installatie succesvol voltooid!" },
                    { "msgDone", "MiviRia v1.0.1 is succesvol geïnstalleerd op uw computer!\n\nU vindt de snelkoppeling op uw bureaublad en in het menu Start.\nDe applicatie is verbonden met https://family-network.example." },
                    { "langLabel", "Taal / Language:" }
                }
            },
            {
                "pt",
                new Dictionary<string, string>
                {
                    { "title", "Instalação do MiviRia v1.0.1 - Rede segura para idosos e famílias" },
                    { "badge", "v1.0.1 - Instalador oficial" },
                    { "server", "Conexão à rede familiar oficial: https://family-network.example" },
                    { "targetFolder", "Pasta de destino da instalação:" },
                    { "browse", "Procurar..." },
                    { "desktopShortcut", "Criar um atalho com ícone grande do MiviRia na área de trabalho" },
                    { "startShortcut", "Criar uma entrada do MiviRia no menu Iniciar" },
                    { "launchAfter", "Iniciar a aplicação MiviRia imediatamente após a conclusão da instalação" },
                    { "statusReady", "O aplicativo será configurado para conexão automática a https://family-network.example" },
                    { "installBtn", "Instalar MiviRia" },
                    { "cancelBtn", "Cancelar" },
                    { "statusCopying", "Instalando arquivos do aplicativo..." },
                    { "statusDone", "Instalação concluída com sucesso!" },
                    { "msgDone", "O MiviRia v1.0.1 foi instalado com sucesso no seu computador!\n\nVocê encontrará o atalho na área de trabalho e no menu Iniciar.\nO aplicativo está conectado a https://family-network.example." },
                    { "langLabel", "Idioma / Language:" }
                }
            },
            {
                "sv",
                new Dictionary<string, string>
                {
                    { "title", "Installation av MiviRia v1.0.1 - Tryggt nätverk för seniorer och familj" },
                    { "badge", "v1.0.1 - Officiell installerare" },
                    { "server", "Anslutning till officiellt familjenätverk: https://family-network.example" },
                    { "targetFolder", "Målmapp för installation:" },
                    { "browse", "Bläddra..." },
                    { "desktopShortcut", "Skapa en genväg med stor MiviRia-ikon på skrivbordet" },
                    { "startShortcut", "Skapa en MiviRia-post i Start-menyn" },
                    { "launchAfter", "Starta MiviRia-programmet direkt när installationen är klar" },
                    { "statusReady", "Programmet konfigureras för automatisk anslutning till https://family-network.example" },
                    { "installBtn", "Installera MiviRia" },
                    { "cancelBtn", "Avbryt" },
                    { "statusCopying", "Installerar programfiler..." },
                    { "statusDone", "Installationen har slutförts framgångsrikt!" },
                    { "msgDone", "MiviRia v1.0.1 har installerats på din dator!\n\nDu hittar genvägen på skrivbordet och i Start-menyn.\nProgrammet är anslutet till https://family-network.example." },
                    { "langLabel", "Språk / Language:" }
                }
            },
            {
                "da",
                new Dictionary<string, string>
                {
                    { "title", "Installation af MiviRia v1.0.1 - Sikkert netværk for seniorer og familie" },
                    { "badge", "v1.0.1 - Officielt installationsprogram" },
                    { "server", "Forbindelse til officielt familienetværk: https://family-network.example" },
                    { "targetFolder", "Mappe til installation:" },
                    { "browse", "Gennemse..." },
                    { "desktopShortcut", "Opret en genvej med stort MiviRia-ikon på skrivebordet" },
                    { "startShortcut", "Opret MiviRia i Start-menuen" },
                    { "launchAfter", "Start MiviRia-appen umiddelbart efter installationen" },
                    { "statusReady", "Appen konfigureres til automatisk forbindelse til https://family-network.example" },
                    { "installBtn", "Installer MiviRia" },
                    { "cancelBtn", "Annuller" },
                    { "statusCopying", "Installerer applikationsfiler..." },
                    { "statusDone", "Installationen er fuldført!" },
                    { "msgDone", "MiviRia v1.0.1 er blevet installeret på din computer!\n\nDu finder genvejen på skrivebordet og i Start-menuen.\nAppen er forbundet til https://family-network.example." },
                    { "langLabel", "Sprog / Language:" }
                }
            },
            {
                "fi",
                new Dictionary<string, string>
                {
                    { "title", "MiviRia v1.0.1 -asennus - Turvallinen verkko senioreille ja perheelle" },
                    { "badge", "v1.0.1 - Virallinen asennusohjelma" },
                    { "server", "Yhteys viralliseen perheverkkoon: https://family-network.example" },
                    { "targetFolder", "Asennuksen kohdekansio:" },
                    { "browse", "Selaa..." },
                    { "desktopShortcut", "Luo pikakuvake suurella MiviRia-kuvakkeella työpöydälle" },
                    { "startShortcut", "Luo MiviRia-merkintä Käynnistä-valikkoon" },
                    { "launchAfter", "Käynnistä MiviRia-sovellus heti asennuksen valmistuttua" },
                    { "statusReady", "Sovellus määritetään muodostamaan automaattisesti yhteys osoitteeseen https://family-network.example" },
                    { "installBtn", "Asenna MiviRia" },
                    { "cancelBtn", "Peruuta" },
                    { "statusCopying", "Asennetaan sovellustiedostoja..." },
                    { "statusDone", "Asennus suoritettu onnistuneesti!" },
                    { "msgDone", "MiviRia v1.0.1 on asennettu tietokoneellesi!\n\nLöydät pikakuvakkeen työpöydältä ja Käynnistä-valikosta.\nSovellus on yhdistetty osoitteeseen https://family-network.example." },
                    { "langLabel", "Kieli / Language:" }
                }
            },
            {
                "el",
                new Dictionary<string, string>
                {
                    { "title", "Εγκατάσταση MiviRia v1.0.1 - Ασφαλές δίκτυο για ηλικιωμένους και οικογένεια" },
                    { "badge", "v1.0.1 - Επίσημος εγκαταστάτης" },
                    { "server", "Σύνδεση με το επίσημο οικογενειακό δίκτυο: https://family-network.example" },
                    { "targetFolder", "Φάκελος προορισμού εγκατάστασης:" },
                    { "browse", "Αναζήτηση..." },
                    { "desktopShortcut", "Δημιουργία συντόμευσης με μεγάλο εικονίδιο MiviRia στην επιφάνεια εργασίας" },
                    { "startShortcut", "Δημιουργία καταχώρισης MiviRia στο μενού Έναρξη" },
                    { "launchAfter", "Εκκίνηση της εφαρμογής MiviRia αμέσως μετά την ολοκλήρωση της εγκατάστασης" },
                    { "statusReady", "Η εφαρμογή θα διαμορφωθεί για αυτόματη σύνδεση στο https://family-network.example" },
                    { "installBtn", "Εγκατάσταση MiviRia" },
                    { "cancelBtn", "Άκυρο" },
                    { "statusCopying", "Εγκατάσταση αρχείων εφαρμογής..." },
                    { "statusDone", "Η εγκατάσταση ολοκληρώθηκε με επιτυχία!" },
                    { "msgDone", "Η εφαρμογή MiviRia v1.0.1 εγκαταστάθηκε με επιτυχία στον υπολογιστή σας!\n\nΘα βρείτε τη συντόμευση στην επιφάνεια εργασίας και στο μενού Έναρξη.\nΗ εφαρμογή είναι συνδεδεμένη στο https://family-network.example." },
                    { "langLabel", "Γλώσσα / Language:" }
                }
            },
            {
                "hu",
                new Dictionary<string, string>
                {
                    { "title", "MiviRia v1.0.1 Telepítő - Biztonságos hálózat idősek és családok számára" },
                    { "badge", "v1.0.1 - Hivatalos telepítő" },
                    { "server", "Csatlakozás a hivatalos családi hálózathoz: https://family-network.example" },
                    { "targetFolder", "Telepítés célmappája:" },
                    { "browse", "Tallózás..." },
                    { "desktopShortcut", "Parancsikon létrehozása nagy MiviRia ikonnal az asztalon" },
                    { "startShortcut", "MiviRia bejegyzés létrehozása a Start menüben" },
                    { "launchAfter", "MiviRia alkalmazás indítása közvetlenül a telepítés befejezése után" },
                    { "statusReady", "Az alkalmazás automatikus csatlakozásra lesz beállítva a https://family-network.example címhez" },
                    { "installBtn", "MiviRia telepítése" },
                    { "cancelBtn", "Mégse" },
                    { "statusCopying", "Alkalmazásfájlok telepítése..." },
                    { "statusDone", "A telepítés sikeresen befejeződött!" },
                    { "msgDone", "A MiviRia v1.0.1 sikeresen telepítve lett a számítógépére!\n\nA logóval ellátott parancsikont megtalálja az asztalon és a Start menüben.\nAz alkalmazás csatlakozik a https://family-network.example hálózathoz." },
                    { "langLabel", "Nyelv / Language:" }
                }
            },
            {
                "ro",
                new Dictionary<string, string>
                {
                    { "title", "Instalare MiviRia v1.0.1 - Rețea sigură pentru seniori și familie" },
                    { "badge", "v1.0.1 - Instalator oficial" },
                    { "server", "Conectare la rețeaua oficială a familiei: https://family-network.example" },
                    { "targetFolder", "Dosarul țintă pentru instalare:" },
                    { "browse", "Răsfoiește..." },
                    { "desktopShortcut", "Creează o comandă rapidă cu o pictogramă mare MiviRia pe desktop" },
                    { "startShortcut", "Creează o intrare MiviRia în meniul Start" },
                    { "launchAfter", "Lansează aplicația MiviRia imediat după finalizarea instalării" },
                    { "statusReady", "Aplicația va fi configurată pentru conectare automată la https://family-network.example" },
                    { "installBtn", "Instalează MiviRia" },
                    { "cancelBtn", "Anulează" },
                    { "statusCopying", "Se instalează fișierele aplicației..." },
                    { "statusDone", "Instalarea a fost finalizată cu succes!" },
                    { "msgDone", "Aplicația MiviRia v1.0.1 a fost instalată cu succes pe computerul dumneavoastră!\n\nVeți găsi comanda rapidă pe desktop și în meniul Start.\nAplicația este conectată la https://family-network.example." },
                    { "langLabel", "Limbă / Language:" }
                }
            },
            {
                "bg",
                new Dictionary<string, string>
                {
                    { "title", "Инсталиране на MiviRia v1.0.1 - Безопасна мрежа за възрастни хора и семейства" },
                    { "badge", "v1.0.1 - Официален инсталатор" },
                    { "server", "Връзка с официалната семейна мрежа: https://family-network.example" },
                    { "targetFolder", "Целева папка за инсталиране:" },
                    { "browse", "Преглед..." },
                    { "desktopShortcut", "Създаване на пряк път с голяма икона на MiviRia на работния плот" },
                    { "startShortcut", "Създаване на запис на MiviRia в менюто \"Старт\"" },
                    { "launchAfter", "Стартирайте приложението MiviRia веднага след завършване на инсталацията" },
                    { "statusReady", "Приложението ще бъде конфигурирано за автоматична връзка с https://family-network.example" },
                    { "installBtn", "Инсталирайте MiviRia" },
                    { "cancelBtn", "Отказ" },
                    { "statusCopying", "Инсталиране на файловете на приложението..." },
                    { "statusDone", "Инсталацията завърши успешно!" },
                    { "msgDone", "Приложението MiviRia v1.0.1 беше успешно инсталирано на вашия компютър!\n\nЩе намерите прекия път на работния плот и в менюто \"Старт\".\nПриложението е свързано с https://family-network.example." },
                    { "langLabel", "Език / Language:" }
                }
            },
            {
                "hr",
                new Dictionary<string, string>
                {
                    { "title", "Instalacija MiviRia v1.0.1 - Sigurna mreža za starije osobe i obitelj" },
                    { "badge", "v1.0.1 - Službeni instalater" },
                    { "server", "Povezivanje sa službenom obiteljskom mrežom: https://family-network.example" },
                    { "targetFolder", "Odredišna mapa za instalaciju:" },
                    { "browse", "Pregledaj..." },
                    { "desktopShortcut", "Stvori prečac s velikom ikonom MiviRia na radnoj površini" },
                    { "startShortcut", "Stvori unos za MiviRia u izborniku Start" },
                    { "launchAfter", "Pokreni aplikaciju MiviRia odmah nakon završetka instalacije" },
                    { "statusReady", "Aplikacija će biti konfigurirana za automatsko povezivanje s https://family-network.example" },
                    { "installBtn", "Instaliraj MiviRia" },
                    { "cancelBtn", "Odustani" },
                    { "statusCopying", "Instaliranje datoteka aplikacije..." },
                    { "statusDone", "Instalacija je uspješno završena!" },
                    { "msgDone", "Aplikacija MiviRia v1.0.1 uspješno je instalirana na vaše računalo!\n\nPrečac ćete pronaći na radnoj površini i u izborniku Start.\nAplikacija je povezana s mrežom https://family-network.example." },
                    { "langLabel", "Jezik / Language:" }
                }
            },
            {
                "sl",
                new Dictionary<string, string>
                {
                    { "title", "Namestitev MiviRia v1.0.1 - Varno omrežje za starejše in družino" },
                    { "badge", "v1.0.1 - Uradni namestitveni program" },
                    { "server", "Povezava z uradnim družinskim omrežjem: https://family-network.example" },
                    { "targetFolder", "Ciljna mapa namestitve:" },
                    { "browse", "Prebrskaj..." },
                    { "desktopShortcut", "Ustvari bližnjico z veliko ikono MiviRia na namizju" },
                    { "startShortcut", "Ustvari vnos MiviRia v meniju Start" },
                    { "launchAfter", "Zaženi aplikacijo MiviRia takoj po končani namestitvi" },
                    { "statusReady", "Aplikacija bo nastavljena za samodejno povezovanje s https://family-network.example" },
                    { "installBtn", "Namesti MiviRia" },
                    { "cancelBtn", "Prekliči" },
                    { "statusCopying", "Nameščanje programskih datotek..." },
                    { "statusDone", "Namestitev uspešno zaključena!" },
                    { "msgDone", "Aplikacija MiviRia v1.0.1 je bila uspešno nameščena na vaš računalnik!\n\nBližnjico z logotipom najdete na namizju in v meniju Start.\nAplikacija je povezana z omrežjem https://family-network.example." },
                    { "langLabel", "Jezik / Language:" }
                }
            },
            {
                "et",
                new Dictionary<string, string>
                {
                    { "title", "MiviRia v1.0.1 paigaldus - Turvaline võrgustik eakatele ja perele" },
                    { "badge", "v1.0.1 - Ametlik paigaldaja" },
                    { "server", "Ühendus ametliku perevõrgustikuga: https://family-network.example" },
                    { "targetFolder", "Paigalduse sihtkaust:" },
                    { "browse", "Sirvi..." },
                    { "desktopShortcut", "Loo töölauale otsetee suure MiviRia ikooniga" },
                    { "startShortcut", "Loo MiviRia kirje menüüsse Start" },
                    { "launchAfter", "Käivita MiviRia rakendus kohe pärast paigalduse lõppu" },
                    { "statusReady", "Rakendus seadistatakse automaatseks ühenduseks aadressiga https://family-network.example" },
                    { "installBtn", "Paigalda MiviRia" },
                    { "cancelBtn", "Loobu" },
                    { "statusCopying", "Rakenduse failide paigaldamine..." },
                    { "statusDone", "Paigaldamine õnnestus!" },
                    { "msgDone", "MiviRia v1.0.1 on edukalt teie arvutisse paigaldatud!\n\nOtsetee leiate töölaualt ja Start-menüüst.\nRakendus on ühendatud võrguga https://family-network.example." },
                    { "langLabel", "Keel / Language:" }
                }
            },
            {
                "lv",
                new Dictionary<string, string>
                {
                    { "title", "MiviRia v1.0.1 instalēšana - Drošs tīkls senioriem un ģimenei" },
                    { "badge", "v1.0.1 - Oficiālais instalators" },
                    { "server", "Savienojums ar oficiālo ģimenes tīklu: https://family-network.example" },
                    { "targetFolder", "Instalācijas mērķa mape:" },
                    { "browse", "Pārlūkot..." },
                    { "desktopShortcut", "Izveidot saīsni ar lielu MiviRia ikonu uz darbvirsmas" },
                    { "startShortcut", "Izveidot MiviRia vienumu izvēlnē Sākt" },
                    { "launchAfter", "Palaist MiviRia lietotni uzreiz pēc instalēšanas pabeigšanas" },
                    { "statusReady", "Lietotne tiks konfigurēta automātiskam savienojumam ar https://family-network.example" },
                    { "installBtn", "Instalēt MiviRia" },
                    { "cancelBtn", "Atcelt" },
                    { "statusCopying", "Instalē lietotnes failus..." },
                    { "statusDone", "Instalēšana veiksmīgi pabeigta!" },
                    { "msgDone", "Lietotne MiviRia v1.0.1 ir veiksmīgi instalēta jūsu datorā!\n\nSaīsni atradīsiet darbvirsmas un Sākt izvēlnē.\nLietotne ir savienota ar tīklu https://family-network.example." },
                    { "langLabel", "Valoda / Language:" }
                }
            },
            {
                "lt",
                new Dictionary<string, string>
                {
                    { "title", "MiviRia v1.0.1 diegimas - Saugus tinklas senjorams ir šeimai" },
                    { "badge", "v1.0.1 - Oficialus diegėjas" },
                    { "server", "Prisijungimas prie oficialaus šeimos tinklo: https://family-network.example" },
                    { "targetFolder", "Diegimo tikslinis aplankas:" },
                    { "browse", "Naršyti..." },
                    { "desktopShortcut", "Sukurti sparčiąją nuorodą su didele MiviRia piktograma darbalaukyje" },
                    { "startShortcut", "Sukurti MiviRia įrašą meniu Pradėti" },
                    { "launchAfter", "Paleisti MiviRia programą iškart po diegimo pabaigos" },
                    { "statusReady", "Programa bus sukonfigūruota automatiniam prisijungimui prie https://family-network.example" },
                    { "installBtn", "Įdiegti MiviRia" },
                    { "cancelBtn", "Atšaukti" },
                    { "statusCopying", "Diegiami programos failai..." },
                    { "statusDone", "Diegimas sėkmingai baigtas!" },
                    { "msgDone", "MiviRia v1.0.1 sėkmingai įdiegta jūsų kompiuteryje!\n\nNuorodą rasite darbalaukyje ir meniu Pradėti.\nPrograma prijungta prie tinklo https://family-network.example." },
                    { "langLabel", "Kalba / Language:" }
                }
            },
            {
                "ga",
                new Dictionary<string, string>
                {
                    { "title", "Suiteáil MiviRia v1.0.1 - Líonra sábháilte do dhaoine scothaosta agus do theaghlaigh" },
                    { "badge", "v1.0.1 - Suiteálaí Oifigiúil" },
                    { "server", "Ceangal leis an líonra oifigiúil teaghlaigh: https://family-network.example" },
                    { "targetFolder", "Fillteán sprice suiteála:" },
                    { "browse", "Brabhsáil..." },
                    { "desktopShortcut", "Cruthaigh aicearra le deilbhín mór MiviRia ar an deasc" },
                    { "startShortcut", "Cruthaigh iontráil MiviRia sa roghchlár Tosaigh" },
                    { "launchAfter", "Seol aip MiviRia díreach tar éis don tsuiteáil a bheith críochnaithe" },
                    { "statusReady", "Déanfar an aip a chumrú le haghaidh nasc uathoibríoch le https://family-network.example" },
                    { "installBtn", "Suiteáil MiviRia" },
                    { "cancelBtn", "Cealaigh" },
                    { "statusCopying", "Comhaid an fheidhmchláir á suiteáil..." },
                    { "statusDone", "D'éirigh leis an tsuiteáil!" },
                    { "msgDone", "Suiteáladh MiviRia v1.0.1 go rathúil ar do ríomhaire!\n\nGheobhaidh tú an t-aicearra ar an Deasc agus sa Roghchlár Tosaigh.\nTá an feidhmchlár ceangailte le https://family-network.example." },
                    { "langLabel", "Teanga / Language:" }
                }
            },
            {
                "mt",
                new Dictionary<string, string>
                {
                    { "title", "Installazzjoni ta' MiviRia v1.0.1 - Netwerk sigur għall-anzjani u l-familja" },
                    { "badge", "v1.0.1 - Installatur Uffiċjali" },
                    { "server", "Konnessjoni man-netwerk uffiċjali tal-familja: https://family-network.example" },
                    { "targetFolder", "Folder fil-mira tal-installazzjoni:" },
                    { "browse", "Fittex..." },
                    { "desktopShortcut", "Oħloq shortcut b'ikona kbira ta' MiviRia fuq id-desktop" },
                    { "startShortcut", "Oħloq entrata ta' MiviRia fil-menu Ibda" },
                    { "launchAfter", "Iftaħ l-applikazzjoni MiviRia immedjatament wara li titlesta l-installazzjoni" },
                    { "statusReady", "L-applikazzjoni se tkun ikkonfigurata għal konnessjoni awtomatika ma' https://family-network.example" },
                    { "installBtn", "Installa MiviRia" },
                    { "cancelBtn", "Ikkanċella" },
                    { "statusCopying", "Qed jiġu installati l-fajls tal-applikazzjoni..." },
                    { "statusDone", "L-installazzjoni tlestiet b'suċċess!" },
                    { "msgDone", "MiviRia v1.0.1 ġie installat b'suċċess fuq il-kompjuter tiegħek!\n\nTista' ssib is-shortcut fuq id-Desktop u fil-Menu Ibda.\nL-applikazzjoni hija konnessa ma' https://family-network.example." },
                    { "langLabel", "Lingwa / Language:" }
                }
            }
        };

        /// <summary>
        /// These controls are created in the constructor and read later by ApplyTranslations and
        /// BtnInstall_Click, so they must all exist before ApplyTranslations first runs. The one
        /// exception is lblHeaderTitle, which is created only when no logo image is available.
        /// </summary>
        private ComboBox cmbLanguage;
        private Label lblLangPrompt;
        /// <summary>
        /// This stays null whenever the logo picture loads, because only the else branch in the
        /// constructor creates it. Any new code that touches it must check for null first.
        /// </summary>
        private Label lblHeaderTitle;
        private Label lblBadge;
        private Label lblHeaderSubtitle;
        private Label lblPathDesc;
        private TextBox txtInstallPath;
        private Button btnBrowse;
        private CheckBox chkDesktopShortcut;
        private CheckBox chkStartMenuShortcut;
        private CheckBox chkLaunchAfter;
        private ProgressBar progressBar;
        private Label lblStatus;
        private Button btnInstall;
        private Button btnCancel;

        /// <summary>
        /// Starts as "cs" and is replaced in two places: by the system-language detection in the
        /// constructor and by the combo box handler. T reads it for every lookup, and
        /// BtnInstall_Click writes its value into language.txt. So the code saved to disk is
        /// whichever language was selected when install was pressed.
        /// </summary>
        private string currentLang = "cs";

        /// <summary>
        /// Resolves a text id in three steps: the current language, then "en", then "cs". If none
        /// of them has the key, it returns the key itself, so T("missing") yields "missing" instead
        /// of throwing. With currentLang "de" and key "browse", the first check succeeds and
        /// returns the German entry. A mistyped key therefore shows up on screen as its raw id
        /// rather than crashing the form.
        /// </summary>
        private string T(string key)
        {
            // Both ContainsKey checks are needed because indexing a Dictionary with an absent key
            // throws KeyNotFoundException. If currentLang somehow held a code missing from the
            // table, this line falls straight through to the English lookup.
            if (Translations.ContainsKey(currentLang) && Translations[currentLang].ContainsKey(key))
                return Translations[currentLang][key];
            // English is the second choice, so a language table that lacks a single key shows that
            // one text in English and the rest in the chosen language.
            if (Translations.ContainsKey("en") && Translations["en"].ContainsKey(key))
                return Translations["en"][key];
            // Czech is the last table tried. It is also the default value of currentLang, so it
            // acts as the base set of texts.
            if (Translations.ContainsKey("cs") && Translations["cs"].ContainsKey(key))
                return Translations["cs"][key];
            // Returning the id keeps every caller non-null. ApplyTranslations can therefore assign
            // the result directly to Text properties without extra checks.
            return key;
        }

        /// <summary>
        /// The order of steps matters. The language is detected first, so the combo can preselect
        /// it. All controls are created and added next, and ApplyTranslations runs last, once every
        /// label and button it writes to exists. Control positions are absolute pixel coordinates
        /// inside a fixed-size dialog, so moving one control usually means adjusting its neighbours
        /// by hand.
        /// </summary>
        public SetupForm()
        {
            // Size is the outer window size, including the title bar and borders, so the usable
            // client area is smaller than 660 by 520. FixedDialog and the disabled maximize box
            // keep the window from being resized, which the hand-placed layout relies on because
            // nothing here reflows.
            this.Size = new Size(660, 520);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.BackColor = Color.FromArgb(248, 250, 252);

            // Load app icon for the setup form window
            try { this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // Detect system language
            string sysLang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            // The culture name is lowercased before the lookup because the table keys are
            // lowercase. A German UI gives "de", which is present, so currentLang becomes "de". A
            // culture whose code is not in the table, such as "ja", leaves currentLang at "cs".
            if (Translations.ContainsKey(sysLang))
                currentLang = sysLang;

            // Header Panel
            Panel headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Top;
            // The header is docked to the top with a height of 118 pixels. The free-positioned
            // controls below start at y 135, which leaves a 17-pixel gap under the header.
            headerPanel.Height = 118;
            headerPanel.BackColor = Color.FromArgb(30, 58, 138);
            headerPanel.Padding = new Padding(20, 14, 20, 14);

            // Try to load logo.png from embedded resources
            Image logoImg = Program.LoadImageResource("logo.png");
            // Program.LoadImageResource may yield null. In that case the header shows a bold white
            // text label in place of the picture, and the badge, prompt and combo keep their
            // positions either way.
            if (logoImg != null)
            {
                PictureBox logoPic = new PictureBox();
                logoPic.Image = logoImg;
                logoPic.SizeMode = PictureBoxSizeMode.Zoom;
                // The logo box spans x 20 to 200 and y 14 to 64. Zoom mode scales the image to fit
                // inside that box while keeping its aspect ratio. The badge at x 210 is placed
                // just to the right of it.
                logoPic.Size = new Size(180, 50);
                logoPic.Location = new Point(20, 14);
                logoPic.BackColor = Color.Transparent;
                headerPanel.Controls.Add(logoPic);
            }
            else
            {
                lblHeaderTitle = new Label();
                lblHeaderTitle.Text = "MiviRia";
                lblHeaderTitle.ForeColor = Color.White;
                lblHeaderTitle.Font = new Font("Segoe UI", 20, FontStyle.Bold);
                lblHeaderTitle.AutoSize = true;
                lblHeaderTitle.Location = new Point(20, 16);
                headerPanel.Controls.Add(lblHeaderTitle);
            }

            lblBadge = new Label();
            lblBadge.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            lblBadge.ForeColor = Color.FromArgb(254, 240, 138); // amber
            lblBadge.AutoSize = true;
            // The badge has a fixed location and no fixed width, because AutoSize grows it with
            // the text. A longer translated badge therefore extends to the right toward the
            // language controls that start at x 430.
            lblBadge.Location = new Point(210, 30);
            headerPanel.Controls.Add(lblBadge);

            lblLangPrompt = new Label();
            lblLangPrompt.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            lblLangPrompt.ForeColor = Color.FromArgb(224, 231, 255); // indigo-100
            lblLangPrompt.AutoSize = true;
            // The prompt label and the combo box both start at x 430 and form the right-hand
            // column of the header. The combo is 195 pixels wide, so it ends at x 625.
            lblLangPrompt.Location = new Point(430, 14);
            headerPanel.Controls.Add(lblLangPrompt);

            cmbLanguage = new ComboBox();
            // DropDownList stops the user from typing free text. SelectedItem can then only be one
            // of the LanguageItem objects added below, which the handler relies on when it casts.
            cmbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLanguage.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            cmbLanguage.Location = new Point(430, 34);
            cmbLanguage.Size = new Size(195, 28);
            cmbLanguage.BackColor = Color.White;

            // There are 25 entries, listed in the same order as the Translations table. The code
            // passed to each LanguageItem must match an outer key of Translations exactly, because
            // the selection loop and the handler both compare against currentLang and the table
            // keys.
            cmbLanguage.Items.Add(new LanguageItem("cs", "🇨🇿 Čeština"));
            cmbLanguage.Items.Add(new LanguageItem("sk", "🇸🇰 Slovenčina"));
            cmbLanguage.Items.Add(new LanguageItem("de", "🇩🇪 Deutsch"));
            cmbLanguage.Items.Add(new LanguageItem("pl", "🇵🇱 Polski"));
            cmbLanguage.Items.Add(new LanguageItem("en", "🇬🇧 English"));
            cmbLanguage.Items.Add(new LanguageItem("uk", "🇺🇦 Українська"));
            cmbLanguage.Items.Add(new LanguageItem("fr", "🇫🇷 Français"));
            cmbLanguage.Items.Add(new LanguageItem("es", "🇪🇸 Español"));
            cmbLanguage.Items.Add(new LanguageItem("it", "🇮🇹 Italiano"));
            cmbLanguage.Items.Add(new LanguageItem("nl", "🇳🇱 Nederlands"));
            cmbLanguage.Items.Add(new LanguageItem("pt", "🇵🇹 Português"));
            cmbLanguage.Items.Add(new LanguageItem("sv", "🇸🇪 Svenska"));
            cmbLanguage.Items.Add(new LanguageItem("da", "🇩🇰 Dansk"));
            cmbLanguage.Items.Add(new LanguageItem("fi", "🇫🇮 Suomi"));
            cmbLanguage.Items.Add(new LanguageItem("el", "🇬🇷 Ελληνικά"));
            cmbLanguage.Items.Add(new LanguageItem("hu", "🇭🇺 Magyar"));
            cmbLanguage.Items.Add(new LanguageItem("ro", "🇷🇴 Română"));
            cmbLanguage.Items.Add(new LanguageItem("bg", "🇧🇬 Български"));
            cmbLanguage.Items.Add(new LanguageItem("hr", "🇭🇷 Hrvatski"));
            cmbLanguage.Items.Add(new LanguageItem("sl", "🇸🇮 Slovenščina"));
            cmbLanguage.Items.Add(new LanguageItem("et", "🇪🇪 Eesti"));
            cmbLanguage.Items.Add(new LanguageItem("lv", "🇱🇻 Latviešu"));
            cmbLanguage.Items.Add(new LanguageItem("lt", "🇱🇹 Lietuvių"));
            cmbLanguage.Items.Add(new LanguageItem("ga", "🇮🇪 Gaeilge"));
            cmbLanguage.Items.Add(new LanguageItem("mt", "🇲🇹 Malti"));

            // Finds the combo entry whose Code equals the language chosen so far. With currentLang
            // "pl", it stops at index 3 and selects it. The loop breaks at the first match, so a
            // duplicated code would only ever select its first occurrence.
            for (int i = 0; i < cmbLanguage.Items.Count; i++)
            {
                LanguageItem item = (LanguageItem)cmbLanguage.Items[i];
                if (item.Code == currentLang)
                {
                    cmbLanguage.SelectedIndex = i;
                    break;
                }
            }
            // This runs only when no item matched currentLang. Index 0 then shows the first entry,
            // while currentLang keeps its earlier value.
            if (cmbLanguage.SelectedIndex == -1 && cmbLanguage.Items.Count > 0)
                cmbLanguage.SelectedIndex = 0;

            // The handler is attached only after the initial SelectedIndex is set. Setting the
            // index fires SelectedIndexChanged, and an earlier subscription would call
            // ApplyTranslations while lblHeaderSubtitle, txtInstallPath and the other later
            // controls are still null, which would throw NullReferenceException. Each later user
            // choice updates currentLang and relabels the whole form at once.
            cmbLanguage.SelectedIndexChanged += (s, e) => {
                LanguageItem item = cmbLanguage.SelectedItem as LanguageItem;
                // The "as" cast yields null when nothing is selected. In that case currentLang and
                // the texts are left as they are.
                if (item != null)
                {
                    currentLang = item.Code;
                    ApplyTranslations();
                }
            };
            headerPanel.Controls.Add(cmbLanguage);

            lblHeaderSubtitle = new Label();
            lblHeaderSubtitle.ForeColor = Color.FromArgb(191, 219, 254);
            lblHeaderSubtitle.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            lblHeaderSubtitle.AutoSize = true;
            // The subtitle sits at y 74, below the 64-pixel bottom edge of the logo box, and shows
            // the "server" text for the current language.
            lblHeaderSubtitle.Location = new Point(22, 74);
            headerPanel.Controls.Add(lblHeaderSubtitle);

            // Target folder
            lblPathDesc = new Label();
            lblPathDesc.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            lblPathDesc.ForeColor = Color.FromArgb(30, 41, 59);
            lblPathDesc.Location = new Point(30, 135);
            lblPathDesc.AutoSize = true;

            // Combines the per-user local application data folder with Programs\MiviRia. The
            // result is a per-user default, for example
            // C:\Users\name\AppData\Local\Programs\MiviRia.
            string defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "MiviRia");
            txtInstallPath = new TextBox();
            // The text box stays editable, and BtnInstall_Click reads and trims its current text
            // only when install is pressed. Typed or browsed paths are therefore not checked until
            // then.
            txtInstallPath.Text = defaultPath;
            txtInstallPath.Font = new Font("Segoe UI", 10, FontStyle.Regular);
            txtInstallPath.Location = new Point(30, 160);
            txtInstallPath.Size = new Size(480, 28);

            btnBrowse = new Button();
            btnBrowse.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            btnBrowse.Location = new Point(520, 158);
            btnBrowse.Size = new Size(100, 30);
            btnBrowse.BackColor = Color.FromArgb(226, 232, 240);
            btnBrowse.FlatStyle = FlatStyle.Flat;
            btnBrowse.Cursor = Cursors.Hand;

            // The using block disposes the dialog after each use. If the user cancels the dialog,
            // the text box keeps its previous value.
            btnBrowse.Click += (s, e) => {
                using (FolderBrowserDialog fb = new FolderBrowserDialog())
                {
                    // The dialog is seeded with the current text, so it opens at the default or
                    // previously chosen folder when that path exists.
                    fb.SelectedPath = txtInstallPath.Text;
                    if (fb.ShowDialog() == DialogResult.OK)
                    {
                        txtInstallPath.Text = fb.SelectedPath;
                    }
                }
            };

            // Shortcut options
            chkDesktopShortcut = new CheckBox();
            chkDesktopShortcut.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            chkDesktopShortcut.ForeColor = Color.FromArgb(30, 41, 59);
            chkDesktopShortcut.Location = new Point(30, 205);
            chkDesktopShortcut.Size = new Size(590, 26);
            // All three options start checked. The install step reads each checkbox's Checked
            // value independently, at the moment the install runs.
            chkDesktopShortcut.Checked = true;

            chkStartMenuShortcut = new CheckBox();
            chkStartMenuShortcut.Font = new Font("Segoe UI", 10, FontStyle.Regular);
            chkStartMenuShortcut.ForeColor = Color.FromArgb(51, 65, 85);
            chkStartMenuShortcut.Location = new Point(30, 235);
            chkStartMenuShortcut.Size = new Size(590, 26);
            chkStartMenuShortcut.Checked = true;

            chkLaunchAfter = new CheckBox();
            chkLaunchAfter.Font = new Font("Segoe UI", 10, FontStyle.Regular);
            chkLaunchAfter.ForeColor = Color.FromArgb(51, 65, 85);
            chkLaunchAfter.Location = new Point(30, 265);
            chkLaunchAfter.Size = new Size(590, 26);
            chkLaunchAfter.Checked = true;

            // Progress
            progressBar = new ProgressBar();
            progressBar.Location = new Point(30, 305);
            progressBar.Size = new Size(590, 14);
            // The progress bar stays hidden until install is pressed. On a failed install it
            // remains visible, showing the last value reached.
            progressBar.Visible = false;

            lblStatus = new Label();
            lblStatus.Font = new Font("Segoe UI", 9, FontStyle.Italic);
            lblStatus.ForeColor = Color.FromArgb(100, 116, 139);
            lblStatus.Location = new Point(30, 328);
            // Because of its fixed size and position, the status line sits right under the
            // progress bar. It starts with the statusReady text and later shows the progress and
            // error messages.
            lblStatus.Size = new Size(590, 24);

            // Footer
            Panel footerPanel = new Panel();
            footerPanel.Dock = DockStyle.Bottom;
            // The footer is docked to the bottom with a height of 75 pixels. The 46-pixel buttons
            // at y 14 end at y 60, inside the panel.
            footerPanel.Height = 75;
            footerPanel.BackColor = Color.FromArgb(241, 245, 249);
            footerPanel.Padding = new Padding(24, 15, 24, 15);

            btnInstall = new Button();
            btnInstall.Font = new Font("Segoe UI", 11, FontStyle.Bold);
            btnInstall.BackColor = Color.FromArgb(22, 163, 74);
            btnInstall.ForeColor = Color.White;
            btnInstall.FlatStyle = FlatStyle.Flat;
            btnInstall.Size = new Size(240, 46);
            // The install button spans x 380 to 620. The cancel button ends at 255 plus 110, which
            // is 365, leaving a 15-pixel gap between the two buttons.
            btnInstall.Location = new Point(380, 14);
            btnInstall.Cursor = Cursors.Hand;
            btnInstall.FlatAppearance.BorderSize = 0;
            btnInstall.Click += new EventHandler(BtnInstall_Click);

            btnCancel = new Button();
            btnCancel.Font = new Font("Segoe UI", 10, FontStyle.Regular);
            btnCancel.BackColor = Color.FromArgb(203, 213, 225);
            btnCancel.ForeColor = Color.FromArgb(30, 41, 59);
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Size = new Size(110, 46);
            btnCancel.Location = new Point(255, 14);
            btnCancel.Cursor = Cursors.Hand;
            btnCancel.FlatAppearance.BorderSize = 0;
            // Close ends the form directly. The button is disabled for the duration of an install,
            // so it cannot interrupt the file copy.
            btnCancel.Click += (s, e) => Close();

            footerPanel.Controls.Add(btnCancel);
            footerPanel.Controls.Add(btnInstall);

            // Add controls
            this.Controls.Add(footerPanel);
            // The content controls are placed by absolute coordinates. Only the two panels use
            // docking, so the order of these Add calls matters for stacking and docking rather
            // than for position.
            this.Controls.Add(lblStatus);
            this.Controls.Add(progressBar);
            this.Controls.Add(chkLaunchAfter);
            this.Controls.Add(chkStartMenuShortcut);
            this.Controls.Add(chkDesktopShortcut);
            this.Controls.Add(btnBrowse);
            this.Controls.Add(txtInstallPath);
            this.Controls.Add(lblPathDesc);
            this.Controls.Add(headerPanel);

            // This is the first and only constructor call that fills the texts. It has to stay
            // after every Controls.Add, because ApplyTranslations writes to controls created
            // throughout the constructor.
            ApplyTranslations();
        }

        /// <summary>
        /// Sets every translatable text from the current language. lblHeaderTitle is not included
        /// because it always reads "MiviRia".
        /// </summary>
        private void ApplyTranslations()
        {
            // The same "title" text is reused later as part of the shortcut descriptions, so
            // changing it changes what those shortcuts show.
            this.Text = T("title");
            lblBadge.Text = T("badge");
            lblLangPrompt.Text = T("langLabel");
            lblHeaderSubtitle.Text = T("server");
            lblPathDesc.Text = T("targetFolder");
            btnBrowse.Text = T("browse");
            chkDesktopShortcut.Text = T("desktopShortcut");
            chkStartMenuShortcut.Text = T("startShortcut");
            chkLaunchAfter.Text = T("launchAfter");
            // Every language change resets the status line to statusReady. The combo is disabled
            // during an install, so this cannot overwrite the copying status mid-install. After a
            // failure, however, picking another language replaces the displayed error text.
            lblStatus.Text = T("statusReady");
            btnInstall.Text = T("installBtn");
            btnCancel.Text = T("cancelBtn");
        }

        /// <summary>
        /// Runs the whole install synchronously on the UI thread, in this order: validate the path,
        /// lock the controls, create the folder, extract the exe and icon, write the config files,
        /// create the shortcuts, register the uninstall entry, report, optionally launch, and
        /// close. Only the exe step and the folder or copy operations around it can abort the
        /// install. Config, shortcut and registry failures are swallowed inside their own try
        /// blocks.
        /// </summary>
        private void BtnInstall_Click(object sender, EventArgs e)
        {
            string installDir = txtInstallPath.Text.Trim();
            // Trimming turns a whitespace-only path into an empty one, which is rejected here with
            // an English-only warning. Paths with invalid characters are not checked at this
            // point; they fail later inside the try block and are reported by its catch.
            if (string.IsNullOrEmpty(installDir))
            {
                MessageBox.Show("Please choose a valid directory.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Cancel and the language combo are locked so that the form cannot close, and the
            // texts cannot change, while files are being written. The catch block re-enables the
            // same three controls.
            btnInstall.Enabled = false;
            btnCancel.Enabled = false;
            cmbLanguage.Enabled = false;
            progressBar.Visible = true;
            // The progress values 15, 40, 60, 75 and 100 are fixed steps set after each stage.
            // They do not measure bytes copied.
            progressBar.Value = 15;
            lblStatus.Text = T("statusCopying");
            // DoEvents lets the form repaint the disabled buttons, the visible progress bar and
            // the new status text before the blocking file work starts. Without it, the window
            // would appear frozen until the install finished.
            Application.DoEvents();

            try
            {
                // Ensure installation directory exists
                if (!Directory.Exists(installDir))
                {
                    // CreateDirectory also creates any missing parent folders. For example, a
                    // typed path two levels below an existing folder is created in one call.
                    Directory.CreateDirectory(installDir);
                }
                progressBar.Value = 40;

                // Extract MiviRia.exe from our embedded assembly resources
                string exePath = Path.Combine(installDir, "MiviRia.exe");
                // The icon path is computed even when no icon ends up being written.
                // CreateShortcut checks File.Exists before using it, and the uninstall command
                // simply tries to delete it.
                string icoPath = Path.Combine(installDir, "MiviRia.ico");

                // GetExecutingAssembly is this installer's own assembly. The payload is looked up
                // in its manifest resources under the exact names used below, and resource names
                // are case-sensitive.
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                // The embedded resource takes priority. FileMode.Create overwrites an existing
                // MiviRia.exe, so re-running setup replaces the binary. This fails while the app
                // is running and locks the file.
                using (Stream resourceStream = currentAssembly.GetManifestResourceStream("MiviRia.Desktop.MiviRia.exe"))
                {
                    // A null stream means no resource with that exact name is embedded, which
                    // sends control to the file-based fallback.
                    if (resourceStream != null)
                    {
                        using (FileStream fs = new FileStream(exePath, FileMode.Create, FileAccess.Write))
                        {
                            // CopyTo streams the whole embedded payload into the new file. Both
                            // using blocks close their streams even if the copy throws.
                            resourceStream.CopyTo(fs);
                        }
                    }
                    else
                    {
                        // Fallback copy
                        string sourceExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MiviRia.exe");
                        // BaseDirectory is the folder the installer runs from, so the fallback
                        // picks up a MiviRia.exe placed next to the installer executable.
                        if (File.Exists(sourceExe))
                        {
                            // The overwrite flag is true, so an existing exe in the target folder
                            // is replaced, matching the FileMode.Create behaviour of the embedded
                            // path.
                            File.Copy(sourceExe, exePath, true);
                        }
                        else
                        {
                            // This is the only failure the code raises itself. It jumps to the
                            // catch block, so no config files, shortcuts or registry entry are
                            // written, while a target folder created above remains.
                            throw new FileNotFoundException("MiviRia.exe payload not found!");
                        }
                    }
                }
                progressBar.Value = 60;

                // Extract Icon
                using (Stream icoStream = currentAssembly.GetManifestResourceStream("MiviRia.Desktop.MiviRia.ico"))
                {
                    // Unlike the exe, the icon is optional. When neither the resource nor the
                    // side-by-side file exists, the step does nothing and the install continues.
                    if (icoStream != null)
                    {
                        using (FileStream fs = new FileStream(icoPath, FileMode.Create, FileAccess.Write))
                        {
                            icoStream.CopyTo(fs);
                        }
                    }
                    else
                    {
                        string sourceIco = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MiviRia.ico");
                        if (File.Exists(sourceIco))
                        {
                            File.Copy(sourceIco, icoPath, true);
                        }
                    }
                }
                // Progress then jumps from 75 straight to 100 after the config, shortcut and
                // registry steps, which set no intermediate values of their own.
                progressBar.Value = 75;

                // Initialize network configuration files and preferred language in user profiles
                lblStatus.Text = T("server") + "...";
                // The inner try keeps a config write failure from aborting the install. The empty
                // catch means the app may start without server.txt or language.txt, and nothing is
                // shown to the user.
                try
                {
                    // The config files go into the roaming ApplicationData folder, separate from
                    // the install folder, which by default is under LocalApplicationData.
                    // RegisterUninstall rebuilds this same path so that the uninstall command
                    // deletes these exact two files.
                    string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string configDir = Path.Combine(appData, "MiviRia");
                    if (!Directory.Exists(configDir)) Directory.CreateDirectory(configDir);
                    File.WriteAllText(Path.Combine(configDir, "server.txt"), "https://family-network.example");
                    // The file holds just the language code, such as "de". It reflects the combo
                    // selection at install time, not the detected system language.
                    File.WriteAllText(Path.Combine(configDir, "language.txt"), currentLang);
                }
                catch { }

                // Create Shortcuts
                if (chkDesktopShortcut.Checked)
                {
                    // DesktopDirectory is the file-system folder behind the current user's
                    // desktop, so the .lnk file is written there directly.
                    string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    string desktopLnk = Path.Combine(desktopDir, "MiviRia.lnk");
                    // The shortcut description is built from the title in the chosen language. For
                    // example, with "en" it becomes "MiviRia - MiviRia v1.0.1 Setup - Safe
                    // network for seniors and family".
                    CreateShortcut(desktopLnk, exePath, "MiviRia - " + T("title"), icoPath);
                }

                if (chkStartMenuShortcut.Checked)
                {
                    // The Start menu entry goes into its own MiviRia subfolder under the
                    // per-user Programs menu.
                    string startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "MiviRia");
                    // The subfolder is created only when the Start menu option is checked. The
                    // uninstall command still tries to delete and remove it either way.
                    if (!Directory.Exists(startMenuDir))
                    {
                        Directory.CreateDirectory(startMenuDir);
                    }
                    // This path matches the one RegisterUninstall builds independently; both must
                    // change together, or uninstall will leave this shortcut behind.
                    string startLnk = Path.Combine(startMenuDir, "MiviRia.lnk");
                    CreateShortcut(startLnk, exePath, "MiviRia - " + T("title"), icoPath);
                }

                // Register uninstall entry in Windows Registry
                RegisterUninstall(installDir, exePath, icoPath);

                // At this point every step has either completed or been swallowed by its own
                // catch, so 100 and statusDone are shown even if a shortcut or registry write
                // quietly failed.
                progressBar.Value = 100;
                lblStatus.Text = T("statusDone");
                // The message box is modal. The app is launched only after the user dismisses it,
                // and the form closes after that.
                MessageBox.Show(T("msgDone"), T("statusDone"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Launch app
                if (chkLaunchAfter.Checked && File.Exists(exePath))
                {
                    // UseShellExecute set to true starts the exe through the shell as a separate
                    // process, which keeps running after this installer closes.
                    ProcessStartInfo psi = new ProcessStartInfo(exePath);
                    psi.UseShellExecute = true;
                    Process.Start(psi);
                }

                // Closing happens only on the success path. On an exception, control goes to the
                // catch block and the form stays open so the user can try again.
                this.Close();
            }
            catch (Exception ex)
            {
                // This undoes only the three locks set at the start. The progress bar stays
                // visible at the last value reached, which shows roughly how far the install got.
                btnInstall.Enabled = true;
                btnCancel.Enabled = true;
                cmbLanguage.Enabled = true;
                // The "Error: " prefix and the dialog caption are English regardless of
                // currentLang. Only ex.Message, which comes from the runtime, may be localized.
                lblStatus.Text = "Error: " + ex.Message;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates a .lnk file through the shell's scripting COM object, using late binding, so no
        /// interop assembly is referenced. Every failure, including a missing COM class, is
        /// swallowed, so a shortcut may silently not appear while the install still reports
        /// success.
        /// </summary>
        private void CreateShortcut(string shortcutPath, string targetPath, string description, string iconPath)
        {
            try
            {
                // GetTypeFromProgID returns null when the ProgID is not registered on the machine.
                // The null check then skips shortcut creation without throwing.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType != null)
                {
                    // The dynamic variables let the COM methods and properties be called by name
                    // at run time. A misspelled member name fails only when the line executes, and
                    // is then swallowed by the catch.
                    dynamic shell = Activator.CreateInstance(shellType);
                    dynamic shortcut = shell.CreateShortcut(shortcutPath);
                    shortcut.TargetPath = targetPath;
                    // The working directory is set to the folder containing the exe, so a program
                    // started from the shortcut opens in its install folder.
                    shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
                    shortcut.Description = description;
                    if (File.Exists(iconPath))
                    {
                        // The ",0" suffix selects the first icon in the file. When the .ico file
                        // is missing, IconLocation is left unset.
                        shortcut.IconLocation = iconPath + ",0";
                    }
                    // Nothing is written to disk until Save runs. Setting the properties alone
                    // only changes the in-memory shortcut object.
                    shortcut.Save();
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes an entry into the current user's Uninstall registry key, so the installed program
        /// can be removed through the system's installed-programs list. The whole method sits in
        /// one try with an empty catch, so a registry failure leaves the app installed without an
        /// uninstall entry and no message.
        /// </summary>
        private void RegisterUninstall(string installDir, string exePath, string icoPath)
        {
            try
            {
                // The key lives under HKCU, so the entry appears only for the current user, and no
                // elevation is needed to write it. Re-running setup reuses the same "MiviRia"
                // key and overwrites its values.
                string regKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\MiviRia";
                // CreateSubKey opens the key when it already exists and creates it otherwise. The
                // null check guards the case where no key object is returned, and the using block
                // closes the handle.
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKeyPath))
                {
                    if (key != null)
                    {
                        // DisplayName and DisplayVersion are what the installed-programs list
                        // shows. DisplayIcon points at the extracted .ico file even when that file
                        // was never written.
                        key.SetValue("DisplayName", "MiviRia v1.0.1");
                        key.SetValue("DisplayVersion", "1.0.1");
                        key.SetValue("Publisher", "MiviRia Team");
                        // InstallLocation records the trimmed folder chosen at install time, the
                        // same value that becomes placeholder 2 in the uninstall command.
                        key.SetValue("InstallLocation", installDir);
                        key.SetValue("DisplayIcon", icoPath);
                        // Uninstalling runs this command. It deletes only what setup wrote: the exe
                        // and icon, the shortcuts, the config files and this entry; rd without /s
                        // removes a folder only when nothing else is left in it, so other files in
                        // a chosen folder stay. The paths are wrapped in quotes so that folders
                        // containing spaces survive the cmd parsing.
                        string configDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiviRia");
                        string startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "MiviRia");
                        // Placeholders in order: 0 exe, 1 icon, 2 install folder, 3 desktop
                        // shortcut, 4 Start menu shortcut, 5 its folder, 6 server.txt, 7
                        // language.txt, 8 config folder, 9 registry path. Each "&" runs the next
                        // command even when the previous one failed, so a missing file does not
                        // stop the rest. For example, with an install folder of D:\Apps\MiviRia,
                        // the command deletes D:\Apps\MiviRia\MiviRia.exe and MiviRia.ico, then
                        // removes that folder if it is empty.
                        key.SetValue("UninstallString", string.Format(
                            "cmd.exe /c del /f /q \"{0}\" \"{1}\" & rd \"{2}\" & del /f /q \"{3}\" \"{4}\" & rd \"{5}\" & del /f /q \"{6}\" \"{7}\" & rd \"{8}\" & reg delete \"HKCU\\{9}\" /f",
                            exePath, icoPath, installDir,
                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "MiviRia.lnk"),
                            Path.Combine(startMenuDir, "MiviRia.lnk"), startMenuDir,
                            Path.Combine(configDir, "server.txt"), Path.Combine(configDir, "language.txt"), configDir, regKeyPath));
                        // Setting NoModify and NoRepair to 1 makes the installed-programs list
                        // offer only the uninstall action for this entry, without Modify or
                        // Repair.
                        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }
    }
}
