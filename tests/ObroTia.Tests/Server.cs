using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObroTia;
using Xunit;

namespace ObroTia.Tests
{
    [CollectionDefinition("Server")]
    public class ServerSammlung : ICollectionFixture<Server> { }

    /// <summary>
    /// One running ServerFrame for all tests (its data lives in static lists), started as Program
    /// starts it, in a folder of its own, on a free port given in Startupconfig.
    /// </summary>
    public class Server
    {
        public ServerFrame Frame;
        public int Port;
        public string Ordner;
        public string Datenbank;
        public System.Drawing.Color Startfarbe;

        public Server()
        {
            Ordner = Path.Combine(Path.GetTempPath(), "obrotia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Ordner);
            Datenbank = Path.Combine(Ordner, "Einsatz.accdb");
            foreach (string db in new[] { "Benutzer.accdb", "Einsatzvorlage.accdb" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, db), Path.Combine(Ordner, db));
            Environment.CurrentDirectory = Ordner;
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            Port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();

            Thread ui = new Thread(() =>
            {
                Frame = new ServerFrame();
                Antworte<Startupconfig>(sc =>
                {
                    Feld<TextBox>(sc, "tbxPort").Text = Port.ToString();
                    sc.AcceptButton.PerformClick();
                });
                Application.Run(Frame);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Warte(() => Frame != null && Frame.IsHandleCreated && Ui(() => Feld<Label>(Frame, "lblStatus").Text) == "KEINE DATENBANK GELADEN");
            Startfarbe = Ui(() => Feld<Panel>(Frame, "panStatus").BackColor);
        }

        public static T Feld<T>(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) == null)
                t = t.BaseType;
            return (T)t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public T Feld<T>(string name)
        {
            return Feld<T>(Frame, name);
        }

        public static void Warte(Func<bool> bedingung, int ms = 15000)
        {
            DateTime ende = DateTime.Now.AddMilliseconds(ms);
            while (!bedingung())
            {
                if (DateTime.Now > ende)
                    throw new TimeoutException("Bedingung nicht erfüllt");
                Thread.Sleep(50);
            }
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Frame.Invoke(f);
        }

        public void Ui(Action a)
        {
            Frame.Invoke(a);
        }

        /// <summary>
        /// Shows the tab that holds the button and clicks it (on the UI thread).
        /// </summary>
        public void Klick(string button)
        {
            Button b = Feld<Button>(button);
            Feld<TabControl>("tabControl1").SelectedTab = (TabPage)b.Parent;
            b.PerformClick();
        }

        /// <summary>
        /// Starts a handler on the UI thread without waiting for it, so that the dialogs it opens
        /// can be answered.
        /// </summary>
        public void Starte(Action a)
        {
            Frame.BeginInvoke(a);
        }

        /// <summary>
        /// Answers the next form of type T that opens, on the thread that shows it.
        /// </summary>
        public static void Antworte<T>(Action<T> antwort) where T : Form
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 50;
            t.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                t.Stop();
                antwort(form);
            };
            t.Start();
        }

        /// <summary>
        /// Waits for a message box, clicks the button whose text holds knopf and gives back the text.
        /// </summary>
        public string Meldung(string knopf = "OK")
        {
            Form box = null;
            Warte(() => (box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible))) != null);
            return Ui(() =>
            {
                string text = Feld<string>(box, "msgbox_text");
                Feld<Button[]>(box, "buttons").First(b => b != null && b.Text.Replace("&", "").Contains(knopf)).PerformClick();
                return text;
            });
        }

        /// <summary>
        /// Waits for a file dialog and chooses the file path in it.
        /// </summary>
        public void Datei(string pfad)
        {
            Form dialog = null;
            Warte(() => (dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible))) != null);
            Ui(() =>
            {
                FileDialog fd = Feld<FileDialog>(dialog, "owner");
                Feld<ComboBox>(fd, "fileNameComboBox").Text = pfad;
                Feld<Button>(fd, "openSaveButton").PerformClick();
            });
        }

        /// <summary>
        /// Makes a user on the users tab, as a person at the server does.
        /// </summary>
        public void NeuerBenutzer(string name, string user, string passwort)
        {
            Ui(() =>
            {
                Feld<ListBox>("lbxUSER").SelectedItem = "[neuer Benutzer]";
                Feld<TextBox>("tbxUSERname").Text = name;
                Feld<TextBox>("tbxUSERuser").Text = user;
                Feld<TextBox>("tbxUSERpasswort1").Text = passwort;
                Feld<TextBox>("tbxUSERpasswort2").Text = passwort;
                Klick("btnUSERsave");
            });
        }

        /// <summary>
        /// Makes a new incident database with NewEinsatz at pfad and gives back its path in tbxDATAplan.
        /// </summary>
        public string NeueDatenbank(string pfad, string veranstaltung)
        {
            Starte(() => Klick("button1"));
            NewEinsatz dialog = null;
            Warte(() => (dialog = Ui(() => Application.OpenForms.OfType<NewEinsatz>().FirstOrDefault(f => f.Visible))) != null);
            Ui(() =>
            {
                Feld<TextBox>(dialog, "tbxVeranstaltung").Text = veranstaltung;
                Feld<TextBox>(dialog, "tbxObjekt").Text = "Messehalle 3";
                Feld<TextBox>(dialog, "tbxOrt").Text = "Musterstadt";
                Feld<TextBox>(dialog, "tbxLat").Text = "52.5";
                Feld<TextBox>(dialog, "tbxLng").Text = "13.25";
                Feld<TextBox>(dialog, "tbxVeranstalter").Text = "Verein e.V.";
                Feld<TextBox>(dialog, "tbxTelefonVeranstalter").Text = "0301234";
                Starte(() => dialog.AcceptButton.PerformClick());
            });
            Datei(pfad);
            Warte(() => Ui(() => Feld<TextBox>("tbxDATAplan").Text) == pfad);
            return pfad;
        }

        /// <summary>
        /// Opens an incident database through the file dialog of btnDATAplanOFD.
        /// </summary>
        public void Oeffne(string pfad)
        {
            // The handler records the opening in letzteDB once every table is loaded
            List<LastDBs> letzte = Feld<List<LastDBs>>("letzteDB");
            int anzahl = Ui(() => letzte.Count);
            Starte(() => Klick("btnDATAplanOFD"));
            Datei(pfad);
            Warte(() => Ui(() => letzte.Count > anzahl && letzte[0].path == pfad) && Ui(() => Feld<Label>("lblStatus").Text) == "AKTIV");
        }

        /// <summary>
        /// Makes sure an incident database is open, and two users exist, for the client tests.
        /// </summary>
        public void Bereit()
        {
            if (Ui(() => Feld<Label>("lblStatus").Text) == "AKTIV")
                return;
            Oeffne(NeueDatenbank(Datenbank, "Stadtfest"));
            NeuerBenutzer("Anna Arm", "anna", "geheim1");
            NeuerBenutzer("Bernd Bein", "bernd", "geheim2");
        }

        public Client Anmelden(string user, string passwort, byte arbeitsplatz = 1)
        {
            Client c = new Client(Port);
            Assert.Equal("Y", c.Anmelden(arbeitsplatz, user, ServerFrame.CreateMD5(passwort)));
            return c;
        }
    }

    /// <summary>
    /// A dispatch or overview client as the protocol describes it: a 256-byte handshake, then frames
    /// of one size byte n and n × 1024 bytes of text, records split by ^ and fields by °.
    /// </summary>
    public class Client : IDisposable
    {
        public TcpClient Tcp;
        public NetworkStream Stream;
        public int Id;
        public string Name;
        public string Version;

        public Client(int port)
        {
            Tcp = new TcpClient("127.0.0.1", port);
            Stream = Tcp.GetStream();
            Stream.ReadTimeout = 10000;
            Id = int.Parse(Lies256());
        }

        public string Anmelden(byte arbeitsplatz, string user, string passwortMD5)
        {
            Arbeitsplatz(arbeitsplatz);
            return Zugang(user, passwortMD5);
        }

        public void Arbeitsplatz(byte arbeitsplatz)
        {
            Stream.Write(new byte[] { arbeitsplatz }, 0, 1);
            Version = Lies256();
            Stream.Write(new byte[] { 1 }, 0, 1);
        }

        public string Zugang(string user, string passwortMD5)
        {
            Schreibe256(user);
            Schreibe256(passwortMD5);
            string antwort = Lies256();
            if (antwort == "Y")
            {
                Name = Lies256();
                Assert.Equal("1°", Frame()[0]);
            }
            return antwort;
        }

        void Schreibe256(string s)
        {
            byte[] b = new byte[256];
            Encoding.Default.GetBytes(s).CopyTo(b, 0);
            Stream.Write(b, 0, 256);
        }

        byte[] Lies(int n)
        {
            byte[] b = new byte[n];
            for (int i = 0; i < n;)
            {
                int gelesen = Stream.Read(b, i, n - i);
                if (gelesen == 0)
                    throw new IOException("Verbindung geschlossen");
                i += gelesen;
            }
            return b;
        }

        string Lies256()
        {
            return Encoding.Default.GetString(Lies(256)).TrimEnd('\0');
        }

        /// <summary>
        /// Sends one frame; each record is clientID°command°arguments.
        /// </summary>
        public void Sende(params string[] records)
        {
            byte[] b = Rahmen(records);
            Stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Sends one frame in two writes, the second after a pause, as a large frame can arrive.
        /// </summary>
        public void SendeInZweiTeilen(params string[] records)
        {
            byte[] b = Rahmen(records);
            Stream.Write(b, 0, 1025);
            Thread.Sleep(300);
            Stream.Write(b, 1025, b.Length - 1025);
        }

        byte[] Rahmen(string[] records)
        {
            string s = string.Join("^", records.Select(r => Id + "°" + r));
            byte[] text = Encoding.Default.GetBytes(s);
            int n = text.Length / 1024 + 1;
            byte[] b = new byte[1 + n * 1024];
            b[0] = (byte)n;
            text.CopyTo(b, 1);
            return b;
        }

        public void Abmelden()
        {
            Stream.Write(new byte[] { 0 }, 0, 1);
        }

        /// <summary>
        /// Reads one frame and gives back its records (without the closing *).
        /// </summary>
        public string[] Frame()
        {
            int n = Lies(1)[0];
            Assert.NotEqual(0, n);
            string s = Encoding.Default.GetString(Lies(n * 1024)).TrimEnd('\0');
            Assert.EndsWith("*", s);
            return s.Substring(0, s.Length - 1).Split('^');
        }

        /// <summary>
        /// Reads frames until one holds a record of type typ, and gives back that frame's records
        /// split into fields.
        /// </summary>
        public List<string[]> Warte(string typ)
        {
            while (true)
            {
                List<string[]> records = Frame().Select(r => r.Split('°')).ToList();
                if (records.Any(r => r[0] == typ))
                    return records;
            }
        }

        /// <summary>
        /// The first record of type typ in the next frame that holds one.
        /// </summary>
        public string[] Record(string typ)
        {
            return Warte(typ).First(r => r[0] == typ);
        }

        public void Dispose()
        {
            try
            {
                Abmelden();
                Thread.Sleep(200);
            }
            catch { }
            Tcp.Close();
        }
    }
}
