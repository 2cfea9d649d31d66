/*
 * Writes transport requests, incidents, unit bookings, patient handovers and incident positions to
 * the OLE DB database at OleDBadressEinsatz, then mirrors each change into the in-memory lists
 * held by DATAobjects. Each method takes OleDBmutex around its own database commands and releases
 * it before returning normally. Each write opens a connection and closes it on success and in
 * every catch. OLE DB binds parameters by position, so the order in which they are added must
 * follow the placeholders in the SQL text. Most methods report failures through ERROR with a
 * D-code instead of throwing; newTransport signals failure by returning -1 and PatübergabeEMC by
 * returning false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Forms;
using GMap.NET;

namespace ObroTia
{
    public partial class ServerFrame : Form
    {
        #region           //############################# DatenbankZugriffe #############################
        /// <summary>
        /// Turns a transport request into a new incident at the requesting medical centre, assigns
        /// the units in em with status 3 and stores the request with the new incident ID.
        /// OleDBmutex is held for the whole method. et.MCid must name an entry in versorgungSAN;
        /// otherwise MC.name throws, D0042 is reported and nothing is booked or stored.
        /// </summary>
        public void saveTransport(Transport et, List<int> em)
        {
            // The mutex is held across incident creation, every unit booking and the transport
            // update. The loop below takes it again for each unit, which a Mutex allows for the
            // thread that owns it, and each extra WaitOne is balanced by its own ReleaseMutex.
            OleDBmutex.WaitOne();
            DateTime datetime = DateTime.Now;
            // Milliseconds are cut off so the incident and every status entry share one
            // whole-second time; for example 14:03:07.482 becomes 14:03:07.
            datetime = new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second);

            // One connection object serves all three phases. It is closed after each phase and
            // reopened with the connection string set again, which OleDbConnection permits only
            // while it is closed.
            OleDbConnection connection = new OleDbConnection();
            try
            {
                MedicalCenter MC = DATAobjects.versorgungSAN.Find(x => x.id == et.MCid);
                // Info gets a fixed first line and a second line that states whether the transport
                // runs with or without SoSi, taken from et.SoSi.
                string info = "INTERNER TRANSPORT" + "\n";
                if (et.SoSi) info += "# mit SoSi"; else info += "# ohne SoSi";

                #region       //Neuer Einsatz anlegen

                Einsatz newEinsatz = new Einsatz();
                // The incident starts with status 0 and no address; its position is copied from
                // the requesting centre's coordinates.
                newEinsatz.status = 0;
                newEinsatz.objekt = MC.name;
                newEinsatz.xPos = MC.xPos;
                newEinsatz.yPos = MC.yPos;
                newEinsatz.meldender = "Transportanforderung";
                newEinsatz.time = datetime;
                newEinsatz.info = info;
                newEinsatz.straße = "";
                newEinsatz.postleitzahl = "";
                newEinsatz.ort = "";

                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command.Connection = connection;
                command.CommandText = "INSERT INTO Einsatz (Status, Objekt, xPos, yPos, Straße, Postleitzahl, Ort, Melder, Zeit, Info, Aktiv) ";
                command.CommandText += "VALUES (@Status, @Objekt, @xPos, @yPos, @Strasse, @Postleitzahl, @Ort, @Melder, @Time, @Info, @Aktiv)";

                command.Parameters.Add("@Status", OleDbType.Integer).Value = newEinsatz.status;
                command.Parameters.Add("@Objekt", OleDbType.VarChar).Value = newEinsatz.objekt;
                command.Parameters.Add("@xPos", OleDbType.Double).Value = newEinsatz.xPos;
                command.Parameters.Add("@yPos", OleDbType.Double).Value = newEinsatz.yPos;
                command.Parameters.Add("@Strasse", OleDbType.VarChar).Value = newEinsatz.straße;
                command.Parameters.Add("@Postleitzahl", OleDbType.VarChar).Value = newEinsatz.postleitzahl;
                command.Parameters.Add("@Ort", OleDbType.VarChar).Value = newEinsatz.ort;
                command.Parameters.Add("@Melder", OleDbType.VarChar).Value = newEinsatz.meldender;
                command.Parameters.Add("@Time", OleDbType.DBTimeStamp).Value = newEinsatz.time;
                command.Parameters.Add("@Info", OleDbType.VarChar).Value = newEinsatz.info;
                // Aktiv is always written as true; the in-memory copy gets the same value only
                // after the ID is read back.
                command.Parameters.Add("@Aktiv", OleDbType.Boolean).Value = true;
                command.ExecuteNonQuery();

                command = new OleDbCommand();
                command.Connection = connection;
                command.CommandText = "SELECT MAX(ID) FROM Einsatz";

                // The new incident's ID is read back as the highest ID in Einsatz, on the same
                // connection, right after the insert and while OleDBmutex is still held;
                // ExecuteScalar returns an object that is cast to int.
                newEinsatz.id = (int)command.ExecuteScalar();
                // et.Eid links the request to the incident; the unit loop and the final Transport
                // update both use it.
                et.Eid = newEinsatz.id;
                newEinsatz.aktiv = true;
                // The incident enters memory only after both commands succeeded, and the unit loop
                // finds it there by et.Eid.
                DATAobjects.einsatz.Add(newEinsatz);

                connection.Close();
            }
            catch
            {
                // Without its incident there is nothing to book the units to
                connection.Close();
                ERROR("Der neue Einsatz konnte nicht angelegt werden", "D0042");
                // Matches the WaitOne at the start; returning here skips the unit loop and leaves
                // the Transport row untouched.
                OleDBmutex.ReleaseMutex();
                return;
            }

            #endregion
            #region       //Einsatzmittel anlegen

            // An empty em books no units but still stores the request. For each unit, the
            // in-memory incident, status list and status change first, and those changes stay even
            // when the database writes for that unit fail with D0043.
            for (int i = 0; i < em.Count; i++)
            {
                DATAobjects.einsatz.Find(x => x.id == et.Eid).einsatzmittel.Add(em[i]);

                // newEM is read before its aktEinsatz is replaced at the end of the try block, so
                // the check below still sees the incident the unit was on before.
                Einsatzmittel newEM = DATAobjects.einsatzmittelSAN.Find(x => x.id == em[i]);

                EinsatzmittelStatus status = new EinsatzmittelStatus();
                status.Eid = et.Eid;
                // Status 3 is recorded against the new incident both here and in the database row
                // below, with the shared whole-second time.
                status.Status = 3;
                status.Zeit = datetime;
                // An em entry missing from einsatzmittelSAN makes Find return null here, and the
                // exception reaches the caller because this step lies outside any try block.
                DATAobjects.einsatzmittelSAN.Find(x => x.id == em[i]).statuslist.Add(status);
                DATAobjects.einsatzmittelSAN.Find(x => x.id == em[i]).status = 3;
                // Taken again for each unit while the outer hold is active; the ReleaseMutex after
                // the catch balances it, so one failing unit does not stop the next.
                OleDBmutex.WaitOne();
                try
                {
                    OleDbCommand command = new OleDbCommand();
                    connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                    connection.Open();

                    command.Connection = connection;
                    // Links the unit to the incident; the status row and the unit update follow on
                    // the same open connection.
                    command.CommandText = "INSERT INTO EinsatzEinsatzmittel (Eid, EMid) ";
                    command.CommandText += "VALUES (@Eid, @EMid)";

                    command.Parameters.Add("@Eid", OleDbType.Integer).Value = et.Eid;
                    command.Parameters.Add("@EMid", OleDbType.Integer).Value = em[i];
                    command.ExecuteNonQuery();

                    command = new OleDbCommand();
                    command.Connection = connection;
                    command.CommandText = "INSERT INTO EinsatzmittelStatus (EMid, Eid, Status, [Time]) ";
                    command.CommandText += "VALUES (@EMid, @Eid, @Status, @Zeit)";

                    command.Parameters.Add("@EMid", OleDbType.Integer).Value = em[i];
                    command.Parameters.Add("@Eid", OleDbType.Integer).Value = et.Eid;
                    command.Parameters.Add("@Status", OleDbType.Integer).Value = 3;
                    // status.Zeit is already whole seconds, so this rebuilt DateTime has the same
                    // value.
                    command.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = new DateTime(status.Zeit.Year, status.Zeit.Month, status.Zeit.Day, status.Zeit.Hour, status.Zeit.Minute, status.Zeit.Second); ;
                    command.ExecuteNonQuery();

                    //Alarmstatus im alten einsatz auf frei setzen
                    if (newEM.aktEinsatz != -1)
                    {
                        command = new OleDbCommand();
                        command.Connection = connection;
                        command.CommandText = "INSERT INTO EinsatzmittelStatus (EMid, Eid, Status, [Time]) ";
                        command.CommandText += "VALUES (@EMid, @Eid, @Status, @Zeit)";

                        command.Parameters.Add("@EMid", OleDbType.Integer).Value = em[i];
                        command.Parameters.Add("@Eid", OleDbType.Integer).Value = newEM.aktEinsatz;
                        command.Parameters.Add("@Status", OleDbType.Integer).Value = 11;
                        command.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = new DateTime(status.Zeit.Year, status.Zeit.Month, status.Zeit.Day, status.Zeit.Hour, status.Zeit.Minute, status.Zeit.Second); ;
                        command.ExecuteNonQuery();
                        EinsatzmittelStatus newStatus3 = new EinsatzmittelStatus();
                        newStatus3.Eid = newEM.aktEinsatz;
                        newStatus3.Status = 11;
                        newStatus3.Zeit = datetime;
                        DATAobjects.einsatzmittelSAN.Find(x => x.id == em[i]).statuslist.Add(newStatus3);
                    }


                    command = new OleDbCommand();
                    command.Connection = connection;
                    // Stores status 3 and the new incident on the unit row itself; the parameters
                    // follow the SET list and then the WHERE clause.
                    command.CommandText = "UPDATE Einsatzmittel SET Status=@Status, aktEinsatz=@Eid WHERE ID=@EMid";

                    command.Parameters.Add("@Status", OleDbType.Integer).Value = 3;
                    command.Parameters.Add("@Eid", OleDbType.Integer).Value = et.Eid;
                    command.Parameters.Add("@EMid", OleDbType.Integer).Value = em[i];
                    command.ExecuteNonQuery();

                    connection.Close();

                    // The in-memory aktEinsatz changes only after every write for this unit
                    // succeeded.
                    DATAobjects.einsatzmittelSAN.Find(x => x.id == em[i]).aktEinsatz = et.Eid;
                }
                catch
                {
                    connection.Close();
                    // Reports the unit and incident IDs, then the loop continues with the next
                    // unit.
                    ERROR("Das Einsatzmittel [EMid: " + em[i] + "] konnte nicht zum Einsatz [Eid: " + et.Eid + "] hinzugefügt werden", "D0043");
                }
                OleDBmutex.ReleaseMutex();
            }

            #endregion
            #region       //Transportanforderung speichern

            // The request is stored even when some unit bookings failed, because those failures
            // are caught inside the loop.
            try
            {
                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command = new OleDbCommand();
                command.Connection = connection;
                // Writes the request's current fields plus the new Eid; Typ, Pid and the vehicle
                // columns keep their stored values.
                command.CommandText = "UPDATE Transport SET Status=@Status, MCid=@MCid, ZOid=@ZOid, ZOinfo=@ZOinfo, ZOtext=@ZOtext, ";
                command.CommandText += "SoSi=@SoSi, Eid=@Eid WHERE ID=@ID";

                command.Parameters.Add("@Status", OleDbType.Integer).Value = et.status;
                command.Parameters.Add("@MCid", OleDbType.Integer).Value = et.MCid;
                command.Parameters.Add("@ZOid", OleDbType.Integer).Value = et.ZOid;
                command.Parameters.Add("@ZOinfo", OleDbType.Boolean).Value = et.ZOinfo;
                command.Parameters.Add("@ZOtext", OleDbType.VarChar).Value = et.ZOtext;
                command.Parameters.Add("@SoSi", OleDbType.Boolean).Value = et.SoSi;
                command.Parameters.Add("@Eid", OleDbType.Integer).Value = et.Eid;
                command.Parameters.Add("@ID", OleDbType.Integer).Value = et.Tid;
                command.ExecuteNonQuery();

                connection.Close();

                // The list entry is replaced by et, not merged. If et.Tid is not in the list,
                // FindIndex gives -1, the indexer throws and D0023 is reported although the
                // database row was already updated.
                int getInd = DATAobjects.Transportanforderung.FindIndex(x => x.Tid == et.Tid);
                DATAobjects.Transportanforderung[getInd] = et;
            }
            catch
            {
                ERROR("Die Transportanforderung konnte nicht gespeichert werden", "D0023");
                connection.Close();
            }
            #endregion
            // Matches the WaitOne at the start of the method; each inner WaitOne was already
            // released inside the loop.
            OleDBmutex.ReleaseMutex();
        }
        /// <summary>
        /// Stores a request without creating an incident: status becomes 2, and centre, target ID,
        /// target text, target flag and SoSi are written, while Eid and the vehicle columns keep
        /// their stored values.
        /// </summary>
        public void saveIntTransport(Transport it)
        {
            OleDBmutex.WaitOne();

            OleDbConnection connection = new OleDbConnection();
            try
            {
                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command = new OleDbCommand();
                command.Connection = connection;
                command.CommandText = "UPDATE Transport SET Status=@Status, MCid=@MCid, ZOid=@ZOid, ZOtext=@ZOtext, ZOinfo=@ZOinfo, ";
                command.CommandText += "SoSi=@SoSi WHERE ID=@ID";

                // OLE DB binds these parameters by position, not by name, so @KHid, @KHtext and
                // @KHinfo fill ZOid, ZOtext and ZOinfo only because they are added in that order.
                // Any reordering of the SET list needs the same reordering here. Status is always
                // written as 2, and it.status is set to match for the list entry below.
                it.status = 2;
                command.Parameters.Add("@Status", OleDbType.Integer).Value = 2;
                command.Parameters.Add("@MCid", OleDbType.Integer).Value = it.MCid;
                command.Parameters.Add("@KHid", OleDbType.Integer).Value = it.ZOid;
                command.Parameters.Add("@KHtext", OleDbType.VarChar).Value = it.ZOtext;
                command.Parameters.Add("@KHinfo", OleDbType.Boolean).Value = it.ZOinfo;
                command.Parameters.Add("@SoSi", OleDbType.Boolean).Value = it.SoSi;
                command.Parameters.Add("@ID", OleDbType.Integer).Value = it.Tid;
                command.ExecuteNonQuery();

                connection.Close();

                // The entry for it.Tid is replaced by it itself, now carrying status 2; an unknown
                // Tid throws here and is reported as D0023 after the row was already updated.
                int getInd = DATAobjects.Transportanforderung.FindIndex(x => x.Tid == it.Tid);
                DATAobjects.Transportanforderung[getInd] = it;
            }
            catch
            {
                ERROR("Die Transportanforderung konnte nicht gespeichert werden", "D0023");
                connection.Close();
            }
            OleDBmutex.ReleaseMutex();
        }
        /// <summary>
        /// Creates an incident at the requesting centre, books each unit in em to it with a target,
        /// links the patient to those units and stores the request with status 2 and the new Eid.
        /// Returns the new incident ID; only the final Transport update runs under OleDBmutex in
        /// this method.
        /// </summary>
        public int saveIntTransport(Transport it, List<int> em)
        {
            DateTime datetime = DateTime.Now;

            #region       //Neuer Einsatz anlegen

            Einsatz einsatz = new Einsatz();
            // An MCid missing from versorgungSAN makes Find return null and throws here before
            // anything is written; this method does not catch that exception.
            einsatz.objekt = DATAobjects.versorgungSAN.Find(x => x.id == it.MCid).name;
            einsatz.xPos = DATAobjects.versorgungSAN.Find(x => x.id == it.MCid).xPos;
            einsatz.yPos = DATAobjects.versorgungSAN.Find(x => x.id == it.MCid).yPos;
            einsatz.straße = "";
            einsatz.postleitzahl = "";
            einsatz.ort = "";
            einsatz.meldender = "Transportanforderung INTERN";
            einsatz.time = datetime;
            einsatz.info = "";

            // newEinsatz stores the incident and returns its ID, which then links the request, the
            // unit bookings and the patient to it.
            einsatz.id = newEinsatz(einsatz);
            it.Eid = einsatz.id;
            // Set before the update below so the stored row and the list entry both show status 2.
            it.status = 2;
            #endregion
            #region       //Einsatzmittel anlegen

            List<PatientEinsatzmittel> peL = new List<PatientEinsatzmittel>();
            for (int i = 0; i < em.Count; i++)
            {
                // Each unit is booked to the incident with the same time value before its target
                // is added.
                addEMzE(einsatz.id, em[i], datetime);
                peL.Add(new PatientEinsatzmittel(it.Eid, em[i]));
                // A positive ZOid passes 0 as the third argument with that ZOid and no text; zero
                // or below passes 2 with ID 0 and the free text ZOtext. For example ZOid 7 gives
                // (0, 7, ""), while ZOid 0 gives (2, 0, ZOtext).
                if (it.ZOid > 0)
                    newZOadd(einsatz.id, em[i], 0, it.ZOid, "");
                else
                    newZOadd(einsatz.id, em[i], 2, 0, it.ZOtext);
            }
            // Called once after the loop with one incident and unit pair for each unit in em, so
            // an empty em still calls it with an empty list.
            bekPatient(it.Eid, it.Pid, peL);

            #endregion
            #region       //Transportanforderung speichern

            OleDBmutex.WaitOne();
            OleDbConnection connection = new OleDbConnection();
            try
            {
                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command = new OleDbCommand();
                command.Connection = connection;
                command.CommandText = "UPDATE Transport SET Status=@Status, MCid=@MCid, ZOid=@ZOid, ZOtext=@ZOtext, ZOinfo=@ZOinfo, ";
                command.CommandText += "SoSi=@SoSi, Eid=@Eid WHERE ID=@ID";

                command.Parameters.Add("@Status", OleDbType.Integer).Value = 2;
                command.Parameters.Add("@MCid", OleDbType.Integer).Value = it.MCid;
                command.Parameters.Add("@KHid", OleDbType.Integer).Value = it.ZOid;
                command.Parameters.Add("@KHtext", OleDbType.VarChar).Value = it.ZOtext;
                command.Parameters.Add("@KHinfo", OleDbType.Boolean).Value = it.ZOinfo;
                command.Parameters.Add("@SoSi", OleDbType.Boolean).Value = it.SoSi;
                // @Eid is the seventh parameter, matching Eid in the SET list; only this order
                // matters for binding, not the placeholder names.
                command.Parameters.Add("@Eid", OleDbType.Integer).Value = it.Eid;
                command.Parameters.Add("@ID", OleDbType.Integer).Value = it.Tid;
                command.ExecuteNonQuery();

                connection.Close();

                int getInd = DATAobjects.Transportanforderung.FindIndex(x => x.Tid == it.Tid);
                DATAobjects.Transportanforderung[getInd] = it;
            }
            catch
            {
                ERROR("Die Transportanforderung konnte nicht gespeichert werden", "D0023");
                connection.Close();
            }
            #endregion
            OleDBmutex.ReleaseMutex();

            // The incident ID is returned even when the Transport update failed and D0023 was
            // reported.
            return einsatz.id;
        }
        /// <summary>
        /// Writes every request column except ZOtext and Eid, including Typ, Pid and each vehicle
        /// flag with its ID; Status is taken from et as given.
        /// </summary>
        public void saveExtTransport(Transport et)
        {
            OleDBmutex.WaitOne();
            OleDbConnection connection = new OleDbConnection();
            try
            {
                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command = new OleDbCommand();
                command.Connection = connection;
                command.CommandText = "UPDATE Transport SET Typ=@Typ, Status=@Status, Pid=@Pid, MCid=@MCid, ZOid=@ZOid, ZOinfo=@ZOinfo, ";
                command.CommandText += "SoSi=@SoSi, RTH=@RTH, RTHid=@RTHid, NAW=@NAW, NAWid=@NAWid, NEF=@NEF, NEFid=@NEFid, RTW=@RTW, ";
                command.CommandText += "RTWid=@RTWid, KTW=@KTW, KTWid=@KTWid, Taxi=@Taxi WHERE ID=@ID";

                command.Parameters.Add("@Typ", OleDbType.Integer).Value = et.typ;
                command.Parameters.Add("@Status", OleDbType.Integer).Value = et.status;
                command.Parameters.Add("@Pid", OleDbType.Integer).Value = et.Pid;
                command.Parameters.Add("@MCid", OleDbType.Integer).Value = et.MCid;
                // @KHid and @KHinfo bind to ZOid and ZOinfo by position; the nineteen parameters
                // must stay in the order of the SET list, followed by ID.
                command.Parameters.Add("@KHid", OleDbType.Integer).Value = et.ZOid;
                command.Parameters.Add("@KHinfo", OleDbType.Boolean).Value = et.ZOinfo;
                command.Parameters.Add("@SoSi", OleDbType.Boolean).Value = et.SoSi;
                command.Parameters.Add("@RTH", OleDbType.Boolean).Value = et.RTH;
                command.Parameters.Add("@RTHid", OleDbType.Integer).Value = et.RTHid;
                command.Parameters.Add("@NAW", OleDbType.Boolean).Value = et.NAW;
                command.Parameters.Add("@NAWid", OleDbType.Integer).Value = et.NAWid;
                command.Parameters.Add("@NEF", OleDbType.Boolean).Value = et.NEF;
                command.Parameters.Add("@NEFid", OleDbType.Integer).Value = et.NEFid;
                command.Parameters.Add("@RTW", OleDbType.Boolean).Value = et.RTW;
                command.Parameters.Add("@RTWid", OleDbType.Integer).Value = et.RTWid;
                command.Parameters.Add("@KTW", OleDbType.Boolean).Value = et.KTW;
                command.Parameters.Add("@KTWid", OleDbType.Integer).Value = et.KTWid;
                command.Parameters.Add("@Taxi", OleDbType.Boolean).Value = et.Taxi;
                command.Parameters.Add("@ID", OleDbType.Integer).Value = et.Tid;

                command.ExecuteNonQuery();

                connection.Close();

                // The list entry is replaced by et; an unknown Tid throws here and ends in D0023
                // after the row was already updated.
                int getInd = DATAobjects.Transportanforderung.FindIndex(x => x.Tid == et.Tid);
                DATAobjects.Transportanforderung[getInd] = et;
            }
            catch
            {
                ERROR("Die Transportanforderung konnte nicht gespeichert werden", "D0023");
                connection.Close();
            }
            OleDBmutex.ReleaseMutex();
        }
        /// <summary>
        /// Marks every patient in P as active at the medical centre EMzo.ZOid, inserting the row
        /// the first time and reactivating it otherwise. The result is false when a write or the
        /// centre's lookup failed. An empty P writes nothing.
        /// </summary>
        public bool PatübergabeEMC(TeamZielort EMzo, List<Patient> P)
        {
            OleDBmutex.WaitOne();
            OleDbConnection connection = new OleDbConnection();
            try
            {
                for (int i = 0; i < P.Count; i++)
                {
                    // Whether a patient is already known at the centre is decided from the
                    // in-memory list, not the database: absent means insert, present means set
                    // aktiv back to true. An EMzo.ZOid missing from versorgungSAN throws here and
                    // the method returns false.
                    if (DATAobjects.versorgungSAN.Find(x => x.id == EMzo.ZOid).patient.FindIndex(x => x.Pid == P[i].id) == -1)
                    {
                        OleDbCommand command = new OleDbCommand();
                        connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                        // The connection is opened and closed once per patient.
                        connection.Open();

                        command = new OleDbCommand();
                        command.Connection = connection;
                        command.CommandText = "INSERT INTO MedicalcenterPatienten (MCid, Pid, aktiv) ";
                        command.CommandText += "VALUES (@MCid, @Pid, @aktiv)";

                        command.Parameters.Add("@MCid", OleDbType.Integer).Value = EMzo.ZOid;
                        command.Parameters.Add("@Pid", OleDbType.Integer).Value = P[i].id;
                        command.Parameters.Add("@aktiv", OleDbType.Boolean).Value = true;
                        command.ExecuteNonQuery();
                        MCPatient newPAT = new MCPatient();
                        newPAT.Pid = P[i].id;
                        newPAT.aktiv = true;
                        // The in-memory entry is added only after the insert succeeded, so a
                        // repeat call for the same patient takes the update branch.
                        DATAobjects.versorgungSAN.Find(x => x.id == EMzo.ZOid).patient.Add(newPAT);

                        connection.Close();
                    }
                    else
                    {
                        OleDbCommand command = new OleDbCommand();
                        connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                        connection.Open();

                        command = new OleDbCommand();
                        command.Connection = connection;
                        command.CommandText = "UPDATE MedicalcenterPatienten SET aktiv=@aktiv WHERE MCid=@MCid AND Pid=@Pid";

                        command.Parameters.Add("@aktiv", OleDbType.Boolean).Value = true;
                        command.Parameters.Add("@MCid", OleDbType.Integer).Value = EMzo.ZOid;
                        command.Parameters.Add("@Pid", OleDbType.Integer).Value = P[i].id;
                        command.ExecuteNonQuery();
                        DATAobjects.versorgungSAN.Find(x => x.id == EMzo.ZOid).patient.Find(x => x.Pid == P[i].id).aktiv = true;

                        connection.Close();
                    }
                }
            }
            catch
            {
                connection.Close();
                OleDBmutex.ReleaseMutex();
                // Patients handled before the failure stay written in both database and memory;
                // the caller only learns that not all of them succeeded.
                return false;
            }
            OleDBmutex.ReleaseMutex();

            return true;
        }
        /// <summary>
        /// Links patient Pid to unit EMid in incident Eid, in the database and in the patient's
        /// in-memory list. Failures close the connection but are neither reported nor returned.
        /// </summary>
        public void PatZuEM(int Pid, int Eid, int EMid)
        {
            OleDBmutex.WaitOne();
            OleDbConnection connection = new OleDbConnection();
            try
            {
                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command = new OleDbCommand();
                command.Connection = connection;
                command.CommandText = "INSERT INTO PatientenEinsatzmittel (Pid, Eid, EMid) ";
                command.CommandText += "VALUES (@Pid, @Eid, @EMid)";

                command.Parameters.Add("@Pid", OleDbType.Integer).Value = Pid;
                command.Parameters.Add("@Eid", OleDbType.Integer).Value = Eid;
                command.Parameters.Add("@EMid", OleDbType.Integer).Value = EMid;
                command.ExecuteNonQuery();
                connection.Close();

                PatientEinsatzmittel pem = new PatientEinsatzmittel();
                pem.Eid = Eid;
                pem.EMid = EMid;
                // An unknown Pid gives index -1 and the indexer throws; the catch swallows it
                // after the database row was already inserted.
                DATAobjects.patient[DATAobjects.patient.FindIndex(x => x.id == Pid)].einsatzmittel.Add(pem);
            }
            catch
            {
                connection.Close();
            }
            OleDBmutex.ReleaseMutex();
        }
        /// <summary>
        /// Inserts a new request and returns its database ID, or -1 when any step failed; et
        /// receives that ID in Tid and is added to the in-memory list.
        /// </summary>
        public int newTransport(Transport et)
        {
            int id = -1;
            OleDBmutex.WaitOne();
            OleDbConnection connection = new OleDbConnection();
            try
            {
                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command = new OleDbCommand();
                command.Connection = connection;
                command.CommandText = "INSERT INTO Transport (Typ, Status, Pid, MCid, ZOid, ZOtext, ZOinfo, SoSi, RTH, NAW, NEF, RTW, KTW, Taxi, INTquali) ";
                // @KHid and @KHinfo fill ZOid and ZOinfo because binding is by position; the
                // fifteen parameters follow the column list in order.
                command.CommandText += "VALUES (@Typ, @Status, @Pid, @MCid, @KHid, @ZOtext, @KHinfo, @SoSi, @RTH, @NAW, @NEF, @RTW, @KTW, @Taxi, @INTquali)";

                command.Parameters.Add("@Typ", OleDbType.Integer).Value = et.typ;
                command.Parameters.Add("@Status", OleDbType.Integer).Value = et.status;
                command.Parameters.Add("@Pid", OleDbType.Integer).Value = et.Pid;
                command.Parameters.Add("@MCid", OleDbType.Integer).Value = et.MCid;
                command.Parameters.Add("@KHid", OleDbType.Integer).Value = et.ZOid;
                command.Parameters.Add("@ZOtext", OleDbType.VarChar).Value = et.ZOtext;
                command.Parameters.Add("@KHinfo", OleDbType.Boolean).Value = et.ZOinfo;
                command.Parameters.Add("@SoSi", OleDbType.Boolean).Value = et.SoSi;
                command.Parameters.Add("@RTH", OleDbType.Boolean).Value = et.RTH;
                command.Parameters.Add("@NAW", OleDbType.Boolean).Value = et.NAW;
                command.Parameters.Add("@NEF", OleDbType.Boolean).Value = et.NEF;
                command.Parameters.Add("@RTW", OleDbType.Boolean).Value = et.RTW;
                command.Parameters.Add("@KTW", OleDbType.Boolean).Value = et.KTW;
                command.Parameters.Add("@Taxi", OleDbType.Boolean).Value = et.Taxi;
                command.Parameters.Add("@INTquali", OleDbType.Integer).Value = et.Qualifikation;
                command.ExecuteNonQuery();

                // The same command object is reused to read the new row's ID as the highest ID in
                // Transport, still under OleDBmutex.
                command.CommandText = "SELECT MAX(ID) FROM Transport";
                et.Tid = (int)command.ExecuteScalar();

                connection.Close();

                // Added only after the ID is read back, so the list entry carries the database ID.
                DATAobjects.Transportanforderung.Add(et);

                // id stays -1 unless every step above succeeded.
                id = et.Tid;
            }
            catch
            {
                ERROR("Eine neue Transportanforderung konnte nicht angelegt werden", "D0022");
                connection.Close();
            }
            OleDBmutex.ReleaseMutex();

            return id;
        }
        /// <summary>
        /// Moves an incident to new coordinates in the database and in memory. An unknown id
        /// updates no row, then FindIndex gives -1, the indexer throws and D0007 is reported.
        /// </summary>
        public void chgEinsatzPos(int id, double xPos, double yPos)
        {
            OleDBmutex.WaitOne();
            OleDbConnection connection = new OleDbConnection();
            try
            {
                OleDbCommand command = new OleDbCommand();
                connection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                connection.Open();

                command = new OleDbCommand();
                command.Connection = connection;
                command.CommandText = "UPDATE Einsatz SET xPos=@xPos, yPos=@yPos WHERE ID=@ID";

                command.Parameters.Add("@xPos", OleDbType.Double).Value = xPos;
                command.Parameters.Add("@yPos", OleDbType.Double).Value = yPos;
                command.Parameters.Add("@ID", OleDbType.Integer).Value = id;
                command.ExecuteNonQuery();

                // Memory is updated inside the try and before Close, so it changes only when the
                // UPDATE did not throw.
                int getInd = DATAobjects.einsatz.FindIndex(x => x.id == id);
                DATAobjects.einsatz[getInd].xPos = xPos;
                DATAobjects.einsatz[getInd].yPos = yPos;

                connection.Close();
            }
            catch
            {
                ERROR("Die Geoinformation zum Einsatz " + id.ToString() + " konnte nicht gespeichert werden", "D0007");
                connection.Close();
            }
            OleDBmutex.ReleaseMutex();
        }
        #endregion        //DatenbankZugriffe
    }
}
