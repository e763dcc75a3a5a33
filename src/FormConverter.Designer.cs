namespace Fendemex.Tools.QuanoVan
{
    partial class FormConverter
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes resources used by the form.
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

        #region Windows Forms Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _btnConvert = new System.Windows.Forms.Button();
            _openInputFile = new System.Windows.Forms.OpenFileDialog();
            _btnOpenExcelFile = new System.Windows.Forms.Button();
            _txtExcelInputFile = new System.Windows.Forms.TextBox();
            _btnCancel = new System.Windows.Forms.Button();
            _groupBoxFiles = new System.Windows.Forms.GroupBox();
            label1 = new System.Windows.Forms.Label();
            _txtOutputPrefix = new System.Windows.Forms.TextBox();
            _comboBoxExcelSheets = new System.Windows.Forms.ComboBox();
            _groupBoxConversion = new System.Windows.Forms.GroupBox();
            _txtBoxResult = new System.Windows.Forms.TextBox();
            _lbCountPager = new System.Windows.Forms.Label();
            _btnOpenOutput = new System.Windows.Forms.Button();
            _btnLogFile = new System.Windows.Forms.Button();
            _labelProgressText = new System.Windows.Forms.Label();
            _progressBarConversion = new System.Windows.Forms.ProgressBar();
            _toolTip = new System.Windows.Forms.ToolTip(components);
            BtnEinstellungen = new System.Windows.Forms.Button();
            cbParserVersion = new System.Windows.Forms.ComboBox();
            lbParserVersion = new System.Windows.Forms.Label();
            _groupBoxFiles.SuspendLayout();
            _groupBoxConversion.SuspendLayout();
            SuspendLayout();
            // 
            // _btnConvert
            // 
            _btnConvert.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _btnConvert.Enabled = false;
            _btnConvert.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            _btnConvert.Location = new System.Drawing.Point(563, 644);
            _btnConvert.Name = "_btnConvert";
            _btnConvert.Size = new System.Drawing.Size(120, 23);
            _btnConvert.TabIndex = 4;
            _btnConvert.Text = "&Konvertieren";
            _btnConvert.UseVisualStyleBackColor = true;
            _btnConvert.Click += BtnConvertClick;
            // 
            // _btnOpenExcelFile
            // 
            _btnOpenExcelFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            _btnOpenExcelFile.Location = new System.Drawing.Point(9, 22);
            _btnOpenExcelFile.Name = "_btnOpenExcelFile";
            _btnOpenExcelFile.Size = new System.Drawing.Size(126, 23);
            _btnOpenExcelFile.TabIndex = 0;
            _btnOpenExcelFile.Text = "&Eingabedatei öffnen";
            _btnOpenExcelFile.UseVisualStyleBackColor = true;
            _btnOpenExcelFile.Click += BtnOpenInputFileClick;
            // 
            // _txtExcelInputFile
            // 
            _txtExcelInputFile.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _txtExcelInputFile.Location = new System.Drawing.Point(141, 25);
            _txtExcelInputFile.Name = "_txtExcelInputFile";
            _txtExcelInputFile.ReadOnly = true;
            _txtExcelInputFile.Size = new System.Drawing.Size(476, 20);
            _txtExcelInputFile.TabIndex = 1;
            _txtExcelInputFile.DoubleClick += TxtExcelInputFileDoubleClick;
            // 
            // _btnCancel
            // 
            _btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _btnCancel.Location = new System.Drawing.Point(689, 644);
            _btnCancel.Name = "_btnCancel";
            _btnCancel.Size = new System.Drawing.Size(123, 24);
            _btnCancel.TabIndex = 5;
            _btnCancel.Text = "Beenden";
            _btnCancel.UseVisualStyleBackColor = true;
            _btnCancel.Click += BtnCancelClick;
            // 
            // _groupBoxFiles
            // 
            _groupBoxFiles.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _groupBoxFiles.Controls.Add(label1);
            _groupBoxFiles.Controls.Add(_txtOutputPrefix);
            _groupBoxFiles.Controls.Add(_comboBoxExcelSheets);
            _groupBoxFiles.Controls.Add(_txtExcelInputFile);
            _groupBoxFiles.Controls.Add(_btnOpenExcelFile);
            _groupBoxFiles.Location = new System.Drawing.Point(12, 15);
            _groupBoxFiles.Name = "_groupBoxFiles";
            _groupBoxFiles.Size = new System.Drawing.Size(798, 93);
            _groupBoxFiles.TabIndex = 0;
            _groupBoxFiles.TabStop = false;
            _groupBoxFiles.Text = "Excel Datei";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(7, 65);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(131, 13);
            label1.TabIndex = 5;
            label1.Text = "Prefix für Ausgabedateien:";
            // 
            // _txtOutputPrefix
            // 
            _txtOutputPrefix.Enabled = false;
            _txtOutputPrefix.Location = new System.Drawing.Point(141, 62);
            _txtOutputPrefix.Name = "_txtOutputPrefix";
            _txtOutputPrefix.Size = new System.Drawing.Size(476, 20);
            _txtOutputPrefix.TabIndex = 4;
            // 
            // _comboBoxExcelSheets
            // 
            _comboBoxExcelSheets.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            _comboBoxExcelSheets.Enabled = false;
            _comboBoxExcelSheets.FormattingEnabled = true;
            _comboBoxExcelSheets.Location = new System.Drawing.Point(623, 26);
            _comboBoxExcelSheets.Name = "_comboBoxExcelSheets";
            _comboBoxExcelSheets.Size = new System.Drawing.Size(169, 21);
            _comboBoxExcelSheets.TabIndex = 3;
            _comboBoxExcelSheets.SelectedIndexChanged += ComboBoxExcelSheetsSelectedIndexChanged;
            // 
            // _groupBoxConversion
            // 
            _groupBoxConversion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _groupBoxConversion.Controls.Add(_txtBoxResult);
            _groupBoxConversion.Controls.Add(_lbCountPager);
            _groupBoxConversion.Controls.Add(_btnOpenOutput);
            _groupBoxConversion.Controls.Add(_btnLogFile);
            _groupBoxConversion.Controls.Add(_labelProgressText);
            _groupBoxConversion.Controls.Add(_progressBarConversion);
            _groupBoxConversion.Location = new System.Drawing.Point(12, 114);
            _groupBoxConversion.Name = "_groupBoxConversion";
            _groupBoxConversion.Size = new System.Drawing.Size(800, 522);
            _groupBoxConversion.TabIndex = 3;
            _groupBoxConversion.TabStop = false;
            _groupBoxConversion.Text = "Konvertierung";
            // 
            // _txtBoxResult
            // 
            _txtBoxResult.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _txtBoxResult.BackColor = System.Drawing.SystemColors.Window;
            _txtBoxResult.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            _txtBoxResult.Location = new System.Drawing.Point(9, 71);
            _txtBoxResult.Multiline = true;
            _txtBoxResult.Name = "_txtBoxResult";
            _txtBoxResult.ReadOnly = true;
            _txtBoxResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            _txtBoxResult.Size = new System.Drawing.Size(785, 386);
            _txtBoxResult.TabIndex = 6;
            _txtBoxResult.TextChanged += TxtBoxResultTextChanged;
            // 
            // _lbCountPager
            // 
            _lbCountPager.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            _lbCountPager.AutoSize = true;
            _lbCountPager.Location = new System.Drawing.Point(10, 460);
            _lbCountPager.Name = "_lbCountPager";
            _lbCountPager.Size = new System.Drawing.Size(107, 13);
            _lbCountPager.TabIndex = 5;
            _lbCountPager.Text = "Anzahl Pager gesamt";
            // 
            // _btnOpenOutput
            // 
            _btnOpenOutput.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            _btnOpenOutput.Enabled = false;
            _btnOpenOutput.Location = new System.Drawing.Point(137, 487);
            _btnOpenOutput.Name = "_btnOpenOutput";
            _btnOpenOutput.Size = new System.Drawing.Size(124, 23);
            _btnOpenOutput.TabIndex = 4;
            _btnOpenOutput.Text = "Ausgabeordner öffnen";
            _btnOpenOutput.UseVisualStyleBackColor = true;
            _btnOpenOutput.Click += BtnOpenOutputClick;
            // 
            // _btnLogFile
            // 
            _btnLogFile.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            _btnLogFile.Enabled = false;
            _btnLogFile.Location = new System.Drawing.Point(10, 487);
            _btnLogFile.Name = "_btnLogFile";
            _btnLogFile.Size = new System.Drawing.Size(109, 23);
            _btnLogFile.TabIndex = 3;
            _btnLogFile.Text = "Logfile öffnen";
            _btnLogFile.UseVisualStyleBackColor = true;
            _btnLogFile.Click += BtnLogFileClick;
            // 
            // _labelProgressText
            // 
            _labelProgressText.AutoSize = true;
            _labelProgressText.Location = new System.Drawing.Point(10, 55);
            _labelProgressText.Name = "_labelProgressText";
            _labelProgressText.Size = new System.Drawing.Size(95, 13);
            _labelProgressText.TabIndex = 1;
            _labelProgressText.Text = "Fortschrittsanzeige";
            // 
            // _progressBarConversion
            // 
            _progressBarConversion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _progressBarConversion.Location = new System.Drawing.Point(9, 25);
            _progressBarConversion.Maximum = 4;
            _progressBarConversion.Name = "_progressBarConversion";
            _progressBarConversion.Size = new System.Drawing.Size(780, 22);
            _progressBarConversion.Step = 1;
            _progressBarConversion.TabIndex = 0;
            // 
            // BtnEinstellungen
            // 
            BtnEinstellungen.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            BtnEinstellungen.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            BtnEinstellungen.Location = new System.Drawing.Point(22, 644);
            BtnEinstellungen.Name = "BtnEinstellungen";
            BtnEinstellungen.Size = new System.Drawing.Size(123, 24);
            BtnEinstellungen.TabIndex = 6;
            BtnEinstellungen.Text = "Einstellungen";
            BtnEinstellungen.UseVisualStyleBackColor = true;
            BtnEinstellungen.Click += BtnEinstellungen_Click;
            // 
            // cbParserVersion
            // 
            cbParserVersion.FormattingEnabled = true;
            cbParserVersion.Items.AddRange(new object[] { "2.9", "2.8", "2.5", "1.0" });
            cbParserVersion.Location = new System.Drawing.Point(520, 644);
            cbParserVersion.Margin = new System.Windows.Forms.Padding(2);
            cbParserVersion.Name = "cbParserVersion";
            cbParserVersion.Size = new System.Drawing.Size(38, 21);
            cbParserVersion.TabIndex = 7;
            cbParserVersion.Text = "2.9";
            // 
            // lbParserVersion
            // 
            lbParserVersion.AutoSize = true;
            lbParserVersion.Location = new System.Drawing.Point(471, 647);
            lbParserVersion.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            lbParserVersion.Name = "lbParserVersion";
            lbParserVersion.Size = new System.Drawing.Size(45, 13);
            lbParserVersion.TabIndex = 8;
            lbParserVersion.Text = "Version:";
            // 
            // FormConverter
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(824, 677);
            Controls.Add(lbParserVersion);
            Controls.Add(cbParserVersion);
            Controls.Add(BtnEinstellungen);
            Controls.Add(_btnCancel);
            Controls.Add(_btnConvert);
            Controls.Add(_groupBoxFiles);
            Controls.Add(_groupBoxConversion);
            MinimumSize = new System.Drawing.Size(840, 713);
            Name = "FormConverter";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "FloriPlan Konverter für Pager Programmierung";
            FormClosing += FormConverterFormClosing;
            _groupBoxFiles.ResumeLayout(false);
            _groupBoxFiles.PerformLayout();
            _groupBoxConversion.ResumeLayout(false);
            _groupBoxConversion.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button _btnConvert;
        private System.Windows.Forms.OpenFileDialog _openInputFile;
        private System.Windows.Forms.Button _btnOpenExcelFile;
        private System.Windows.Forms.TextBox _txtExcelInputFile;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.GroupBox _groupBoxFiles;
        private System.Windows.Forms.GroupBox _groupBoxConversion;
        private System.Windows.Forms.Label _labelProgressText;
        private System.Windows.Forms.ProgressBar _progressBarConversion;
        private System.Windows.Forms.ComboBox _comboBoxExcelSheets;
        private System.Windows.Forms.Button _btnLogFile;
        private System.Windows.Forms.Button _btnOpenOutput;
        private System.Windows.Forms.ToolTip _toolTip;
    }
}
