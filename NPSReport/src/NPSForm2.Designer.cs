namespace NPSReport
{
    partial class NPSForm2
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            gPanel1 = new WUL.Ctrls.GPanel();
            timer1 = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // gPanel1
            // 
            gPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            gPanel1.Location = new System.Drawing.Point(0, 0);
            gPanel1.Name = "gPanel1";
            gPanel1.Size = new System.Drawing.Size(440, 560);
            // 
            // timer1
            // 
            timer1.Enabled = true;
            timer1.Interval = 5000;
            timer1.Tick += timer1_Tick;
            // 
            // NPSForm2
            // 
            ClientSize = new System.Drawing.Size(440, 560);
            DoubleBuffered = true;
            Font = new System.Drawing.Font("Tahoma", 8F);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            GControls.Add(gPanel1);
            Name = "NPSForm2";
            SkinName = "11";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Form1";
            Resize += NPSForm2_Resize;
            ResumeLayout(false);
        }

        #endregion

        private WUL.Ctrls.GPanel gPanel1;
        private System.Windows.Forms.Timer timer1;
    }
}
