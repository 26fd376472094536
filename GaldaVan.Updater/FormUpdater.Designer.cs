namespace GaldaVan.Updater
{
    partial class FormUpdater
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdater));
            this.pbAction = new System.Windows.Forms.ProgressBar();
            this.gbAction = new System.Windows.Forms.GroupBox();
            this.timerStateMachine = new System.Windows.Forms.Timer(this.components);
            this.gbAction.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbAction
            // 
            this.pbAction.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbAction.Location = new System.Drawing.Point(3, 16);
            this.pbAction.Maximum = 1000;
            this.pbAction.Name = "pbAction";
            this.pbAction.Size = new System.Drawing.Size(627, 18);
            this.pbAction.Step = 1;
            this.pbAction.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbAction.TabIndex = 0;
            // 
            // gbAction
            // 
            this.gbAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAction.BackColor = System.Drawing.Color.Transparent;
            this.gbAction.Controls.Add(this.pbAction);
            this.gbAction.ForeColor = System.Drawing.Color.White;
            this.gbAction.Location = new System.Drawing.Point(3, 179);
            this.gbAction.Name = "gbAction";
            this.gbAction.Size = new System.Drawing.Size(633, 37);
            this.gbAction.TabIndex = 1;
            this.gbAction.TabStop = false;
            // 
            // timerStateMachine
            // 
            this.timerStateMachine.Enabled = true;
            this.timerStateMachine.Interval = 500;
            this.timerStateMachine.Tick += new System.EventHandler(this.timerStateMachine_Tick);
            // 
            // FormUpdater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(641, 219);
            this.Controls.Add(this.gbAction);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormUpdater";
            this.Text = "Midetix\'s GaldaVan Updater";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormUpdater_FormClosing);
            this.Load += new System.EventHandler(this.FormUpdater_Load);
            this.gbAction.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ProgressBar pbAction;
        private System.Windows.Forms.GroupBox gbAction;
        private System.Windows.Forms.Timer timerStateMachine;
    }
}
