/*
 * Reloads the in-memory operation data in DATAobjects from an Access database file through the ACE
 * OLE DB provider, with one loader per table group; each loader replaces its list with the rows it
 * reads. Every loader takes OleDBmutex and then DATAobjects.einsatzM, opens a fresh connection to
 * OleDBadressEinsatz, runs its SELECT statements, and releases both locks in reverse order. Other
 * code that also waits on einsatzM therefore waits until the rebuild is finished. Loaders with
 * child tables first read those tables into temporary lists, then attach the matching rows to each
 * parent while they read the main table. Any exception is caught, the connection is closed and
 * ERROR is called with a message and code, and the method returns normally. setAllStatus writes
 * one status entry for each vehicle of an operation.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using GMap.NET;
using System.Data.OleDb;

namespace ObroTia
{
    public partial class ServerFrame : Form
    {
        private void OleDBreadReinsatztagebuch()
        {
            // The two locks are taken in this order, OleDBmutex first and einsatzM second, and
            // released in reverse at the end. Every loader here uses the same order, so two of
            // them running on different threads cannot each hold one lock while waiting for the
            // other.
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            // The connection is created before the try block so that the catch block can still
            // reach it and close it. Closing a connection that never opened does nothing, so the
            // catch works whether Open or a later step failed.
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                // Columns are read below by position, not by name, so the column order in this
                // SELECT must match the reader indexes 0 to 5 used in the loop.
                dbkommando.CommandText = "SELECT ID, Zeit, Auto, Verfasser, Ereignis, Bemerkung FROM Einsatztagebuch";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // The list is cleared only after the query has run. A failure while opening the
                // file or executing the SELECT keeps the previous entries. A failure inside the
                // loop leaves only the rows added before the failing row.
                DATAobjects.ETB.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Einsatztagebuch eintrag = new Einsatztagebuch();
                    // TryParse writes 0 into the field when the text is empty or not a number, so
                    // such a row still loads, with id 0, instead of ending the load.
                    Int32.TryParse(reader[0].ToString(), out eintrag.id);
                    // A NULL column turns into an empty string through ToString, and
                    // Convert.ToDateTime throws on an empty string. One missing time therefore
                    // sends the whole load into the catch block.
                    eintrag.zeit = System.Convert.ToDateTime(reader[1].ToString());
                    // Convert.ToBoolean accepts only "True" or "False" in any letter case. That is
                    // the text a boolean column value gives from ToString; anything else throws.
                    eintrag.autoeintrag = System.Convert.ToBoolean(reader[2].ToString());
                    // The author id is parsed as a number here and becomes 0 when it is blank; the
                    // GIS marker loader keeps its author as text instead.
                    Int32.TryParse(reader[3].ToString(), out eintrag.verfasser);
                    eintrag.ereignis = reader[4].ToString();
                    eintrag.bemerkung = reader[5].ToString();
                    DATAobjects.ETB.Add(eintrag);
                }

                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                // After ERROR the code falls through to the lock release. The caller then
                // continues with whatever ETB holds at that point: the old entries, or the partly
                // reloaded ones.
                ERROR("Lesefehler in der Einsatzdatenbank - ETB konnte nicht geladen werden", "D0001");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadRgismarker()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                // The same positional rule holds here: the column order of this SELECT matches
                // indexes 0 to 5 in the loop.
                dbkommando.CommandText = "SELECT ID, Verfasser, xPos, yPos, Kategorie, Info FROM GISmarker";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // The clear comes after the query succeeds, so a failed connection leaves the
                // previous markers in place.
                DATAobjects.GISmarker.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    GISmarker marker = new GISmarker();
                    Int32.TryParse(reader[0].ToString(), out marker.id);
                    // The author is stored as plain text here, so a blank value becomes an empty
                    // string rather than 0.
                    marker.verfasser = reader[1].ToString();
                    // xPos goes into Lat and yPos into Lng. The value is turned into text and
                    // parsed back, both times under the current culture, so the decimal separator
                    // stays consistent. A blank coordinate throws and aborts the load.
                    marker.pos.Lat = Convert.ToDouble(reader[2].ToString());
                    marker.pos.Lng = Convert.ToDouble(reader[3].ToString());
                    // A category that is empty or not numeric becomes 0.
                    Int32.TryParse(reader[4].ToString(), out marker.kategorie);
                    marker.text = reader[5].ToString();
                    DATAobjects.GISmarker.Add(marker);
                }

                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - GIS Marker konnten nicht geladen werden", "D0002");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        
        private void OleDBreadReinsatz()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;

                //Read Einsatzmittel
                dbkommando.CommandText = "SELECT Eid, EMid FROM EinsatzEinsatzmittel";
                // The two link tables are read first and completely. Each reader is closed before
                // the next ExecuteReader on the same command, because a connection serves only one
                // open data reader at a time.
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // Each pair holds an operation id in a and a vehicle id in b. The pairs are kept
                // here until the operations themselves are read.
                List<Int2> einsatzmittel = new List<Int2>();

                for (int i = 0; reader.Read(); i++)
                {
                    int a, b;
                    Int32.TryParse(reader[0].ToString(), out a);
                    Int32.TryParse(reader[1].ToString(), out b);
                    // An unparsable id is stored as 0, so such a pair only attaches to an
                    // operation whose id is also 0.
                    einsatzmittel.Add(new Int2(a, b));
                }

                reader.Close();
                //Read Patienten
                dbkommando.CommandText = "SELECT Eid, Pid FROM EinsatzPatienten";
                reader = dbkommando.ExecuteReader();
                // These pairs hold an operation id in a and a patient id in b, linked the same way
                // as the vehicles.
                List<Int2> patienten = new List<Int2>();

                for (int i = 0; reader.Read(); i++)
                {
                    int a, b;
                    Int32.TryParse(reader[0].ToString(), out a);
                    Int32.TryParse(reader[1].ToString(), out b);
                    patienten.Add(new Int2(a, b));
                }

                reader.Close();

                // Twelve columns are read by position. Indexes 3 and 4 are the coordinates, 9 is
                // the time and 11 is the active flag.
                dbkommando.CommandText = "SELECT ID, Status, Objekt, xPos, yPos, Straße, Postleitzahl, Ort, Melder, Zeit, Info, Aktiv FROM Einsatz";
                reader = dbkommando.ExecuteReader();
                // The operation list is cleared only after both link tables were read. A failure
                // in those queries leaves the previous operations untouched.
                DATAobjects.einsatz.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Einsatz denEinsatz = new Einsatz();
                    Int32.TryParse(reader[0].ToString(), out denEinsatz.id);
                    Int32.TryParse(reader[1].ToString(), out denEinsatz.status);
                    denEinsatz.objekt = reader[2].ToString();
                    denEinsatz.xPos = Convert.ToDouble(reader[3].ToString());
                    // A blank coordinate throws, while a blank status only becomes 0 through
                    // TryParse. Coordinates and times are required fields for the load to succeed.
                    denEinsatz.yPos = Convert.ToDouble(reader[4].ToString());
                    denEinsatz.straße = reader[5].ToString();
                    denEinsatz.postleitzahl = reader[6].ToString();
                    denEinsatz.ort = reader[7].ToString();
                    denEinsatz.meldender = reader[8].ToString();
                    denEinsatz.time = System.Convert.ToDateTime(reader[9].ToString());
                    denEinsatz.info = reader[10].ToString();
                    // The active flag must read "True" or "False", or the load stops here.
                    denEinsatz.aktiv = Convert.ToBoolean(reader[11].ToString());
                    // This scans all remaining vehicle pairs for this operation's id. Example with
                    // pairs [(1,5),(1,7),(2,3)] and id 1: at j=0, 5 is added and removed, and j
                    // goes back to 0. Then 7 is added and removed, and j goes back to 0 again.
                    // (2,3) does not match, so the operation gets vehicles 5 and 7, and one pair
                    // is left for operation 2.
                    for (int j = 0; j < einsatzmittel.Count; j++)
                    {
                        if (einsatzmittel.ElementAt(j).a == denEinsatz.id)
                        {
                            denEinsatz.einsatzmittel.Add(einsatzmittel.ElementAt(j).b);
                            // Matched pairs are removed so that later operations scan a shorter
                            // list. Pairs whose operation id has no row in Einsatz stay in the
                            // list and are never attached.
                            einsatzmittel.RemoveAt(j);
                            // After RemoveAt the next pair moves into index j. Stepping j back
                            // makes the loop check that index again; without it, the element right
                            // after each match would be skipped.
                            --j;
                        }
                    }
                    // Patients are attached with the same remove-and-step-back scan. An operation
                    // that appears in no pair ends with an empty patients list.
                    for (int j = 0; j < patienten.Count; j++)
                    {
                        if (patienten.ElementAt(j).a == denEinsatz.id)
                        {
                            denEinsatz.patienten.Add(patienten.ElementAt(j).b);
                            patienten.RemoveAt(j);
                            --j;
                        }
                    }

                    // Each operation is added after its vehicles and patients have been attached,
                    // so it is complete when it appears in the list.
                    DATAobjects.einsatz.Add(denEinsatz);
                }

                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Einsätze konnten nicht geladen werden", "D0005");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadReinsatzmittel()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;

                //Read Zielorte
                dbkommando.CommandText = "SELECT EMid, Eid, ZOtyp, ZOid, ZOtext FROM EinsatzmittelZielort";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // Each EMZO row carries a vehicle id (em), an operation id (e), a target type, a
                // target id and a target text. They are all held until the vehicles are read.
                List<EMZO> zielorte = new List<EMZO>();

                for (int i = 0; reader.Read(); i++)
                {
                    EMZO eine_ziel = new EMZO();
                    Int32.TryParse(reader[0].ToString(), out eine_ziel.em);
                    Int32.TryParse(reader[1].ToString(), out eine_ziel.e);
                    // A target type that is empty or not numeric becomes 0, so it takes the
                    // type-and-id branch further down.
                    Int32.TryParse(reader[2].ToString(), out eine_ziel.zotyp);
                    Int32.TryParse(reader[3].ToString(), out eine_ziel.zo);
                    eine_ziel.zotext = reader[4].ToString();
                    zielorte.Add(eine_ziel);
                }

                reader.Close();
                //Read Status
                dbkommando.CommandText = "SELECT EMid, Eid, Status, Time FROM EinsatzmittelStatus";
                reader = dbkommando.ExecuteReader();
                // Each status row holds a vehicle id, an operation id, a status code and a time. A
                // blank time throws and ends the whole load.
                List<EMSTA> status = new List<EMSTA>();

                for (int i = 0; reader.Read(); i++)
                {
                    EMSTA s = new EMSTA();
                    Int32.TryParse(reader[0].ToString(), out s.em);
                    Int32.TryParse(reader[1].ToString(), out s.e);
                    Int32.TryParse(reader[2].ToString(), out s.status);
                    s.time = Convert.ToDateTime(reader[3].ToString());
                    status.Add(s);
                }

                reader.Close();

                // Fifteen columns are read by position; indexes 13 and 14 go through
                // Convert.ToInt32 rather than TryParse.
                dbkommando.CommandText = "SELECT ID, Typ, Abschnitt, Status, Funkruf, Funkkanal1, Funkkanal2, FMS, ISSI, Melder, xPos, yPos, Transport, aktEinsatz, MEDqualifikation FROM Einsatzmittel";
                reader = dbkommando.ExecuteReader();
                // The vehicle list is cleared only after both child tables were read. A failure
                // before this point keeps the previous vehicles.
                DATAobjects.einsatzmittelSAN.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Einsatzmittel dasEM = new Einsatzmittel();
                    Int32.TryParse(reader[0].ToString(), out dasEM.id);
                    dasEM.typ = reader[1].ToString();
                    Int32.TryParse(reader[2].ToString(), out dasEM.abschnitt);
                    Int32.TryParse(reader[3].ToString(), out dasEM.status);
                    dasEM.funkruf = reader[4].ToString();
                    dasEM.funkkanal1 = reader[5].ToString();
                    dasEM.funkkanal2 = reader[6].ToString();
                    dasEM.fms = reader[7].ToString();
                    dasEM.issi = reader[8].ToString();
                    dasEM.melder = reader[9].ToString();
                    dasEM.xPos = Convert.ToDouble(reader[10].ToString());
                    dasEM.yPos = Convert.ToDouble(reader[11].ToString());
                    dasEM.transport = Convert.ToBoolean(reader[12].ToString());
                    // Unlike the TryParse fields above, Convert.ToInt32 throws on an empty value.
                    // A vehicle with no current operation stored as blank would therefore abort
                    // the load instead of getting 0.
                    dasEM.aktEinsatz = Convert.ToInt32(reader[13].ToString());
                    dasEM.qualifikation = Convert.ToInt32(reader[14].ToString());
                    // Targets belonging to this vehicle are moved from the temporary list into its
                    // zielort list. The same remove-and-step-back scan is used as for operations.
                    for (int j = 0; j < zielorte.Count; j++)
                    {
                        if (zielorte.ElementAt(j).em == dasEM.id)
                        {
                            // Type 2 uses the constructor that takes the operation id and the free
                            // text; every other type uses the one that takes the operation id, the
                            // type and the target id. So the stored target id is not passed for
                            // type 2, and the text is not passed for the other types.
                            if (zielorte.ElementAt(j).zotyp == 2)
                                dasEM.zielort.Add(new TeamZielort(zielorte.ElementAt(j).e, zielorte.ElementAt(j).zotext));
                            else
                                dasEM.zielort.Add(new TeamZielort(zielorte.ElementAt(j).e, zielorte.ElementAt(j).zotyp, zielorte.ElementAt(j).zo));
                            zielorte.RemoveAt(j);
                            --j;
                        }
                    }
                    for (int j = 0; j < status.Count; j++)
                    {
                        if (status.ElementAt(j).em == dasEM.id)
                        {
                            // Each matching status row becomes one EinsatzmittelStatus entry. The
                            // entries keep the order in which the query returned them, because the
                            // SELECT has no ORDER BY.
                            EinsatzmittelStatus neuerStatus = new EinsatzmittelStatus();
                            neuerStatus.Eid = status.ElementAt(j).e;
                            neuerStatus.Status = status.ElementAt(j).status;
                            neuerStatus.Zeit = status.ElementAt(j).time;
                            dasEM.statuslist.Add(neuerStatus);
                            status.RemoveAt(j);
                            --j;
                        }
                    }

                    // A vehicle enters the shared list only with its targets and status history
                    // already attached.
                    DATAobjects.einsatzmittelSAN.Add(dasEM);
                }

                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Einsatzmittel konnten nicht geladen werden", "D0028");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadReinsatzkräfte()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                // The brackets around Name delimit that column identifier in the Access SQL. The
                // twelve columns are then read by index 0 to 11.
                dbkommando.CommandText = "SELECT ID, [Name], Vorname, Einsatzabschnitt, MEDqualifikation, FÜqualifikation, TELprivat, TELmobil, TELdienst, Info, ZuordnungTyp, ZuordnungID FROM Einsatzkräfte";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                DATAobjects.einsatzkräfteSAN.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Personal denPerson = new Personal();
                    Int32.TryParse(reader[0].ToString(), out denPerson.id);
                    denPerson.name = reader[1].ToString();
                    denPerson.vorname = reader[2].ToString();
                    // The section, the medical qualification and the leadership qualification all
                    // fall back to 0 when empty or not numeric.
                    Int32.TryParse(reader[3].ToString(), out denPerson.einsatzabschnitt);
                    Int32.TryParse(reader[4].ToString(), out denPerson.MEDqualifikation);
                    Int32.TryParse(reader[5].ToString(), out denPerson.FÜqualifikation);
                    denPerson.TELprivat = reader[6].ToString();
                    denPerson.TELmobil = reader[7].ToString();
                    denPerson.TELdienst = reader[8].ToString();
                    denPerson.info = reader[9].ToString();
                    // The two assignment fields use Convert.ToInt32, so a blank value in either
                    // one throws and leaves the list holding only the staff read before that row.
                    denPerson.ZuordnungTyp = Convert.ToInt32(reader[10].ToString());
                    denPerson.ZuordnungID = Convert.ToInt32(reader[11].ToString());
                    DATAobjects.einsatzkräfteSAN.Add(denPerson);
                }

                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Einsatzkräfte konnten nicht geladen werden", "D0029");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadRpatienten()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;

                dbkommando.CommandText = "SELECT Pid, Eid, EMid FROM PatientenEinsatzmittel";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // Each Int3 holds a patient id in a, an operation id in b and a vehicle id in c.
                // These triples are attached to the patients further down.
                List<Int3> patienteneinsatzmittel = new List<Int3>();

                for (int i = 0; reader.Read(); i++)
                {
                    Int3 peinsatzem = new Int3();
                    Int32.TryParse(reader[0].ToString(), out peinsatzem.a);
                    Int32.TryParse(reader[1].ToString(), out peinsatzem.b);
                    Int32.TryParse(reader[2].ToString(), out peinsatzem.c);
                    patienteneinsatzmittel.Add(peinsatzem);
                }

                reader.Close();
                
                // History rows are keyed by the patient id stored in column ID. One patient can
                // have several history entries.
                dbkommando.CommandText = "SELECT ID, Start, Ende, Info, Station FROM PatientenHistorie";
                reader = dbkommando.ExecuteReader();
                List<PatHistorieRead> patienthistories = new List<PatHistorieRead>();

                for (int i = 0; reader.Read(); i++)
                {
                    int id = 0;
                    PatientHistorie pd = new PatientHistorie();
                    Int32.TryParse(reader[0].ToString(), out id);
                    pd.start = Convert.ToDateTime(reader[1].ToString());
                    // Both the start and the end go through Convert.ToDateTime, so a history row
                    // with a blank end throws and aborts the whole patient load.
                    pd.ende = Convert.ToDateTime(reader[2].ToString());
                    pd.info = reader[3].ToString();
                    pd.station = reader[4].ToString();
                    // The patient id and the history record are kept together so they can be
                    // matched by id once the patients are read.
                    patienthistories.Add(new PatHistorieRead(id, pd));
                }
                reader.Close();

                dbkommando.CommandText = "SELECT ID, Status, [Name], Vorname, Geburtsdatum, Geschlecht, Straße, Postleitzahl, Ort, Telefon, Einstufung, Schlüssel, Info FROM Patienten";
                reader = dbkommando.ExecuteReader();
                // The patient list is cleared only after the link and history queries succeeded.
                DATAobjects.patient.Clear();
                
                for (int i = 0; reader.Read(); i++)
                {
                    Patient denPatienten = new Patient();
                    Int32.TryParse(reader[0].ToString(), out denPatienten.id);
                    Int32.TryParse(reader[1].ToString(), out denPatienten.status);
                    denPatienten.name = reader[2].ToString();
                    denPatienten.vorname = reader[3].ToString();
                    // The birth date is parsed strictly, so a patient row with a blank birth date
                    // ends the load in the catch block.
                    denPatienten.geburtsdatum = Convert.ToDateTime(reader[4].ToString());
                    denPatienten.geschlecht = reader[5].ToString();
                    denPatienten.straße = reader[6].ToString();
                    denPatienten.postleitzahl = reader[7].ToString();
                    denPatienten.ort = reader[8].ToString();
                    denPatienten.telefon = reader[9].ToString();
                    Int32.TryParse(reader[10].ToString(), out denPatienten.einstufung);
                    // The rating and the key both fall back to 0 when blank. The key is stored
                    // only as a number here and is not looked up in the diagnosis list.
                    Int32.TryParse(reader[11].ToString(), out denPatienten.schlüssel);
                    denPatienten.info = reader[12].ToString();
                    // Each matching triple becomes one PatientEinsatzmittel entry holding the
                    // operation and the vehicle. The consumed triple is removed, and j steps back
                    // to recheck the shifted element.
                    for (int j = 0; j < patienteneinsatzmittel.Count; j++)
                    {
                        if (patienteneinsatzmittel.ElementAt(j).a == denPatienten.id)
                        {
                            PatientEinsatzmittel peinsatzem = new PatientEinsatzmittel();
                            peinsatzem.Eid = patienteneinsatzmittel.ElementAt(j).b;
                            peinsatzem.EMid = patienteneinsatzmittel.ElementAt(j).c;
                            denPatienten.einsatzmittel.Add(peinsatzem);
                            patienteneinsatzmittel.RemoveAt(j);
                            --j;
                        }
                    }
                    for (int j = 0; j < patienthistories.Count; j++)
                    {
                        // The indexer does the same as ElementAt here. After RemoveAt, j steps
                        // back so the history entry that slid into index j is checked too.
                        if (patienthistories[j].id == denPatienten.id)
                        {
                            denPatienten.historie.Add(patienthistories[j].historie);
                            patienthistories.RemoveAt(j);
                            --j;
                        }
                    }
                    // A patient is added with its vehicle links and history already attached.
                    DATAobjects.patient.Add(denPatienten);
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Patienten konnten nicht geladen werden", "D0030");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadRmedicalcenter()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;

                dbkommando.CommandText = "SELECT MCid, Pid, aktiv FROM MedicalcenterPatienten";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // Each MCPAT row links a center id (MC) to a patient id (P) and carries an active
                // flag that is copied unchanged into the center's list.
                List<MCPAT> meicalcenterpatient = new List<MCPAT>();

                for (int i = 0; reader.Read(); i++)
                {
                    MCPAT mcpat = new MCPAT();
                    Int32.TryParse(reader[0].ToString(), out mcpat.MC);
                    Int32.TryParse(reader[1].ToString(), out mcpat.P);
                    // The active flag must read "True" or "False"; any other text aborts the load.
                    mcpat.aktiv = Convert.ToBoolean(reader[2].ToString());
                    meicalcenterpatient.Add(mcpat);
                }

                reader.Close();

                dbkommando.CommandText = "SELECT ID, [Name], Abschnitt, Funkkanal1, Funkkanal2, PlätzeRot, PlätzeGelb, PlätzeGrün, MEDqualifikation, xPos, yPos FROM Medicalcenter";
                reader = dbkommando.ExecuteReader();
                // The center list is cleared only once the link query has been read completely.
                DATAobjects.versorgungSAN.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    MedicalCenter denABZ = new MedicalCenter();
                    Int32.TryParse(reader[0].ToString(), out denABZ.id);
                    denABZ.name = reader[1].ToString();
                    Int32.TryParse(reader[2].ToString(), out denABZ.abschnitt);
                    denABZ.funkkanal1 = reader[3].ToString();
                    denABZ.funkkanal2 = reader[4].ToString();
                    // The three capacity columns are parsed with TryParse, so a blank capacity is
                    // loaded as 0 places.
                    Int32.TryParse(reader[5].ToString(), out denABZ.PLÄTZErot);
                    Int32.TryParse(reader[6].ToString(), out denABZ.PLÄTZEgelb);
                    Int32.TryParse(reader[7].ToString(), out denABZ.PLÄTZEgrün);
                    Int32.TryParse(reader[8].ToString(), out denABZ.qualifikation);
                    denABZ.xPos = Convert.ToDouble(reader[9].ToString());
                    denABZ.yPos = Convert.ToDouble(reader[10].ToString());
                    // Patients of this center are moved from the link list into denABZ.patient
                    // with the remove-and-step-back scan. Links to center ids that are missing
                    // from Medicalcenter are left over and dropped.
                    for (int j = 0; j < meicalcenterpatient.Count; j++)
                    {
                        if (meicalcenterpatient[j].MC == denABZ.id)
                        {
                            MCPatient mcpatient = new MCPatient();
                            mcpatient.Pid = meicalcenterpatient[j].P;
                            mcpatient.aktiv = meicalcenterpatient[j].aktiv;
                            denABZ.patient.Add(mcpatient);
                            meicalcenterpatient.RemoveAt(j);
                            --j;
                        }
                    }
                    DATAobjects.versorgungSAN.Add(denABZ);
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - MedicalCenter konnten nicht geladen werden", "D0031");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadReinsatzabschnitt()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                // Thirteen columns are read by position. The leader and deputy at indexes 7 and 8
                // are numeric; the radio channels and phone numbers stay text.
                dbkommando.CommandText = "SELECT ID, [Name], Funkruf, Funkkanal1, Funkkanal2, Funkkanal3 , Funkkanal4, Leiter, stvLeiter, Telefon1, Telefon2, xPos, yPos FROM Einsatzabschnitt";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                DATAobjects.einsatzabschnittSAN.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Einsatzabschnitt denEabschnitt = new Einsatzabschnitt();
                    Int32.TryParse(reader[0].ToString(), out denEabschnitt.id);
                    denEabschnitt.name = reader[1].ToString();
                    denEabschnitt.funkruf = reader[2].ToString();
                    denEabschnitt.funkkanal1 = reader[3].ToString();
                    denEabschnitt.funkkanal2 = reader[4].ToString();
                    denEabschnitt.funkkanal3 = reader[5].ToString();
                    denEabschnitt.funkkanal4 = reader[6].ToString();
                    // The leader and deputy use Convert.ToInt32, so a section saved without a
                    // leader id throws and stops the load. Sections read before that row stay in
                    // the list.
                    denEabschnitt.leiter = Convert.ToInt32(reader[7].ToString());
                    denEabschnitt.stvleiter = Convert.ToInt32(reader[8].ToString());
                    denEabschnitt.telefon1 = reader[9].ToString();
                    denEabschnitt.telefon2 = reader[10].ToString();
                    denEabschnitt.xPos = Convert.ToDouble(reader[11].ToString());
                    denEabschnitt.yPos = Convert.ToDouble(reader[12].ToString());
                    DATAobjects.einsatzabschnittSAN.Add(denEabschnitt);
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch (Exception) {
                // The handling is the same as in the other loaders: close the connection, report a
                // message and code, then release both locks below.
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Einsatabschnitte konnte nicht geladen werden", "D0025");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadRdiagnoseschlüssel()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                dbkommando.CommandText = "SELECT ID, Diagnose FROM Diagnoseschlüssel";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // The list is cleared only after the query succeeded. A failure before this point
                // keeps the previous keys, including their leading entry.
                DATAobjects.diagnoseschlüssel.Clear();
                // Once the query has run, an entry with id 0 and text "?" is placed first. After a
                // reload the list therefore always starts with that entry, even when the table is
                // empty, and the database keys follow in query order.
                DATAobjects.diagnoseschlüssel.Add(new Diagnoseschlüssel(0, "?"));
                for (int i = 0; reader.Read(); i++)
                {
                    int id = 0;
                    // A key id that cannot be parsed becomes 0, which gives a second entry with
                    // the same id as the "?" placeholder.
                    Int32.TryParse(reader[0].ToString(), out id);
                    string txt = reader[1].ToString();
                    DATAobjects.diagnoseschlüssel.Add(new Diagnoseschlüssel(id, txt));
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch (Exception)
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Diagnoseschlüssel konnte nicht geladen werden", "D0026");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadRkrankenhäuser()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                dbkommando.CommandText = "SELECT ID, [Name], xPos, yPos, Info FROM Krankenhäuser";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // Cleared only after the query ran, so a failure to open the file keeps the
                // previous hospitals.
                DATAobjects.krankenhäuser.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Krankenhaus krankenhaus = new Krankenhaus();
                    Int32.TryParse(reader[0].ToString(), out krankenhaus.id);
                    krankenhaus.name = reader[1].ToString();
                    // As elsewhere, xPos and yPos are parsed strictly, and a hospital without
                    // coordinates aborts the load.
                    krankenhaus.xPos = Convert.ToDouble(reader[2].ToString());
                    krankenhaus.yPos = Convert.ToDouble(reader[3].ToString());
                    krankenhaus.info = reader[4].ToString();
                    DATAobjects.krankenhäuser.Add(krankenhaus);
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Krankenhaus konnte nicht geladen werden", "D0027");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        private void OleDBreadRexttransport()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                // Twenty-two columns are read by position. The boolean vehicle flags are each
                // followed by the matching vehicle id, for example RTH at index 9 and RTHid at
                // index 10.
                dbkommando.CommandText = "SELECT ID, Typ, Status, Pid, MCid, ZOid, ZOtext, ZOinfo, SoSi, RTH, RTHid, NAW, NAWid, NEF, NEFid, RTW, RTWid, KTW, KTWid, Taxi, INTquali, Eid FROM Transport";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // The transport list is cleared after the query ran. The rows are then added one
                // by one, so a failing row leaves only the transports before it.
                DATAobjects.Transportanforderung.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Transport transp = new Transport();
                    // Every integer field in this loader goes through Convert.ToInt32 instead of
                    // TryParse. A blank value in any of these columns throws, where other loaders
                    // would store 0.
                    transp.Tid = Convert.ToInt32(reader[0].ToString());
                    transp.typ = Convert.ToInt32(reader[1].ToString());
                    transp.status = Convert.ToInt32(reader[2].ToString());
                    transp.Pid = Convert.ToInt32(reader[3].ToString());
                    transp.MCid = Convert.ToInt32(reader[4].ToString());
                    transp.ZOid = Convert.ToInt32(reader[5].ToString());
                    transp.ZOtext = reader[6].ToString();
                    // All flag columns must read "True" or "False"; any other value ends the load.
                    transp.ZOinfo = Convert.ToBoolean(reader[7].ToString());
                    transp.SoSi = Convert.ToBoolean(reader[8].ToString());
                    transp.RTH = Convert.ToBoolean(reader[9].ToString());
                    transp.RTHid = Convert.ToInt32(reader[10].ToString());
                    transp.NAW = Convert.ToBoolean(reader[11].ToString());
                    transp.NAWid = Convert.ToInt32(reader[12].ToString());
                    transp.NEF = Convert.ToBoolean(reader[13].ToString());
                    transp.NEFid = Convert.ToInt32(reader[14].ToString());
                    transp.RTW = Convert.ToBoolean(reader[15].ToString());
                    transp.RTWid = Convert.ToInt32(reader[16].ToString());
                    transp.KTW = Convert.ToBoolean(reader[17].ToString());
                    transp.KTWid = Convert.ToInt32(reader[18].ToString());
                    transp.Taxi = Convert.ToBoolean(reader[19].ToString());
                    transp.Qualifikation = Convert.ToInt32(reader[20].ToString());
                    // The operation id is the last column, index 21. If the column order of the
                    // SELECT changes, this index must change with it.
                    transp.Eid = Convert.ToInt32(reader[21].ToString());
                    DATAobjects.Transportanforderung.Add(transp);
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Transport konnte nicht geladen werden", "D0021");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        /// <summary>
        /// Loads the event data and the database version from the table Info.
        /// </summary>
        private void OleDBreadRinfo()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            // A database whose head data can't be read has no version, so it is not taken as active.
            DATAobjects.VersionDB = "";
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                dbkommando.CommandText = "SELECT Veranstaltung, Objekt, Ort, xPos, yPos, Veranstalter, TelefonVeranstalter, Version FROM Info";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // Only the first row of Info is used, and any further rows are ignored. If the
                // table is empty, VersionDB stays empty and the other V fields keep their previous
                // values.
                if (reader.Read())
                {
                    DATAobjects.VVeranstaltung = reader[0].ToString();
                    DATAobjects.VObjekt = reader[1].ToString();
                    DATAobjects.VOrt = reader[2].ToString();
                    // xPos becomes the latitude and yPos the longitude of the location, matching
                    // how the GIS marker loader fills Lat and Lng.
                    DATAobjects.VLocation = new PointLatLng(Convert.ToDouble(reader[3].ToString()), Convert.ToDouble(reader[4].ToString()));
                    DATAobjects.VVeranstalter = reader[5].ToString();
                    DATAobjects.VTelefonVeranstalter = reader[6].ToString();
                    // The version is set last. If any earlier field of the row fails to parse,
                    // VersionDB keeps the empty value set before the try block.
                    DATAobjects.VersionDB = reader[7].ToString();
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Veranstaltung konnte nicht geladen werden", "D0040");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        /// <summary>
        /// Loads the ambulance vehicles into DATAobjects.rettungsmittelSAN.
        /// </summary>
        private void OleDBreadRrettungsmittel()
        {
            OleDBmutex.WaitOne();
            DATAobjects.einsatzM.WaitOne();
            OleDbConnection dbverbindung = new OleDbConnection();
            try
            {
                OleDbCommand dbkommando = new OleDbCommand();
                dbverbindung.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                dbverbindung.Open();
                dbkommando.Connection = dbverbindung;
                // Seven columns are read by position, and only the medical qualification at index
                // 3 is numeric.
                dbkommando.CommandText = "SELECT ID, Typ, Funkruf, MEDqualifikation, Funkkanal, FMS, Melder FROM Rettungsmittel";
                OleDbDataReader reader = dbkommando.ExecuteReader();
                // Cleared only after the query succeeded, so an unreachable database file leaves
                // the previous list as it was.
                DATAobjects.rettungsmittelSAN.Clear();
                for (int i = 0; reader.Read(); i++)
                {
                    Rettungsmittel dasRM = new Rettungsmittel();
                    Int32.TryParse(reader[0].ToString(), out dasRM.id);
                    dasRM.typ = reader[1].ToString();
                    dasRM.funkruf = reader[2].ToString();
                    // A blank or non-numeric qualification is stored as 0.
                    Int32.TryParse(reader[3].ToString(), out dasRM.medQualifikation);
                    dasRM.funkkanal = reader[4].ToString();
                    dasRM.FMS = reader[5].ToString();
                    dasRM.melder = reader[6].ToString();
                    DATAobjects.rettungsmittelSAN.Add(dasRM);
                }
                reader.Close();
                dbverbindung.Close();
            }
            catch
            {
                dbverbindung.Close();
                ERROR("Lesefehler in der Einsatzdatenbank - Rettungsmittel konnten nicht geladen werden", "D0041");
            }
            DATAobjects.einsatzM.ReleaseMutex();
            OleDBmutex.ReleaseMutex();
        }
        #region Diverses

        /// <summary>
        /// Records the same status for every vehicle attached to operation Eid, using one shared
        /// timestamp. Unlike the loaders, this method takes neither OleDBmutex nor einsatzM itself.
        /// </summary>
        public void setAllStatus(int Eid, int Status)
        {
            DateTime zeit = DateTime.Now;
            // The time is rebuilt from its parts to drop the fractions of a second. For example,
            // 14:03:27.845 becomes 14:03:27.000, so every vehicle's entry carries exactly the same
            // whole-second time.
            DateTime c = new DateTime(zeit.Year, zeit.Month, zeit.Day, zeit.Hour, zeit.Minute, zeit.Second);
            // Find returns the first operation in the in-memory list with this id. Its vehicle
            // list comes from the last OleDBreadReinsatz load.
            Einsatz ein = DATAobjects.einsatz.Find(delegate(Einsatz x) { return x.id == Eid; });
            for (int i = 0; i < ein.einsatzmittel.Count; i++)
            {
                // OleDBsaveRstatus is called once per vehicle id, in the order of the operation's
                // list, each time with the same operation id, status and truncated time.
                OleDBsaveRstatus(Eid, ein.einsatzmittel[i], Status, c);
            }
        }
        #endregion
    }
}
