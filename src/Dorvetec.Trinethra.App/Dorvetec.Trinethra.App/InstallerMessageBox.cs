/*
 * Builds a borderless Windows Forms prompt with a caption, a bold message, two explanatory labels
 * and up to three action buttons whose DialogResult values report the user's choice. The
 * constructor order is required: InitializeComponent creates the controls, and InitializeItems
 * hides every action button and assigns padding and results. setButton then reveals and styles
 * buttons for the YesNoCancel layout, and SetDefaultButton focuses and highlights the chosen
 * default. Install_Now returns OK, Install_Later and the close button return Cancel, and Discard
 * is set to No.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using System.Drawing;
using Panel = System.Windows.Forms.Panel;

namespace Dorvetec.Trinethra.App
{


    public class InstallerMessageBox : Form
    {
        private const int dp = 131072;

        private IContainer components;

        private Button Install_Now;

        private Button btnClose;

        private System.Windows.Forms.Label label_Caption;

        private Panel panel1;

        private Panel panel3;

        private Button Discard;

        private Button Install_Later;

        private Panel panel2;

        private System.Windows.Forms.Label Message;

        private System.Windows.Forms.Label No_Information;

        private System.Windows.Forms.Label Yes_Information;

        /// <summary>
        /// Read when the window handle is created, so the extra class-style bit applies from
        /// creation onward.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ClassStyle |= 131072;
                return createParams;
            }
        }

        /// <summary>
        /// Used as form padding, giving a 2-pixel margin around the bordered panel1.
        /// </summary>
        private int borderWidth = 2;

        public InstallerMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string button1Text, string button2Text, string button3Text, string yesInformation, string noInformation)
        {
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.None;
            // Must run before InitializeItems and the text assignments, which all touch controls
            // it creates.
            InitializeComponent();
            InitializeItems();
            label_Caption.Text = caption;
            Message.Text = text;
            Yes_Information.Text = yesInformation;
            No_Information.Text = noInformation;
            panel1.BackColor = System.Drawing.Color.White;
            panel2.BackColor = System.Drawing.Color.White;
            panel3.BackColor = System.Drawing.Color.White;
            // setButton also styles the close button and calls SetIcon. SetDefaultButton runs
            // after it so its highlight colors override the black borders set there.
            setButton(buttons, defaultButton, button1Text, button2Text, button3Text);
            SetDefaultButton(defaultButton);
        }

        private void setButton(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string button1Text, string button2Text, string button3Text)
        {
            btnClose.FlatStyle = FlatStyle.Flat;
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.ForeColor = System.Drawing.Color.Red;
            // Bold copy of Discard's designer font, Calibri 10.
            btnClose.Font = new System.Drawing.Font(Discard.Font, FontStyle.Bold);
            // Only YesNoCancel passes this test; any other value leaves all three action buttons
            // hidden, so only the close button remains.
            if (buttons != MessageBoxButtons.OKCancel && buttons == MessageBoxButtons.YesNoCancel)
            {
                Install_Now.Visible = true;
                Install_Now.Text = button1Text;
                Install_Now.FlatStyle = FlatStyle.Flat;
                Install_Now.FlatAppearance.BorderSize = 0;
                Install_Now.DialogResult = DialogResult.OK;
                Install_Now.FlatAppearance.BorderColor = System.Drawing.Color.Black;
                Install_Now.FlatAppearance.BorderSize = 1;
                Install_Later.Visible = true;
                Install_Later.Text = button2Text;
                Install_Later.FlatStyle = FlatStyle.Flat;
                Install_Later.FlatAppearance.BorderSize = 0;
                Install_Later.DialogResult = DialogResult.Cancel;
                Install_Later.FlatAppearance.BorderColor = System.Drawing.Color.Black;
                Install_Later.FlatAppearance.BorderSize = 1;
                // Discard receives its text and the No result but stays hidden, so the visible
                // choices are Install_Now and Install_Later.
                Discard.Visible = false;
                Discard.Text = button3Text;
                Discard.FlatStyle = FlatStyle.Flat;
                Discard.FlatAppearance.BorderSize = 0;
                Discard.DialogResult = DialogResult.No;
                Discard.FlatAppearance.BorderColor = System.Drawing.Color.Black;
                Discard.FlatAppearance.BorderSize = 1;
            }
            SetIcon(MessageBoxIcon.Question);
        }

        private void SetFormSize()
        {
            Size = new System.Drawing.Size(350, 250);
        }

        private void SetDefaultButton()
        {
        }

        /// <summary>
        /// setButton always passes Question here; only Hand changes the close button's hover color.
        /// </summary>
        private void SetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Crimson;
                    break;
                case MessageBoxIcon.Question:
                    string directoryName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    break;
                case MessageBoxIcon.None:
                    break;
            }
        }

        public void InitializeItems()
        {
            FormBorderStyle = FormBorderStyle.None;
            base.Padding = new System.Windows.Forms.Padding(borderWidth);
            Install_Now.Visible = false;
            Install_Later.Visible = false;
            Discard.Visible = false;
            // When the form is shown with ShowDialog, clicking a button whose DialogResult is not
            // None closes it and returns that result.
            btnClose.DialogResult = DialogResult.Cancel;
            Install_Now.DialogResult = DialogResult.OK;
        }      

        private void btnClose_Click_1(object sender, EventArgs e)
        {
            Close();
        }
        private void SetDefaultButton(MessageBoxDefaultButton defaultButton)
        {
            switch (defaultButton)
            {
                // Button1 selects Install_Now and marks it with an orange border and underlined
                // text; Button2 gives Install_Later the orange border.
                case MessageBoxDefaultButton.Button1:
                    Install_Now.Select();
                    Install_Now.FlatAppearance.BorderColor = System.Drawing.Color.Orange;
                    Install_Now.Font = new System.Drawing.Font(Install_Now.Font, FontStyle.Underline);
                    break;
                case MessageBoxDefaultButton.Button2:
                    Install_Later.Select();
                    Install_Later.FlatAppearance.BorderColor = System.Drawing.Color.Orange;
                    break;
                // Button3 selects and styles Discard, which setButton left hidden, and gives
                // Install_Later a CadetBlue border instead.
                case MessageBoxDefaultButton.Button3:
                    Discard.Select();
                    Discard.ForeColor = System.Drawing.Color.White;
                    Install_Later.FlatAppearance.BorderColor = System.Drawing.Color.CadetBlue;
                    Discard.Font = new System.Drawing.Font(Discard.Font, FontStyle.Underline);
                    break;
            }
        }


        /// <summary>
        /// Releases designer-owned components only on explicit disposal, before the base form tears
        /// down its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Lays out panel1 at (4,4) inside a 515 by 328 client area. panel2 holds the message and
        /// both information labels, and panel3 holds the three buttons. The form icon is loaded
        /// from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallerMessageBox));
            this.Install_Now = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.label_Caption = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.Discard = new System.Windows.Forms.Button();
            this.Install_Later = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.No_Information = new System.Windows.Forms.Label();
            this.Yes_Information = new System.Windows.Forms.Label();
            this.Message = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Install_Now
            // 
            this.Install_Now.BackColor = System.Drawing.SystemColors.Control;
            this.Install_Now.Font = new System.Drawing.Font("Calibri", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Install_Now.Location = new System.Drawing.Point(109, 3);
            this.Install_Now.Name = "Install_Now";
            this.Install_Now.Size = new System.Drawing.Size(109, 43);
            this.Install_Now.TabIndex = 1;
            this.Install_Now.Text = "Install Now";
            this.Install_Now.UseVisualStyleBackColor = false;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(463, 7);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(35, 27);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "X";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // label_Caption
            // 
            this.label_Caption.AutoSize = true;
            this.label_Caption.Font = new System.Drawing.Font("Calibri", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_Caption.Location = new System.Drawing.Point(11, 12);
            this.label_Caption.Name = "label_Caption";
            this.label_Caption.Size = new System.Drawing.Size(114, 22);
            this.label_Caption.TabIndex = 5;
            this.label_Caption.Text = "Label Caption";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Controls.Add(this.label_Caption);
            this.panel1.Location = new System.Drawing.Point(4, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(505, 317);
            this.panel1.TabIndex = 12;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.Discard);
            this.panel3.Controls.Add(this.Install_Now);
            this.panel3.Controls.Add(this.Install_Later);
            this.panel3.Location = new System.Drawing.Point(8, 251);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(490, 49);
            this.panel3.TabIndex = 7;
            // 
            // Discard
            // 
            this.Discard.BackColor = System.Drawing.SystemColors.Control;
            this.Discard.Font = new System.Drawing.Font("Calibri", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Discard.Location = new System.Drawing.Point(381, 3);
            this.Discard.Name = "Discard";
            this.Discard.Size = new System.Drawing.Size(99, 43);
            this.Discard.TabIndex = 3;
            this.Discard.Text = "Discard";
            this.Discard.UseVisualStyleBackColor = false;
            // 
            // Install_Later
            // 
            this.Install_Later.BackColor = System.Drawing.SystemColors.Control;
            this.Install_Later.Font = new System.Drawing.Font("Calibri", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Install_Later.Location = new System.Drawing.Point(266, 3);
            this.Install_Later.Name = "Install_Later";
            this.Install_Later.Size = new System.Drawing.Size(108, 43);
            this.Install_Later.TabIndex = 2;
            this.Install_Later.Text = "Install Later";
            this.Install_Later.UseVisualStyleBackColor = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.No_Information);
            this.panel2.Controls.Add(this.Yes_Information);
            this.panel2.Controls.Add(this.Message);
            this.panel2.Location = new System.Drawing.Point(8, 46);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(490, 199);
            this.panel2.TabIndex = 6;
            // 
            // No_Information
            // 
            this.No_Information.Font = new System.Drawing.Font("Calibri", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.No_Information.Location = new System.Drawing.Point(10, 132);
            this.No_Information.MaximumSize = new System.Drawing.Size(500, 60);
            this.No_Information.Name = "No_Information";
            this.No_Information.Size = new System.Drawing.Size(467, 55);
            this.No_Information.TabIndex = 2;
            this.No_Information.Text = "No";
            // 
            // Yes_Information
            // 
            this.Yes_Information.Font = new System.Drawing.Font("Calibri", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Yes_Information.Location = new System.Drawing.Point(10, 75);
            this.Yes_Information.MaximumSize = new System.Drawing.Size(500, 60);
            this.Yes_Information.Name = "Yes_Information";
            this.Yes_Information.Size = new System.Drawing.Size(467, 55);
            this.Yes_Information.TabIndex = 1;
            this.Yes_Information.Text = "Yes";
            // 
            // Message
            // 
            this.Message.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Message.Font = new System.Drawing.Font("Calibri", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Message.Location = new System.Drawing.Point(9, 14);
            this.Message.MaximumSize = new System.Drawing.Size(500, 50);
            this.Message.Name = "Message";
            this.Message.Size = new System.Drawing.Size(468, 50);
            this.Message.TabIndex = 0;
            this.Message.Text = "Message";
            // 
            // InstallerMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(515, 328);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "InstallerMessageBox";
            this.Text = "InstallerMessageBox";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
