namespace GalvaNex
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.textBoxDatabaseFilePath = new System.Windows.Forms.TextBox();
            this.buttonStartMaintenance = new System.Windows.Forms.Button();
            this.textBoxResult = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonGetLogFiles = new System.Windows.Forms.Button();
            this.buttonBrowseFile = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonClearServerId = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.panelCommands = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.panelCommands.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxDatabaseFilePath
            // 
            this.textBoxDatabaseFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDatabaseFilePath.Location = new System.Drawing.Point(95, 21);
            this.textBoxDatabaseFilePath.Name = "textBoxDatabaseFilePath";
            this.textBoxDatabaseFilePath.Size = new System.Drawing.Size(714, 20);
            this.textBoxDatabaseFilePath.TabIndex = 0;
            // 
            // buttonStartMaintenance
            // 
            this.buttonStartMaintenance.Location = new System.Drawing.Point(3, 3);
            this.buttonStartMaintenance.Name = "buttonStartMaintenance";
            this.buttonStartMaintenance.Size = new System.Drawing.Size(150, 23);
            this.buttonStartMaintenance.TabIndex = 3;
            this.buttonStartMaintenance.Text = "Perform Maintenance";
            this.buttonStartMaintenance.UseVisualStyleBackColor = true;
            this.buttonStartMaintenance.Click += new System.EventHandler(this.HandleButtonStartMaintenanceClick);
            // 
            // textBoxResult
            // 
            this.textBoxResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxResult.Location = new System.Drawing.Point(12, 141);
            this.textBoxResult.Multiline = true;
            this.textBoxResult.Name = "textBoxResult";
            this.textBoxResult.ReadOnly = true;
            this.textBoxResult.Size = new System.Drawing.Size(829, 345);
            this.textBoxResult.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Database File:";
            // 
            // buttonGetLogFiles
            // 
            this.buttonGetLogFiles.Location = new System.Drawing.Point(3, 61);
            this.buttonGetLogFiles.Name = "buttonGetLogFiles";
            this.buttonGetLogFiles.Size = new System.Drawing.Size(150, 23);
            this.buttonGetLogFiles.TabIndex = 3;
            this.buttonGetLogFiles.Text = "Log Files";
            this.buttonGetLogFiles.UseVisualStyleBackColor = true;
            this.buttonGetLogFiles.Click += new System.EventHandler(this.HandleButtonLogFiles);
            // 
            // buttonBrowseFile
            // 
            this.buttonBrowseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowseFile.Location = new System.Drawing.Point(815, 19);
            this.buttonBrowseFile.Name = "buttonBrowseFile";
            this.buttonBrowseFile.Size = new System.Drawing.Size(26, 23);
            this.buttonBrowseFile.TabIndex = 3;
            this.buttonBrowseFile.Text = "...";
            this.buttonBrowseFile.UseVisualStyleBackColor = true;
            this.buttonBrowseFile.Click += new System.EventHandler(this.buttonBrowseFile_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(175, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(178, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Repairs and optimizes the database.";
            // 
            // buttonClearServerId
            // 
            this.buttonClearServerId.Location = new System.Drawing.Point(3, 32);
            this.buttonClearServerId.Name = "buttonClearServerId";
            this.buttonClearServerId.Size = new System.Drawing.Size(150, 23);
            this.buttonClearServerId.TabIndex = 3;
            this.buttonClearServerId.Text = "Clear Server ID";
            this.buttonClearServerId.UseVisualStyleBackColor = true;
            this.buttonClearServerId.Click += new System.EventHandler(this.buttonClearServerId_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(175, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(251, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Prepares the database for reuse on multiple servers.";
            // 
            // panelCommands
            // 
            this.panelCommands.Controls.Add(this.buttonStartMaintenance);
            this.panelCommands.Controls.Add(this.buttonClearServerId);
            this.panelCommands.Controls.Add(this.buttonGetLogFiles);
            this.panelCommands.Location = new System.Drawing.Point(12, 47);
            this.panelCommands.Name = "panelCommands";
            this.panelCommands.Size = new System.Drawing.Size(157, 88);
            this.panelCommands.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(175, 113);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(71, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "View log files.";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(853, 498);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.panelCommands);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxResult);
            this.Controls.Add(this.buttonBrowseFile);
            this.Controls.Add(this.textBoxDatabaseFilePath);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(600, 300);
            this.Name = "MainForm";
            this.Text = "Contoso Camera Station Database Maintainer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.panelCommands.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox textBoxDatabaseFilePath;
        private System.Windows.Forms.Button buttonStartMaintenance;
        private System.Windows.Forms.TextBox textBoxResult;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonGetLogFiles;
        private System.Windows.Forms.Button buttonBrowseFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonClearServerId;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelCommands;
        private System.Windows.Forms.Label label4;
    }
}
