/*
 * Saves incident-log entries, map markers, unit targets, patients and patient links to a database
 * file through the ACE OLE DB provider, and mirrors each change in the in-memory lists held by
 * DATAobjects. Each database step runs while OleDBmutex is held, on a connection opened for that
 * call to the file named by OleDBadressEinsatz and closed again before the mutex is released.
 * Inserts that need the new key read SELECT MAX(ID) from the same table right after inserting.
 * Some methods change the lists before touching the database and others only after it succeeded.
 * Failures are reported through ERROR with a code, or by returning false or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Device.Location;

using System.Data.OleDb;

using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Xml.Serialization;

using GMap.NET;

namespace ObroTia
{
    // KOMUNIKATION ZUR DATENBANK
    public partial class ServerFrame : Form
    {
        //---------------------
        // 2018.05.03 #7: änderung und speichern eines ET-eintrags

        // diese funktion speichert die änderungen an einem einsatztagebuch-eintrag in der datenbank (die eingabe des einsatzleiters)
        public void chgETBeintrag(Einsatztagebuch e)
        {
            // ReleaseMutex must run on the thread that waited here; the catch swallows the
            // exception, so the release after the try/catch runs on both the success and the error
            // path.
            this.OleDBmutex.WaitOne();
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {

                // open database           
                OleDbCommand OleDBcommand = new OleDbCommand();

                // The connection string is rebuilt in each method that opens the database, so a
                // change to the provider or its options has to be made in every copy.
                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // update: speichere die bemerkung des eintrags
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // OLE DB commands bind parameters by position, not by name, so the Add calls must
                // follow the order of the placeholders in the SQL: Bemerkung first for SET, then
                // ID for WHERE.
                OleDBcommand.CommandText = "UPDATE Einsatztagebuch SET Bemerkung=@Bemerkung WHERE ID=@ID";
                OleDBcommand.Parameters.Add("@Bemerkung", OleDbType.VarChar).Value = e.bemerkung;
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = e.id;
                OleDBcommand.ExecuteNonQuery();

                // update die lokalen einsatztagebuch
                int i = DATAobjects.ETB.FindIndex(x => x.id == e.id);
                // i is -1 when no local entry has this id; the indexer then throws after the row
                // was already updated, and the catch reports D0003 although the table holds the
                // new text.
                DATAobjects.ETB[i].bemerkung = e.bemerkung;

                OleDBcon.Close();
            }
            catch
            {
                ERROR("Die Bermerkung im Einsatztagebuch (Eintrag Nr. " + e.id.ToString() + ") konnte nicht gespeichert werden", "D0003");
                OleDBcon.Close();
            }
            this.OleDBmutex.ReleaseMutex();
        }


        //---------------------
        // 2018.05.03 #6: anlegen eines neuen manuellen ET-eintrags

        // diese funktion speichert einen manuell hinzugefügten einsatztagebuch-eintrag in der datenbank
        public int newManETBeintrag(Einsatztagebuch e)
        {
            this.OleDBmutex.WaitOne();
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {

                // open database           
                OleDbCommand OleDBcommand = new OleDbCommand();

                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // insert
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // ID is left to the table; the five parameters below are added in the same order
                // as the column list, as positional binding requires.
                OleDBcommand.CommandText =
                    "INSERT INTO Einsatztagebuch (Zeit, Auto, Verfasser, Ereignis, Bemerkung) " +
                    "VALUES (@Zeit, @Auto, @Verfasser, @Ereignis, @Bemerkung)";

                OleDBcommand.Parameters.Add("@Zeit", OleDbType.Date).Value = e.zeit;
                OleDBcommand.Parameters.Add("@Auto", OleDbType.Boolean).Value = e.autoeintrag;
                OleDBcommand.Parameters.Add("@Verfasser", OleDbType.Integer).Value = e.verfasser;
                OleDBcommand.Parameters.Add("@Ereignis", OleDbType.VarChar).Value = e.ereignis;
                OleDBcommand.Parameters.Add("@Bemerkung", OleDbType.VarChar).Value = e.bemerkung;

                OleDBcommand.ExecuteNonQuery();

                // get ID of new entry
                OleDBcommand.CommandText = "SELECT MAX(ID) FROM Einsatztagebuch";
                // The new key is taken as the largest ID in the table, read on the same connection
                // while the mutex is still held; the unboxing cast works only if the provider
                // returns the value as an Int32.
                e.id = (int)OleDBcommand.ExecuteScalar();

                // add entry to local list
                DATAobjects.ETB.Add(e);

                OleDBcon.Close();
            }
            catch
            {
                ERROR("Der Einsatztagebucheintrag konnte nicht gespeichert werden", "D0004");
                OleDBcon.Close();
            }
            this.OleDBmutex.ReleaseMutex();
            // On failure nothing sets -1: the caller gets e.id as it stood when the exception hit,
            // which is the incoming value unless the MAX(ID) read had already succeeded.
            return e.id;
        }

        // 2018.04.23 #2.1.1: GIS-addition
        // ---------------
        public int newGISmarker(GISmarker m)
        {
            this.OleDBmutex.WaitOne();
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {

                // open database           
                OleDbCommand OleDBcommand = new OleDbCommand();

                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // insert
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // Same insert-then-MAX(ID) sequence as the manual log entry, applied to the
                // GISmarker table.
                OleDBcommand.CommandText =
                    "INSERT INTO GISmarker (Verfasser, xPos, yPos, Kategorie, Info) " +
                    "VALUES (@Verfasser, @xPos, @yPos, @Kategorie, @Info)";

                OleDBcommand.Parameters.Add("@Verfasser", OleDbType.VarChar).Value = m.verfasser;
                // xPos receives the latitude and yPos the longitude of m.pos, so the x column of
                // this table holds Lat values.
                OleDBcommand.Parameters.Add("@xPos", OleDbType.Double).Value = m.pos.Lat;
                OleDBcommand.Parameters.Add("@yPos", OleDbType.Double).Value = m.pos.Lng;
                OleDBcommand.Parameters.Add("@Kategorie", OleDbType.Integer).Value = m.kategorie;
                OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = m.text;
                OleDBcommand.ExecuteNonQuery();

                // get ID of new GISmarker
                OleDBcommand.CommandText = "SELECT MAX(ID) FROM GISmarker";
                m.id = (int)OleDBcommand.ExecuteScalar();

                // add marker to local list
                DATAobjects.GISmarker.Add(m);

                OleDBcon.Close();
            }
            catch
            {
                OleDBcon.Close();
                // On any failure the marker gets id -1, which is also returned, so the caller can
                // tell the save failed; in that case the marker is normally not in
                // DATAobjects.GISmarker, because the Add comes after both statements.
                m.id = -1;
                ERROR("Der GIS Marker konnte nicht gespeichert werden", "D0046");
            }
            this.OleDBmutex.ReleaseMutex();
            return m.id;
        }
        // ---------------

        // 2018.05.03 #5: ein angefangenes team-ziel in eine andere versorgungsstelle verlegen

        // speichert den relationseintrag einsatzmittel=>zielort (in DB)
        public void newZOadd(int Eid, int EMid, int ZOtyp, int ZOid, String ZOtext)
        {
            // create database entry object
            TeamZielort EMZO = new TeamZielort();
            // The record carries incident, target type, target id and text but no unit id, because
            // it is stored in the zielort list of the unit found by EMid.
            EMZO.Einsatz = Eid;
            EMZO.ZOart = ZOtyp;
            EMZO.ZOid = ZOid;
            EMZO.ZOtext = ZOtext;

            // remove old entry
            DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).zielort.RemoveAll(x => x.Einsatz == Eid);

            // add new entry
            DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).zielort.Add(EMZO);

            // The unit's local list was already changed before the lock is taken: RemoveAll
            // dropped every target for incident Eid, and the Add left exactly one. When EMid names
            // no unit, Find returns null and the call throws outside the try, before any database
            // work.
            this.OleDBmutex.WaitOne();
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {
                // open database           
                OleDbCommand OleDBcommand = new OleDbCommand();

                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // prepare command (shared)
                OleDBcommand.Connection = OleDBcon;

                // delete old entry
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // Delete then insert replaces the unit's target for this incident: all (EMid, Eid)
                // rows go first, so at most the one inserted below remains. If the insert throws
                // after the delete, the table has no row for the pair while memory already holds
                // the new target.
                OleDBcommand.CommandText =
                    "DELETE FROM EinsatzmittelZielort " +
                    "WHERE EMid=@EMid AND Eid=@Eid";

                OleDBcommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;

                OleDBcommand.ExecuteNonQuery();

                // add new entry
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // The five parameters follow the column list in order: EMid, Eid, ZOtyp, ZOid,
                // ZOtext.
                OleDBcommand.CommandText =
                    "INSERT INTO EinsatzmittelZielort (EMid, Eid, ZOtyp, ZOid, ZOtext) " +
                    "VALUES (@EMid, @Eid, @ZOtyp, @ZOid, @ZOtext)";

                OleDBcommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                OleDBcommand.Parameters.Add("@ZOtyp", OleDbType.Integer).Value = ZOtyp;
                OleDBcommand.Parameters.Add("@ZOid", OleDbType.Integer).Value = ZOid;
                OleDBcommand.Parameters.Add("@ZOtext", OleDbType.VarChar).Value = ZOtext;

                OleDBcommand.ExecuteNonQuery();

                OleDBcon.Close();
            }
            catch
            {
                OleDBcon.Close();
                // The message names both ids; the local change made before the lock stays in place
                // after this error.
                ERROR("Der Zielort des Einsatzmittels [EMid: " + EMid + "] im Einsatz [Eid: " + Eid + "] konnte nicht gespeichert werden", "D0047");
            }
            this.OleDBmutex.ReleaseMutex();
        }

        //----------------------
        // 2018.04.26 #3.2: Patient/Verletzter entlassen und wieder annehmen. Setzt das Flag "aktiv" in der DB.
        // Flag=1 => aktiv, Flag=0 entlassen

        public bool entlassenMC(int MCid, int Pid)
        {
            this.OleDBmutex.WaitOne();
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {

                // open database           
                OleDbCommand OleDBcommand = new OleDbCommand();

                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // execute update
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // Discharging only sets aktiv to false on the (MCid, Pid) row. The row stays, so
                // bekPatientMC can later reactivate it with an UPDATE instead of inserting a
                // second row.
                OleDBcommand.CommandText =
                    "UPDATE MedicalcenterPatienten " +
                    "SET aktiv=@aktiv WHERE MCid=@MCid AND Pid=@Pid";

                OleDBcommand.Parameters.Add("@aktiv", OleDbType.Boolean).Value = false;
                OleDBcommand.Parameters.Add("@MCid", OleDbType.Integer).Value = MCid;
                OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;
                // The number of affected rows is not checked: if no row matches the pair, nothing
                // changes, and the outcome then depends on the local lookup below.
                OleDBcommand.ExecuteNonQuery();

                // update lokal list
                DATAobjects.versorgungSAN.Find(x => x.id == MCid).patient.Find(x => x.Pid == Pid).aktiv = false;

                OleDBcon.Close();
            }
            catch
            {
                // The update or the local lookup failed
                OleDBcon.Close();
                // This early return skips the release further down, so the mutex is released here.
                // No ERROR is raised, so the caller learns of a failure only through false.
                this.OleDBmutex.ReleaseMutex();
                return false;
            }
            this.OleDBmutex.ReleaseMutex();
            return true;
        }

        //----------------------
        // 2018.04.26 #3.3: Patient/Verletzter im Med.Center neu registrieren (ohne Anlagen)
        // Prüft, ob die angegebene Pid bereits in dem angegebenen MedCenter verzeichnet ist. Wenn nein, wird ein Eintrag erstellt, wenn ja, wird das Flag aktiv umgesetzt. Ein Patient wird nicht neu angelegt, nur dem MedCenter hinzugefügt.

        public bool bekPatientMC(int MCid, int Pid)
        {
            this.OleDBmutex.WaitOne();
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {
                // A patient already listed at this centre is only reactivated, so each (MCid, Pid)
                // pair keeps a single row. The left-hand test runs first. An unknown MCid makes
                // its Find return null and throws there; nothing is written and false is
                // returned.
                if (DATAobjects.versorgungSAN.Find(x => x.id == MCid).patient.FindIndex(x => x.Pid == Pid) == -1 || DATAobjects.versorgungSAN.FindIndex(x => x.id == MCid) == -1)
                {
                    // open database           
                    OleDbCommand OleDBcommand = new OleDbCommand();

                    // Taken when the centre's local list has no entry for Pid. A new row is
                    // inserted with aktiv true, and a matching MCPatient is appended.
                    OleDBcon.ConnectionString =
                        "Provider=Microsoft.ACE.OLEDB.12.0;" +
                        "Data Source=" + OleDBadressEinsatz + ";" +
                        "Persist Security Info=False;";

                    OleDBcon.Open();

                    // insert
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    OleDBcommand.CommandText =
                        "INSERT INTO MedicalcenterPatienten (MCid, Pid, aktiv) " +
                        "VALUES (@MCid, @Pid, @aktiv)";

                    OleDBcommand.Parameters.Add("@MCid", OleDbType.Integer).Value = MCid;
                    OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;
                    OleDBcommand.Parameters.Add("@aktiv", OleDbType.Boolean).Value = true;

                    OleDBcommand.ExecuteNonQuery();


                    // neuen MC-patienten anlegen
                    MCPatient mcp = new MCPatient();
                    mcp.Pid = Pid;
                    mcp.aktiv = true;

                    // lokale liste ergänzen
                    DATAobjects.versorgungSAN.Find(x => x.id == MCid).patient.Add(mcp);

                    OleDBcon.Close();
                }
                else
                {
                    // open database           
                    OleDbCommand OleDBcommand = new OleDbCommand();

                    // Taken when the Pid already appears in this centre's local list: the existing
                    // row's aktiv flag is set back to true and no second row is added.
                    OleDBcon.ConnectionString =
                        "Provider=Microsoft.ACE.OLEDB.12.0;" +
                        "Data Source=" + OleDBadressEinsatz + ";" +
                        "Persist Security Info=False;";

                    OleDBcon.Open();

                    // execute update
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    OleDBcommand.CommandText =
                        "UPDATE MedicalcenterPatienten " +
                        "SET aktiv=@aktiv WHERE MCid=@MCid AND Pid=@Pid";

                    OleDBcommand.Parameters.Add("@aktiv", OleDbType.Boolean).Value = true;
                    OleDBcommand.Parameters.Add("@MCid", OleDbType.Integer).Value = MCid;
                    OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;
                    OleDBcommand.ExecuteNonQuery();

                    // update lokal list
                    DATAobjects.versorgungSAN.Find(x => x.id == MCid).patient.Find(x => x.Pid == Pid).aktiv = true;

                    OleDBcon.Close();
                }
            }
            catch
            {
                // As in entlassenMC, failures are reported only by returning false, and the mutex
                // is released before that early return.
                OleDBcon.Close();
                this.OleDBmutex.ReleaseMutex();
                return false;
            }
            this.OleDBmutex.ReleaseMutex();
            return true;
        }
    

        //----------------------
        // 2018.04.20: Patient/Verletzter einsatzbekannt / registrieren
        // danach soll der Einsatzort (optional)/Einsatzmittel/Transportziel (M-Anl)/Med.Center wählbar sein

        public bool bekPatient(int Eid, int Pid, List<PatientEinsatzmittel> pem)
        {
            this.OleDBmutex.WaitOne();
            // k is declared outside the try because the final result depends on it; it is read
            // only on the success path, where it has been assigned.
            int k;
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {

                // open database           
                OleDbCommand OleDBcommand = new OleDbCommand();

                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // insert
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // Both inserts run before the local membership check, so they also happen when Pid
                // is already listed for Eid. Each call writes one EinsatzPatienten row plus one
                // PatientenEinsatzmittel row per pem entry.
                OleDBcommand.CommandText =
                    "INSERT INTO EinsatzPatienten (Eid, Pid) " +
                    "VALUES (@Eid, @Pid)";

                OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;

                OleDBcommand.ExecuteNonQuery();

                // insert pem (einsatzmittelzuweisung)
                for (int i = 0; i < pem.Count; i++)
                {
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    // Every row takes the Eid argument and one EMid from pem; an empty pem writes
                    // only the EinsatzPatienten row.
                    OleDBcommand.CommandText =
                        "INSERT INTO PatientenEinsatzmittel (Pid, Eid, EMid) " +
                        "VALUES (@Pid, @Eid, @EMid)";

                    OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;
                    OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                    OleDBcommand.Parameters.Add("@EMid", OleDbType.Integer).Value = pem[i].EMid;


                    OleDBcommand.ExecuteNonQuery();
                }

                // k is the position of Pid in the incident's local patient list, or -1 when it is
                // not there yet. An unknown Eid makes Find return null, and the call throws into
                // the catch after the rows were written.
                k = DATAobjects.einsatz.Find(x => x.id == Eid).patienten.FindIndex(x => x == Pid);
                // The pem objects go into the patient's list as passed in, with their own Eid
                // fields untouched, while the table rows take Eid from the argument; aktEMzuweis
                // later filters that list by each entry's Eid.
                if (k == -1)
                {
                    DATAobjects.einsatz.Find(x => x.id == Eid).patienten.Add(Pid);
                    // Added to the patient's assignments, so those in other incidents stay, as
                    // their rows do.
                    DATAobjects.patient.Find(x => x.id == Pid).einsatzmittel.AddRange(pem);
                }

                OleDBcon.Close();
            }
            catch
            {
                OleDBcon.Close();
                this.OleDBmutex.ReleaseMutex();
                return false;
            }
            this.OleDBmutex.ReleaseMutex();

            // true means the patient was newly linked to the incident locally; false means either
            // a failure or that Pid was already listed, in which case the rows were still added.
            // Two calls with the same Eid and Pid return true, then false.
            if (k == -1) return true; else return false;
        }



        // 2018.05.01 #4:

        // change the PatientEinsatzmittelzuweisung (pem) of a specified patient (Pid) concerning one Einsatz (Eid) with a new array of EMids
        public void aktEMzuweis(int Eid, int Pid, List<int> EMid) 
        {
            // change pem av patients
            int i = DATAobjects.patient.FindIndex(x => x.id == Pid);
            // i is -1 for an unknown Pid. The indexer then throws before the mutex is taken and
            // before any database work, and the exception leaves this method.
            Patient p = DATAobjects.patient[i];

                // remove all assignations concerning the concerned Einsatz
                p.einsatzmittel.RemoveAll(x => x.Eid == Eid);

                // add all new Einsatzmittel that are assigned to the patient
                for (int j = 0; j < EMid.Count; j++)
                {
                    // One entry per element of EMid, in order. For Eid 4 and EMid [3, 5], exactly
                    // {4, 3} and {4, 5} remain for that incident, and entries for other incidents
                    // are untouched. An empty list removes all of this incident's assignments;
                    // duplicates become separate entries.
                    PatientEinsatzmittel pemneu = new PatientEinsatzmittel();
                    pemneu.Eid = Eid;
                    pemneu.EMid = EMid[j];
                    p.einsatzmittel.Add(pemneu);
                }

            // Memory is already updated at this point. If the database work below fails, memory
            // and table disagree, and D0048 is reported.
            this.OleDBmutex.WaitOne();
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {

                // open database           
                OleDbCommand OleDBcommand = new OleDbCommand();

                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // delete old ones
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // The table is brought into line with the list: every row for (Pid, Eid) is
                // deleted, then one row per EMid element is inserted, so an empty EMid leaves no
                // rows for the pair.
                OleDBcommand.CommandText =
                    "DELETE FROM PatientenEinsatzmittel " +
                    "WHERE Pid=@Pid AND Eid=@Eid";

                OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;
                OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;

                OleDBcommand.ExecuteNonQuery();

                // insert new ones on database
                for (int j = 0; j < EMid.Count; j++)
                {
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    OleDBcommand.CommandText =
                    "INSERT INTO PatientenEinsatzmittel (Pid, Eid, EMid) " +
                    "VALUES (@Pid, @Eid, @EMid)";

                    OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;
                    OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                    OleDBcommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid[j];

                    OleDBcommand.ExecuteNonQuery();
                }
                OleDBcon.Close();
            }
            catch
            {
                OleDBcon.Close();
                ERROR("Die Einsatzmittel des Patienten [Pid: " + Pid + "] im Einsatz [Eid: " + Eid + "] konnten nicht gespeichert werden", "D0048");
            }
            this.OleDBmutex.ReleaseMutex();
        }

        //----------------------

        // save changes of an existing patient
        public void savePatient(Patient patient)
        {

            // k is -1 for an unknown id; the first indexer below then throws outside the try,
            // before the mutex is taken.
            int k = DATAobjects.patient.FindIndex(x => x.id == patient.id);

            // The listed patient is updated field by field, not replaced. Its status,
            // einsatzmittel and id stay as they were, and exactly the eleven fields written to the
            // table are copied.
            DATAobjects.patient[k].name = patient.name;
            DATAobjects.patient[k].vorname = patient.vorname;
            DATAobjects.patient[k].geburtsdatum = patient.geburtsdatum;
            DATAobjects.patient[k].geschlecht = patient.geschlecht;

            DATAobjects.patient[k].straße = patient.straße;
            DATAobjects.patient[k].postleitzahl = patient.postleitzahl;
            DATAobjects.patient[k].ort = patient.ort;
            DATAobjects.patient[k].telefon = patient.telefon;

            DATAobjects.patient[k].einstufung = patient.einstufung;
            DATAobjects.patient[k].schlüssel = patient.schlüssel;

            DATAobjects.patient[k].info = patient.info;


            // finally save patient on database
            this.OleDBmutex.WaitOne();
            // open database           
            OleDbConnection OleDBcon = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();

                OleDBcon.ConnectionString =
                    "Provider=Microsoft.ACE.OLEDB.12.0;" +
                    "Data Source=" + OleDBadressEinsatz + ";" +
                    "Persist Security Info=False;";

                OleDBcon.Open();

                // update
                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBcon;

                // Name is bracketed so the provider treats it as a column name rather than a
                // reserved word. The Add calls follow the SET list in order and end with ID for
                // the WHERE clause, as positional binding requires.
                OleDBcommand.CommandText =
                    "UPDATE Patienten SET [Name]=@Name, Vorname=@Vorname, Geburtsdatum=@Geburtsdatum, Geschlecht=@Geschlecht, Straße=@Straße, Postleitzahl=@Postleitzahl, " +
                    "Ort=@Ort, Telefon=@Telefon, Einstufung=@Einstufung, Schlüssel=@Schlüssel, Info=@Info " +
                    "WHERE ID=@ID";

                OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = patient.name;
                OleDBcommand.Parameters.Add("@Vorname", OleDbType.VarChar).Value = patient.vorname;
                // The birth date is bound as DBTimeStamp here and in both branches of newPatient.
                OleDBcommand.Parameters.Add("@Geburtsdatum", OleDbType.DBTimeStamp).Value = patient.geburtsdatum;
                OleDBcommand.Parameters.Add("@Geschlecht", OleDbType.VarChar).Value = patient.geschlecht;

                OleDBcommand.Parameters.Add("@Straße", OleDbType.VarChar).Value = patient.straße;
                OleDBcommand.Parameters.Add("@Postleitzahl", OleDbType.VarChar).Value = patient.postleitzahl;
                OleDBcommand.Parameters.Add("@Ort", OleDbType.VarChar).Value = patient.ort;
                OleDBcommand.Parameters.Add("@Telefon", OleDbType.VarChar).Value = patient.telefon;

                OleDBcommand.Parameters.Add("@Einstufung", OleDbType.Integer).Value = patient.einstufung;
                OleDBcommand.Parameters.Add("@Schlüssel", OleDbType.Integer).Value = patient.schlüssel;

                OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = patient.info;

                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = patient.id;

                OleDBcommand.ExecuteNonQuery();

                OleDBcon.Close();
            }
            catch
            {
                OleDBcon.Close();
                // The in-memory patient already carries the new values at this point, so after
                // D0045 the list and the table differ until a later save succeeds.
                ERROR("Der Patient [Pid: " + patient.id + "] konnte nicht gespeichert werden", "D0045");
            }

            this.OleDBmutex.ReleaseMutex();
        }

        // create new Patient object
        public int newPatient(int typ, int ADDid, Patient patient)
        {

            // typ selects where the new patient is attached: 0 links it to incident ADDid together
            // with its unit assignments, 1 registers it as active at medical centre ADDid. Any
            // other value writes nothing, takes no lock and returns patient.id unchanged.
            if (typ == 0) // für Einsatzstelle => auf der Unfallstelle angetroffene und in eine Versogungsstelle gebrachte Patienten => Pid & EMid
            {
                this.OleDBmutex.WaitOne();
                OleDbConnection OleDBcon = new OleDbConnection();
                try
                {
                    // open database           
                    OleDbCommand OleDBcommand = new OleDbCommand();

                    OleDBcon.ConnectionString =
                        "Provider=Microsoft.ACE.OLEDB.12.0;" +
                        "Data Source=" + OleDBadressEinsatz + ";" +
                        "Persist Security Info=False;";

                    OleDBcon.Open();

                    // create
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    // Status is the first column, so @Status is added first; the twelve Add calls
                    // follow the column list one for one.
                    OleDBcommand.CommandText =
                        "INSERT INTO Patienten (Status, [Name], Vorname, Geburtsdatum, Geschlecht, Straße, Postleitzahl, Ort, Telefon, Einstufung, Schlüssel, Info) " +
                        "VALUES (@Status, @Name, @Vorname, @Geburtsdatum, @Geschlecht, @Straße, @Postleitzahl, @Ort, @Telefon, @Einstufung, @Schlüssel, @Info)";

                    // Every new patient starts with Status 1 in both branches, in the table and in
                    // the patient object that goes into the list.
                    patient.status = 1;
                    OleDBcommand.Parameters.Add("@Status", OleDbType.Integer).Value = 1;
                    OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = patient.name;
                    OleDBcommand.Parameters.Add("@Vorname", OleDbType.VarChar).Value = patient.vorname;
                    OleDBcommand.Parameters.Add("@Geburtsdatum", OleDbType.DBTimeStamp).Value = patient.geburtsdatum;
                    OleDBcommand.Parameters.Add("@Geschlecht", OleDbType.VarChar).Value = patient.geschlecht;
                    OleDBcommand.Parameters.Add("@Straße", OleDbType.VarChar).Value = patient.straße;
                    OleDBcommand.Parameters.Add("@Postleitzahl", OleDbType.VarChar).Value = patient.postleitzahl;
                    OleDBcommand.Parameters.Add("@Ort", OleDbType.VarChar).Value = patient.ort;
                    OleDBcommand.Parameters.Add("@Telefon", OleDbType.VarChar).Value = patient.telefon;
                    OleDBcommand.Parameters.Add("@Einstufung", OleDbType.Integer).Value = patient.einstufung;
                    OleDBcommand.Parameters.Add("@Schlüssel", OleDbType.Integer).Value = patient.schlüssel;
                    OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = patient.info;

                    OleDBcommand.ExecuteNonQuery();


                    // get ID of new patient
                    OleDBcommand.CommandText = "SELECT MAX(ID) FROM Patienten";
                    // The new key is the largest ID in the table after the insert. It is stored in
                    // patient.id before the link rows below use it.
                    patient.id = (int)OleDBcommand.ExecuteScalar();


                    // patient eintragen
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    // In this branch ADDid serves as the incident id (Eid) for the link row.
                    OleDBcommand.CommandText =
                        "INSERT INTO EinsatzPatienten (Eid, Pid) " +
                        "VALUES (@Eid, @Pid)";

                    OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = ADDid;
                    OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = patient.id;

                    OleDBcommand.ExecuteNonQuery();


                    // insert pem (einsatzmittelzuweisung)
                    for (int i = 0; i < patient.einsatzmittel.Count(); i++)
                    {
                        // One row per entry already in patient.einsatzmittel, each with the new
                        // patient id and ADDid as Eid; the entries' own Eid fields are not read.
                        OleDBcommand = new OleDbCommand();
                        OleDBcommand.Connection = OleDBcon;

                        OleDBcommand.CommandText =
                            "INSERT INTO PatientenEinsatzmittel (Pid, Eid, EMid) " +
                            "VALUES (@Pid, @Eid, @EMid)";

                        OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = patient.id;
                        OleDBcommand.Parameters.Add("@Eid", OleDbType.Integer).Value = ADDid;
                        OleDBcommand.Parameters.Add("@EMid", OleDbType.Integer).Value = patient.einsatzmittel[i].EMid;


                        OleDBcommand.ExecuteNonQuery();
                    }

                    // set
                    DATAobjects.patient.Add(patient);
                    // The patient joins the global list first. If ADDid names no incident, Find
                    // returns null and this line throws, leaving the patient in
                    // DATAobjects.patient with all rows written.
                    DATAobjects.einsatz.Find(x => x.id == ADDid).patienten.Add(patient.id);

                    OleDBcon.Close();
                }
                catch
                {
                    OleDBcon.Close();
                    this.OleDBmutex.ReleaseMutex();
                    // -1 signals failure, but the caller's object may already carry status 1 and a
                    // new id.
                    return -1;
                }
                this.OleDBmutex.ReleaseMutex();
            }
            else if (typ == 1) // für Med.Center => Patienten aus verschiedenen Einäztzen in einem Einsatzmittel, aber direkt im Med.Center => Pid
            {
                // Same patient insert as for typ 0, but the link goes into MedicalcenterPatienten
                // with aktiv true, and patient.einsatzmittel is not written.
                this.OleDBmutex.WaitOne();
                OleDbConnection OleDBcon = new OleDbConnection();
                try
                {
                    // open database           
                    OleDbCommand OleDBcommand = new OleDbCommand();

                    OleDBcon.ConnectionString =
                        "Provider=Microsoft.ACE.OLEDB.12.0;" +
                        "Data Source=" + OleDBadressEinsatz + ";" +
                        "Persist Security Info=False;";

                    OleDBcon.Open();

                    // create
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    OleDBcommand.CommandText =
                        "INSERT INTO Patienten (Status, [Name], Vorname, Geburtsdatum, Geschlecht, Straße, Postleitzahl, Ort, Telefon, Einstufung, Schlüssel, Info) " +
                        "VALUES (@Status, @Name, @Vorname, @Geburtsdatum, @Geschlecht, @Straße, @Postleitzahl, @Ort, @Telefon, @Einstufung, @Schlüssel, @Info)";

                    patient.status = 1;
                    OleDBcommand.Parameters.Add("@Status", OleDbType.Integer).Value = 1;
                    OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = patient.name;
                    OleDBcommand.Parameters.Add("@Vorname", OleDbType.VarChar).Value = patient.vorname;
                    OleDBcommand.Parameters.Add("@Geburtsdatum", OleDbType.DBTimeStamp).Value = patient.geburtsdatum;
                    OleDBcommand.Parameters.Add("@Geschlecht", OleDbType.VarChar).Value = patient.geschlecht;
                    OleDBcommand.Parameters.Add("@Straße", OleDbType.VarChar).Value = patient.straße;
                    OleDBcommand.Parameters.Add("@Postleitzahl", OleDbType.VarChar).Value = patient.postleitzahl;
                    OleDBcommand.Parameters.Add("@Ort", OleDbType.VarChar).Value = patient.ort;
                    OleDBcommand.Parameters.Add("@Telefon", OleDbType.VarChar).Value = patient.telefon;
                    OleDBcommand.Parameters.Add("@Einstufung", OleDbType.Integer).Value = patient.einstufung;
                    OleDBcommand.Parameters.Add("@Schlüssel", OleDbType.Integer).Value = patient.schlüssel;
                    OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = patient.info;

                    OleDBcommand.ExecuteNonQuery();


                    // get ID of new patient
                    OleDBcommand.CommandText = "SELECT MAX(ID) FROM Patienten";
                    patient.id = (int)OleDBcommand.ExecuteScalar();


                    // eintragen
                    OleDBcommand = new OleDbCommand();
                    OleDBcommand.Connection = OleDBcon;

                    OleDBcommand.CommandText =
                        "INSERT INTO MedicalcenterPatienten (MCid, Pid, aktiv) " +
                        "VALUES (@MCid, @Pid, @aktiv)";

                    OleDBcommand.Parameters.Add("@MCid", OleDbType.Integer).Value = ADDid;
                    OleDBcommand.Parameters.Add("@Pid", OleDbType.Integer).Value = patient.id;
                    OleDBcommand.Parameters.Add("@aktiv", OleDbType.Boolean).Value = true;

                    OleDBcommand.ExecuteNonQuery();

                    // add patient to local list
                    DATAobjects.patient.Add(patient);

                    // create new medical center patient entry
                    MCPatient mcp_new = new MCPatient();
                    // The MCPatient mirrors the link row under the new id. An unknown ADDid makes
                    // the Find below throw after the patient has already joined
                    // DATAobjects.patient.
                    mcp_new.Pid = patient.id;
                    mcp_new.aktiv = true;

                    // add to medical center
                    DATAobjects.versorgungSAN.Find(x => x.id == ADDid).patient.Add(mcp_new);

                    OleDBcon.Close();
                }
                catch
                {
                    OleDBcon.Close();
                    this.OleDBmutex.ReleaseMutex();
                    return -1;
                }
                this.OleDBmutex.ReleaseMutex();
            }
            // On success this is the id read back from the table; for a typ other than 0 or 1 it
            // is whatever id the caller's object carried.
            return patient.id;
        }
    }
}
