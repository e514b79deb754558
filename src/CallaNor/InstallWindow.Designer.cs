namespace FenlaVelNetcore
{
    partial class InstallWindow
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
            this.pictureImagen = new System.Windows.Forms.PictureBox();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelDisclaimer = new System.Windows.Forms.Label();
            this.labelMarquee = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelFooter = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureImagen)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureImagen
            // 
            this.pictureImagen.Location = new System.Drawing.Point(12, 12);
            this.pictureImagen.Name = "pictureImagen";
            this.pictureImagen.Size = new System.Drawing.Size(456, 160);
            this.pictureImagen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureImagen.TabIndex = 0;
            this.pictureImagen.TabStop = false;
            // 
            // labelVersion
            // 
            this.labelVersion.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12F, System.Drawing.FontStyle.Bold);
            this.labelVersion.Location = new System.Drawing.Point(12, 180);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(456, 24);
            this.labelVersion.TabIndex = 1;
            // 
            // labelDisclaimer
            // 
            this.labelDisclaimer.Location = new System.Drawing.Point(12, 208);
            this.labelDisclaimer.Name = "labelDisclaimer";
            this.labelDisclaimer.Size = new System.Drawing.Size(456, 60);
            this.labelDisclaimer.TabIndex = 2;
            // 
            // labelMarquee
            // 
            this.labelMarquee.Location = new System.Drawing.Point(12, 272);
            this.labelMarquee.Name = "labelMarquee";
            this.labelMarquee.Size = new System.Drawing.Size(456, 20);
            this.labelMarquee.TabIndex = 3;
            this.labelMarquee.Visible = false;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 296);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(456, 23);
            this.progressBar.TabIndex = 4;
            // 
            // labelFooter
            // 
            this.labelFooter.Location = new System.Drawing.Point(12, 326);
            this.labelFooter.Name = "labelFooter";
            this.labelFooter.Size = new System.Drawing.Size(456, 20);
            this.labelFooter.TabIndex = 5;
            // 
            // InstallWindow
            // 
            this.ClientSize = new System.Drawing.Size(480, 356);
            this.Controls.Add(this.pictureImagen);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelDisclaimer);
            this.Controls.Add(this.labelMarquee);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelFooter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "InstallWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Instalación";
            ((System.ComponentModel.ISupportInitialize)(this.pictureImagen)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureImagen;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelDisclaimer;
        private System.Windows.Forms.Label labelMarquee;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelFooter;
    }
}
