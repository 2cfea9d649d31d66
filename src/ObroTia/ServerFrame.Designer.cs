namespace ObroTia
{
    partial class ServerFrame
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblDate = new System.Windows.Forms.Label();
            this.lblTime = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.lblIP = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.lblPORT = new System.Windows.Forms.Label();
            this.panStatus = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label11 = new System.Windows.Forms.Label();
            this.lviClients = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.label13 = new System.Windows.Forms.Label();
            this.lviError = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.lbxUSER = new System.Windows.Forms.ListBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbxUSERname = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbxUSERuser = new System.Windows.Forms.TextBox();
            this.chkUSERpasswort = new System.Windows.Forms.CheckBox();
            this.lblUSERpw1 = new System.Windows.Forms.Label();
            this.tbxUSERpasswort1 = new System.Windows.Forms.TextBox();
            this.lblUSERpw2 = new System.Windows.Forms.Label();
            this.tbxUSERpasswort2 = new System.Windows.Forms.TextBox();
            this.btnUSERsave = new System.Windows.Forms.Button();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.tbxDATAplan = new System.Windows.Forms.TextBox();
            this.btnDATAplanOFD = new System.Windows.Forms.Button();
            this.lviDBs = new System.Windows.Forms.ListView();
            this.Datum = new System.Windows.Forms.ColumnHeader();
            this.Einsatz = new System.Windows.Forms.ColumnHeader();
            this.Pfad = new System.Windows.Forms.ColumnHeader();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.lblVersion.Location = new System.Drawing.Point(12, 10);
            this.lblVersion.Size = new System.Drawing.Size(300, 20);
            this.lblVersion.Text = "ObroTia";
            // 
            // lblDate
            // 
            this.lblDate.Location = new System.Drawing.Point(12, 36);
            this.lblDate.Size = new System.Drawing.Size(200, 20);
            // 
            // lblTime
            // 
            this.lblTime.Location = new System.Drawing.Point(220, 36);
            this.lblTime.Size = new System.Drawing.Size(100, 20);
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(400, 12);
            this.label9.Size = new System.Drawing.Size(40, 20);
            this.label9.Text = "IP:";
            // 
            // lblIP
            // 
            this.lblIP.Location = new System.Drawing.Point(445, 12);
            this.lblIP.Size = new System.Drawing.Size(150, 20);
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(400, 36);
            this.label12.Size = new System.Drawing.Size(40, 20);
            this.label12.Text = "Port:";
            // 
            // lblPORT
            // 
            this.lblPORT.Location = new System.Drawing.Point(445, 36);
            this.lblPORT.Size = new System.Drawing.Size(150, 20);
            // 
            // panStatus
            // 
            this.panStatus.BackColor = System.Drawing.Color.Silver;
            this.panStatus.Controls.Add(this.lblStatus);
            this.panStatus.Location = new System.Drawing.Point(620, 8);
            this.panStatus.Size = new System.Drawing.Size(268, 50);
            // 
            // lblStatus
            // 
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.lblStatus.Text = "SERVER STARTET";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(12, 65);
            this.tabControl1.Size = new System.Drawing.Size(876, 505);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.label11);
            this.tabPage1.Controls.Add(this.lviClients);
            this.tabPage1.Controls.Add(this.label13);
            this.tabPage1.Controls.Add(this.lviError);
            this.tabPage1.Text = "Server";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(10, 10);
            this.label11.Size = new System.Drawing.Size(200, 18);
            this.label11.Text = "Clients";
            // 
            // lviClients
            // 
            this.lviClients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lviClients.FullRowSelect = true;
            this.lviClients.Location = new System.Drawing.Point(10, 30);
            this.lviClients.Size = new System.Drawing.Size(848, 250);
            this.lviClients.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1 .. columnHeader4
            // 
            this.columnHeader1.Text = "ID";
            this.columnHeader1.Width = 50;
            this.columnHeader2.Text = "Name";
            this.columnHeader2.Width = 250;
            this.columnHeader3.Text = "Arbeitsplatz";
            this.columnHeader3.Width = 250;
            this.columnHeader4.Text = "IP";
            this.columnHeader4.Width = 200;
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(10, 290);
            this.label13.Size = new System.Drawing.Size(200, 18);
            this.label13.Text = "Fehler";
            // 
            // lviError
            // 
            this.lviError.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7});
            this.lviError.FullRowSelect = true;
            this.lviError.Location = new System.Drawing.Point(10, 310);
            this.lviError.Size = new System.Drawing.Size(848, 160);
            this.lviError.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader5 .. columnHeader7
            // 
            this.columnHeader5.Text = "Zeit";
            this.columnHeader5.Width = 150;
            this.columnHeader6.Text = "Fehler";
            this.columnHeader6.Width = 500;
            this.columnHeader7.Text = "Code";
            this.columnHeader7.Width = 150;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.lbxUSER);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.tbxUSERname);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.tbxUSERuser);
            this.tabPage2.Controls.Add(this.chkUSERpasswort);
            this.tabPage2.Controls.Add(this.lblUSERpw1);
            this.tabPage2.Controls.Add(this.tbxUSERpasswort1);
            this.tabPage2.Controls.Add(this.lblUSERpw2);
            this.tabPage2.Controls.Add(this.tbxUSERpasswort2);
            this.tabPage2.Controls.Add(this.btnUSERsave);
            this.tabPage2.Text = "Benutzer";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 10);
            this.label3.Size = new System.Drawing.Size(200, 18);
            this.label3.Text = "Benutzer";
            // 
            // lbxUSER
            // 
            this.lbxUSER.Location = new System.Drawing.Point(10, 30);
            this.lbxUSER.Size = new System.Drawing.Size(250, 440);
            this.lbxUSER.SelectedIndexChanged += new System.EventHandler(this.lbxUSER_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(280, 33);
            this.label4.Size = new System.Drawing.Size(120, 20);
            this.label4.Text = "Name:";
            // 
            // tbxUSERname
            // 
            this.tbxUSERname.Location = new System.Drawing.Point(410, 30);
            this.tbxUSERname.Size = new System.Drawing.Size(250, 20);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(280, 63);
            this.label5.Size = new System.Drawing.Size(120, 20);
            this.label5.Text = "Benutzername:";
            // 
            // tbxUSERuser
            // 
            this.tbxUSERuser.Location = new System.Drawing.Point(410, 60);
            this.tbxUSERuser.Size = new System.Drawing.Size(250, 20);
            // 
            // chkUSERpasswort
            // 
            this.chkUSERpasswort.Location = new System.Drawing.Point(410, 90);
            this.chkUSERpasswort.Size = new System.Drawing.Size(250, 22);
            this.chkUSERpasswort.Text = "Passwort ändern";
            this.chkUSERpasswort.CheckedChanged += new System.EventHandler(this.chkUSERpasswort_CheckedChanged);
            // 
            // lblUSERpw1
            // 
            this.lblUSERpw1.Enabled = false;
            this.lblUSERpw1.Location = new System.Drawing.Point(280, 123);
            this.lblUSERpw1.Size = new System.Drawing.Size(120, 20);
            this.lblUSERpw1.Text = "Passwort:";
            // 
            // tbxUSERpasswort1
            // 
            this.tbxUSERpasswort1.Enabled = false;
            this.tbxUSERpasswort1.Location = new System.Drawing.Point(410, 120);
            this.tbxUSERpasswort1.PasswordChar = '*';
            this.tbxUSERpasswort1.Size = new System.Drawing.Size(250, 20);
            // 
            // lblUSERpw2
            // 
            this.lblUSERpw2.Enabled = false;
            this.lblUSERpw2.Location = new System.Drawing.Point(280, 153);
            this.lblUSERpw2.Size = new System.Drawing.Size(120, 20);
            this.lblUSERpw2.Text = "Wiederholen:";
            // 
            // tbxUSERpasswort2
            // 
            this.tbxUSERpasswort2.Enabled = false;
            this.tbxUSERpasswort2.Location = new System.Drawing.Point(410, 150);
            this.tbxUSERpasswort2.PasswordChar = '*';
            this.tbxUSERpasswort2.Size = new System.Drawing.Size(250, 20);
            // 
            // btnUSERsave
            // 
            this.btnUSERsave.Location = new System.Drawing.Point(410, 185);
            this.btnUSERsave.Size = new System.Drawing.Size(120, 28);
            this.btnUSERsave.Text = "Speichern";
            this.btnUSERsave.Click += new System.EventHandler(this.btnUSERsave_Click);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.label7);
            this.tabPage3.Controls.Add(this.button1);
            this.tabPage3.Controls.Add(this.label8);
            this.tabPage3.Controls.Add(this.tbxDATAplan);
            this.tabPage3.Controls.Add(this.btnDATAplanOFD);
            this.tabPage3.Controls.Add(this.lviDBs);
            this.tabPage3.Text = "Datenbank";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label7.Location = new System.Drawing.Point(10, 10);
            this.label7.Size = new System.Drawing.Size(200, 18);
            this.label7.Text = "Einsatzdatenbank";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(10, 35);
            this.button1.Size = new System.Drawing.Size(150, 28);
            this.button1.Text = "Neue Datenbank";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(10, 78);
            this.label8.Size = new System.Drawing.Size(50, 20);
            this.label8.Text = "Pfad:";
            // 
            // tbxDATAplan
            // 
            this.tbxDATAplan.Location = new System.Drawing.Point(65, 75);
            this.tbxDATAplan.Size = new System.Drawing.Size(650, 20);
            this.tbxDATAplan.TextChanged += new System.EventHandler(this.tbxDATAplan_TextChanged);
            // 
            // btnDATAplanOFD
            // 
            this.btnDATAplanOFD.Location = new System.Drawing.Point(725, 73);
            this.btnDATAplanOFD.Size = new System.Drawing.Size(100, 24);
            this.btnDATAplanOFD.Text = "Öffnen";
            this.btnDATAplanOFD.Click += new System.EventHandler(this.btnDATAplanOFD_Click);
            // 
            // lviDBs
            // 
            this.lviDBs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Datum,
            this.Einsatz,
            this.Pfad});
            this.lviDBs.FullRowSelect = true;
            this.lviDBs.Location = new System.Drawing.Point(10, 110);
            this.lviDBs.Size = new System.Drawing.Size(848, 360);
            this.lviDBs.View = System.Windows.Forms.View.Details;
            this.lviDBs.DoubleClick += new System.EventHandler(this.lviDBs_DoubleClick);
            // 
            // Datum, Einsatz, Pfad
            // 
            this.Datum.Text = "Datum";
            this.Datum.Width = 150;
            this.Einsatz.Text = "Einsatz";
            this.Einsatz.Width = 250;
            this.Pfad.Text = "Pfad";
            this.Pfad.Width = 430;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 578);
            this.statusStrip1.Size = new System.Drawing.Size(900, 22);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ServerFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.lblTime);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.lblIP);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.lblPORT);
            this.Controls.Add(this.panStatus);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Text = "ObroTia [SERVER]";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServerFrame_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ServerFrame_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
