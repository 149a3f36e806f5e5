/*
 * Fills the version line from this program's assembly version and the licence line from
 * Settings.info. Each button stores its choice in DialogResult and then closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// The About window: program name, version and licence line. Quit closes it with
    /// DialogResult.No, which ends the program.
    /// </summary>
    public class Splash : Form
    {
        private Label LName;
        private Label LVersion;
        private Label LLicence;
        private Button BtnOK;
        private Button BtnQuit;

        public Splash(bool aboutBox)
        {
            InitializeComponent();

            LVersion.Text = "Version " + typeof(Splash).Assembly.GetName().Version;
            // Only the type "NONE" shows the evaluation text; any other type shows
            // Settings.info.strName.
            if (Settings.info.strType == "NONE")
                LLicence.Text = "Evaluation version";
            else
                LLicence.Text = "Licensed to: " + Settings.info.strName;
        }

        // Shown modeless, so each button sets the result and closes the window itself.
        private void BtnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnQuit_Click(object sender, EventArgs e)
        {
            // Enter triggers OK through AcceptButton, but no CancelButton is set, so Escape does
            // not pick Quit.
            DialogResult = DialogResult.No;
            Close();
        }

        private void InitializeComponent()
        {
            LName = new Label();
            LVersion = new Label();
            LLicence = new Label();
            BtnOK = new Button();
            BtnQuit = new Button();
            SuspendLayout();
            // 
            // LName
            // 
            LName.Font = new Font("Tahoma", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            LName.Location = new Point(12, 12);
            LName.Name = "LName";
            LName.Size = new Size(296, 28);
            LName.Text = "Hotkeycontrol";
            // 
            // LVersion
            // 
            LVersion.Location = new Point(12, 46);
            LVersion.Name = "LVersion";
            LVersion.Size = new Size(296, 18);
            // 
            // LLicence
            // 
            LLicence.Location = new Point(12, 68);
            LLicence.Name = "LLicence";
            LLicence.Size = new Size(296, 18);
            // 
            // BtnOK
            // 
            BtnOK.Location = new Point(152, 100);
            BtnOK.Name = "BtnOK";
            BtnOK.Size = new Size(75, 23);
            BtnOK.TabIndex = 0;
            BtnOK.Text = "OK";
            BtnOK.Click += BtnOK_Click;
            // 
            // BtnQuit
            // 
            BtnQuit.Location = new Point(233, 100);
            BtnQuit.Name = "BtnQuit";
            BtnQuit.Size = new Size(75, 23);
            BtnQuit.TabIndex = 1;
            BtnQuit.Text = "Quit";
            BtnQuit.Click += BtnQuit_Click;
            // 
            // Splash
            // 
            AcceptButton = BtnOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(320, 135);
            Controls.Add(LName);
            Controls.Add(LVersion);
            Controls.Add(LLicence);
            Controls.Add(BtnOK);
            Controls.Add(BtnQuit);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Splash";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "About Hotkeycontrol";
            ResumeLayout(false);
        }
    }
}
