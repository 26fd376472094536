namespace GaldaVan.UX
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
            this.components = new System.ComponentModel.Container();
            this.ssFrom = new GaldaVan.UX.SystemStationSelection();
            this.ssTo = new GaldaVan.UX.SystemStationSelection();
            this.flpParameters = new System.Windows.Forms.FlowLayoutPanel();
            this.lblInfoAge = new System.Windows.Forms.Label();
            this.tbInfoAge = new System.Windows.Forms.TextBox();
            this.lblTradeDistance = new System.Windows.Forms.Label();
            this.tbTradeDistance = new System.Windows.Forms.TextBox();
            this.lblBelowCR = new System.Windows.Forms.Label();
            this.tbBelowCR = new System.Windows.Forms.TextBox();
            this.lblAboveCR = new System.Windows.Forms.Label();
            this.tbAboveCR = new System.Windows.Forms.TextBox();
            this.lblStdDevLimit = new System.Windows.Forms.Label();
            this.tbStdDevLimit = new System.Windows.Forms.TextBox();
            this.lblTonnage = new System.Windows.Forms.Label();
            this.tbTonnage = new System.Windows.Forms.TextBox();
            this.lblFunds = new System.Windows.Forms.Label();
            this.tbFunds = new System.Windows.Forms.TextBox();
            this.lblStationDistance = new System.Windows.Forms.Label();
            this.tbStationDistance = new System.Windows.Forms.TextBox();
            this.cbAvoidDuplicates = new System.Windows.Forms.CheckBox();
            this.cbReturnTrip = new System.Windows.Forms.CheckBox();
            this.cbIgnoreImperialSlaves = new System.Windows.Forms.CheckBox();
            this.cbIgnoreSlaves = new System.Windows.Forms.CheckBox();
            this.cbIgnoreNarcotics = new System.Windows.Forms.CheckBox();
            this.cbLargePadOnly = new System.Windows.Forms.CheckBox();
            this.cbBlackMarket = new System.Windows.Forms.CheckBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnLocate = new System.Windows.Forms.Button();
            this.btnRares = new System.Windows.Forms.Button();
            this.lvDetails = new System.Windows.Forms.ListView();
            this.tbLog = new System.Windows.Forms.TextBox();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.tsStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.tsCurrentSystem = new System.Windows.Forms.ToolStripStatusLabel();
            this.timerEddn = new System.Windows.Forms.Timer(this.components);
            this.flpParameters.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // ssFrom
            // 
            this.ssFrom.Location = new System.Drawing.Point(12, 12);
            this.ssFrom.Name = "ssFrom";
            this.ssFrom.Size = new System.Drawing.Size(400, 102);
            this.ssFrom.TabIndex = 0;
            this.ssFrom.Text = "From";
            // 
            // ssTo
            // 
            this.ssTo.Location = new System.Drawing.Point(12, 120);
            this.ssTo.Name = "ssTo";
            this.ssTo.Size = new System.Drawing.Size(400, 102);
            this.ssTo.TabIndex = 1;
            this.ssTo.Text = "To";
            // 
            // flpParameters
            // 
            this.flpParameters.Controls.Add(this.lblInfoAge);
            this.flpParameters.Controls.Add(this.tbInfoAge);
            this.flpParameters.Controls.Add(this.lblTradeDistance);
            this.flpParameters.Controls.Add(this.tbTradeDistance);
            this.flpParameters.Controls.Add(this.lblBelowCR);
            this.flpParameters.Controls.Add(this.tbBelowCR);
            this.flpParameters.Controls.Add(this.lblAboveCR);
            this.flpParameters.Controls.Add(this.tbAboveCR);
            this.flpParameters.Controls.Add(this.lblStdDevLimit);
            this.flpParameters.Controls.Add(this.tbStdDevLimit);
            this.flpParameters.Controls.Add(this.lblTonnage);
            this.flpParameters.Controls.Add(this.tbTonnage);
            this.flpParameters.Controls.Add(this.lblFunds);
            this.flpParameters.Controls.Add(this.tbFunds);
            this.flpParameters.Controls.Add(this.lblStationDistance);
            this.flpParameters.Controls.Add(this.tbStationDistance);
            this.flpParameters.Controls.Add(this.cbAvoidDuplicates);
            this.flpParameters.Controls.Add(this.cbReturnTrip);
            this.flpParameters.Controls.Add(this.cbIgnoreImperialSlaves);
            this.flpParameters.Controls.Add(this.cbIgnoreSlaves);
            this.flpParameters.Controls.Add(this.cbIgnoreNarcotics);
            this.flpParameters.Controls.Add(this.cbLargePadOnly);
            this.flpParameters.Controls.Add(this.cbBlackMarket);
            this.flpParameters.Controls.Add(this.btnSearch);
            this.flpParameters.Controls.Add(this.btnStop);
            this.flpParameters.Controls.Add(this.btnLocate);
            this.flpParameters.Controls.Add(this.btnRares);
            this.flpParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpParameters.Location = new System.Drawing.Point(418, 12);
            this.flpParameters.Name = "flpParameters";
            this.flpParameters.SetFlowBreak(this.tbBelowCR, true);
            this.flpParameters.SetFlowBreak(this.tbTonnage, true);
            this.flpParameters.SetFlowBreak(this.tbStationDistance, true);
            this.flpParameters.SetFlowBreak(this.cbBlackMarket, true);
            this.flpParameters.Size = new System.Drawing.Size(570, 210);
            this.flpParameters.TabIndex = 2;
            // 
            // lblInfoAge
            // 
            this.lblInfoAge.AutoSize = true;
            this.lblInfoAge.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblInfoAge.Name = "lblInfoAge";
            this.lblInfoAge.Text = "Info age limit";
            // 
            // tbInfoAge
            // 
            this.tbInfoAge.Name = "tbInfoAge";
            this.tbInfoAge.Size = new System.Drawing.Size(60, 20);
            this.tbInfoAge.TabIndex = 3;
            // 
            // lblTradeDistance
            // 
            this.lblTradeDistance.AutoSize = true;
            this.lblTradeDistance.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblTradeDistance.Name = "lblTradeDistance";
            this.lblTradeDistance.Text = "Trade distance (ly)";
            // 
            // tbTradeDistance
            // 
            this.tbTradeDistance.Name = "tbTradeDistance";
            this.tbTradeDistance.Size = new System.Drawing.Size(60, 20);
            this.tbTradeDistance.TabIndex = 4;
            // 
            // lblBelowCR
            // 
            this.lblBelowCR.AutoSize = true;
            this.lblBelowCR.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblBelowCR.Name = "lblBelowCR";
            this.lblBelowCR.Text = "Profit/ton below (CR)";
            // 
            // tbBelowCR
            // 
            this.tbBelowCR.Name = "tbBelowCR";
            this.tbBelowCR.Size = new System.Drawing.Size(60, 20);
            this.tbBelowCR.TabIndex = 5;
            // 
            // lblAboveCR
            // 
            this.lblAboveCR.AutoSize = true;
            this.lblAboveCR.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblAboveCR.Name = "lblAboveCR";
            this.lblAboveCR.Text = "Profit/ton above (CR)";
            // 
            // tbAboveCR
            // 
            this.tbAboveCR.Name = "tbAboveCR";
            this.tbAboveCR.Size = new System.Drawing.Size(60, 20);
            this.tbAboveCR.TabIndex = 6;
            // 
            // lblStdDevLimit
            // 
            this.lblStdDevLimit.AutoSize = true;
            this.lblStdDevLimit.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblStdDevLimit.Name = "lblStdDevLimit";
            this.lblStdDevLimit.Text = "Std-dev limit";
            // 
            // tbStdDevLimit
            // 
            this.tbStdDevLimit.Name = "tbStdDevLimit";
            this.tbStdDevLimit.Size = new System.Drawing.Size(60, 20);
            this.tbStdDevLimit.TabIndex = 7;
            // 
            // lblTonnage
            // 
            this.lblTonnage.AutoSize = true;
            this.lblTonnage.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblTonnage.Name = "lblTonnage";
            this.lblTonnage.Text = "Tonnage";
            // 
            // tbTonnage
            // 
            this.tbTonnage.Name = "tbTonnage";
            this.tbTonnage.Size = new System.Drawing.Size(60, 20);
            this.tbTonnage.TabIndex = 8;
            // 
            // lblFunds
            // 
            this.lblFunds.AutoSize = true;
            this.lblFunds.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblFunds.Name = "lblFunds";
            this.lblFunds.Text = "Funds (CR)";
            // 
            // tbFunds
            // 
            this.tbFunds.Name = "tbFunds";
            this.tbFunds.Size = new System.Drawing.Size(60, 20);
            this.tbFunds.TabIndex = 9;
            // 
            // lblStationDistance
            // 
            this.lblStationDistance.AutoSize = true;
            this.lblStationDistance.Margin = new System.Windows.Forms.Padding(3, 6, 0, 0);
            this.lblStationDistance.Name = "lblStationDistance";
            this.lblStationDistance.Text = "Station distance (Ls)";
            // 
            // tbStationDistance
            // 
            this.tbStationDistance.Name = "tbStationDistance";
            this.tbStationDistance.Size = new System.Drawing.Size(60, 20);
            this.tbStationDistance.TabIndex = 10;
            // 
            // cbAvoidDuplicates
            // 
            this.cbAvoidDuplicates.AutoSize = true;
            this.cbAvoidDuplicates.Checked = true;
            this.cbAvoidDuplicates.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAvoidDuplicates.Name = "cbAvoidDuplicates";
            this.cbAvoidDuplicates.TabIndex = 11;
            this.cbAvoidDuplicates.Text = "Avoid duplicates";
            this.cbAvoidDuplicates.UseVisualStyleBackColor = true;
            // 
            // cbReturnTrip
            // 
            this.cbReturnTrip.AutoSize = true;
            this.cbReturnTrip.Name = "cbReturnTrip";
            this.cbReturnTrip.TabIndex = 12;
            this.cbReturnTrip.Text = "Return trip";
            this.cbReturnTrip.UseVisualStyleBackColor = true;
            // 
            // cbIgnoreImperialSlaves
            // 
            this.cbIgnoreImperialSlaves.AutoSize = true;
            this.cbIgnoreImperialSlaves.Name = "cbIgnoreImperialSlaves";
            this.cbIgnoreImperialSlaves.TabIndex = 13;
            this.cbIgnoreImperialSlaves.Text = "Ignore imperial slaves";
            this.cbIgnoreImperialSlaves.UseVisualStyleBackColor = true;
            // 
            // cbIgnoreSlaves
            // 
            this.cbIgnoreSlaves.AutoSize = true;
            this.cbIgnoreSlaves.Name = "cbIgnoreSlaves";
            this.cbIgnoreSlaves.TabIndex = 14;
            this.cbIgnoreSlaves.Text = "Ignore slaves";
            this.cbIgnoreSlaves.UseVisualStyleBackColor = true;
            // 
            // cbIgnoreNarcotics
            // 
            this.cbIgnoreNarcotics.AutoSize = true;
            this.cbIgnoreNarcotics.Name = "cbIgnoreNarcotics";
            this.cbIgnoreNarcotics.TabIndex = 15;
            this.cbIgnoreNarcotics.Text = "Ignore narcotics";
            this.cbIgnoreNarcotics.UseVisualStyleBackColor = true;
            // 
            // cbLargePadOnly
            // 
            this.cbLargePadOnly.AutoSize = true;
            this.cbLargePadOnly.ThreeState = true;
            this.cbLargePadOnly.Name = "cbLargePadOnly";
            this.cbLargePadOnly.TabIndex = 16;
            this.cbLargePadOnly.Text = "Large pad only";
            this.cbLargePadOnly.UseVisualStyleBackColor = true;
            // 
            // cbBlackMarket
            // 
            this.cbBlackMarket.AutoSize = true;
            this.cbBlackMarket.ThreeState = true;
            this.cbBlackMarket.Name = "cbBlackMarket";
            this.cbBlackMarket.TabIndex = 17;
            this.cbBlackMarket.Text = "Black market";
            this.cbBlackMarket.UseVisualStyleBackColor = true;
            // 
            // btnSearch
            // 
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.TabIndex = 18;
            this.btnSearch.Text = "Search";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.Name = "btnStop";
            this.btnStop.TabIndex = 19;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnLocate
            // 
            this.btnLocate.Name = "btnLocate";
            this.btnLocate.TabIndex = 20;
            this.btnLocate.Text = "Locate";
            this.btnLocate.UseVisualStyleBackColor = true;
            this.btnLocate.Click += new System.EventHandler(this.btnLocate_Click);
            // 
            // btnRares
            // 
            this.btnRares.Name = "btnRares";
            this.btnRares.TabIndex = 21;
            this.btnRares.Text = "Rares";
            this.btnRares.UseVisualStyleBackColor = true;
            this.btnRares.Click += new System.EventHandler(this.btnRares_Click);
            // 
            // lvDetails
            // 
            this.lvDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvDetails.FullRowSelect = true;
            this.lvDetails.Location = new System.Drawing.Point(12, 228);
            this.lvDetails.Name = "lvDetails";
            this.lvDetails.Size = new System.Drawing.Size(976, 282);
            this.lvDetails.TabIndex = 22;
            this.lvDetails.View = System.Windows.Forms.View.Details;
            // 
            // tbLog
            // 
            this.tbLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbLog.Location = new System.Drawing.Point(12, 516);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbLog.Size = new System.Drawing.Size(976, 100);
            this.tbLog.TabIndex = 23;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsStatus,
            this.tsProgress,
            this.tsCurrentSystem});
            this.statusStrip.Location = new System.Drawing.Point(0, 626);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1000, 24);
            this.statusStrip.TabIndex = 24;
            // 
            // tsStatus
            // 
            this.tsStatus.Name = "tsStatus";
            // 
            // tsCurrentSystem
            // 
            this.tsCurrentSystem.Name = "tsCurrentSystem";
            // 
            // tsProgress
            // 
            this.tsProgress.Name = "tsProgress";
            this.tsProgress.Size = new System.Drawing.Size(200, 18);
            // 
            // timerEddn
            // 
            this.timerEddn.Enabled = true;
            this.timerEddn.Interval = 5000;
            this.timerEddn.Tick += new System.EventHandler(this.timerEddn_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 650);
            this.Controls.Add(this.ssFrom);
            this.Controls.Add(this.ssTo);
            this.Controls.Add(this.flpParameters);
            this.Controls.Add(this.lvDetails);
            this.Controls.Add(this.tbLog);
            this.Controls.Add(this.statusStrip);
            this.Name = "MainForm";
            this.Text = "Midetix's GaldaVan";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.flpParameters.ResumeLayout(false);
            this.flpParameters.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private GaldaVan.UX.SystemStationSelection ssFrom;
        private GaldaVan.UX.SystemStationSelection ssTo;
        private System.Windows.Forms.FlowLayoutPanel flpParameters;
        private System.Windows.Forms.Label lblInfoAge;
        private System.Windows.Forms.TextBox tbInfoAge;
        private System.Windows.Forms.Label lblTradeDistance;
        private System.Windows.Forms.TextBox tbTradeDistance;
        private System.Windows.Forms.Label lblBelowCR;
        private System.Windows.Forms.TextBox tbBelowCR;
        private System.Windows.Forms.Label lblAboveCR;
        private System.Windows.Forms.TextBox tbAboveCR;
        private System.Windows.Forms.Label lblStdDevLimit;
        private System.Windows.Forms.TextBox tbStdDevLimit;
        private System.Windows.Forms.Label lblTonnage;
        private System.Windows.Forms.TextBox tbTonnage;
        private System.Windows.Forms.Label lblFunds;
        private System.Windows.Forms.TextBox tbFunds;
        private System.Windows.Forms.Label lblStationDistance;
        private System.Windows.Forms.TextBox tbStationDistance;
        private System.Windows.Forms.CheckBox cbAvoidDuplicates;
        private System.Windows.Forms.CheckBox cbReturnTrip;
        private System.Windows.Forms.CheckBox cbIgnoreImperialSlaves;
        private System.Windows.Forms.CheckBox cbIgnoreSlaves;
        private System.Windows.Forms.CheckBox cbIgnoreNarcotics;
        private System.Windows.Forms.CheckBox cbLargePadOnly;
        private System.Windows.Forms.CheckBox cbBlackMarket;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnLocate;
        private System.Windows.Forms.Button btnRares;
        private System.Windows.Forms.ListView lvDetails;
        private System.Windows.Forms.TextBox tbLog;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel tsStatus;
        private System.Windows.Forms.ToolStripProgressBar tsProgress;
        private System.Windows.Forms.ToolStripStatusLabel tsCurrentSystem;
        private System.Windows.Forms.Timer timerEddn;
    }
}
