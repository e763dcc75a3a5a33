namespace Fendemex.Tools.QuanoVan {
    partial class FormSettings {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.PropertyGrid PgSettings;
        private System.Windows.Forms.Button BtnSettingsOK;
        private System.Windows.Forms.GroupBox GbProperties;
        private System.Windows.Forms.GroupBox GbSettingsButtons;
        private System.Windows.Forms.Button BtnSettingsCancel;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.PgSettings = new System.Windows.Forms.PropertyGrid();
            this.BtnSettingsOK = new System.Windows.Forms.Button();
            this.GbProperties = new System.Windows.Forms.GroupBox();
            this.GbSettingsButtons = new System.Windows.Forms.GroupBox();
            this.BtnSettingsCancel = new System.Windows.Forms.Button();
            this.GbProperties.SuspendLayout();
            this.GbSettingsButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // PgSettings
            // 
            this.PgSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.PgSettings.Location = new System.Drawing.Point(2, 15);
            this.PgSettings.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.PgSettings.Name = "PgSettings";
            this.PgSettings.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.PgSettings.Size = new System.Drawing.Size(346, 558);
            this.PgSettings.TabIndex = 0;
            // 
            // BtnSettingsOK
            // 
            this.BtnSettingsOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnSettingsOK.Location = new System.Drawing.Point(33, 17);
            this.BtnSettingsOK.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BtnSettingsOK.Name = "BtnSettingsOK";
            this.BtnSettingsOK.Size = new System.Drawing.Size(111, 29);
            this.BtnSettingsOK.TabIndex = 1;
            this.BtnSettingsOK.Text = "OK";
            this.BtnSettingsOK.UseVisualStyleBackColor = true;
            this.BtnSettingsOK.Click += new System.EventHandler(this.BtnSettingsOK_Click);
            // 
            // GbProperties
            // 
            this.GbProperties.Controls.Add(this.PgSettings);
            this.GbProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GbProperties.Location = new System.Drawing.Point(0, 0);
            this.GbProperties.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.GbProperties.Name = "GbProperties";
            this.GbProperties.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.GbProperties.Size = new System.Drawing.Size(350, 635);
            this.GbProperties.TabIndex = 2;
            this.GbProperties.TabStop = false;
            // 
            // GbSettingsButtons
            // 
            this.GbSettingsButtons.Controls.Add(this.BtnSettingsCancel);
            this.GbSettingsButtons.Controls.Add(this.BtnSettingsOK);
            this.GbSettingsButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GbSettingsButtons.Location = new System.Drawing.Point(0, 582);
            this.GbSettingsButtons.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.GbSettingsButtons.Name = "GbSettingsButtons";
            this.GbSettingsButtons.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.GbSettingsButtons.Size = new System.Drawing.Size(350, 53);
            this.GbSettingsButtons.TabIndex = 3;
            this.GbSettingsButtons.TabStop = false;
            // 
            // BtnSettingsCancel
            // 
            this.BtnSettingsCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnSettingsCancel.Location = new System.Drawing.Point(182, 17);
            this.BtnSettingsCancel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BtnSettingsCancel.Name = "BtnSettingsCancel";
            this.BtnSettingsCancel.Size = new System.Drawing.Size(111, 29);
            this.BtnSettingsCancel.TabIndex = 2;
            this.BtnSettingsCancel.Text = "Abbrechen";
            this.BtnSettingsCancel.UseVisualStyleBackColor = true;
            this.BtnSettingsCancel.Click += new System.EventHandler(this.BtnSettingsCancel_Click);
            // 
            // FormSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(350, 635);
            this.Controls.Add(this.GbSettingsButtons);
            this.Controls.Add(this.GbProperties);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "FormSettings";
            this.Text = "QuanoVan Einstellungen";
            this.GbProperties.ResumeLayout(false);
            this.GbSettingsButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
