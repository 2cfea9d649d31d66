/*
 * Keeps the units and incidents held in DATAobjects in step with the database file at
 * OleDBadressEinsatz when a unit reports a status or is assigned to an incident, and builds the
 * text replies that send incident details and the patient, unit and incident lists. Both write
 * methods change most in-memory fields first. They then take OleDBmutex, open a new ACE OLE DB
 * connection and run parameterised INSERT and UPDATE statements, reporting a failure through ERROR
 * with a code instead of throwing. The reply builders only read DATAobjects and return records
 * joined by "^", with every field ending in "°". The list builders return "0°" for an empty list.
 * The status 3 entry that addEMzE logs is what C010_EinsatzVersenden later reads back as a unit's
 * state in that incident.
 */
using System;
using System.Windows.Forms;
using System.Web;
using GMap.NET;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;


namespace ObroTia
{
    public partial class ServerFrame : Form
    {
        /// <summary>
        /// Records a status reported by unit EMid and mirrors it to the database; which of the
        /// three blocks runs depends on Status. Statuses 3, 4, 7 and 8 are logged against incident
        /// Eid, while 1, 2 and 6 release the unit from any current incident. Status 5, 0, values of
        /// 9 and above, and negative values change nothing. EMid must be present in
        /// DATAobjects.einsatzmittelSAN, because each block uses the Find result without a null
        /// check.
        /// </summary>
        public void OleDBsaveRstatus(int Eid, int EMid, int Status, DateTime Zeit)
        {
            // The condition admits exactly 3, 4, 7 and 8. For example, Status 5 fails the third
            // test and Status 9 fails the second, so neither is logged here.
            if (Status > 2 && Status < 9 && Status != 5 && Status != 6)
            {
                // Memory is updated and the entry logged before the database is touched, so these
                // changes remain even if the writes below fail and D0044 is reported.
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).status = Status;
                
                EinsatzmittelStatus r = new EinsatzmittelStatus();
                r.Eid = Eid;
                r.Status = Status;
                r.Zeit = Zeit;
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).statuslist.Add(r);
                // OleDBmutex serialises database access across callers. It is released after the
                // try/catch, so it is freed after a failed write as well as a successful one.
                OleDBmutex.WaitOne();
                OleDbConnection aConnection = new OleDbConnection();
                try
                {
                    OleDbCommand aCommand = new OleDbCommand();
                    aConnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                    aConnection.Open();
                    aCommand.Connection = aConnection;
                    aCommand = new OleDbCommand();
                    aCommand.Connection = aConnection;
                    aCommand.CommandText = "INSERT INTO EinsatzmittelStatus (EMid, Eid, Status, [Time]) ";
                    aCommand.CommandText += "VALUES (@EMid, @Eid, @Status, @Zeit)";
                    // OLE DB commands bind parameters by position rather than by name, so these
                    // Add calls must stay in the same order as the placeholders in the VALUES
                    // list.
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = r.Eid;
                    aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = r.Status;
                    // The timestamp is rebuilt from its parts, which drops fractions of a second:
                    // 14:05:09.750 is stored as 14:05:09.
                    aCommand.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = new DateTime(r.Zeit.Year,r.Zeit.Month,r.Zeit.Day,r.Zeit.Hour,r.Zeit.Minute,r.Zeit.Second);
                    aCommand.ExecuteNonQuery();
                    aCommand = new OleDbCommand();
                    aCommand.Connection = aConnection;
                    // In the database, the unit row's aktEinsatz becomes Eid here. The three
                    // parameters follow the placeholder order Status, aktEinsatz, ID.
                    aCommand.CommandText = "UPDATE Einsatzmittel SET Status=@Status, aktEinsatz=@Eid WHERE ID=@EMid";
                    aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = Status;
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.ExecuteNonQuery();
                    aConnection.Close();
                }
                catch
                {
                    aConnection.Close();
                    // All three blocks use the same text and code D0044, so the log alone does not
                    // show which block failed.
                    ERROR("Der Status " + Status + " des Einsatzmittels [EMid: " + EMid + "] konnte nicht gespeichert werden", "D0044");
                }
                OleDBmutex.ReleaseMutex();
            }

            // For 1, 2 and 6 with no current incident (aktEinsatz -1), only the status changes and
            // no history entry is added. This block must stay before the next one: the next block
            // sets aktEinsatz to -1 in memory, so if it ran first, this block would match
            // afterwards and write a second time.
            if ((Status == 1 || Status == 2 || Status == 6) && DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).aktEinsatz == -1)
            {
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).status = Status;

                OleDBmutex.WaitOne();
                OleDbConnection aConnection = new OleDbConnection();
                try
                {
                    OleDbCommand aCommand = new OleDbCommand();
                    aConnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                    aConnection.Open();
                    aCommand.Connection = aConnection;
                    aCommand = new OleDbCommand();
                    aCommand.Connection = aConnection;
                    aCommand.CommandText = "UPDATE Einsatzmittel SET Status=@Status, aktEinsatz=@Eid WHERE ID=@EMid";
                    aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = Status;
                    // -1 is written instead of Eid, so the database marks the unit free whatever
                    // incident was passed in.
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = -1;
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.ExecuteNonQuery();
                    aConnection.Close();
                }
                catch
                {
                    aConnection.Close();
                    ERROR("Der Status " + Status + " des Einsatzmittels [EMid: " + EMid + "] konnte nicht gespeichert werden", "D0044");
                }
                OleDBmutex.ReleaseMutex();
            }
            // For 1, 2 and 6 while the unit still has a current incident, status 12 is logged
            // against that incident rather than against Eid, and then the unit is freed. For
            // example, a unit on incident 7 reporting 2 gets the entry (Eid 7, Status 12) and
            // aktEinsatz -1.
            if ((Status == 1 || Status == 2 || Status == 6) && DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).aktEinsatz != -1)
            {
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).status = Status;

                EinsatzmittelStatus r = new EinsatzmittelStatus();
                r.Eid = DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).aktEinsatz; ;
                r.Status = 12;
                r.Zeit = Zeit;
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).statuslist.Add(r);
                // The in-memory aktEinsatz is cleared before the database write, so it stays -1
                // even when the write fails.
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).aktEinsatz = -1;

                OleDBmutex.WaitOne();
                OleDbConnection aConnection = new OleDbConnection();
                try
                {
                    OleDbCommand aCommand = new OleDbCommand();
                    aConnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                    aConnection.Open();
                    aCommand.Connection = aConnection;
                    aCommand = new OleDbCommand();
                    aCommand.Connection = aConnection;
                    aCommand.CommandText = "INSERT INTO EinsatzmittelStatus (EMid, Eid, Status, [Time]) ";
                    aCommand.CommandText += "VALUES (@EMid, @Eid, @Status, @Zeit)";
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = r.Eid;
                    // The history row stores 12, while the unit row updated below receives the
                    // reported Status.
                    aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = r.Status;
                    aCommand.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = new DateTime(r.Zeit.Year, r.Zeit.Month, r.Zeit.Day, r.Zeit.Hour, r.Zeit.Minute, r.Zeit.Second);
                    aCommand.ExecuteNonQuery();
                    aCommand = new OleDbCommand();
                    aCommand.Connection = aConnection;
                    aCommand.CommandText = "UPDATE Einsatzmittel SET Status=@Status, aktEinsatz=@Eid WHERE ID=@EMid";
                    aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = Status;
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = -1;
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.ExecuteNonQuery();
                    aConnection.Close();
                }
                catch
                {
                    aConnection.Close();
                    ERROR("Der Status " + Status + " des Einsatzmittels [EMid: " + EMid + "] konnte nicht gespeichert werden", "D0044");
                }
                OleDBmutex.ReleaseMutex();
            }
            
        }
        /// <summary>
        /// Assigns unit EMid to incident Eid and sets its status to 3. Returns false and changes
        /// nothing if the unit is already listed for that incident. If the unit still had another
        /// current incident, status 11 is logged against that one before switching. Returns true
        /// once the in-memory list is changed, whether or not the database writes succeed; a
        /// failed write is reported as D0043.
        /// </summary>
        public bool addEMzE(int Eid, int EMid, DateTime Zeit)
        {
            bool returnwert = false;
            // The duplicate test uses the incident's own list of unit ids. Incident Eid must
            // exist, or the null result of Find throws here.
            if (DATAobjects.einsatz.Find(x => x.id == Eid).einsatzmittel.FindIndex(y => y == EMid) == -1)
            {
                DATAobjects.einsatz.Find(x => x.id == Eid).einsatzmittel.Add(EMid);
                // test1 is fetched once. Its aktEinsatz is read at the later check before the end
                // of the try assigns Eid, so that check still sees the previous incident.
                Einsatzmittel test1 = DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid);
                EinsatzmittelStatus EMS = new EinsatzmittelStatus();
                EMS.Eid = Eid;
                EMS.Status = 3;
                EMS.Zeit = Zeit;
                // This status 3 entry is what C010_EinsatzVersenden reads as the unit's state for
                // this incident; it gives that method at least one entry to pick.
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).statuslist.Add(EMS);
                DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).status = 3;

                OleDBmutex.WaitOne();
                OleDbConnection aConnection = new OleDbConnection();
                try
                {
                    OleDbCommand aCommand = new OleDbCommand();
                    aConnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                    aConnection.Open();
                    aCommand.Connection = aConnection;
                    // One connection carries all of the writes in order: the incident–unit link
                    // row, the status 3 history row, an optional status 11 row for the previous
                    // incident, and finally the unit row update.
                    aCommand.CommandText = "INSERT INTO EinsatzEinsatzmittel (Eid, EMid) ";
                    aCommand.CommandText += "VALUES (@Eid, @EMid)";
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.ExecuteNonQuery();

                    aCommand = new OleDbCommand();
                    aCommand.Connection = aConnection;
                    aCommand.CommandText = "INSERT INTO EinsatzmittelStatus (EMid, Eid, Status, [Time]) ";
                    aCommand.CommandText += "VALUES (@EMid, @Eid, @Status, @Zeit)";
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                    aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = 3;
                    aCommand.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = new DateTime(EMS.Zeit.Year, EMS.Zeit.Month, EMS.Zeit.Day, EMS.Zeit.Hour, EMS.Zeit.Minute, EMS.Zeit.Second);
                    aCommand.ExecuteNonQuery();
                    if (test1.aktEinsatz != -1)
                    {
                        aCommand = new OleDbCommand();
                        aCommand.Connection = aConnection;
                        aCommand.CommandText = "INSERT INTO EinsatzmittelStatus (EMid, Eid, Status, [Time]) ";
                        aCommand.CommandText += "VALUES (@EMid, @Eid, @Status, @Zeit)";
                        aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                        aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = test1.aktEinsatz;
                        aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = 11;
                        // The status 11 row uses the same truncated time as the status 3 row, so
                        // both share one timestamp.
                        aCommand.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = new DateTime(EMS.Zeit.Year, EMS.Zeit.Month, EMS.Zeit.Day, EMS.Zeit.Hour, EMS.Zeit.Minute, EMS.Zeit.Second);
                        aCommand.ExecuteNonQuery();
                        // This status 11 entry, and the aktEinsatz assignment after the update,
                        // are reached only if every earlier write succeeded. After a failure the
                        // unit is listed in the incident with status 3 but keeps its old
                        // aktEinsatz in memory.
                        EinsatzmittelStatus list = new EinsatzmittelStatus();
                        list.Eid = test1.aktEinsatz;
                        list.Status = 11;
                        list.Zeit = Zeit;
                        DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).statuslist.Add(list);
                    }

                    aCommand = new OleDbCommand();
                    aCommand.Connection = aConnection;
                    aCommand.CommandText = "UPDATE Einsatzmittel SET Status=@Status, aktEinsatz=@Eid WHERE ID=@EMid";
                    aCommand.Parameters.Add("@Status", OleDbType.Integer).Value = 3;
                    aCommand.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                    aCommand.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                    aCommand.ExecuteNonQuery();
                    aConnection.Close();
                    DATAobjects.einsatzmittelSAN.Find(x => x.id == EMid).aktEinsatz = Eid;
                }
                catch
                {
                    aConnection.Close();
                    ERROR("Das Einsatzmittel [EMid: " + EMid + "] konnte nicht zum Einsatz [Eid: " + Eid + "] hinzugefügt werden", "D0043");
                }
                OleDBmutex.ReleaseMutex();

                returnwert =  true;
            }
            else
            {
                returnwert = false;
            }
            return returnwert;
        }

        #region command responses
        /// <summary>
        /// Builds the detail message for incident Eid. It contains one "10" record for the
        /// incident, one "11" record per assigned unit and one "12" record per patient, joined with
        /// "^". Times are split into separate year, month, day, hour, minute and second fields. An
        /// unknown Eid returns an empty string. Otherwise the result always starts with the header
        /// record.
        /// </summary>
        private string C010_EinsatzVersenden(int Eid)
        {
            Einsatz test1;
            List<string> EinsatzmittelListe = new List<string>();
            test1 = DATAobjects.einsatz.Find(x => x.id == Eid);
            if (test1 == null) return "";
            string temp ="10°";
            temp += test1.id.ToString() + "°";
            temp += test1.status.ToString() + "°";
            temp += test1.objekt + "°";
            temp += test1.xPos.ToString() + "°";
            temp += test1.yPos.ToString() + "°";
            temp += test1.straße + "°";
            temp += test1.postleitzahl + "°";
            temp += test1.ort + "°";
            temp += test1.meldender + "°";
            temp += test1.time.Year.ToString() + "°";
            temp += test1.time.Month.ToString() + "°";
            temp += test1.time.Day.ToString() + "°";
            temp += test1.time.Hour.ToString() + "°";
            temp += test1.time.Minute.ToString() + "°";
            temp += test1.time.Second.ToString() + "°";
            temp += test1.info + "°";
            temp += test1.aktiv.ToString() + "°";
            EinsatzmittelListe.Add(temp);
            Einsatzmittel teamEinsatz1;
            Patient patientEinsatz1;
            // Every unit id listed in the incident must exist in einsatzmittelSAN. A missing id
            // leaves teamEinsatz1 null, and the comparison below throws.
            for (int i = 0; i < test1.einsatzmittel.Count; i++)
            {
                temp = "11°";
                teamEinsatz1 = DATAobjects.einsatzmittelSAN.Find(x => x.id == test1.einsatzmittel[i]);
                if (test1.einsatzmittel[i] == teamEinsatz1.id)
                {
                    temp += teamEinsatz1.id.ToString() + "°";
                    temp += teamEinsatz1.typ + "°";
                    temp += teamEinsatz1.funkruf + "°";
                    temp += teamEinsatz1.qualifikation.ToString() + "°";

                List<EinsatzmittelStatus> NortzhilfeSort1;
                // Index 0 after sorting with StatusComparer is the unit's current status in this
                // incident.
                NortzhilfeSort1 = teamEinsatz1.statuslist.FindAll(x => x.Eid == test1.id);
                NortzhilfeSort1.Sort(new StatusComparer());

                // The unit needs at least one status entry for this incident, which addEMzE
                // provides; with none, index 0 throws.
                temp += NortzhilfeSort1[0].Status.ToString() + "°";
                temp += NortzhilfeSort1[0].Zeit.Year.ToString() + "°";
                temp += NortzhilfeSort1[0].Zeit.Month.ToString() + "°";
                temp += NortzhilfeSort1[0].Zeit.Day.ToString() + "°";
                temp += NortzhilfeSort1[0].Zeit.Hour.ToString() + "°";
                temp += NortzhilfeSort1[0].Zeit.Minute.ToString() + "°";
                temp += NortzhilfeSort1[0].Zeit.Second.ToString() + "°";
                    string objname1 = "";
                    string objtyp1 = "";
                    string objqual1 = "";
                    // Every destination of the unit is scanned, and matching entries for this
                    // incident overwrite one another, so the last one is sent. ZOart 0 takes its
                    // name from versorgungSAN, 1 from krankenhäuser, and 2 sends free text with id
                    // -1. For example, entries (ZOart 1, ZOid 4) then (ZOart 2, text "Halle") give
                    // "2°-1°Halle°".
                    for (int j = 0; j < teamEinsatz1.zielort.Count; j++)
                    {
                        if (teamEinsatz1.zielort[j].Einsatz == test1.id)
                        {
                            if (teamEinsatz1.zielort[j].ZOart == 0)
                            {
                            objtyp1 = "0°";
                            objqual1 = teamEinsatz1.zielort[j].ZOid.ToString() + "°";
                            objname1 = DATAobjects.versorgungSAN.Find(x => x.id == teamEinsatz1.zielort[j].ZOid).name + "°";
                            }
                            else if (teamEinsatz1.zielort[j].ZOart == 1)
                            {
                            objtyp1 = "1°";
                            objqual1 = teamEinsatz1.zielort[j].ZOid.ToString() + "°";
                            objname1 = DATAobjects.krankenhäuser.Find(x => x.id == teamEinsatz1.zielort[j].ZOid).name + "°";
                            }
                            else if (teamEinsatz1.zielort[j].ZOart == 2)
                            {
                            objtyp1 = "2°";
                            objqual1 = "-1°";
                            objname1 = teamEinsatz1.zielort[j].ZOtext + "°";
                            }
                    }
                }
                    // objqual1 is non-empty only once a matching destination of type 0, 1 or 2 has
                    // been found. Otherwise the fixed "2°-1°k.A.°" keeps the record's field count
                    // unchanged.
                    if (objqual1 != "")
                    {
                    temp += objtyp1 + objqual1 + objname1;
                    }
                    else
                    {
                    temp += "2°-1°k.A.°";
                }
            }
                EinsatzmittelListe.Add(temp);
            }
            for (int i = 0; i < test1.patienten.Count; i++)
            {
                temp = "12°";
                // Every patient id in the incident must exist in DATAobjects.patient, or
                // patientEinsatz1 is null and the next line throws.
                patientEinsatz1 = DATAobjects.patient.Find(x => x.id == test1.patienten[i]);
                temp += patientEinsatz1.id.ToString() + "°";
                temp += patientEinsatz1.name + "°";
                temp += patientEinsatz1.vorname + "°";
                temp += patientEinsatz1.schlüssel + "°";
                temp += patientEinsatz1.status + "°";
                List<PatientEinsatzmittel> TestSort1;
                // Only assignments made for this incident count, and they keep list order without
                // sorting.
                TestSort1 = patientEinsatz1.einsatzmittel.FindAll(x => x.Eid == test1.id);
                // No units gives "keine Zuweisung". Up to four
                // radio names are joined by newlines. More than four gives the first three
                // followed by "...", e.g. five units give "A\nB\nC\n...°".
                if (TestSort1.Count == 0)
                {
                    temp += "keine Zuweisung°";
                }
                else if (TestSort1.Count <= 4)
                {
                    for (int j = 0; j < TestSort1.Count - 1; j++)
                    {
                        temp += DATAobjects.einsatzmittelSAN.Find(x => x.id == TestSort1[j].EMid).funkruf + "\n";
                    }
                    // The last radio name ends with "°" instead of a newline so that the field is
                    // closed.
                    int temp2 = TestSort1.ElementAt(TestSort1.Count - 1).EMid;
                    temp += DATAobjects.einsatzmittelSAN.Find(x => x.id == temp2).funkruf + "°";
                }
                else
                {
                    for (int j = 0; j < 3; j++)
                    {
                        temp += DATAobjects.einsatzmittelSAN.Find(x => x.id == TestSort1[j].EMid).funkruf + "\n";
                    }
                    temp += "...°";
                }

                EinsatzmittelListe.Add(temp);
            }
            string returnwert1 = "";
            if (EinsatzmittelListe.Count > 0)
            {
                // Records are separated by "^" with none at the end. Each record keeps its final
                // "°", giving for example "10°…°^11°…°".
                for (int i = 0; i < EinsatzmittelListe.Count - 1; i++)
                {
                    returnwert1 += EinsatzmittelListe[i] + "^";
                }
                returnwert1 += EinsatzmittelListe[EinsatzmittelListe.Count - 1];
            }
            else
            {
                returnwert1 = "0°";
            }
            return returnwert1;
        }
        /// <summary>
        /// Lists all patients as "101" records, walking DATAobjects.patient from last to first.
        /// After "101" comes a position marker: 1 for the first record sent, 2 for middle ones, 3
        /// for the last, and 4 when there is only one patient. For example, three patients at
        /// indexes 2, 1 and 0 are sent with markers 1, 2 and 3.
        /// </summary>
        private string C101_Patient()
        {
            List<string> PatientList = new List<string>();
            for (int i = (DATAobjects.patient.Count - 1); i >= 0; i--)
            {
                string temp = "101°";
                // The single-patient case is tested first because index 0 is then both the first
                // and the last record.
                if (DATAobjects.patient.Count == 1)
                    temp += "4°";
                else if (i == 0)
                    temp += "3°";
                else if (i == DATAobjects.patient.Count - 1)
                    temp += "1°";
                else
                    temp += "2°";
                temp += DATAobjects.patient[i].id.ToString() + "°";
                // Surname and first name travel as one field in the form "name, vorname".
                temp += DATAobjects.patient[i].name + ", " + DATAobjects.patient[i].vorname + "°";
                temp += DATAobjects.patient[i].geburtsdatum.ToString("dd.MM.yyyy") + "°";
                temp += DATAobjects.patient[i].einstufung.ToString() + "°";
                temp += DATAobjects.patient[i].schlüssel.ToString() + "°";
                temp += DATAobjects.patient[i].status.ToString() + "°";

                PatientList.Add(temp);
            }
            string returnwert = "";
            if (PatientList.Count > 0)
            {
                for (int i = 0; i < PatientList.Count - 1; i++)
                {
                    returnwert += PatientList[i] + "^";
                }
                returnwert += PatientList[PatientList.Count - 1];
            }
            else
            {
                returnwert = "0°";
            }
            return returnwert;
        }
        /// <summary>
        /// Lists units as "102" records, walking forward through the sorted list with the same
        /// markers: 1 first, 2 middle, 3 last, 4 when only one. Each record carries the unit's
        /// data, a patient field and its position.
        /// </summary>
        private string C102_Einsatzmittel()
        {
            // Units with id 0 or below are dropped before sorting by funkruf, so they never appear
            // in this list.
            var Teamedit = DATAobjects.einsatzmittelSAN.FindAll(t => t.id > 0).OrderBy(y => y.funkruf).ToList();
            List<string> EinsatzmittelListe = new List<string>();
            for (int i = 0; i < Teamedit.Count; i++)
            {
            List<Patient> TransList = new List<Patient>();
                string temp = "102°";
                if (Teamedit.Count == 1)
                    temp += "4°";
                else if (i == 0)
                    temp += "1°";
                else if (i == Teamedit.Count - 1)
                    temp += "3°";
                else
                    temp += "2°";
                    temp += Teamedit[i].id.ToString() + "°";
                    temp += Teamedit[i].status.ToString() + "°";
                    temp += Teamedit[i].funkruf + "°";
                    temp += Teamedit[i].transport.ToString() + "°";
                    temp += Teamedit[i].typ + "°";
                    temp += Teamedit[i].funkkanal1 + "°";
                    temp += Teamedit[i].funkkanal2 + "°";
                    temp += Teamedit[i].fms + "°";
                    temp += Teamedit[i].issi + "°";
                    temp += Teamedit[i].melder + "°";
                    temp += Teamedit[i].abschnitt.ToString() + "°";
                // Both 0 and -1 count as no current incident, and either one gives "KP°" in the
                // patient field.
                if ((Teamedit[i].aktEinsatz != -1) && (Teamedit[i].aktEinsatz != 0))
                {
                // aktEinsatz must name an existing incident, otherwise e is null and the loop
                // throws.
                Einsatz e = DATAobjects.einsatz.Find(t=>t.id== Teamedit[i].aktEinsatz);
                    for (int j = 0; j < e.patienten.Count; j++)
                    {
                        // A patient of the unit's current incident counts when any of its
                        // assignments names this unit's id. The Eid of the assignment is not
                        // compared.
                        if (DATAobjects.patient.Find(t => t.id == e.patienten[j]).einsatzmittel.FindIndex(y => y.EMid == Teamedit[i].id) != -1)
                        {
                        TransList.Add(DATAobjects.patient.Find(t => t.id == e.patienten[j]));
                    }
                }
                    if (TransList.Count > 0)
                    {
                    // Patients share one field, separated by "~", each as id then "name, vorname",
                    // and the last is closed with "°". Two patients give "3~A, B~4~C, D°".
                    for (int j = 0; j < (TransList.Count - 1); j++)
                    {
                        temp += TransList[j].id.ToString() + "~";
                        temp += TransList[j].name + ", " + TransList[j].vorname + "~";
                    }
                    temp += TransList[TransList.Count - 1].id.ToString() + "~";
                    temp += TransList[TransList.Count - 1].name + ", " + TransList[TransList.Count - 1].vorname + "°";
                    }
                    else { temp += "KP°"; }
                }
                else { temp += "KP°"; }
                    temp += Teamedit[i].xPos.ToString() + "°";
                    temp += Teamedit[i].yPos.ToString() + "°";
                    temp += Teamedit[i].qualifikation.ToString() + "°";
                    temp += Teamedit[i].transport.ToString() + "°";

                EinsatzmittelListe.Add(temp);
            }
            string returnwert = "";
            if (EinsatzmittelListe.Count > 0)
            {
                for (int i = 0; i < EinsatzmittelListe.Count - 1; i++)
                {
                    returnwert += EinsatzmittelListe[i] + "^";
                }
                returnwert += EinsatzmittelListe[EinsatzmittelListe.Count - 1];
            }
            else
            {
                returnwert = "0°";
            }
            return returnwert;
        }
        /// <summary>
        /// Lists all incidents as "103" records from last to first, using the same markers as
        /// C101_Patient: 1 for the first record sent, 3 for the last, 4 when only one. An empty
        /// list gives "0°".
        /// </summary>
        private string C103_Einsätze()
        {
            List<string> EinsatzList = new List<string>();
            for (int i = (DATAobjects.einsatz.Count-1); i >= 0; i--)
            {
                string temp = "103°";
                if (DATAobjects.einsatz.Count == 1)
                    temp += "4°";
                else if (i == 0)
                    temp += "3°";
                else if (i == DATAobjects.einsatz.Count - 1)
                    temp += "1°";
                else 
                    temp += "2°";
                temp += DATAobjects.einsatz[i].id.ToString() + "°";
                temp += DATAobjects.einsatz[i].objekt + "°";
                // Street, postcode and town are sent as three separate fields.
                temp += DATAobjects.einsatz[i].straße + "°" + DATAobjects.einsatz[i].postleitzahl + "°" + DATAobjects.einsatz[i].ort + "°";
                temp += DATAobjects.einsatz[i].meldender + "°";
                temp += DATAobjects.einsatz[i].aktiv.ToString() + "°";
                temp += DATAobjects.einsatz[i].xPos.ToString() + "°";
                temp += DATAobjects.einsatz[i].yPos.ToString() + "°";
                EinsatzList.Add(temp);
            }
            string returnwert = "";
            if (EinsatzList.Count > 0)
            {
                for (int i = 0; i < EinsatzList.Count - 1; i++)
                {
                    returnwert += EinsatzList[i] + "^";
                }
                returnwert += EinsatzList[EinsatzList.Count - 1];
            }
            else
            {
                returnwert = "0°";
            }
            return returnwert;
        }
        #endregion
    }
}
