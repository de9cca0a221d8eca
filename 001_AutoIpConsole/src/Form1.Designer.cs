namespace AutoIpConsole
{
    partial class Form1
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.nicComboBox = new System.Windows.Forms.ComboBox();
            this.whyDisabledLabel = new System.Windows.Forms.Label();
            this.adapterTextBox = new System.Windows.Forms.TextBox();
            this.selectLabel = new System.Windows.Forms.Label();
            this.enabledCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.launchBrowserLinkLabel = new System.Windows.Forms.LinkLabel();
            this.whatsDirectEtherLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // nicComboBox
            // 
            this.nicComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.nicComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.nicComboBox, "nicComboBox");
            this.nicComboBox.Name = "nicComboBox";
            this.nicComboBox.SelectedIndexChanged += new System.EventHandler(this.nicComboBox_SelectedIndexChanged);
            this.nicComboBox.DropDown += new System.EventHandler(this.nicComboBox_DropDown);
            // 
            // whyDisabledLabel
            // 
            resources.ApplyResources(this.whyDisabledLabel, "whyDisabledLabel");
            this.whyDisabledLabel.Name = "whyDisabledLabel";
            // 
            // adapterTextBox
            // 
            resources.ApplyResources(this.adapterTextBox, "adapterTextBox");
            this.adapterTextBox.Name = "adapterTextBox";
            this.adapterTextBox.ReadOnly = true;
            this.adapterTextBox.TabStop = false;
            // 
            // selectLabel
            // 
            resources.ApplyResources(this.selectLabel, "selectLabel");
            this.selectLabel.Name = "selectLabel";
            // 
            // enabledCheckBox
            // 
            resources.ApplyResources(this.enabledCheckBox, "enabledCheckBox");
            this.enabledCheckBox.Name = "enabledCheckBox";
            this.enabledCheckBox.UseVisualStyleBackColor = true;
            this.enabledCheckBox.CheckedChanged += new System.EventHandler(this.enabledCheckBox_CheckedChanged);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // launchBrowserLinkLabel
            // 
            resources.ApplyResources(this.launchBrowserLinkLabel, "launchBrowserLinkLabel");
            this.launchBrowserLinkLabel.Name = "launchBrowserLinkLabel";
            this.launchBrowserLinkLabel.TabStop = true;
            this.launchBrowserLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.launchBrowserLinkLabel_LinkClicked);
            // 
            // whatsDirectEtherLabel
            // 
            resources.ApplyResources(this.whatsDirectEtherLabel, "whatsDirectEtherLabel");
            this.whatsDirectEtherLabel.Name = "whatsDirectEtherLabel";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::AutoIpConsole.Properties.Resources.Ethenet_Connect;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // Form1
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.launchBrowserLinkLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.enabledCheckBox);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.selectLabel);
            this.Controls.Add(this.adapterTextBox);
            this.Controls.Add(this.whatsDirectEtherLabel);
            this.Controls.Add(this.whyDisabledLabel);
            this.Controls.Add(this.nicComboBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox nicComboBox;
        private System.Windows.Forms.Label whyDisabledLabel;
        private System.Windows.Forms.TextBox adapterTextBox;
        private System.Windows.Forms.Label selectLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox enabledCheckBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.LinkLabel launchBrowserLinkLabel;
        private System.Windows.Forms.Label whatsDirectEtherLabel;
    }
}
