namespace GaldaVan.UX
{
    partial class SystemStationSelection
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox myGroupBox;
        private System.Windows.Forms.ComboBox cbSystem;
        private System.Windows.Forms.ComboBox cbStation;
        private System.Windows.Forms.ComboBox cbCommodity;
        private System.Windows.Forms.Button btnCurrent;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnAnyCommodity;
        private System.Windows.Forms.Button btnAnySystem;
        private System.Windows.Forms.Button btnAnyStation;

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
            this.myGroupBox = new System.Windows.Forms.GroupBox();
            this.btnAnyCommodity = new System.Windows.Forms.Button();
            this.btnAnySystem = new System.Windows.Forms.Button();
            this.btnAnyStation = new System.Windows.Forms.Button();
            this.cbSystem = new System.Windows.Forms.ComboBox();
            this.cbStation = new System.Windows.Forms.ComboBox();
            this.btnCurrent = new System.Windows.Forms.Button();
            this.cbCommodity = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.myGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // myGroupBox
            // 
            this.myGroupBox.Controls.Add(this.btnAnyCommodity);
            this.myGroupBox.Controls.Add(this.btnAnySystem);
            this.myGroupBox.Controls.Add(this.btnAnyStation);
            this.myGroupBox.Controls.Add(this.cbSystem);
            this.myGroupBox.Controls.Add(this.cbStation);
            this.myGroupBox.Controls.Add(this.btnCurrent);
            this.myGroupBox.Controls.Add(this.cbCommodity);
            this.myGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myGroupBox.Location = new System.Drawing.Point(0, 0);
            this.myGroupBox.Name = "myGroupBox";
            this.myGroupBox.Size = new System.Drawing.Size(342, 102);
            this.myGroupBox.TabIndex = 0;
            this.myGroupBox.TabStop = false;
            // 
            // btnAnyCommodity
            // 
            this.btnAnyCommodity.Location = new System.Drawing.Point(246, 73);
            this.btnAnyCommodity.Name = "btnAnyCommodity";
            this.btnAnyCommodity.Size = new System.Drawing.Size(33, 21);
            this.btnAnyCommodity.TabIndex = 10;
            this.btnAnyCommodity.Text = "Any";
            this.btnAnyCommodity.UseVisualStyleBackColor = true;
            this.btnAnyCommodity.Click += new System.EventHandler(this.btnAnyCommodity_Click);
            // 
            // btnAnySystem
            // 
            this.btnAnySystem.Location = new System.Drawing.Point(246, 19);
            this.btnAnySystem.Name = "btnAnySystem";
            this.btnAnySystem.Size = new System.Drawing.Size(33, 21);
            this.btnAnySystem.TabIndex = 10;
            this.btnAnySystem.Text = "Any";
            this.btnAnySystem.UseVisualStyleBackColor = true;
            this.btnAnySystem.Click += new System.EventHandler(this.btnAnySystem_Click);
            // 
            // btnAnyStation
            // 
            this.btnAnyStation.Location = new System.Drawing.Point(246, 46);
            this.btnAnyStation.Name = "btnAnyStation";
            this.btnAnyStation.Size = new System.Drawing.Size(33, 21);
            this.btnAnyStation.TabIndex = 10;
            this.btnAnyStation.Text = "Any";
            this.btnAnyStation.UseVisualStyleBackColor = true;
            this.btnAnyStation.Click += new System.EventHandler(this.btnAnyStation_Click);
            // 
            // cbSystem
            // 
            this.cbSystem.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cbSystem.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbSystem.Cursor = System.Windows.Forms.Cursors.Default;
            this.cbSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSystem.Location = new System.Drawing.Point(6, 19);
            this.cbSystem.Name = "cbSystem";
            this.cbSystem.Size = new System.Drawing.Size(231, 21);
            this.cbSystem.TabIndex = 0;
            this.cbSystem.SelectedIndexChanged += new System.EventHandler(this.cbSystem_SelectedIndexChanged);
            this.cbSystem.TextUpdate += new System.EventHandler(this.cbSystem_TextUpdate);
            // 
            // cbStation
            // 
            this.cbStation.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cbStation.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbStation.Cursor = System.Windows.Forms.Cursors.Default;
            this.cbStation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStation.Location = new System.Drawing.Point(6, 46);
            this.cbStation.Name = "cbStation";
            this.cbStation.Size = new System.Drawing.Size(231, 21);
            this.cbStation.TabIndex = 1;
            this.cbStation.SelectedIndexChanged += new System.EventHandler(this.cbStation_TextUpdate);
            this.cbStation.TextUpdate += new System.EventHandler(this.cbStation_TextUpdate);
            // 
            // btnCurrent
            // 
            this.btnCurrent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCurrent.Location = new System.Drawing.Point(285, 19);
            this.btnCurrent.Name = "btnCurrent";
            this.btnCurrent.Size = new System.Drawing.Size(51, 21);
            this.btnCurrent.TabIndex = 9;
            this.btnCurrent.Text = "Current";
            this.btnCurrent.UseVisualStyleBackColor = true;
            this.btnCurrent.Click += new System.EventHandler(this.btnCurrentTrading_Click);
            // 
            // cbCommodity
            // 
            this.cbCommodity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbCommodity.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cbCommodity.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbCommodity.Cursor = System.Windows.Forms.Cursors.Default;
            this.cbCommodity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCommodity.Location = new System.Drawing.Point(6, 75);
            this.cbCommodity.Name = "cbCommodity";
            this.cbCommodity.Size = new System.Drawing.Size(231, 21);
            this.cbCommodity.TabIndex = 2;
            this.cbCommodity.SelectedIndexChanged += new System.EventHandler(this.cbCommodity_SelectedIndexChanged);
            // 
            // SystemStationSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.myGroupBox);
            this.Name = "SystemStationSelection";
            this.Size = new System.Drawing.Size(342, 102);
            this.Load += new System.EventHandler(this.SystemStationSelection_Load);
            this.EnabledChanged += new System.EventHandler(this.SystemStationSelection_EnabledChanged);
            this.myGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
