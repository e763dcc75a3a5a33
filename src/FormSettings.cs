using System;
using System.Windows.Forms;

namespace Fendemex.Tools.QuanoVan {
    public partial class FormSettings : Form {
        ///
        /// Die Einstellungen, die beim Abbrechen zurückgegeben werden
        ///
        private Settings _originalSettings;
        
        ///
        /// Gibt an, ob die Einstellungen gespeichert oder abgebrochen wurden
        ///
        public Boolean Canceled { get; set; }
    
        ///
        /// Die vom Benutzer gewählten Einstellungen
        ///
        public Settings Settings { get; set; }

        ///
        /// Standardkonstruktor. Nimmt die alten gespeicherten Einstellungen entgegen, sodass man
        /// dem Benutzer die gesetzten Werte anzeigen kann.
        ///

        public FormSettings(Settings settings) {
            _originalSettings = settings;
            // Work on a copy so that edits in the grid do not touch the caller's object unless OK
            // is pressed.
            this.Settings = (Settings) settings.Clone();
            InitializeComponent();
            // The grid writes the user's edits straight into the copy held in Settings.
            PgSettings.SelectedObject = Settings;
        }

        ///
        /// Im Falle eines Klicks auf OK wird das flag Canceled auf false gesetzt und das
        /// Formular geschlossen. Da die Referenz auf das aktuelle Settings-Objekt immer noch
        /// gültig ist, muss auf diese einfach verzichtet werden. Das Settings-Objekt wird auf das
        /// Ergebnis der Formulareingabe gesetzt, alle haben sie die von uns erwünschten Werte.
        ///
        private void BtnSettingsOK_Click(object sender, EventArgs e)
        {
            // Settings keeps the edited copy, and the caller checks Canceled to decide whether to
            // use it.
            Canceled = false;
            Close();
        }

        ///
        /// Im Falle eines Klicks auf Cancel wird das flag Canceled auf true gesetzt und das
        /// Formular geschlossen. Anschließend bekommen wir den Aufrufer mit, sodass wir in diesem
        /// Falle die Einstellungen auf null setzen.
        /// 
        private void BtnSettingsCancel_Click(object sender, EventArgs e)
        {
            Canceled = true;
            // The edited copy is dropped, and Settings gets back the settings passed to the
            // constructor.
            Settings = _originalSettings;
            Close();
        }
    }
}
