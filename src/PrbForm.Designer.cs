namespace PRB_Downloader
{
    partial class PrbForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrbForm));
            btn_Download = new System.Windows.Forms.Button();
            groupBox2 = new System.Windows.Forms.GroupBox();
            buttonDefault = new System.Windows.Forms.Button();
            buttonBrowse = new System.Windows.Forms.Button();
            tb_Address = new System.Windows.Forms.TextBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            cmb_baudrate = new System.Windows.Forms.ComboBox();
            cmb_com = new System.Windows.Forms.ComboBox();
            groupBox4 = new System.Windows.Forms.GroupBox();
            tb_status = new System.Windows.Forms.TextBox();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            progressBar1 = new System.Windows.Forms.ProgressBar();
            lfd = new System.Windows.Forms.OpenFileDialog();
            updatelibrary = new System.Windows.Forms.Button();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // btn_Download
            // 
            btn_Download.BackColor = System.Drawing.Color.FromArgb(254, 56, 0);
            btn_Download.CausesValidation = false;
            btn_Download.Cursor = System.Windows.Forms.Cursors.Default;
            btn_Download.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(254, 56, 0);
            btn_Download.FlatAppearance.BorderSize = 0;
            btn_Download.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btn_Download.Font = new System.Drawing.Font("Calibri", 10.25F, System.Drawing.FontStyle.Bold);
            btn_Download.ForeColor = System.Drawing.SystemColors.HighlightText;
            btn_Download.Location = new System.Drawing.Point(9, 19);
            btn_Download.Name = "btn_Download";
            btn_Download.Size = new System.Drawing.Size(251, 24);
            btn_Download.TabIndex = 1;
            btn_Download.Text = "Download";
            btn_Download.UseMnemonic = false;
            btn_Download.UseVisualStyleBackColor = false;
            btn_Download.Click += new System.EventHandler(this.btn_Download_Click);
            // 
            // groupBox2
            // 
            groupBox2.BackColor = System.Drawing.Color.Transparent;
            groupBox2.Controls.Add(buttonDefault);
            groupBox2.Controls.Add(buttonBrowse);
            groupBox2.Controls.Add(tb_Address);
            groupBox2.Location = new System.Drawing.Point(11, 9);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(468, 53);
            groupBox2.TabIndex = 0;
            groupBox2.TabStop = false;
            groupBox2.Text = "CHOOSE FILE";
            // 
            // buttonDefault
            // 
            buttonDefault.AccessibleDescription = "";
            buttonDefault.AccessibleRole = System.Windows.Forms.AccessibleRole.Sound;
            buttonDefault.BackColor = System.Drawing.Color.FromArgb(255, 170, 0);
            buttonDefault.Cursor = System.Windows.Forms.Cursors.Default;
            buttonDefault.FlatAppearance.BorderSize = 0;
            buttonDefault.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonDefault.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold);
            buttonDefault.ForeColor = System.Drawing.Color.White;
            buttonDefault.Location = new System.Drawing.Point(357, 20);
            buttonDefault.Name = "buttonDefault";
            buttonDefault.Size = new System.Drawing.Size(105, 24);
            buttonDefault.TabIndex = 3;
            buttonDefault.Tag = "";
            buttonDefault.Text = "Factory Reset File";
            buttonDefault.UseVisualStyleBackColor = false;
            buttonDefault.Click += new System.EventHandler(this.buttonDefault_Click);
            // 
            // buttonBrowse
            // 
            buttonBrowse.BackColor = System.Drawing.Color.FromArgb(254, 56, 0);
            buttonBrowse.FlatAppearance.BorderSize = 0;
            buttonBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonBrowse.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold);
            buttonBrowse.ForeColor = System.Drawing.Color.White;
            buttonBrowse.Location = new System.Drawing.Point(298, 20);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new System.Drawing.Size(55, 24);
            buttonBrowse.TabIndex = 2;
            buttonBrowse.Text = "Browse";
            buttonBrowse.UseVisualStyleBackColor = false;
            buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // tb_Address
            // 
            tb_Address.AllowDrop = true;
            tb_Address.Font = new System.Drawing.Font("Calibri", 10F, System.Drawing.FontStyle.Bold);
            tb_Address.Location = new System.Drawing.Point(6, 20);
            tb_Address.MaxLength = 500;
            tb_Address.Name = "tb_Address";
            tb_Address.Size = new System.Drawing.Size(290, 24);
            tb_Address.TabIndex = 1;
            tb_Address.Text = "PRB HEX file address...";
            // 
            // groupBox1
            // 
            groupBox1.BackColor = System.Drawing.Color.Transparent;
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(cmb_baudrate);
            groupBox1.Controls.Add(cmb_com);
            groupBox1.Location = new System.Drawing.Point(11, 68);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(193, 85);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "CHOOSE COM PORT";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(6, 22);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(71, 16);
            label1.TabIndex = 0;
            label1.Text = "Port name:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.Location = new System.Drawing.Point(6, 55);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(68, 16);
            label2.TabIndex = 0;
            label2.Text = "Baud rate:";
            // 
            // cmb_baudrate
            // 
            cmb_baudrate.Enabled = false;
            cmb_baudrate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            cmb_baudrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
            cmb_baudrate.FormattingEnabled = true;
            cmb_baudrate.Items.AddRange(new object[] { "9600", "38400", "57600", "1000000", "115200", "500000" });
            cmb_baudrate.Location = new System.Drawing.Point(86, 52);
            cmb_baudrate.Name = "cmb_baudrate";
            cmb_baudrate.Size = new System.Drawing.Size(98, 24);
            cmb_baudrate.TabIndex = 2;
            cmb_baudrate.Text = "115200";
            // 
            // cmb_com
            // 
            cmb_com.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            cmb_com.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
            cmb_com.FormattingEnabled = true;
            cmb_com.Items.AddRange(new object[] { "" });
            cmb_com.Location = new System.Drawing.Point(86, 19);
            cmb_com.Name = "cmb_com";
            cmb_com.Size = new System.Drawing.Size(98, 24);
            cmb_com.TabIndex = 1;
            cmb_com.Text = "Auto Search...";
            cmb_com.SelectedIndexChanged += new System.EventHandler(this.cmb_com_SelectedIndexChanged);
            cmb_com.Click += new System.EventHandler(this.cmb_com_Click);
            // 
            // groupBox4
            // 
            groupBox4.BackColor = System.Drawing.Color.Transparent;
            groupBox4.Controls.Add(tb_status);
            groupBox4.Controls.Add(btn_Download);
            groupBox4.Location = new System.Drawing.Point(210, 68);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new System.Drawing.Size(269, 85);
            groupBox4.TabIndex = 2;
            groupBox4.TabStop = false;
            groupBox4.Text = "DOWNLOAD START && STATUS";
            // 
            // tb_status
            // 
            tb_status.BackColor = System.Drawing.SystemColors.ActiveCaption;
            tb_status.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            tb_status.CausesValidation = false;
            tb_status.Cursor = System.Windows.Forms.Cursors.Default;
            tb_status.Font = new System.Drawing.Font("Calibri", 10.25F, System.Drawing.FontStyle.Bold);
            tb_status.ForeColor = System.Drawing.Color.White;
            tb_status.Location = new System.Drawing.Point(9, 52);
            tb_status.Margin = new System.Windows.Forms.Padding(0);
            tb_status.Name = "tb_status";
            tb_status.ReadOnly = true;
            tb_status.ShortcutsEnabled = false;
            tb_status.Size = new System.Drawing.Size(251, 24);
            tb_status.TabIndex = 0;
            tb_status.TabStop = false;
            tb_status.Text = "Ready";
            tb_status.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            tb_status.WordWrap = false;
            // 
            // pictureBox1
            // 
            pictureBox1.BackgroundImage = (System.Drawing.Image)resources.GetObject("pictureBox1.BackgroundImage");
            pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            pictureBox1.ErrorImage = null;
            pictureBox1.Location = new System.Drawing.Point(160, 215);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(170, 43);
            pictureBox1.TabIndex = 120;
            pictureBox1.TabStop = false;
            // 
            // progressBar1
            // 
            progressBar1.BackColor = System.Drawing.SystemColors.ActiveCaption;
            progressBar1.Cursor = System.Windows.Forms.Cursors.Default;
            progressBar1.ForeColor = System.Drawing.Color.Red;
            progressBar1.Location = new System.Drawing.Point(11, 159);
            progressBar1.MarqueeAnimationSpeed = 0;
            progressBar1.Maximum = 0;
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(469, 24);
            progressBar1.TabIndex = 0;
            // 
            // lfd
            // 
            lfd.FileName = "openFileDialog1";
            lfd.FileOk += new System.ComponentModel.CancelEventHandler(this.lfd_FileOk);
            // 
            // updatelibrary
            // 
            updatelibrary.BackColor = System.Drawing.Color.DarkOrange;
            updatelibrary.CausesValidation = false;
            updatelibrary.Cursor = System.Windows.Forms.Cursors.Default;
            updatelibrary.FlatAppearance.BorderSize = 0;
            updatelibrary.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            updatelibrary.Font = new System.Drawing.Font("Calibri", 10.25F, System.Drawing.FontStyle.Bold);
            updatelibrary.ForeColor = System.Drawing.SystemColors.HighlightText;
            updatelibrary.Location = new System.Drawing.Point(11, 189);
            updatelibrary.Name = "updatelibrary";
            updatelibrary.Size = new System.Drawing.Size(469, 24);
            updatelibrary.TabIndex = 3;
            updatelibrary.Text = "Update PRCLAB Library (Run as Administrator)";
            updatelibrary.UseMnemonic = false;
            updatelibrary.UseVisualStyleBackColor = false;
            updatelibrary.Click += new System.EventHandler(this.updatelibrary_Click);
            // 
            // PrbForm
            // 
            AcceptButton = btn_Download;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.CornflowerBlue;
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            ClientSize = new System.Drawing.Size(489, 261);
            Controls.Add(updatelibrary);
            Controls.Add(progressBar1);
            Controls.Add(pictureBox1);
            Controls.Add(groupBox4);
            Controls.Add(groupBox1);
            Controls.Add(groupBox2);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximumSize = new System.Drawing.Size(505, 360);
            MinimumSize = new System.Drawing.Size(505, 300);
            Name = "PrbForm";
            RightToLeft = System.Windows.Forms.RightToLeft.No;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            Text = "PRB Downloader";
            Load += new System.EventHandler(PrbForm_Load);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Button btn_Download;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.TextBox tb_Address;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmb_baudrate;
        private System.Windows.Forms.ComboBox cmb_com;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.TextBox tb_status;
        private System.Windows.Forms.OpenFileDialog lfd;
        private System.Windows.Forms.Button updatelibrary;
        private System.Windows.Forms.Button buttonDefault;
    }
}
