namespace GaldaVan.UX
{
    partial class SplashScreen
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
            this.pbLoading = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.cbEddnData = new System.Windows.Forms.CheckBox();
            this.cbCsvData = new System.Windows.Forms.CheckBox();
            this.cbStarSystems = new System.Windows.Forms.CheckBox();
            this.cbConnectEddn = new System.Windows.Forms.CheckBox();
            this.cbLoadCompressed = new System.Windows.Forms.CheckBox();
            this.cbSaveCompressed = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // pbLoading
            // 
            this.pbLoading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbLoading.Location = new System.Drawing.Point(41, 248);
            this.pbLoading.Name = "pbLoading";
            this.pbLoading.Size = new System.Drawing.Size(465, 23);
            this.pbLoading.TabIndex = 0;
            this.pbLoading.Visible = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 37);
            this.label1.TabIndex = 1;
            this.label1.Text = "Loading ...";
            // 
            // cbEddnData
            // 
            this.cbEddnData.AutoSize = true;
            this.cbEddnData.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbEddnData.Location = new System.Drawing.Point(41, 152);
            this.cbEddnData.Name = "cbEddnData";
            this.cbEddnData.Size = new System.Drawing.Size(278, 24);
            this.cbEddnData.TabIndex = 2;
            this.cbEddnData.Text = "Load EDDN .json commodity cache";
            this.cbEddnData.UseVisualStyleBackColor = true;
            // 
            // cbCsvData
            // 
            this.cbCsvData.AutoSize = true;
            this.cbCsvData.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbCsvData.Location = new System.Drawing.Point(41, 122);
            this.cbCsvData.Name = "cbCsvData";
            this.cbCsvData.Size = new System.Drawing.Size(260, 24);
            this.cbCsvData.TabIndex = 2;
            this.cbCsvData.Text = "Load legacy .csv commodity data";
            this.cbCsvData.UseVisualStyleBackColor = true;
            // 
            // cbStarSystems
            // 
            this.cbStarSystems.AutoSize = true;
            this.cbStarSystems.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbStarSystems.Location = new System.Drawing.Point(41, 92);
            this.cbStarSystems.Name = "cbStarSystems";
            this.cbStarSystems.Size = new System.Drawing.Size(272, 24);
            this.cbStarSystems.TabIndex = 2;
            this.cbStarSystems.Text = "Load Star Systems && Station Data";
            this.cbStarSystems.UseVisualStyleBackColor = true;
            // 
            // cbConnectEddn
            // 
            this.cbConnectEddn.AutoSize = true;
            this.cbConnectEddn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbConnectEddn.Location = new System.Drawing.Point(41, 182);
            this.cbConnectEddn.Name = "cbConnectEddn";
            this.cbConnectEddn.Size = new System.Drawing.Size(156, 24);
            this.cbConnectEddn.TabIndex = 2;
            this.cbConnectEddn.Text = "Connect to EDDN";
            this.cbConnectEddn.UseVisualStyleBackColor = true;
            // 
            // cbLoadCompressed
            // 
            this.cbLoadCompressed.AutoSize = true;
            this.cbLoadCompressed.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbLoadCompressed.Location = new System.Drawing.Point(41, 62);
            this.cbLoadCompressed.Name = "cbLoadCompressed";
            this.cbLoadCompressed.Size = new System.Drawing.Size(191, 24);
            this.cbLoadCompressed.TabIndex = 2;
            this.cbLoadCompressed.Text = "Load compressed data";
            this.cbLoadCompressed.UseVisualStyleBackColor = true;
            // 
            // cbSaveCompressed
            // 
            this.cbSaveCompressed.AutoSize = true;
            this.cbSaveCompressed.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbSaveCompressed.Location = new System.Drawing.Point(41, 212);
            this.cbSaveCompressed.Name = "cbSaveCompressed";
            this.cbSaveCompressed.Size = new System.Drawing.Size(191, 24);
            this.cbSaveCompressed.TabIndex = 2;
            this.cbSaveCompressed.Text = "Save compressed data";
            this.cbSaveCompressed.UseVisualStyleBackColor = true;
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(518, 283);
            this.Controls.Add(this.cbEddnData);
            this.Controls.Add(this.cbCsvData);
            this.Controls.Add(this.cbConnectEddn);
            this.Controls.Add(this.cbSaveCompressed);
            this.Controls.Add(this.cbLoadCompressed);
            this.Controls.Add(this.cbStarSystems);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pbLoading);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SplashScreen";
            this.Text = "Midetix's GaldaVan";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SplashScreen_FormClosing);
            this.Load += new System.EventHandler(this.SplashScreen_Load);
            this.Shown += new System.EventHandler(this.SplashScreen_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ProgressBar pbLoading;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbStarSystems;
        private System.Windows.Forms.CheckBox cbCsvData;
        private System.Windows.Forms.CheckBox cbEddnData;
        private System.Windows.Forms.CheckBox cbConnectEddn;
        private System.Windows.Forms.CheckBox cbLoadCompressed;
        private System.Windows.Forms.CheckBox cbSaveCompressed;
    }
}
