/*
 * Persists edits to the operations database through the ACE OLE DB provider and mirrors each
 * change into the in-memory lists held in DATAobjects. Every method opens its own connection to
 * the file named by OleDBadressEinsatz and runs parameterised SQL. It then finds the matching list
 * entry by id and replaces or patches it, so the database write comes first and the list update
 * second. The create methods insert a row, read back SELECT MAX(ID) as the new id and append the
 * object; on failure they set the id to -1 and return that. setTransportStatus and the two
 * position setters hold OleDBmutex around their work; the other methods do not wait on it.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;

using GMap.NET;

namespace ObroTia
{
    public partial class ServerFrame : Form
    {
        /// <summary>
        /// Writes a transport's new status to the Transport table and to its cached entry in
        /// DATAobjects.Transportanforderung. When the new status is StartfreigabeErteilt, it then
        /// passes the transport's MCid and Pid to entlassenMC.
        /// </summary>
        public void setTransportStatus(int Tid, int Status)
        {
            // OleDBmutex is held from here until after the catch, so the database update and the
            // list patch run as one unit against other holders of the mutex. The catch does not
            // rethrow, so a failure inside the try still reaches ReleaseMutex.
            OleDBmutex.WaitOne();

            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                //update status
                OleDbCommand OleDBcommand = new OleDbCommand();
                // Each method builds this same connection string from OleDBadressEinsatz, so a
                // change of provider or file location has to be made in every copy.
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();

                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "UPDATE Transport SET Status=@Status WHERE ID=@ID";
                // OleDb binds parameters by position, not by name, so the Add calls must follow
                // the order of the placeholders in the SQL: @Status first, @ID second.
                OleDBcommand.Parameters.Add("@Status", OleDbType.Integer).Value = Status;
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = Tid;
                OleDBcommand.ExecuteNonQuery();
                // The connection is closed before the list lookup. If the lookup then throws, the
                // catch calls Close again, which does nothing on an already closed connection.
                OleDBconnection.Close();

                //update lokale liste
                int NummerTransport = DATAobjects.Transportanforderung.FindIndex(
                    delegate(Transport x)
                    {
                        return x.Tid == Tid;
                    }
                    );

                // FindIndex returns -1 when no cached transport has this Tid. Indexing with -1
                // throws, and the catch reports D0023 even though the database row was already
                // updated.
                DATAobjects.Transportanforderung[NummerTransport].status = Status;

            }
            catch
            {
                ERROR("Die Transportanforderung konnte nicht gespeichert werden", "D0023");
                OleDBconnection.Close();
            }
            // Released before the discharge step, so entlassenMC runs without this method holding
            // the mutex.
            OleDBmutex.ReleaseMutex();

            //bei gestärteten Patienten automatisch entlassen
            if (Status == (int)TransportStatus.StartfreigabeErteilt)
            {
                // Looks the transport up again after the status change to get the MCid and Pid
                // needed for the discharge call.
                Transport Transport = DATAobjects.Transportanforderung.Find(
                delegate(Transport x)
                {
                    return x.Tid == Tid;
                }
                );
                entlassenMC(Transport.MCid,Transport.Pid);
                
            }
        }


        /// <summary>
        /// Writes every editable field of an existing staff member to Einsatzkräfte, keyed by
        /// EK.id. It then stores EK in the einsatzkräfteSAN slot that held the entry with that id,
        /// so later reads of the list see the edited values.
        /// </summary>
        public void EKsave(Personal EK)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();

                OleDBcommand.Connection = OleDBconnection;
                // Square brackets delimit [Name] as a column identifier; the other column names
                // are used as written.
                OleDBcommand.CommandText =  "UPDATE Einsatzkräfte SET [Name]=@Name, Vorname=@Vorname, Einsatzabschnitt=@Einsatzabschnitt, MEDqualifikation=@MEDqualifikation, FÜqualifikation=@FÜqualifikation, " +
                    "TELprivat=@TELprivat, TELmobil=@TELmobil, TELdienst=@TELdienst, Info=@Info, ZuordnungTyp=@ZuordnungTyp, ZuordnungID=@ZuordnungID WHERE ID=@ID";
                // Twelve parameters are added in the order their placeholders appear in the UPDATE
                // text, with @ID last to match the WHERE clause. Reordering either side would bind
                // values to the wrong columns.
                OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = EK.name;
                OleDBcommand.Parameters.Add("@Vorname", OleDbType.VarChar).Value = EK.vorname;
                OleDBcommand.Parameters.Add("@Einsatzabschnitt", OleDbType.Integer).Value = EK.einsatzabschnitt;
                OleDBcommand.Parameters.Add("@MEDqualifikation", OleDbType.Integer).Value = EK.MEDqualifikation;
                OleDBcommand.Parameters.Add("@FÜqualifikation", OleDbType.Integer).Value = EK.FÜqualifikation;
                OleDBcommand.Parameters.Add("@TELprivat", OleDbType.VarChar).Value = EK.TELprivat;
                OleDBcommand.Parameters.Add("@TELmobil", OleDbType.VarChar).Value = EK.TELmobil;
                OleDBcommand.Parameters.Add("@TELdienst", OleDbType.VarChar).Value = EK.TELdienst;
                OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = EK.info;
                OleDBcommand.Parameters.Add("@ZuordnungTyp", OleDbType.Integer).Value = EK.ZuordnungTyp;
                OleDBcommand.Parameters.Add("@ZuordnungID", OleDbType.Integer).Value = EK.ZuordnungID;
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = EK.id;
                OleDBcommand.ExecuteNonQuery();

                // If no cached entry has EK.id, FindIndex yields -1 and the indexer on the next
                // line throws. That lands in the catch after the database row has already been
                // changed.
                int EKnummer = DATAobjects.einsatzkräfteSAN.FindIndex(
                    delegate(Personal x)
                    {
                        return x.id == EK.id;
                    }
                    );
                // The whole slot is replaced with the passed object rather than patched field by
                // field.
                DATAobjects.einsatzkräfteSAN[EKnummer] = EK;
                OleDBconnection.Close();
            }
            catch
            {
                // On any failure the caller's object gets id -1. This includes the case where the
                // UPDATE succeeded but no cached entry matched, so EK.id reads -1 after any failed
                // save.
                EK.id = -1;
                ERROR("Die Einsatzkraft \"" + EK.name + ", " + EK.vorname + "\" konnte nicht gespeichert werden", "D0039");
                OleDBconnection.Close();
            }
        }
        /// <summary>
        /// Inserts a new staff member, takes the highest ID in Einsatzkräfte as its id, appends it
        /// to einsatzkräfteSAN and returns that id, or -1 after an error.
        /// </summary>
        public int EKnew(Personal EK)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();
                OleDBcommand.Connection = OleDBconnection;
                // ID is left out of the column list and is read back afterwards with MAX(ID). The
                // eleven values below are bound in the same order as this VALUES list.
                OleDBcommand.CommandText = "INSERT INTO Einsatzkräfte ([Name], Vorname, Einsatzabschnitt, MEDqualifikation, FÜqualifikation, TELprivat, TELmobil, TELdienst, Info, ZuordnungTyp, ZuordnungID) " +
                    "VALUES (@Name, @Vorname, @Einsatzabschnitt, @MEDqualifikation, @FÜqualifikation, @TELprivat, @TELmobil, @TELdienst, @Info, @ZuordnungTyp, @ZuordnungID)";

                OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = EK.name;
                OleDBcommand.Parameters.Add("@Vorname", OleDbType.VarChar).Value = EK.vorname;
                OleDBcommand.Parameters.Add("@Einsatzabschnitt", OleDbType.Integer).Value = EK.einsatzabschnitt;
                OleDBcommand.Parameters.Add("@MEDqualifikation", OleDbType.Integer).Value = EK.MEDqualifikation;
                OleDBcommand.Parameters.Add("@FÜqualifikation", OleDbType.Integer).Value = EK.FÜqualifikation;
                OleDBcommand.Parameters.Add("@TELprivat", OleDbType.VarChar).Value = EK.TELprivat;
                OleDBcommand.Parameters.Add("@TELmobil", OleDbType.VarChar).Value = EK.TELmobil;
                OleDBcommand.Parameters.Add("@TELdienst", OleDbType.VarChar).Value = EK.TELdienst;
                OleDBcommand.Parameters.Add("@Info", OleDbType.VarChar).Value = EK.info;
                OleDBcommand.Parameters.Add("@ZuordnungTyp", OleDbType.Integer).Value = EK.ZuordnungTyp;
                OleDBcommand.Parameters.Add("@ZuordnungID", OleDbType.Integer).Value = EK.ZuordnungID;
                OleDBcommand.ExecuteNonQuery();

                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                // The new row is taken to be the one with the highest ID. Example: if the table
                // held IDs 1 to 7 and the insert produced 8, MAX(ID) returns 8 and EK.id becomes
                // 8.
                OleDBcommand.CommandText = "SELECT MAX(ID) FROM Einsatzkräfte";
                // ExecuteScalar returns an object, and the cast unboxes it as an int. A result of
                // any other type, or DBNull, throws into the catch.
                EK.id = (int)OleDBcommand.ExecuteScalar();
                // The object is added to the list only after its id is set, so cached entries
                // carry their database id.
                DATAobjects.einsatzkräfteSAN.Add(EK);
                
                OleDBconnection.Close();
            }
            catch
            {
                EK.id = -1;
                ERROR("Die neue Einsatzkraft \"" + EK.name + ", " + EK.vorname + "\" konnte nicht angelegt werden", "D0038");
                OleDBconnection.Close();
            }
            // Returns the id read back above on success, or the -1 set in the catch on failure.
            return EK.id;
        }

        /// <summary>
        /// Creates a vehicle with status Abkömmlich and aktEinsatz -1 and inserts it into
        /// Einsatzmittel. It records that initial status as a row in EinsatzmittelStatus, appends
        /// the vehicle to einsatzmittelSAN and returns its new id, or -1.
        /// </summary>
        public int EMnew(Einsatzmittel EM)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                // These defaults are set on the caller's object before any database work. They,
                // and the status entry added below, stay on EM even when an insert fails and the
                // id is reset to -1.
                EM.status = (int)STATUS.EM.Abkömmlich;
                EM.aktEinsatz = -1;

                DateTime d = DateTime.Now;
                // Rebuilds the current time without its fraction of a second. For example,
                // 14:03:27.845 becomes 14:03:27, so the in-memory status entry and the stored row
                // carry the same value.
                DateTime d2 = new DateTime(d.Year,d.Month,d.Day,d.Hour,d.Minute,d.Second); 
                EinsatzmittelStatus status = new EinsatzmittelStatus();
                // -1 is used both for the vehicle's aktEinsatz above and for this first status
                // entry's Eid, and the status row inserted below uses it too.
                status.Eid = -1;
                status.Status = (int)STATUS.EM.Abkömmlich;
                status.Zeit = d2;
                EM.statuslist.Add(status);
                

                OleDbCommand OleDBcommand1 = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();
                OleDBcommand1.Connection = OleDBconnection;
                // Twelve values are bound positionally in the order of this VALUES list, from
                // @Funkruf to @Abschnitt. Transport is sent as a Boolean and the rest as text or
                // integers.
                OleDBcommand1.CommandText = "INSERT INTO Einsatzmittel (Funkruf, Typ, aktEinsatz, Status, Funkkanal1, Funkkanal2, ISSI, FMS, Melder, Transport, MEDqualifikation, Abschnitt) " +
                    "VALUES (@Funkruf, @Typ, @aktEinsatz, @Status, @Funkkanal1, @Funkkanal2, @ISSI, @FMS, @Melder, @Transport, @MEDqualifikation, @Abschnitt)";
                OleDBcommand1.Parameters.Add("@Funkruf", OleDbType.VarChar).Value = EM.funkruf;
                OleDBcommand1.Parameters.Add("@Typ", OleDbType.VarChar).Value = EM.typ;
                OleDBcommand1.Parameters.Add("@aktEinsatz", OleDbType.Integer).Value = EM.aktEinsatz;
                OleDBcommand1.Parameters.Add("@Status", OleDbType.Integer).Value = EM.status;
                OleDBcommand1.Parameters.Add("@Funkkanal1", OleDbType.VarChar).Value = EM.funkkanal1;
                OleDBcommand1.Parameters.Add("@Funkkanal2", OleDbType.VarChar).Value = EM.funkkanal2;
                OleDBcommand1.Parameters.Add("@ISSI", OleDbType.VarChar).Value = EM.issi;
                OleDBcommand1.Parameters.Add("@FMS", OleDbType.VarChar).Value = EM.fms;
                OleDBcommand1.Parameters.Add("@Melder", OleDbType.VarChar).Value = EM.melder;
                OleDBcommand1.Parameters.Add("@Transport", OleDbType.Boolean).Value = EM.transport;
                OleDBcommand1.Parameters.Add("@MEDqualifikation", OleDbType.Integer).Value = EM.qualifikation;
                OleDBcommand1.Parameters.Add("@Abschnitt", OleDbType.Integer).Value = EM.abschnitt;
                OleDBcommand1.ExecuteNonQuery();

                // Reuses the open connection for the id read-back. The status row below needs
                // EM.id as its EMid, so this step must run before that insert.
                OleDBcommand1 = new OleDbCommand();
                OleDBcommand1.Connection = OleDBconnection;
                OleDBcommand1.CommandText = "SELECT MAX(ID) FROM Einsatzmittel";
                // Same MAX(ID) read-back as in EKnew. The cast must unbox an int, or the catch
                // runs.
                EM.id=(int)OleDBcommand1.ExecuteScalar();

                OleDBcommand1 = new OleDbCommand();
                OleDBcommand1.Connection = OleDBconnection;
                // Square brackets delimit [Time] as a column identifier. The parameter is named
                // @Zeit but binds by position as the fourth value.
                OleDBcommand1.CommandText = "INSERT INTO EinsatzmittelStatus (EMid, Eid, Status, [Time]) " +
                    "VALUES (@EMid, @Eid, @Status, @Zeit)";
                OleDBcommand1.Parameters.Add("@EMid", OleDbType.Integer).Value = EM.id;
                OleDBcommand1.Parameters.Add("@Eid", OleDbType.Integer).Value = -1;
                OleDBcommand1.Parameters.Add("@Status", OleDbType.Integer).Value = (int)STATUS.EM.Abkömmlich;
                // status.Zeit is already whole seconds, so this rebuild yields the same value that
                // was stored on the in-memory entry.
                OleDBcommand1.Parameters.Add("@Zeit", OleDbType.DBTimeStamp).Value = new DateTime(status.Zeit.Year, status.Zeit.Month, status.Zeit.Day, status.Zeit.Hour, status.Zeit.Minute, status.Zeit.Second);
                OleDBcommand1.ExecuteNonQuery();
                // EM is appended only after both inserts succeed. If the status insert throws, the
                // Einsatzmittel row already exists in the database while EM gets id -1 and stays
                // out of the list.
                DATAobjects.einsatzmittelSAN.Add(EM);

                OleDBconnection.Close();
            }
            catch
            {
                EM.id = -1;
                ERROR("Das neue Einsatzmittel \"" + EM.funkruf + "\" konnte nicht angelegt werden", "D0036");
                OleDBconnection.Close();
            }

            return EM.id;
        }

        /// <summary>
        /// Updates a vehicle's descriptive fields in Einsatzmittel by EM.id and stores EM in the
        /// matching einsatzmittelSAN slot. Status, aktEinsatz, Abschnitt and position are not in
        /// this UPDATE, so their stored values are left as they were.
        /// </summary>
        public void EMsave(Einsatzmittel EM)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();

                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "UPDATE Einsatzmittel SET Funkruf=@Funkruf, Typ=@Typ, Funkkanal1=@Funkkanal1, Funkkanal2=@Funkkanal2, " +
                    "ISSI=@ISSI, FMS=@FMS, Melder=@Melder, Transport=@Transport, MEDqualifikation=@MEDqualifikation WHERE ID=@ID ";
                OleDBcommand.Parameters.Add("@Funkruf", OleDbType.VarChar).Value = EM.funkruf;
                OleDBcommand.Parameters.Add("@Typ", OleDbType.VarChar).Value = EM.typ;
                OleDBcommand.Parameters.Add("@Funkkanal1", OleDbType.VarChar).Value = EM.funkkanal1;
                OleDBcommand.Parameters.Add("@Funkkanal2", OleDbType.VarChar).Value = EM.funkkanal2;
                OleDBcommand.Parameters.Add("@ISSI", OleDbType.VarChar).Value = EM.issi;
                OleDBcommand.Parameters.Add("@FMS", OleDbType.VarChar).Value = EM.fms;
                OleDBcommand.Parameters.Add("@Melder", OleDbType.VarChar).Value = EM.melder;
                OleDBcommand.Parameters.Add("@Transport", OleDbType.Boolean).Value = EM.transport;
                OleDBcommand.Parameters.Add("@MEDqualifikation", OleDbType.Integer).Value = EM.qualifikation;
                // @ID is added last because it fills the WHERE placeholder, which comes after the
                // nine SET placeholders.
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = EM.id;
                OleDBcommand.ExecuteNonQuery();

                // If no cached vehicle has EM.id, the indexer below throws. The catch reports
                // D0037 but, unlike EKsave, leaves EM.id unchanged.
                int EMnummer = DATAobjects.einsatzmittelSAN.FindIndex(
                    delegate(Einsatzmittel x)
                    {
                        return x.id == EM.id;
                    }
                    );

                DATAobjects.einsatzmittelSAN[EMnummer] = EM;
                OleDBconnection.Close();
            }
            catch
            {
                ERROR("Das Einsatzmittel \"" + EM.funkruf + "\" [EMid: " + EM.id.ToString() + "] konnte nicht geändert werden", "D0037");
                OleDBconnection.Close();
            }
        }
        /// <summary>
        /// Inserts a new medical centre with its name, radio channels, bed counts per colour,
        /// qualification and section. It reads the highest ID back as the centre's id, appends it
        /// to versorgungSAN and returns the id, or -1.
        /// </summary>
        public int MCnew(MedicalCenter MC)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();
                OleDBcommand.Connection = OleDBconnection;
                // xPos and yPos are not part of the insert; MCsetPos writes them later.
                OleDBcommand.CommandText = "INSERT INTO MedicalCenter ([Name], Funkkanal1, Funkkanal2, PlätzeRot, PlätzeGelb, PlätzeGrün, MEDqualifikation, Abschnitt) " +
                    "VALUES (@Name, @Funkkanal1, @Funkkanal2, @PlätzeRot, @PlätzeGelb, @PlätzeGrün, @MEDqualifikation, @Abschnitt)";
                OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = MC.name;
                OleDBcommand.Parameters.Add("@Funkkanal1", OleDbType.VarChar).Value = MC.funkkanal1;
                OleDBcommand.Parameters.Add("@Funkkanal2", OleDbType.VarChar).Value = MC.funkkanal2;
                OleDBcommand.Parameters.Add("@PlätzeRot", OleDbType.Integer).Value = MC.PLÄTZErot;
                OleDBcommand.Parameters.Add("@PlätzeGelb", OleDbType.Integer).Value = MC.PLÄTZEgelb;
                OleDBcommand.Parameters.Add("@PlätzeGrün", OleDbType.Integer).Value = MC.PLÄTZEgrün;
                OleDBcommand.Parameters.Add("@MEDqualifikation", OleDbType.Integer).Value = MC.qualifikation;
                OleDBcommand.Parameters.Add("@Abschnitt", OleDbType.Integer).Value = MC.abschnitt;
                OleDBcommand.ExecuteNonQuery();

                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "SELECT MAX(ID) FROM MedicalCenter";
                // The new centre's id is the table's highest ID after the insert, cast from the
                // scalar result.
                MC.id = (int)OleDBcommand.ExecuteScalar();
                DATAobjects.versorgungSAN.Add(MC);
                OleDBconnection.Close();
            }
            catch
            {
                // -1 marks the failed creation on the caller's object and is also the return
                // value.
                MC.id = -1;
                ERROR("Das neue MedicalCenter \"" + MC.name + "\" konnte nicht angelegt werden", "D0034");
                OleDBconnection.Close();
            }
            return MC.id;
        }

        /// <summary>
        /// Updates a medical centre's name, channels, bed counts and qualification by MC.id, then
        /// stores MC in the matching versorgungSAN slot. Abschnitt is inserted by MCnew but is not
        /// changed here.
        /// </summary>
        public void MCsave(MedicalCenter MC)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();

                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "UPDATE MedicalCenter SET [Name]=@Name, Funkkanal1=@Funkkanal1, Funkkanal2=@Funkkanal2, " +
                    "PlätzeRot=@PlätzeRot, PlätzeGelb=@PlätzeGelb, PlätzeGrün=@PlätzeGrün, MEDqualifikation=@MEDqualifikation WHERE ID=@ID ";
                OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = MC.name;
                OleDBcommand.Parameters.Add("@Funkkanal1", OleDbType.VarChar).Value = MC.funkkanal1;
                OleDBcommand.Parameters.Add("@Funkkanal2", OleDbType.VarChar).Value = MC.funkkanal2;
                OleDBcommand.Parameters.Add("@PlätzeRot", OleDbType.Integer).Value = MC.PLÄTZErot;
                OleDBcommand.Parameters.Add("@PlätzeGelb", OleDbType.Integer).Value = MC.PLÄTZEgelb;
                OleDBcommand.Parameters.Add("@PlätzeGrün", OleDbType.Integer).Value = MC.PLÄTZEgrün;
                OleDBcommand.Parameters.Add("@MEDqualifikation", OleDbType.Integer).Value = MC.qualifikation;
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = MC.id;
                OleDBcommand.ExecuteNonQuery();
                
                int MCnummer = DATAobjects.versorgungSAN.FindIndex(
                    delegate(MedicalCenter x)
                    {
                        return x.id == MC.id;
                    }
                    );

                // Replaces the whole cached entry. If FindIndex returned -1, this throws and the
                // catch reports D0035 without touching MC.id.
                DATAobjects.versorgungSAN[MCnummer] = MC;
                OleDBconnection.Close();
            }
            catch
            {
                ERROR("Das MedicalCenter \"" + MC.name + "\" [MCid: " + MC.id.ToString() + "] konnte nicht geändert werden", "D0035");
                OleDBconnection.Close();
            }
        }

        /// <summary>
        /// Inserts a new operational section and reads back MAX(ID) as its id. It appends the
        /// section to einsatzabschnittSAN and returns the id, or -1.
        /// </summary>
        public int EAnew(Einsatzabschnitt EA)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();
                OleDBcommand.Connection = OleDBconnection;
                // Leiter and stvLeiter are bound as integers, while the radio and phone fields are
                // text. The ten values follow this column order.
                OleDBcommand.CommandText = "INSERT INTO Einsatzabschnitt ([Name], Funkruf, Funkkanal1, Funkkanal2, Funkkanal3, Funkkanal4, Leiter, stvLeiter, Telefon1, Telefon2) " +
                    "VALUES (@Name, @Funkruf, @Funkkanal1, @Funkkanal2, @Funkkanal3, @Funkkanal4, @Leiter, @stvLeiter, @Telefon1, @Telefon2)";
                OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = EA.name;
                OleDBcommand.Parameters.Add("@Funkruf", OleDbType.VarChar).Value = EA.funkruf;
                OleDBcommand.Parameters.Add("@Funkkanal1", OleDbType.VarChar).Value = EA.funkkanal1;
                OleDBcommand.Parameters.Add("@Funkkanal2", OleDbType.VarChar).Value = EA.funkkanal2;
                OleDBcommand.Parameters.Add("@Funkkanal3", OleDbType.VarChar).Value = EA.funkkanal3;
                OleDBcommand.Parameters.Add("@Funkkanal4", OleDbType.VarChar).Value = EA.funkkanal4;
                OleDBcommand.Parameters.Add("@Leiter", OleDbType.Integer).Value = EA.leiter;
                OleDBcommand.Parameters.Add("@stvLeiter", OleDbType.Integer).Value = EA.stvleiter;
                OleDBcommand.Parameters.Add("@Telefon1", OleDbType.VarChar).Value = EA.telefon1;
                OleDBcommand.Parameters.Add("@Telefon2", OleDbType.VarChar).Value = EA.telefon2;
                OleDBcommand.ExecuteNonQuery();

                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "SELECT MAX(ID) FROM Einsatzabschnitt";

                // The highest ID after the insert becomes the section's id, and the section is
                // then added to the cache.
                EA.id = (int)OleDBcommand.ExecuteScalar();
                DATAobjects.einsatzabschnittSAN.Add(EA);
                OleDBconnection.Close();
            }
            catch
            {
                // The same failure convention as the other create methods: the id becomes -1 and
                // is returned.
                EA.id = -1;
                ERROR("Der neue Einsatzabschnitt \"" + EA.name + "\" konnte nicht angelegt werden", "D0032");
                OleDBconnection.Close();
            }
            return EA.id;
        }

        /// <summary>
        /// Rewrites all ten fields of an existing section by EA.id and stores EA in the matching
        /// einsatzabschnittSAN slot.
        /// </summary>
        public void EAsave(Einsatzabschnitt EA)
        {
            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();

                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "UPDATE Einsatzabschnitt SET [Name]=@Name, Funkruf=@Funkruf, Funkkanal1=@Funkkanal1, Funkkanal2=@Funkkanal2, Funkkanal3=@Funkkanal3, Funkkanal4=@Funkkanal4, " +
                    "Leiter=@Leiter, stvLeiter=@stvLeiter, Telefon1=@Telefon1, Telefon2=@Telefon2 WHERE ID=@ID ";
                OleDBcommand.Parameters.Add("@Name", OleDbType.VarChar).Value = EA.name;
                OleDBcommand.Parameters.Add("@Funkruf", OleDbType.VarChar).Value = EA.funkruf;
                OleDBcommand.Parameters.Add("@Funkkanal1", OleDbType.VarChar).Value = EA.funkkanal1;
                OleDBcommand.Parameters.Add("@Funkkanal2", OleDbType.VarChar).Value = EA.funkkanal2;
                OleDBcommand.Parameters.Add("@Funkkanal3", OleDbType.VarChar).Value = EA.funkkanal3;
                OleDBcommand.Parameters.Add("@Funkkanal4", OleDbType.VarChar).Value = EA.funkkanal4;
                OleDBcommand.Parameters.Add("@Leiter", OleDbType.Integer).Value = EA.leiter;
                OleDBcommand.Parameters.Add("@stvLeiter", OleDbType.Integer).Value = EA.stvleiter;
                OleDBcommand.Parameters.Add("@Telefon1", OleDbType.VarChar).Value = EA.telefon1;
                OleDBcommand.Parameters.Add("@Telefon2", OleDbType.VarChar).Value = EA.telefon2;
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = EA.id;
                OleDBcommand.ExecuteNonQuery();


                // A missing cached entry gives -1 here, so the indexer below throws. The catch
                // reports D0033 and leaves EA.id as it was.
                int EAnummer = DATAobjects.einsatzabschnittSAN.FindIndex(
                    delegate(Einsatzabschnitt x)
                    {
                        return x.id == EA.id;
                    }
                    );

                DATAobjects.einsatzabschnittSAN[EAnummer] = EA;
                OleDBconnection.Close();
            }
            catch
            {
                ERROR("Der Einsatzabschnitt \"" + EA.name + "\" [EAid: " + EA.id.ToString() + "] konnte nicht geändert werden", "D0033");
                OleDBconnection.Close();
            }
        }

        /// <summary>
        /// Stores a medical centre's map position, latitude in xPos and longitude in yPos. It
        /// writes both to the database and to the cached entry while holding OleDBmutex.
        /// </summary>
        public void MCsetPos(int MCid, PointLatLng p)
        {
            OleDBmutex.WaitOne();

            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                //update status
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();

                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "UPDATE MedicalCenter SET xPos=@xPos, yPos=@yPos WHERE ID=@ID";
                // Example: a point at Lat 48.137, Lng 11.575 is stored as xPos 48.137 and yPos
                // 11.575, so xPos holds latitude. Code reading these columns must use the same
                // pairing.
                OleDBcommand.Parameters.Add("@xPos", OleDbType.Double).Value = p.Lat;
                OleDBcommand.Parameters.Add("@yPos", OleDbType.Double).Value = p.Lng;
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = MCid;
                OleDBcommand.ExecuteNonQuery();
                OleDBconnection.Close();

                // Only the two position fields of the cached entry are changed here, unlike the
                // save methods, which replace the whole slot.
                int Nummer = DATAobjects.versorgungSAN.FindIndex(
                    delegate(MedicalCenter x)
                    {
                        return x.id == MCid;
                    }
                    );

                DATAobjects.versorgungSAN[Nummer].xPos = p.Lat;
                DATAobjects.versorgungSAN[Nummer].yPos = p.Lng;
            }
            catch
            {
                ERROR("Das Medicalcenter [MCid: " + MCid.ToString() + "] konnte nicht neu positioniert werden", "D0025");
                OleDBconnection.Close();
            }
            // Reached after the try or the catch, so the mutex is released whether the update
            // succeeded or was reported as D0025.
            OleDBmutex.ReleaseMutex();
        }

        /// <summary>
        /// Same flow as MCsetPos, applied to the Einsatzmittel table and the einsatzmittelSAN list,
        /// with failures reported as D0024.
        /// </summary>
        public void EMsetPos(int EMid, PointLatLng p)
        {
            OleDBmutex.WaitOne();

            OleDbConnection OleDBconnection = new OleDbConnection();
            try
            {
                OleDbCommand OleDBcommand = new OleDbCommand();
                OleDBconnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + OleDBadressEinsatz + ";Persist Security Info=False;";
                OleDBconnection.Open();

                OleDBcommand = new OleDbCommand();
                OleDBcommand.Connection = OleDBconnection;
                OleDBcommand.CommandText = "UPDATE Einsatzmittel SET xPos=@xPos, yPos=@yPos WHERE ID=@ID";
                OleDBcommand.Parameters.Add("@xPos", OleDbType.Double).Value = p.Lat;
                OleDBcommand.Parameters.Add("@yPos", OleDbType.Double).Value = p.Lng;
                OleDBcommand.Parameters.Add("@ID", OleDbType.Integer).Value = EMid;
                OleDBcommand.ExecuteNonQuery();
                OleDBconnection.Close();

                int Nummer = DATAobjects.einsatzmittelSAN.FindIndex(
                    delegate(Einsatzmittel x)
                    {
                        return x.id == EMid;
                    }
                    );

                // If no cached vehicle has EMid, the -1 index throws before either field is set,
                // so the cache is left unchanged while the database row already holds the new
                // position.
                DATAobjects.einsatzmittelSAN[Nummer].xPos = p.Lat;
                DATAobjects.einsatzmittelSAN[Nummer].yPos = p.Lng;
            }
            catch
            {
                ERROR("Das Einsatzmittel [EMid: " + EMid.ToString() + "] konnte nicht neu positioniert werden", "D0024");
                OleDBconnection.Close();
            }
            // Released after the try or the catch, as in MCsetPos, so other holders of OleDBmutex
            // can proceed.
            OleDBmutex.ReleaseMutex();
        }
               
    }
}
