/*
 * Runs the server side of the program. It loads user accounts from a local Access file, asks for
 * IP and port in a startup dialog, and then runs a TCP listener on a background thread that gives
 * each accepted connection its own thread. Each connection thread registers its client and stream
 * in shared lists under NetworkMutex, runs a fixed-frame login handshake against `users`, then
 * starts an asynchronous read and sends a first data packet. UI changes made from worker threads
 * are marshalled with Invoke. Incident and log writes go through OleDBmutex with a fresh
 * connection each time and are mirrored into DATAobjects lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Melrator.IO;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Data.OleDb;
using System.Threading;
using System.Security.Cryptography;


namespace ObroTia {
    public partial class ServerFrame : Form {
        //Mutex
        private System.Threading.Mutex OleDBmutex = new System.Threading.Mutex();

        //Datenbankconnection
        OleDbConnection OleDBconnection = new OleDbConnection();
        /// <summary>
        /// Shared command for the user database, used by the constructor and the user-management
        /// handlers; those handlers clear its parameters before binding new ones.
        /// </summary>
        OleDbCommand OleDBcommand = new OleDbCommand();
        /// <summary>
        /// Data Source of the incident database; AUTOETB, newEinsatz and OleDBsaveEinsatz each
        /// build their own connection string from this value.
        /// </summary>
        String OleDBadressEinsatz = "";

        //Userlist
        public List<User> users = new List<User>();

        //Networklist
        private Mutex NetworkMutex = new Mutex();
        /// <summary>
        /// Next connection id, starting at 1. It is read and incremented only while NetworkMutex is
        /// held, so each connection gets its own id, which is sent to the client as the first
        /// frame.
        /// </summary>
        int tcpID = 1;
        /// <summary>
        /// Filled in step with tcpStream, so a client and its stream share the same id.
        /// </summary>
        List<idTCPclient> tcpClient = new List<idTCPclient>();
        List<idTCPstream> tcpStream = new List<idTCPstream>();

        //TCPbytes
        List<Byte[]> tcpByte = new List<byte[]>();

        //Lastdbs
        List<LastDBs> letzteDB = new List<LastDBs>();
        /// <summary>
        /// Filled from the Startupconfig dialog in Form1_Load; the listener binds to sport, while
        /// sip is only shown in lblIP.
        /// </summary>
        public string sip = "";
        public int sport = 0;
        /// <summary>
        /// Builds the in-memory user list from the Benutzer table, then fills the recent-database
        /// list from settings.ini.
        /// </summary>
        public ServerFrame() {
            //Öffnen der Datenbank
            OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=Benutzer.accdb;Persist Security Info=False;";
            OleDBconnection.Open();
            OleDBcommand.Connection = OleDBconnection;
            OleDBcommand.CommandText = "SELECT ID, Benutzername, VorNachname, Passwort FROM Benutzer";
            // Columns arrive as 0 = ID, 1 = Benutzername, 2 = VorNachname, 3 = Passwort; the User
            // constructor is given column 3 before column 2.
            OleDbDataReader reader = OleDBcommand.ExecuteReader();
            int i = 0;
            // Reads at most 500 rows; any rows after that are not loaded.
            while (reader.Read() && i < 500) {
                int tmp;
                // An ID that does not parse leaves tmp at 0, so that user is still added with id
                // 0.
                int.TryParse(reader[0].ToString(), out tmp);
                users.Add(new User(tmp, reader[1].ToString(), reader[3].ToString(), reader[2].ToString(), 0));
                i++;
            }
            OleDBconnection.Close();
            InitializeComponent();

            //Lad LastDBs
            try {
                INIreader Sreader = new INIreader("settings.ini");
                // Each "Database" entry is read as three consecutive items: name, open time, path.
                // k is advanced twice inside the body and once by the loop, so with the items at
                // 0..2 the body ends on k = 2 and the next pass starts at 3.
                for (int k = 0; k < Sreader.Items.Count; k++) 
                    if (Sreader.Items[k].section.Contains("Database")) {
                        string name = Sreader.Items[k].value;
                        k++;
                        DateTime time = Convert.ToDateTime(Sreader.Items[k].value);
                        k++;
                        string path = Sreader.Items[k].value;
                        LastDBs sLastDBs = new LastDBs(time, name, path);
                        letzteDB.Add(sLastDBs);
                    }
                // Sorting happens only after all entries are read, and the list view is filled
                // only after sorting. If anything throws (missing file, unparsable date, a triple
                // cut short), the catch skips both, and no entry is shown.
                letzteDB.Sort(new LastDBsComparer());
                for (int j = 0; j < letzteDB.Count; j++) {
                    ListViewItem item = new ListViewItem();
                    item.Text = letzteDB[j].opened.ToString("dd.MM.yyyy HH:mm:ss");
                    item.SubItems.Add(letzteDB[j].name);
                    item.SubItems.Add(letzteDB[j].path);
                    lviDBs.Items.Add(item);
                }
            }
            catch {}
        }

        /// <summary>
        /// Sets the titles, then blocks on the modal config dialog, so sip and sport are set before
        /// the server thread is created below.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e) {
            // Setzen des VersionLabels
            this.Text = "ObroTia " + DATAobjects.Version + " [SERVER]";
            lblVersion.Text = "ObroTia " + DATAobjects.Version;
            
            // Start des Konfigformulars
            Startupconfig sc = new Startupconfig();
            sc.ShowDialog();
            sip = sc.sip;
            sport = sc.sport;
            lblIP.Text = sip.ToString();
            lblPORT.Text = sport.ToString();

            // Lade Benutzer
            for (int i = 0; users.Count > i; i++)
                if(users[i].id >= 0)
                    lbxUSER.Items.Add(users.ElementAt(i).name);
            // The placeholder for creating a user is always the last list box entry.
            lbxUSER.Items.Add("[neuer Benutzer]");
            // laden der Superuser
            users.Add(new User(-1, "$admin", "ADMIN_PASSWORD_HASH", "Entwickler", 0));
            users.Add(new User(-2, "$monitor", "MONITOR_PASSWORD_HASH", "Monitor", 101));
            users.Add(new User(-3, "$decoder", "DECODER_PASSWORD_HASH", "Decoder", 102));

            // Starte Server Thread
            Thread server = new Thread(new ThreadStart(startServer));
            // The accept loop runs on its own thread so that AcceptTcpClient does not block the
            // UI.
            server.Start();
        }

        public void startServer() {
            //Warten bis die GUI fertig geladen ist
            Thread.Sleep(750);

            // Listens on all interfaces; sip plays no part in the binding.
            TcpListener server = new TcpListener(IPAddress.Any, sport);
            server.Start();
            // The status panel changes only after Start has succeeded.
            gestartet();
            //Schleife der ankommenden Clients
            while (true) {
                //dem Clientpuffer wird ein Client hinzugefügt
                TcpClient client = server.AcceptTcpClient();

                // Each accepted client gets a dedicated thread running newTCPclient; the loop
                // itself never ends.
                Thread t = new Thread(new ParameterizedThreadStart(newTCPclient));
                t.Start(client);
            }
        }

        public void gestartet() {
            // Called from the server thread, so the call is re-run on the UI thread before any
            // control is touched.
            if (this.InvokeRequired) {
                this.Invoke((MethodInvoker)delegate {
                    gestartet();
                });
            }
            else {
                panStatus.BackColor = System.Drawing.Color.Yellow;
                lblStatus.Text = "KEINE DATENBANK GELADEN";
            }
        }

        /// <summary>
        /// Handles one connection: it registers the connection, sends the id, reads the workstation
        /// type, sends the version, loops on credentials until a match, then hands reading to
        /// newServerInput and sends the first packet.
        /// </summary>
        public void newTCPclient(object client) {
            int il = -1;
            int islocal = -1;
            int tcpIDint = 0;
            idTCPstream verbindung = null;
            bool logged = false;

            //Speichern aller wichtigen Objekte
            NetworkMutex.WaitOne();
            try {
                tcpClient.Add(new idTCPclient(tcpID, (TcpClient)client));
                // il and islocal are the positions of this connection's entries right after they
                // were added; il is used again later to read the remote address.
                il = tcpClient.Count - 1;
                tcpStream.Add(new idTCPstream(tcpID, tcpClient.ElementAt(il).client.GetStream()));
                islocal = tcpStream.Count - 1;
                verbindung = tcpStream[islocal];
                tcpIDint = tcpID;
                tcpID++;
            }
            catch {}
            NetworkMutex.ReleaseMutex();

            try {
                //Anmeldevorgang
                string sUsername = "";
                // The handshake exchanges 256-byte frames padded with '\0', except for the
                // one-byte replies read below.
                byte[] Byte = new byte[256];

                //Sende ID an den Client
                Byte = Encoding.Default.GetBytes(verbindung.id.ToString().PadRight(Byte.Length, '\0'));
                verbindung.stream.Write(Byte, 0, Byte.Length);
                //APType vom Client bekommen
                Byte = new byte[256];
                // Only one byte is read, and it is the workstation type; NeuerClient names the
                // values 1 and 2.
                verbindung.stream.Read(Byte, 0, 1);
                int apType = Byte[0];

                //Sende Version
                Byte = new byte[256];
                Byte = Encoding.Default.GetBytes(DATAobjects.Version.PadRight(Byte.Length, '\0'));
                verbindung.stream.Write(Byte, 0, Byte.Length);
                Byte = new byte[256];
                // A one-byte answer to the version frame is read and not inspected.
                verbindung.stream.Read(Byte, 0, 1);


                //Warte auf die Zugangsdaten
                int il1 = -1;
                // Repeats until the credentials match. Each round reads one 256-byte frame for the
                // username and one for the password, and bytetostring cuts each at its first '\0'.
                while (!logged) {
                    //Durchführung der Schreib- und Leseprozesse
                    //Username
                    Byte = new byte[256];
                    verbindung.stream.Read(Byte, 0, Byte.Length);
                    string suser = bytetostring(Byte);
                    //Passwort
                    Byte = new byte[256];
                    verbindung.stream.Read(Byte, 0, Byte.Length);
                    string spass = bytetostring(Byte);

                    //USER (U), PASSWORD (P), LOGGED (Y)
                    string check = "U"; //Wenn kein Nutzer gefunden wird
                    // The lock keeps the user-management handlers from rebuilding the list during
                    // the scan.
                    lock (users)
                        for (int i = 0; i < users.Count; i++) {
                            // The reply stays "U" if no username matches, becomes "P" when the
                            // username matches but the password does not, and "Y" on a full match.
                            if (users.ElementAt(i).username == suser) {
                                check = "P"; //Falsches Passwort
                                // The password frame is compared as text with the stored Passwort
                                // value, so the client has to send it in the stored form, such as
                                // the hex string CreateMD5 produces.
                                if (users.ElementAt(i).passwort == spass) {
                                    check = "Y";
                                    logged = true;
                                    il1 = i;
                                }
                                // Setting i to the count ends the scan at the first username
                                // match, so later duplicates of that username are never checked.
                                i = users.Count;
                            }
                        }

                    // Byte still holds 256 bytes here, so the reply is also a 256-byte frame.
                    Byte = Encoding.Default.GetBytes(check.PadRight(Byte.Length, '\0'));
                    verbindung.stream.Write(Byte, 0, Byte.Length);
                }

                Byte = new byte[256];
                // After login the display name is sent in one more frame, and the connection
                // records the user's id.
                Byte = Encoding.Default.GetBytes(users[il1].name.PadRight(Byte.Length, '\0'));
                verbindung.stream.Write(Byte, 0, Byte.Length);
                verbindung.uid = users[il1].id;

                //Überträgt die Daten

                verbindung.stream.BeginRead(verbindung.streambyte, 0, 1, new AsyncCallback(newServerInput), verbindung.id);

                Thread.Sleep(500);

                // Übertragung der Daten
                string s = "1°" +
                            "*";
                Byte = Encoding.Default.GetBytes(s);
                int tmpI = StreamSizing(Byte); ;
                Byte = new byte[1];
                // The count must fit in one byte, which means at most 255 blocks.
                Byte[0] = (byte)(tmpI);
                verbindung.stream.Write(Byte, 0, 1);
                // Padding is added in characters but written as tmpI * 1024 bytes, so the text has
                // to encode to one byte per character.
                Byte = Encoding.Default.GetBytes(s.PadRight((tmpI) * 1024, '\0'));
                verbindung.stream.Write(Byte, 0, (tmpI) * 1024);

                //APid wird im UI-Thread gesetzt, damit eine zweite Anmeldung den Arbeitsplatz nicht überschreibt
                string name = users.ElementAt(il1).name;
                // The name and the remote address are read on this thread, before Invoke, so the
                // delegate needs only plain values.
                string ip = ((IPEndPoint)tcpClient.ElementAt(il).client.Client.RemoteEndPoint).Address.ToString();
                // Invoke waits for the UI thread. APid is assigned in the same delegate just
                // before NeuerClient, which reads it to label the row.
                this.Invoke((MethodInvoker)delegate { APid = apType; NeuerClient(tcpIDint, name, ip); });

            }
            catch {
                //Eine abgebrochene Anmeldung gibt ihre Verbindung frei
                if (!logged && verbindung != null) {
                    // Only connections that never logged in are cleaned up here: the stream is
                    // closed and removed from tcpStream under the mutex, and the tcpClient entry
                    // is left in place.
                    NetworkMutex.WaitOne();
                    verbindung.stream.Close();
                    tcpStream.Remove(verbindung);
                    NetworkMutex.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Adds a row for a connected client. The row's Name is the client id, which is the key
        /// removeClient searches for.
        /// </summary>
        public void NeuerClient(int ClientID, string Name, string IP) {
            if (this.InvokeRequired) {
                this.Invoke((MethodInvoker)delegate {
                    NeuerClient(ClientID, Name, IP);
                });
            }
            else {
                ListViewItem item = new ListViewItem();
                item.Text = ClientID.ToString();
                item.Name = ClientID.ToString();
                item.SubItems.Add(Name);
                String sAPType = "";
                // Any APid other than 1 or 2 leaves the type column empty.
                switch (APid) {
                    case 1:
                        sAPType = "Einsatzdisposition";
                        break;
                    case 2:
                        sAPType = "Übersicht";
                        break;
                }
                item.SubItems.Add(sAPType);
                item.SubItems.Add(IP);
                lviClients.Items.Add(item);
            }
        }

        /// <summary>
        /// Touches the control directly, so it must be called on the UI thread.
        /// </summary>
        private void UpdateUI_lbx(ListBox l, string text)
        {
            l.Items.Add(text);
        }
        //Fehlerbehandlung
        public void ERROR(string Text, string Code) {
            // Adds a timestamped row with the message and its code (for example "D0020" or
            // "D0042"), switching to the UI thread first when needed.
            if (this.InvokeRequired) {
                this.Invoke((MethodInvoker)delegate {
                    ERROR(Text, Code);
                });
            }
            else {
                ListViewItem item = new ListViewItem();
                item.Text = System.DateTime.Now.ToString("dd.MM.yyyy - HH:mm:ss");   // DateTimestamp
                item.SubItems.Add(Text);
                item.SubItems.Add(Code);
                lviError.Items.Add(item);
            }
        }
        /// <summary>
        /// Writes an automatic log entry to the incident database and, only if that succeeds, adds
        /// it to DATAobjects.ETB.
        /// </summary>
        public void AUTOETB(int verfasser, string ereignis) {
            // Formatting and parsing the time again drops the fractions of a second, so the stored
            // time and the in-memory time match.
            System.DateTime currentTime = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
            Einsatztagebuch einsatztagebuch = new Einsatztagebuch();

            // OleDBmutex makes all incident-database writes one at a time. The local connection
            // hides the field of the same name.
            OleDBmutex.WaitOne();
            OleDbConnection OleDBconnection = new OleDbConnection();
            try {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();



                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                // The OLE DB provider binds parameters by position, not by name, so the Add calls
                // must follow the order of the VALUES list.
                OleDBcommand.CommandText = "INSERT INTO Einsatztagebuch (Zeit, Auto, Verfasser, Ereignis) ";
                OleDBcommand.CommandText += "VALUES (@Zeit, @Auto, @Verfasser, @Ereignis)";
                OleDBcommand.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = currentTime;
                OleDBcommand.Parameters.Add("@Auto", OleDbType.Boolean).Value = true;
                OleDBcommand.Parameters.Add("@Verfasser", OleDbType.Integer).Value = verfasser;
                OleDBcommand.Parameters.Add("@Ereignis", OleDbType.VarChar).Value = ereignis;
                OleDBcommand.ExecuteNonQuery();
                // MAX(ID) is read right after the insert, while the mutex is still held, to get
                // the new row's id. This only excludes inserts from this process.
                OleDBcommand.CommandText = "SELECT MAX(ID) FROM Einsatztagebuch";
                einsatztagebuch.id = (int)OleDBcommand.ExecuteScalar();


                einsatztagebuch.autoeintrag = true;
                einsatztagebuch.zeit = currentTime;
                einsatztagebuch.verfasser = verfasser;
                einsatztagebuch.ereignis = ereignis;
                einsatztagebuch.bemerkung = "";

                DATAobjects.ETB.Add(einsatztagebuch);

                OleDBconnection.Close();
            }
            catch {
                // On failure the connection is closed and an error row is logged. The mutex is
                // released below in either case.
                OleDBconnection.Close();
                ERROR("Fehler beim anlegen des automatischen Einsatztagebucheintrags", "D0020");
            }
            OleDBmutex.ReleaseMutex();
        }

        /// <summary>
        /// Removes the client row whose key is the id, switching to the UI thread first when
        /// needed.
        /// </summary>
        public void removeClient(int id) {
            if (this.InvokeRequired) {
                this.Invoke((MethodInvoker)delegate {
                    removeClient(id);
                });
            }
            else {
                ListViewItem[] clientsRemove = lviClients.Items.Find(id.ToString(), false);
                // If no row has that key, Find returns an empty array and indexing [0] throws.
                lviClients.Items.Remove(clientsRemove[0]);
            }
        }

        //timer
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Builds HH:mm:ss with manual zero padding; 9 h 5 min 3 s shows as "09:05:03".
            DateTime currentTime = System.DateTime.Now;
            String[] weekdays1 = {"Sonntag", "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag", "???"};
            if (currentTime.Hour > 9) {
                lblTime.Text = currentTime.Hour + ":";
            }
            else {
                lblTime.Text = "0" + currentTime.Hour + ":";
            }
            if (currentTime.Minute > 9) {
                lblTime.Text = lblTime.Text + currentTime.Minute + ":";
            }
            else {
                lblTime.Text = lblTime.Text + "0" + currentTime.Minute + ":";
            }
            if (currentTime.Second > 9) {
                lblTime.Text = lblTime.Text + currentTime.Second;
            }
            else {
                lblTime.Text = lblTime.Text + "0" + currentTime.Second;
            }
            // Exactly one weekday test matches and resets lblDate, then day, month and year are
            // appended; day 3 of month 2 gives "03.02." followed by the year.
            if (currentTime.DayOfWeek == DayOfWeek.Monday) lblDate.Text = "Montag, ";
            if (currentTime.DayOfWeek == DayOfWeek.Tuesday) lblDate.Text = "Dienstag, ";
            if (currentTime.DayOfWeek == DayOfWeek.Wednesday) lblDate.Text = "Mittwoch, ";
            if (currentTime.DayOfWeek == DayOfWeek.Thursday) lblDate.Text = "Donnerstag, ";
            if (currentTime.DayOfWeek == DayOfWeek.Friday) lblDate.Text = "Freitag, ";
            if (currentTime.DayOfWeek == DayOfWeek.Saturday) lblDate.Text = "Samstag, ";
            if (currentTime.DayOfWeek == DayOfWeek.Sunday) lblDate.Text = "Sonntag, ";
            if (currentTime.Day > 9) {
                lblDate.Text = lblDate.Text + currentTime.Day + ".";
            }
            else {
                lblDate.Text = lblDate.Text + "0" + currentTime.Day + ".";
            }
            if (currentTime.Month > 9) {
                lblDate.Text = lblDate.Text + currentTime.Month + ".";
            }
            else {
                lblDate.Text = lblDate.Text + "0" + currentTime.Month + ".";
            }
            lblDate.Text = lblDate.Text + currentTime.Year;
        }

        //Benutzerverwaltung

        void btnUSERload_Click(object sender, EventArgs e) {}

        /// <summary>
        /// Enables the password fields and their labels only while the checkbox is ticked; both
        /// branches clear the two fields.
        /// </summary>
        private void chkUSERpasswort_CheckedChanged(object sender, EventArgs e) {
            if (chkUSERpasswort.Checked) {
                lblUSERpw1.Enabled = true;
                lblUSERpw2.Enabled = true;
                tbxUSERpasswort1.Enabled = true;
                tbxUSERpasswort2.Enabled = true;
                tbxUSERpasswort1.Text = "";
                tbxUSERpasswort2.Text = "";
            }
            else {
                lblUSERpw1.Enabled = false;
                lblUSERpw2.Enabled = false;
                tbxUSERpasswort1.Enabled = false;
                tbxUSERpasswort2.Enabled = false;
                tbxUSERpasswort1.Text = "";
                tbxUSERpasswort2.Text = "";
            }
        }

        /// <summary>
        /// Creates a user when the placeholder entry is selected and otherwise updates the selected
        /// user. Both paths reload `users` from the table and rebuild the list box.
        /// </summary>
        private void btnUSERsave_Click(object sender, EventArgs e) {
            if (lbxUSER.SelectedItem == "[neuer Benutzer]") {
                //Neuen user erstellen
                if (tbxUSERname.Text != "" && tbxUSERuser.Text != "" && tbxUSERpasswort1.Text != "") {
                    if (tbxUSERpasswort1.Text == tbxUSERpasswort2.Text) {
                        Variablen.Mdatenbank.WaitOne();
                        OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=Benutzer.accdb;Persist Security Info=False;";
                        OleDBconnection.Open();
                        OleDBcommand.Connection = OleDBconnection;
                        // Parameters bind by position, so the first value added (tbxUSERuser)
                        // fills Benutzername, the second (tbxUSERname) fills VorNachname, and the
                        // hash fills Passwort, whatever the placeholder names say.
                        OleDBcommand.CommandText = "INSERT INTO Benutzer (Benutzername, VorNachname, Passwort)VALUES (@Name, @User, @Passwort)";
                        OleDBcommand.Parameters.Clear();
                        OleDBcommand.Parameters.Add("@User", OleDbType.VarChar).Value = tbxUSERuser.Text;
                        OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = tbxUSERname.Text;
                        OleDBcommand.Parameters.Add("@Passwort", OleDbType.VarChar).Value = CreateMD5(tbxUSERpasswort1.Text);
                        OleDBcommand.ExecuteNonQuery();

                        //Userliste wird aktualisiert
                        OleDBcommand.Connection = OleDBconnection;
                        OleDBcommand.CommandText = "SELECT ID, Benutzername, VorNachname, Passwort FROM Benutzer";
                        OleDbDataReader reader = OleDBcommand.ExecuteReader();
                        int i = 0;
                        int tmp;
                        //Die Superuser bleiben hinter den Benutzern der Datenbank
                        lock (users) {
                            // Database users are removed and re-inserted from index 0 upward, so
                            // the superusers, which have negative ids, stay behind them and the
                            // list box indices keep matching.
                            users.RemoveAll(x => x.id >= 0);
                            while (reader.Read() && i < 500) {
                                int.TryParse(reader[0].ToString(), out tmp);
                                users.Insert(i, new User(tmp, reader[1].ToString(), reader[3].ToString(), reader[2].ToString(), 0));
                                i++;
                            }
                        }
                        OleDBconnection.Close();
                        Variablen.Mdatenbank.ReleaseMutex();
                        lbxUSER.Items.Clear();
                        for (int i1 = 0; users.Count > i1; i1++)
                            if (users[i1].id >= 0)
                                lbxUSER.Items.Add(users.ElementAt(i1).name);
                        lbxUSER.Items.Add("[neuer Benutzer]");
                    }
                    else {
                        MessageBox.Show("Die beiden Passwörter stimmen nicht überein");
                    }
                }
                else {
                    MessageBox.Show("Es müssen alle Felder ausgefüllt werden !");
                }
            }
            else {
                //Speichern fall er vorhanden ist
                if (tbxUSERname.Text != "" && tbxUSERuser.Text != "" && chkUSERpasswort.Checked == false) {
                    Variablen.Mdatenbank.WaitOne();
                    OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=Benutzer.accdb;Persist Security Info=False;";
                    OleDBconnection.Open();
                    OleDBcommand.Connection = OleDBconnection;
                    // By position: tbxUSERuser sets Benutzername, tbxUSERname sets VorNachname,
                    // and the selected list box text (the old display name) goes into WHERE.
                    OleDBcommand.CommandText = "UPDATE Benutzer SET Benutzername=@User, VorNachname=@Name WHERE VorNachname=@Name";
                    OleDBcommand.Parameters.Clear();
                    OleDBcommand.Parameters.Add("@User", OleDbType.VarChar).Value = tbxUSERuser.Text;
                    OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = tbxUSERname.Text;
                    OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = lbxUSER.SelectedItem;
                    OleDBcommand.ExecuteNonQuery();
                }
                else if (tbxUSERname.Text != "" && tbxUSERuser.Text != "" && chkUSERpasswort.Checked == true && tbxUSERpasswort1.Text != "") {
                    if (tbxUSERpasswort1.Text == tbxUSERpasswort2.Text) {
                        OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=Benutzer.accdb;Persist Security Info=False;";
                        OleDBconnection.Open();
                        OleDBcommand.Connection = OleDBconnection;
                        // The same positional order with the hash third, so the selected display
                        // name is again the last value and fills WHERE.
                        OleDBcommand.CommandText = "UPDATE Benutzer SET Benutzername=@User, VorNachname=@Name, Passwort=@Passwort WHERE VorNachname=@Name";
                        OleDBcommand.Parameters.Clear();
                        OleDBcommand.Parameters.Add("@User", OleDbType.VarChar).Value = tbxUSERuser.Text;
                        OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = tbxUSERname.Text;
                        OleDBcommand.Parameters.Add("@Passwort", OleDbType.VarChar).Value = CreateMD5(tbxUSERpasswort1.Text);
                        OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = lbxUSER.SelectedItem;
                        OleDBcommand.ExecuteNonQuery();
                    }
                    else {
                        MessageBox.Show("Die beiden Passwörter stimmen nicht überein");
                        // A mismatch returns before the reload below, so nothing else changes.
                        return;
                    }
                }
                else {
                    MessageBox.Show("Es müssen alle Felder ausgefüllt werden !");
                    return;
                }
                // Both update paths end here: the list is reloaded and the list box rebuilt, as in
                // the create path.
                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "SELECT ID, Benutzername, VorNachname, Passwort FROM Benutzer";
                OleDbDataReader reader = OleDBcommand.ExecuteReader();
                int tmpI = 0;
                int tmp;
                //Die Superuser bleiben hinter den Benutzern der Datenbank
                lock (users) {
                    users.RemoveAll(x => x.id >= 0);
                    while (reader.Read() && tmpI < 500) {
                        int.TryParse(reader[0].ToString(), out tmp);
                        users.Insert(tmpI, new User(tmp, reader[1].ToString(), reader[3].ToString(), reader[2].ToString(), 0));
                        tmpI++;
                    }
                }
                OleDBconnection.Close();
                lbxUSER.Items.Clear();
                for (int i = 0; users.Count > i; i++)
                    if (users[i].id >= 0)
                        lbxUSER.Items.Add(users.ElementAt(i).name);
                lbxUSER.Items.Add("[neuer Benutzer]");
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input and returns 32 upper-case hex characters, two per
        /// hash byte. Characters outside ASCII become '?' before hashing.
        /// </summary>
        public static string CreateMD5(string input) {
            // Verwendung von Using spart sauber OverheadMemoryspeicher..
            using (MD5 md5 = System.Security.Cryptography.MD5.Create()) {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++) {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The placeholder forces the password fields on and locks the checkbox. A real entry is
        /// read from `users` at the same index, which works because database users come first in
        /// both lists.
        /// </summary>
        private void lbxUSER_SelectedIndexChanged(object sender, EventArgs e) {
            if (lbxUSER.SelectedItem == "[neuer Benutzer]") {
                chkUSERpasswort.Checked = true;
                chkUSERpasswort.Enabled = false;
            }
            else if (lbxUSER.SelectedIndex >= 0) {
                tbxUSERname.Text = users.ElementAt(lbxUSER.SelectedIndex).name;
                tbxUSERuser.Text = users.ElementAt(lbxUSER.SelectedIndex).username;
                chkUSERpasswort.Checked = false;
                chkUSERpasswort.Enabled = true;
            }
        }

        //Datenbankverwaltung
        private void button1_Click(object sender, EventArgs e) {
            // The chosen path is copied to tbxDATAplan only when the dialog reports success
            // through check.
            NewEinsatz newEinsatz = new NewEinsatz();
            newEinsatz.ShowDialog();
            if (newEinsatz.check) {
                tbxDATAplan.Text = newEinsatz.path;
            }
        }

        private void ServerFrame_FormClosed(object sender, FormClosedEventArgs e) {
            // Schließt alle Frames
            try {
                // Ends the whole process, including the listener thread and every connection
                // thread.
                Environment.Exit(0);
            }
            catch {}
        }

        /// <summary>
        /// Returns length / 1024 + 1 blocks, so it is always at least 1: 0 or 1023 bytes give 1,
        /// and 1024 bytes give 2.
        /// </summary>
        public int StreamSizing(byte[] b) {
            // Berechnung wie viele Streampakete benötigt werden
            int a = ((b.Length / 1024) + 1);
            return a;
        }

        /// <summary>
        /// Returns the characters before the first '\0'. The decoded array must contain a '\0';
        /// otherwise the index runs past the end and throws.
        /// </summary>
        private string bytetostring(byte[] b) {
            string fString = "";
            char[] cArray = Encoding.Default.GetChars(b);
            int i = 0;
            while (cArray[i] != '\0') {
                fString += cArray[i];
                i++;
            }
            return fString;
        }

        /// <summary>
        /// XORs each byte with the resource byte at the same index; running it twice gives back the
        /// input. The resource has to be at least as long as b.
        /// </summary>
        private byte[] krypto(byte[] b) {
            int I = b.Length;
            byte[] b1 = new byte[I];
            int i1;
            for (int i = 0; i < I; i++) {
                i1 = Properties.Resources.ObroTiaKrypto[i] ^ b[i];
                b1[i] = (byte)i1;
            }
            return b1;
        }

        /// <summary>
        /// Inserts an incident and, on success, returns its new id and adds it to
        /// DATAobjects.einsatz; any failure returns -1 and logs D0042.
        /// </summary>
        private int newEinsatz(Einsatz einsatz) {
            OleDBmutex.WaitOne();
            int returnint = -1;
            OleDbConnection OleDBconnection = new OleDbConnection();
            try {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();



                OleDBcommand.Connection = OleDBconnection;
                // As in AUTOETB, the Add order below has to follow the column order, because
                // binding is by position.
                OleDBcommand.CommandText = "INSERT INTO Einsatz (Status, Objekt, xPos, yPos, Straße, Postleitzahl, Ort, Melder, Zeit, Info, Aktiv) ";
                OleDBcommand.CommandText += "VALUES (@Status, @Objekt, @xPos, @yPos, @Strasse, @Postleitzahl, @Ort, @Melder, @Time, @Info, @Aktiv)";
                OleDBcommand.Parameters.Add("@Status", OleDbType.Integer).Value = einsatz.status;
                OleDBcommand.Parameters.Add("@Objekt", OleDbType.VarChar).Value = einsatz.objekt;
                OleDBcommand.Parameters.Add("@xPos", OleDbType.Double).Value = einsatz.xPos;
                OleDBcommand.Parameters.Add("@yPos", OleDbType.Double).Value = einsatz.yPos;
                OleDBcommand.Parameters.Add("@Strasse", OleDbType.VarChar).Value = einsatz.straße;
                OleDBcommand.Parameters.Add("@Postleitzahl", OleDbType.VarChar).Value = einsatz.postleitzahl;
                OleDBcommand.Parameters.Add("@Ort", OleDbType.VarChar).Value = einsatz.ort;
                OleDBcommand.Parameters.Add("@Melder", OleDbType.VarChar).Value = einsatz.meldender;
                // Rebuilding the DateTime drops the fractions of a second before storing.
                OleDBcommand.Parameters.Add("@Time", OleDbType.DBTimeStamp).Value = new DateTime(einsatz.time.Year, einsatz.time.Month, einsatz.time.Day, einsatz.time.Hour, einsatz.time.Minute, einsatz.time.Second);
                OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = einsatz.info;
                OleDBcommand.Parameters.Add("@Aktiv", OleDbType.Boolean).Value = true;
                OleDBcommand.ExecuteNonQuery();

                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "SELECT MAX(ID) FROM Einsatz";
                // The id is the largest ID, read under OleDBmutex right after the insert.
                einsatz.id = (int)OleDBcommand.ExecuteScalar();
                returnint = einsatz.id;

                einsatz.aktiv = true;
                DATAobjects.einsatz.Add(einsatz);

                OleDBconnection.Close();
            }
            catch {
                OleDBconnection.Close();
                ERROR("Der neue Einsatz konnte nicht angelegt werden", "D0042");
            }
            OleDBmutex.ReleaseMutex();
            return returnint;
        }

        /// <summary>
        /// Updates an incident by id and replaces the in-memory copy, returning its id or -1 on
        /// failure.
        /// </summary>
        private int OleDBsaveEinsatz(Einsatz einsatz) {
            OleDBmutex.WaitOne();
            int returnint = -1;
            OleDbConnection OleDBconnection = new OleDbConnection();
            try {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();



                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "UPDATE Einsatz SET Status=@Status, Objekt=@Objekt, xPos=@xPos, yPos=@yPos, Straße=@Strasse, Postleitzahl=@Postleitzahl, Ort=@Ort, Melder=@Melder, Zeit=@Time, Info=@Info, Aktiv=@Aktiv ";
                OleDBcommand.CommandText += "WHERE ID=@id";
                OleDBcommand.Parameters.Add("@Status", OleDbType.Integer).Value = einsatz.status;
                OleDBcommand.Parameters.Add("@Objekt", OleDbType.VarChar).Value = einsatz.objekt;
                OleDBcommand.Parameters.Add("@xPos", OleDbType.Double).Value = einsatz.xPos;
                OleDBcommand.Parameters.Add("@yPos", OleDbType.Double).Value = einsatz.yPos;
                OleDBcommand.Parameters.Add("@Strasse", OleDbType.VarChar).Value = einsatz.straße;
                OleDBcommand.Parameters.Add("@Postleitzahl", OleDbType.VarChar).Value = einsatz.postleitzahl;
                OleDBcommand.Parameters.Add("@Ort", OleDbType.VarChar).Value = einsatz.ort;
                OleDBcommand.Parameters.Add("@Melder", OleDbType.VarChar).Value = einsatz.meldender;
                // Unlike newEinsatz, the time is stored without truncation.
                OleDBcommand.Parameters.Add("@Time", OleDbType.DBTimeStamp).Value = einsatz.time;
                OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = einsatz.info;
                OleDBcommand.Parameters.Add("@Aktiv", OleDbType.Boolean).Value = einsatz.aktiv;
                // @id is added last because it fills the WHERE placeholder, which comes after the
                // SET list.
                OleDBcommand.Parameters.Add("@id", OleDbType.Integer).Value = einsatz.id;
                OleDBcommand.ExecuteNonQuery();
                // If DATAobjects.einsatz has no entry with that id, FindIndex gives -1 and the
                // indexer throws; the catch then returns -1 even though the UPDATE has already
                // run.
                DATAobjects.einsatz[DATAobjects.einsatz.FindIndex(x => x.id == einsatz.id)] = einsatz;
                returnint = einsatz.id;
                OleDBconnection.Close();
            }
            catch {
                OleDBconnection.Close();
            }
            OleDBmutex.ReleaseMutex();
            return returnint;
        }

    }
}
