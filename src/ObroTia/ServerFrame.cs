/*
 * Holds the server window's controls as fields and broadcasts strings to connected clients.
 * XsendToAll frames each message as one byte giving a count of 1024-byte blocks, followed by the
 * string in the system default encoding, zero-padded to fill exactly those blocks, and writes that
 * frame to every entry of tcpStream in turn.
 */
using System.Windows.Forms;

namespace ObroTia
{
    public partial class ServerFrame : Form
    {
        private int APid;
        private Label label2;
        private Label lblVersion;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private StatusStrip statusStrip1;
        private Label lblDate;
        private Label lblTime;
        private Timer timer1;
        private TextBox tbxUSERpasswort2;
        private Label lblUSERpw2;
        private TextBox tbxUSERpasswort1;
        private Label lblUSERpw1;
        private TextBox tbxUSERuser;
        private Label label5;
        private TextBox tbxUSERname;
        private Label label4;
        private Label label3;
        private ListBox lbxUSER;
        private PictureBox pictureBox1;
        private Button btnUSERsave;
        private CheckBox chkUSERpasswort;
        private TabPage tabPage3;
        private Label label7;
        private OpenFileDialog openFileDialog1;
        private Button btnDATAplanOFD;
        private TextBox tbxDATAplan;
        private Label label8;
        private Button button1;
        private SaveFileDialog saveFileDialog1;
        private Label lblPORT;
        private Label label12;
        private Label lblIP;
        private Label label9;
        private Label lblStatus;
        private Panel panStatus;
        private TabPage tabPage4;
        private Label label11;
        private Label label13;
        private PictureBox pictureBox2;
        private Button button2;
        private PictureBox pictureBox6;
        private Button E_btnPatEdit;
        private ListView lviClients;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ListView lviError;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private Button button3;
        private ListView lviDBs;
        private ColumnHeader Datum;
        private ColumnHeader Einsatz;
        private ColumnHeader Pfad;

        /// <summary>
        /// The caller gets no indication of which client writes failed.
        /// </summary>
        public void XsendToAll(string s)
        {
            // This first encoding only measures the byte length so StreamSizing can pick the block
            // count; the bytes actually sent are encoded again after padding.
            byte[] data = System.Text.Encoding.Default.GetBytes(s);
            int size = StreamSizing(data);
            byte[] header = new byte[1];
            // The receiver learns the frame length from this single byte; the cast keeps only the
            // low eight bits of size.
            header[0] = (byte)size;
            // For example, size 3 pads s to 3072 characters. Exactly size * 1024 bytes are sent, as
            // the header announces; a character of two bytes only pushes padding past that end.
            data = System.Text.Encoding.Default.GetBytes(s.PadRight(size * 1024, '\0'));
            for (int e = 0; e < tcpStream.Count; e++)
            {
                // An exception from one client is swallowed, so the loop still reaches the
                // remaining streams.
                try
                {
                    // The stream's own write timeout is saved and put back afterwards, so the 500
                    // ms limit applies only to this broadcast and bounds how long a stalled client
                    // holds up the loop.
                    int timeout = tcpStream[e].stream.WriteTimeout;
                    tcpStream[e].stream.WriteTimeout = 500;
                    tcpStream[e].stream.Write(header, 0, 1);
                    tcpStream[e].stream.Write(data, 0, size * 1024);
                    tcpStream[e].stream.WriteTimeout = timeout;
                }
                catch
                {
                }
            }
        }
    }
}
