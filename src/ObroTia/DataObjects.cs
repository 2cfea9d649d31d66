/*
 * Plain data classes for operations, units, patients, medical centers, staff and messages, plus
 * DATAobjects, which holds one static list per kind of object for the whole process. Objects refer
 * to each other by integer values rather than by reference: an Einsatz keeps integer lists of
 * units and patients, a Patient keeps PatientEinsatzmittel pairs and history entries, and a unit
 * keeps TeamZielort destinations. Most fields are public and unvalidated, so any code may change
 * them. DATAobjects also offers a static Mutex next to the lists.
 */
using GMap.NET;
using Melrator.IO;
using System.Collections.Generic;
using System.Threading;

namespace ObroTia
{
    /// <summary>
    /// A transport request: each bool marks a requested kind of vehicle and the int after it holds
    /// the assigned unit, so RTW and RTWid are read together.
    /// </summary>
    public class Transport
    {
        public int Tid;             //TextId -1 = neu
        public int typ;             //0 = Krankentransport, 1 = Notfalltransport, 2 = Intensivtransportwagen, 3 = Notarztwagen
        public int status;          //0 = angefordert, 1 = disponiert

        public int Pid;             //Einsatzort -1 = neu
        public int MCid;            //MCid
        public int ZOid;
        public string ZOtext;
        public bool ZOinfo;

        public bool SoSi;           //bestätigtes Sonder oder Wegerecht 0/1
        public bool RTH;            //gewünscht 0/1
        public int RTHid;           //-1 = nein
        public bool NAW;            //gewünscht 0/1
        public int NAWid;           //-1 = nein
        public bool NEF;            //gewünscht 0/1
        public int NEFid;           //-1 = nein
        public bool RTW;            //gewünscht 0/1
        public int RTWid;           //Einheit -1 = nein
        public bool KTW;            //gewünscht 0/1
        public int KTWid;           //Einheit -1 = nein
        public bool Taxi;
        public int Qualifikation; //0 = beliebig, 1 = RH, 2 = SAN, 3 = NA
        public int Eid;             //EinsatzID SQLite
    }

    /// <summary>
    /// Radio and messenger data of a unit, with the type kept as free text and the medical
    /// qualification as a number.
    /// </summary>
    public class Rettungsmittel
    {
        public int id;
        public string typ;
        public string funkruf;
        public int medQualifikation;
        public string funkkanal;
        public string FMS;
        public string melder;
    }

    public class GISmarker
    {
        public int id;
        public int kategorie;
        /// <summary>
        /// Map position as a GMap.NET latitude/longitude pair, unlike the separate xPos/yPos
        /// doubles of the other classes.
        /// </summary>
        public PointLatLng pos;
        public string text;
        public string verfasser;
    }

    public class Nachricht
    {
        public int Cid;
        public System.DateTime time;
        public string name;
        public string text;

        public Nachricht(int Cid, System.DateTime time, string name, string text)
        {
            this.Cid = Cid;
            this.time = time;
            this.name = name;
            this.text = text;
        }
    }

    /// <summary>
    /// One operation; the unit and patient lists hold integers, not objects, so the matching
    /// Einsatzmittel or Patient has to be looked up elsewhere, for example in the DATAobjects
    /// lists.
    /// </summary>
    public class Einsatz
    {
        public int id;
        public int status;
        public string objekt;
        public double xPos;
        public double yPos;
        public string straße;
        public string postleitzahl;
        public string ort;
        public string meldender;
        public string info;
        public bool aktiv;
        public List<int> einsatzmittel = new List<int>();
        public List<int> patienten = new List<int>();
        /// <summary>
        /// An unset DateTime equals DateTime.MinValue, which is what time holds unless a
        /// constructor sets it.
        /// </summary>
        public System.DateTime time = new System.DateTime();

        /// <summary>
        /// The field initializers already create both lists, so these two lines only replace them
        /// with new empty lists; every constructor leaves the lists non-null.
        /// </summary>
        public Einsatz()
        {
            einsatzmittel = new List<int>();
            patienten = new List<int>();
        }

        /// <summary>
        /// Sets only id and time; the text fields stay null, status stays 0 and aktiv stays false.
        /// </summary>
        public Einsatz(int ID, System.DateTime TIME)
        {
            id = ID;
            time = TIME;
        }

        /// <summary>
        /// objekt, straße, postleitzahl and meldender stay null with this constructor.
        /// </summary>
        public Einsatz(int ID, int STATUS, string ORT, double XPos, double YPos, System.DateTime TIME, string INFO)
        {
            id = ID;
            status = STATUS;
            ort = ORT;
            xPos = XPos;
            yPos = YPos;
            time = TIME;
            info = INFO;
        }
    }

    /// <summary>
    /// One operations log entry; the author is stored as an integer rather than a name.
    /// </summary>
    public class Einsatztagebuch
    {
        public int id;
        public System.DateTime zeit;
        public bool autoeintrag;
        public int verfasser;
        public string ereignis;
        public string bemerkung;
    }

    /// <summary>
    /// A section of the operation with up to four radio channels and two phone numbers; leiter and
    /// stvleiter are integers, not Personal objects.
    /// </summary>
    public class Einsatzabschnitt
    {
        public int id;
        public string name;
        public string funkruf;
        public string funkkanal1;
        public string funkkanal2;
        public string funkkanal3;
        public string funkkanal4;
        public int leiter;
        public int stvleiter;
        public string telefon1;
        public string telefon2;
        public double xPos;
        public double yPos;

        public Einsatzabschnitt() { }
        /// <summary>
        /// Only id and name are set; all channels, phones and the leader values stay at their
        /// defaults.
        /// </summary>
        public Einsatzabschnitt(int ID, string NAME)
        {
            id = ID;
            name = NAME;
        }
    }

    public class MCPatient
    {
        public int Pid;
        public bool aktiv;
    }

    /// <summary>
    /// A unit; aktEinsatz and abschnitt are integers, while destinations and status changes are
    /// kept as object lists.
    /// </summary>
    public class Einsatzmittel
    {
        public int id;
        public string typ;
        public int abschnitt;
        public int status;
        public int aktEinsatz;
        public string funkruf;
        public string funkkanal1;
        public string funkkanal2;
        public string fms;
        public string issi;
        public string melder;
        public int qualifikation;
        public double xPos;
        public double yPos;
        public bool transport;
        public List<TeamZielort> zielort = new List<TeamZielort>();
        public List<EinsatzmittelStatus> statuslist = new List<EinsatzmittelStatus>();

        /// <summary>
        /// zielort is already created by its initializer, so this only swaps in a new empty list;
        /// statuslist keeps its initializer list in both constructors.
        /// </summary>
        public Einsatzmittel()
        {
            zielort = new List<TeamZielort>();
        }
        public Einsatzmittel(int p, string funkruf)
        {
            this.id = p;
            this.funkruf = funkruf;
        }
    }

    /// <summary>
    /// Display row for one unit; id has a private setter, so only the constructor sets it, and the
    /// constructor also creates an empty patient list.
    /// </summary>
    public class TeamOverview
    {
        public int id { get; private set; }     //EMid
        public string typ;
        public int abschnitt;
        public int status;
        /// <summary>
        /// shown and extended start false and are not set by the constructor.
        /// </summary>
        public bool shown;
        public bool extended;
        public string funkruf;
        public List<OverviewPatient> patient;

        public TeamOverview(int ID, string TYP, string FUNKRUF, int ABSCHNITT, int STATUS)
        {
            id = ID;
            typ = TYP;
            funkruf = FUNKRUF;
            abschnitt = ABSCHNITT;
            status = STATUS;
            patient = new List<OverviewPatient>();
        }
    }

    /// <summary>
    /// Display row for one medical center; the ROT, GELB and GRÜN parameters go to Brot, Bgelb and
    /// Bgrün, beside the total in betten.
    /// </summary>
    public class MCOverview
    {
        public int id { get; private set; }     //MCid
        public string name;  //MCname
        public int abschnitt;
        public int status;
        public int betten;
        public int Brot;
        public int Bgelb;
        public int Bgrün;
        public bool shown;
        public bool extended;
        public List<OverviewPatient> patient;

        public MCOverview(int ID, string NAME, int ABSCHNITT, int STATUS, int BETTEN, int ROT, int GELB, int GRÜN)
        {
            id = ID;
            name = NAME;
            abschnitt = ABSCHNITT;
            status = STATUS;
            betten = BETTEN;
            Brot = ROT;
            Bgelb = GELB;
            Bgrün = GRÜN;
            patient = new List<OverviewPatient>();
        }
    }

    public class OverviewPatient
    {
        public int id { get; private set; }     //Pid
        public string name;    //Nachname
        public int triage;    //Triageeinstufung

        /// <summary>
        /// Leaves triage at 0.
        /// </summary>
        public OverviewPatient(int ID, string NAME)
        {
            id = ID;
            name = NAME;
        }

        public OverviewPatient(int ID, string NAME, int TRIAGE)
        {
            id = ID;
            name = NAME;
            triage = TRIAGE;
        }
    }

    /// <summary>
    /// patient holds MCPatient entries, each only a Pid with an aktiv flag, not a full Patient.
    /// </summary>
    public class MedicalCenter
    {   
        public int id;
        public string name;
        public int abschnitt;
        public string funkkanal1;
        public string funkkanal2;
        public bool shown;
        public bool extended;
        public int PLÄTZErot;
        public int PLÄTZEgelb;
        public int PLÄTZEgrün;
        public int status;
        public double xPos;
        public double yPos;
        public int qualifikation;
        public List<MCPatient> patient = new List<MCPatient>();

        /// <summary>
        /// Leaves all fields at their defaults; only the patient list exists, created by its
        /// initializer.
        /// </summary>
        public MedicalCenter()
        {
        }

        public MedicalCenter(int p, string name)
        {
            this.id = p;
            this.name = name;
        }
    }

    public class Personal
    {
        public int id;
        public int einsatzabschnitt;
        public string name;
        public string vorname;
        public int MEDqualifikation;
        public int FÜqualifikation;
        public string TELprivat;
        public string TELmobil;
        public string TELdienst;
        public int ZuordnungTyp;
        public int ZuordnungID;
        public string info;

        public Personal() { }
        public Personal(int ID, string NAME, string VORNAME)
        {
            id = ID;
            name = NAME;
            vorname = VORNAME;
        }
    }

    /// <summary>
    /// A patient; einsatzmittel and historie are created by their initializers, so they are
    /// non-null after every constructor.
    /// </summary>
    public class Patient
    {
        public int id;
        public int status;
        public string name;
        public string vorname;
        public System.DateTime geburtsdatum;
        public string geschlecht;
        public string straße;
        public string postleitzahl;
        public string ort;
        public string telefon;
        public int einstufung;
        public int schlüssel;
        public string info; //Anmerkung bei Betreuungsstelle/MedicalCenter
        public List<PatientEinsatzmittel> einsatzmittel = new List<PatientEinsatzmittel>();
        public List<PatientHistorie> historie = new List<PatientHistorie>();

        /// <summary>
        /// geburtsdatum stays DateTime.MinValue here and in the ID-only constructor.
        /// </summary>
        public Patient()
        {
        }

        public Patient(int ID)
        {
            id = ID;
        }

        /// <summary>
        /// Copies every parameter into the matching field; STRASSE goes to straße and SCHLÜSSEL
        /// goes to schlüssel.
        /// </summary>
        public Patient(int ID, int STATUS, string NAME, string VORNAME, System.DateTime GEBURTSDATUM, string GESCHLECHT, string STRASSE, string POSTLEITZAHL, string ORT, string TELEFON, int EINSTUFUNG, int SCHLÜSSEL, string INFO)
        {
            id = ID;
            status = STATUS;
            name = NAME;
            vorname = VORNAME;
            geburtsdatum = GEBURTSDATUM;
            geschlecht = GESCHLECHT;
            straße = STRASSE;
            postleitzahl = POSTLEITZAHL;
            ort = ORT;
            telefon = TELEFON;
            einstufung = EINSTUFUNG;
            schlüssel = SCHLÜSSEL;
            info = INFO;
        }
    }

    public class PatientHistorie
    {
        public System.DateTime start;
        public System.DateTime ende;
        public string info;
        public string station;
        public PatientHistorie() { }
        public PatientHistorie(System.DateTime start, System.DateTime ende, string info, string station)
        {
            this.start = start;
            this.ende = ende;
            this.info = info;
            this.station = station;
        }
        /// <summary>
        /// ende is set to DateTime.MinValue, the same value as an unset DateTime, so this entry
        /// carries no end time.
        /// </summary>
        public PatientHistorie(System.DateTime start, string info, string station)
        {
            this.start = start;
            this.ende = System.DateTime.MinValue;
            this.info = info;
            this.station = station;
        }
    }

    /// <summary>
    /// Pairs an integer id with one PatientHistorie entry.
    /// </summary>
    public class PatHistorieRead
    {
        public int id;
        public PatientHistorie historie;
        public PatHistorieRead(int id, PatientHistorie historie)
        {
            this.id = id;
            this.historie = historie;
        }
    }

    /// <summary>
    /// id and diagnose have private setters, so a key cannot change after construction.
    /// </summary>
    public class Diagnoseschlüssel
    {
        public int id { get; private set; }
        public string diagnose { get; private set; }

        public Diagnoseschlüssel(int ID, string DIAGNOSE)
        {
            id = ID;
            diagnose = DIAGNOSE;
        }
    }

    public class Krankenhaus
    {
        public int id;
        public string name;
        public double xPos;
        public double yPos;
        public string info;
        public Krankenhaus() { }
    }

    /// <summary>
    /// A unit destination; ZOart selects whether ZOid or ZOtext is the meaningful field.
    /// </summary>
    public class TeamZielort
    {
        public int Einsatz;         //AKT_EinsatzID SQLite
        public int ZOart;           //0 = MC; 1 = Krankenhaus; 2 = UserText
        public int ZOid;            //-1 = Texteingabe
        public string ZOtext;
        public TeamZielort() { }
        /// <summary>
        /// ZOtext stays null for these id-based destinations.
        /// </summary>
        public TeamZielort(int Einsatz, int ZOart, int ZOid)
        {
            this.Einsatz = Einsatz;
            this.ZOart = ZOart;
            this.ZOid = ZOid;
        }
        /// <summary>
        /// Text destinations always get ZOart 2, the user-text kind in the ZOart comment.
        /// </summary>
        public TeamZielort(int Einsatz, string ZOtext)
        {
            this.Einsatz = Einsatz;
            this.ZOart = 2;
            this.ZOtext = ZOtext;
        }
    }

    /// <summary>
    /// Links a patient to a unit by two integers.
    /// </summary>
    public class PatientEinsatzmittel
    {
        public int Eid;             //Einsatzmittel id SQLite
        public int EMid;            //AKT_FahrzeugID SQLite
        public PatientEinsatzmittel() { }
        public PatientEinsatzmittel(int Eid, int EMid)
        {
            this.Eid = Eid;
            this.EMid = EMid;
        }
    }

    /// <summary>
    /// One status change of a unit, as a status number and a time; the parameterless constructor
    /// leaves Zeit at DateTime.MinValue.
    /// </summary>
    public class EinsatzmittelStatus
    {
        public int Eid;             //Einsatzmittel id SQLite
        public int Status;          //Statuszahl
        public System.DateTime Zeit;
        public EinsatzmittelStatus() { }
    }

    /// <summary>
    /// Process-wide shared state: every member is static, so all code in the process sees the same
    /// lists and settings. List&lt;T&gt; is not thread-safe, and a Mutex must be released on the
    /// thread that acquired it.
    /// </summary>
    public class DATAobjects
    {
        public static string Version = "2.1.4";
        public static string VersionDB = "";
        public static Mutex einsatzM = new Mutex();
        /// <summary>
        /// Event details, null until assigned.
        /// </summary>
        public static string VVeranstaltung;
        public static string VObjekt;
        public static string VOrt;
        public static PointLatLng VLocation;
        public static string VVeranstalter;
        public static string VTelefonVeranstalter;

        public static List<Einsatz> einsatz = new List<Einsatz>();
        public static List<Patient> patient = new List<Patient>();
        public static List<Einsatzmittel> einsatzmittelSAN = new List<Einsatzmittel>();
        public static List<MedicalCenter> versorgungSAN = new List<MedicalCenter>();
        public static List<Personal> einsatzkräfteSAN = new List<Personal>();
        public static List<Einsatzabschnitt> einsatzabschnittSAN = new List<Einsatzabschnitt>();
        public static List<Diagnoseschlüssel> diagnoseschlüssel = new List<Diagnoseschlüssel>();
        public static List<Krankenhaus> krankenhäuser = new List<Krankenhaus>();
        public static List<Rettungsmittel> rettungsmittelSAN = new List<Rettungsmittel>();
        public static List<TeamOverview> TeamOverview = new List<TeamOverview>();
        public static List<MCOverview> MCOverview = new List<MCOverview>();
        public static List<Einsatztagebuch> ETB = new List<Einsatztagebuch>();
        public static List<Nachricht> Chat = new List<Nachricht>();
        public static List<Transport> Transportanforderung = new List<Transport>();
        public static List<GISmarker> GISmarker = new List<GISmarker>();
    }
}
