/*
 * User control showing a message label above a progress bar, both built in InitializeComponent;
 * the parameterised constructor fills in the text and a bar position clamped to the bar's range.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Resources;

namespace Support
{
    class ProgressPanel : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.ProgressBar progressBar;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components=null;

        internal ProgressPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        internal ProgressPanel(string message,int value,int maximum) : this()
        {
            // Clamps value into 0..maximum because ProgressBar throws ArgumentOutOfRangeException
            // when Value falls outside Minimum..Maximum; for example 150 with maximum 100 becomes
            // 100, and -5 becomes 0.
            if (value>maximum)
            {
                value=maximum;
            }
            if (value<0)
            {
                value=0;
            }
            label.Text=message;
            // Minimum and Maximum are set before Value so the clamped value is checked against the
            // new range rather than the default one.
            progressBar.Minimum=0;
            progressBar.Maximum=maximum;
            progressBar.Value=value;
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Code généré par le Concepteur Windows Form
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label.Location = new System.Drawing.Point(9, 10);
            this.label.Name = "label1";
            this.label.Size = new System.Drawing.Size(179, 34);
            this.label.TabIndex = 0;
            this.label.Text = "label1";
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBar1
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(9, 45);
            this.progressBar.Name = "progressBar1";
            this.progressBar.Size = new System.Drawing.Size(179, 20);
            this.progressBar.TabIndex = 1;
            // 
            // WaitWithProgressBar
            // 
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.label);
            this.Name = "WaitWithProgressBar";
			this.Size = new System.Drawing.Size(201, 78);
			this.ResumeLayout(false);

        }
        #endregion
    }
}
