/*
 * Loads an incident database, chosen either in a file dialog or by double-clicking a recent-list
 * entry, and saves the list of recently opened databases to an INI file. Both load paths store the
 * path in OleDBadressEinsatz and run the same thirteen OleDBreadR… calls. They accept the database
 * only if DATAobjects.Version equals DATAobjects.VersionDB. An accepted database turns the status
 * panel green, goes to the front of letzteDB and triggers saveINI. On closing, the collected
 * errors in lviError can be mailed, and open entries in tcpStream ask for confirmation, which can
 * cancel the close.
 */
using System;
using System.Data.OleDb;
using System.Drawing;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;
using Melrator.IO;

namespace ObroTia
{
    public partial class ServerFrame : Form
    {
        private void btnDATAplanOFD_Click(object sender, EventArgs e)
        {
            // Clearing FileName makes the dialog open without the previous selection filled in.
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "Einsatzdatenbank|*.accdb";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                tbxDATAplan.Text = openFileDialog1.FileName;
                OleDBadressEinsatz = tbxDATAplan.Text;

                OleDBreadRinfo();
                OleDBreadReinsatz();
                OleDBreadReinsatzmittel();
                OleDBreadReinsatzkräfte();
                OleDBreadRpatienten();
                OleDBreadRmedicalcenter();
                OleDBreadReinsatzabschnitt();
                OleDBreadReinsatztagebuch();
                OleDBreadRgismarker();
                OleDBreadRexttransport();
                OleDBreadRdiagnoseschlüssel();
                OleDBreadRkrankenhäuser();
                OleDBreadRrettungsmittel();

                // The version check runs only after all thirteen reads, so every table has been
                // read by the time a mismatch is found.
                if (DATAobjects.Version == DATAobjects.VersionDB)
                {
                    panStatus.BackColor = Color.Green;
                    lblStatus.Text = "AKTIV";

                    // Only a database that was loaded is recorded; a rejected one would leave an
                    // entry with an empty path.
                    letzteDB.Insert(0, new LastDBs(DateTime.Now, DATAobjects.VVeranstaltung, tbxDATAplan.Text));
                    saveINI();
                }
                else
                {
                    // Only the text box is cleared here; letzteDB and the INI file are not touched
                    // on a mismatch.
                    tbxDATAplan.Text = "";
                    MessageBox.Show("FEHLER\n\nDie Datenbank konnte nicht geladen werden, da die Datenbankversion von der aktuellen Softwareversion abweicht.", "ObroTia " + DATAobjects.Version, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Rewrites settings.ini under the "Server" section owner, one DatabaseN section per
        /// distinct path in letzteDB, newest first.
        /// </summary>
        private void saveINI()
        {
            INIwriter ini = new INIwriter("Server");
            int maxDBs = 10;
            // Only the first occurrence of each path is written, and at most ten are kept. Each
            // skipped duplicate raises maxDBs by one so that it does not count toward the ten.
            for (int i = 0; i < letzteDB.Count && i < maxDBs; i++)
            {

                // FindIndex returns the earliest index with the same path. If that index is
                // smaller than i, this entry repeats a newer one. For example, paths [A, B, A, C]
                // write Database0=A and Database1=B, skip i=2 because FindIndex gives 0, and write
                // Database3=C.
                if (letzteDB.FindIndex(x => x.path == letzteDB[i].path) < i)
                {
                    maxDBs++;
                    continue;
                }
                // Section numbers come from i, so a skipped duplicate leaves a gap in the
                // numbering, such as Database2 missing in the example above.
                ini.addValue("Database" + i.ToString(), "name", letzteDB[i].name);
                ini.addValue("Database" + i.ToString(), "date", letzteDB[i].opened.ToString());
                ini.addValue("Database" + i.ToString(), "path", letzteDB[i].path);
            }
            ini.write("settings.ini");
        }
        private void tbxDATAplan_TextChanged(object sender, EventArgs e)
        {

        }
        
        private void ServerFrame_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The mail offer appears only when at least one error was listed during the session.
            if (lviError.Items.Count > 0)
            {
                if (MessageBox.Show("DEVELOPMENT\n\nWährend der aktuellen verwendung von ObroTia sind ein oder mehrere Fehler aufgetreten. Helfen Sie uns mit ObroTia noch weiter zu verbessern und senden Sie uns die Fehlerliste zu.\n\nDabei werden weder einsatzspezifische noch personenspezifische Daten übermittelt.\n\nFehler jetzt an ObroTia schicken:", "ObroTia " + DATAobjects.Version, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Any exception while building or sending the mail is caught and ignored, so
                    // closing goes on in either case.
                    try
                    {
                        SmtpClient smtp = new SmtpClient("smtp.1und1.de");
                        smtp.Port = 25;
                        smtp.EnableSsl = true;
                        smtp.Timeout = 100000;
                        smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtp.UseDefaultCredentials = false;
                        smtp.Credentials = new NetworkCredential("error@mailer.example", Properties.Resources.MailPasswort);

                        MailMessage mail = new MailMessage();
                        mail.To.Add("error@mailer.example");
                        mail.From = new MailAddress("error@mailer.example");
                        mail.Subject = "ObroTia " + DATAobjects.Version + " [FEHLERMELDUNG]";

                        // The body starts with the error count. Each error then shows its third
                        // column, followed by its second and first columns, each indented by a
                        // tab.
                        string fehlerNachricht = "AUTOMATISCHE FEHLERMELDUNG\n\nEs sind insgesamt " + lviError.Items.Count + " Fehlermeldungen sind aufgetreten:\n\n";
                        for (int i = 0; i < lviError.Items.Count; i++)
                        {
                            fehlerNachricht += lviError.Items[i].SubItems[2].Text + "\n";
                            fehlerNachricht += "\t" + lviError.Items[i].SubItems[1].Text + "\n";
                            fehlerNachricht += "\t" + lviError.Items[i].SubItems[0].Text + "\n\n";
                        }
                        mail.Body = fehlerNachricht;

                        smtp.Send(mail);

                        MessageBox.Show("DANKE\ndass Sie uns helfen ObroTia noch besser zu machen", "ObroTia " + DATAobjects.Version, MessageBoxButtons.OK, MessageBoxIcon.None);
                    }
                    catch
                    {

                    }
                }
            }
            // This check runs after the mail step, so the user may mail errors and still cancel
            // the close here.
            if (tcpStream.Count != 0)
            {
                // Answering No sets e.Cancel, which keeps the form open. Any other answer lets it
                // close.
                if (MessageBox.Show("ACHTUNG\n\nAktuell sind noch einer oder mehrere Clients aktiv. Wenn sie den Server jetzt beenden, dann können Einsatzdaten verloren gehen.\n\nWollen sie den Server jetzt beenden?", "ObroTia " + DATAobjects.Version, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                    e.Cancel = true;
            }
        }

        private void lviDBs_DoubleClick(object sender, EventArgs e)
        {
            // Without a selection the double-click does nothing.
            if (lviDBs.SelectedItems.Count > 0)
            {
                // The third column of the recent-list item holds the database path. The steps that
                // follow repeat the file-dialog load exactly.
                tbxDATAplan.Text = lviDBs.SelectedItems[0].SubItems[2].Text;
                OleDBadressEinsatz = tbxDATAplan.Text;

                OleDBreadRinfo();
                OleDBreadReinsatz();
                OleDBreadReinsatzmittel();
                OleDBreadReinsatzkräfte();
                OleDBreadRpatienten();
                OleDBreadRmedicalcenter();
                OleDBreadReinsatzabschnitt();
                OleDBreadReinsatztagebuch();
                OleDBreadRgismarker();
                OleDBreadRexttransport();
                OleDBreadRdiagnoseschlüssel();
                OleDBreadRkrankenhäuser();
                OleDBreadRrettungsmittel();

                // An accepted reload is inserted again at the front of letzteDB. saveINI then
                // drops the older entry with the same path when writing.
                if (DATAobjects.Version == DATAobjects.VersionDB)
                {
                    panStatus.BackColor = Color.Green;
                    lblStatus.Text = "AKTIV";
                    letzteDB.Insert(0, new LastDBs(DateTime.Now, DATAobjects.VVeranstaltung, tbxDATAplan.Text));
                    saveINI();
                }
                else
                {
                    tbxDATAplan.Text = "";
                    MessageBox.Show("FEHLER\n\nDie Datenbank konnte nicht geladen werden, da die Datenbankversion von der aktuellen Softwareversion abweicht.", "ObroTia " + DATAobjects.Version, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
                
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
