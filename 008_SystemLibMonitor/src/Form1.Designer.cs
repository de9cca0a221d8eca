namespace SystemLibMonitor
{
    partial class Form1
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.networkTreeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.infoTextBox = new System.Windows.Forms.TextBox();
            this.logTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.asyncCheckBox = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.activeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inactiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.discoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.paramTextBox = new System.Windows.Forms.TextBox();
            this.typeUsbRadioButton = new System.Windows.Forms.RadioButton();
            this.typeDEtherRadioButton = new System.Windows.Forms.RadioButton();
            this.typeUsbGwRadioButton = new System.Windows.Forms.RadioButton();
            this.typeEtherRadioButton = new System.Windows.Forms.RadioButton();
            this.systemPictureBox = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.typeSerialRadioButton = new System.Windows.Forms.RadioButton();
            this.typeSimulatorRadioButton = new System.Windows.Forms.RadioButton();
            this.customRadioButton = new System.Windows.Forms.RadioButton();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.optionGroupBox = new System.Windows.Forms.GroupBox();
            this.queryCheckBox = new System.Windows.Forms.CheckBox();
            this.queryTextBox = new System.Windows.Forms.TextBox();
            this.isAllCheckBox = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.systemPictureBox)).BeginInit();
            this.panel1.SuspendLayout();
            this.optionGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.logTextBox);
            this.splitContainer1.TabStop = false;
            // 
            // splitContainer2
            // 
            this.splitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.networkTreeView);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.infoTextBox);
            this.splitContainer2.TabStop = false;
            // 
            // networkTreeView
            // 
            this.networkTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.networkTreeView, "networkTreeView");
            this.networkTreeView.FullRowSelect = true;
            this.networkTreeView.ImageList = this.imageList;
            this.networkTreeView.Name = "networkTreeView";
            this.networkTreeView.ShowRootLines = false;
            this.networkTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.networkTreeView_AfterSelect);
            this.networkTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.networkTreeView_NodeMouseClick);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "NetworkDrive");
            this.imageList.Images.SetKeyName(2, "MyComputer");
            this.imageList.Images.SetKeyName(3, "Type");
            this.imageList.Images.SetKeyName(4, "Connected");
            this.imageList.Images.SetKeyName(5, "Disconnected");
            this.imageList.Images.SetKeyName(6, "Warning");
            this.imageList.Images.SetKeyName(7, "None");
            // 
            // infoTextBox
            // 
            this.infoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.infoTextBox, "infoTextBox");
            this.infoTextBox.Name = "infoTextBox";
            this.infoTextBox.ReadOnly = true;
            this.infoTextBox.TabStop = false;
            // 
            // logTextBox
            // 
            this.logTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.logTextBox, "logTextBox");
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.TabStop = false;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.createButton_Click);
            // 
            // asyncCheckBox
            // 
            resources.ApplyResources(this.asyncCheckBox, "asyncCheckBox");
            this.asyncCheckBox.Checked = true;
            this.asyncCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.asyncCheckBox.Name = "asyncCheckBox";
            this.asyncCheckBox.UseVisualStyleBackColor = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.activeToolStripMenuItem,
            this.inactiveToolStripMenuItem,
            this.discoverToolStripMenuItem,
            this.refreshToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            // 
            // activeToolStripMenuItem
            // 
            this.activeToolStripMenuItem.Name = "activeToolStripMenuItem";
            resources.ApplyResources(this.activeToolStripMenuItem, "activeToolStripMenuItem");
            this.activeToolStripMenuItem.Click += new System.EventHandler(this.activeToolStripMenuItem_Click);
            // 
            // inactiveToolStripMenuItem
            // 
            this.inactiveToolStripMenuItem.Name = "inactiveToolStripMenuItem";
            resources.ApplyResources(this.inactiveToolStripMenuItem, "inactiveToolStripMenuItem");
            this.inactiveToolStripMenuItem.Click += new System.EventHandler(this.inactiveToolStripMenuItem_Click);
            // 
            // discoverToolStripMenuItem
            // 
            this.discoverToolStripMenuItem.Name = "discoverToolStripMenuItem";
            resources.ApplyResources(this.discoverToolStripMenuItem, "discoverToolStripMenuItem");
            this.discoverToolStripMenuItem.Click += new System.EventHandler(this.discoverToolStripMenuItem_Click);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            resources.ApplyResources(this.refreshToolStripMenuItem, "refreshToolStripMenuItem");
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // timeoutNumericUpDown
            // 
            resources.ApplyResources(this.timeoutNumericUpDown, "timeoutNumericUpDown");
            this.timeoutNumericUpDown.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Name = "timeoutNumericUpDown";
            this.timeoutNumericUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // paramTextBox
            // 
            resources.ApplyResources(this.paramTextBox, "paramTextBox");
            this.paramTextBox.Name = "paramTextBox";
            // 
            // typeUsbRadioButton
            // 
            resources.ApplyResources(this.typeUsbRadioButton, "typeUsbRadioButton");
            this.typeUsbRadioButton.Checked = true;
            this.typeUsbRadioButton.Name = "typeUsbRadioButton";
            this.typeUsbRadioButton.Tag = "Usb.All";
            this.typeUsbRadioButton.UseVisualStyleBackColor = true;
            this.typeUsbRadioButton.CheckedChanged += new System.EventHandler(this.netTypeRadioButton_CheckedChanged);
            // 
            // typeDEtherRadioButton
            // 
            resources.ApplyResources(this.typeDEtherRadioButton, "typeDEtherRadioButton");
            this.typeDEtherRadioButton.Name = "typeDEtherRadioButton";
            this.typeDEtherRadioButton.Tag = "DirectEthernet";
            this.typeDEtherRadioButton.UseVisualStyleBackColor = true;
            this.typeDEtherRadioButton.CheckedChanged += new System.EventHandler(this.netTypeRadioButton_CheckedChanged);
            // 
            // typeUsbGwRadioButton
            // 
            resources.ApplyResources(this.typeUsbGwRadioButton, "typeUsbGwRadioButton");
            this.typeUsbGwRadioButton.Name = "typeUsbGwRadioButton";
            this.typeUsbGwRadioButton.Tag = "Gateway.EIP";
            this.typeUsbGwRadioButton.UseVisualStyleBackColor = true;
            this.typeUsbGwRadioButton.CheckedChanged += new System.EventHandler(this.netTypeRadioButton_CheckedChanged);
            // 
            // typeEtherRadioButton
            // 
            resources.ApplyResources(this.typeEtherRadioButton, "typeEtherRadioButton");
            this.typeEtherRadioButton.Name = "typeEtherRadioButton";
            this.typeEtherRadioButton.Tag = "Ethernet";
            this.typeEtherRadioButton.UseVisualStyleBackColor = true;
            this.typeEtherRadioButton.CheckedChanged += new System.EventHandler(this.netTypeRadioButton_CheckedChanged);
            // 
            // systemPictureBox
            // 
            this.systemPictureBox.Image = global::SystemLibMonitor.Properties.Resources.USB_Connect;
            resources.ApplyResources(this.systemPictureBox, "systemPictureBox");
            this.systemPictureBox.Name = "systemPictureBox";
            this.systemPictureBox.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.typeSerialRadioButton);
            this.panel1.Controls.Add(this.typeSimulatorRadioButton);
            this.panel1.Controls.Add(this.customRadioButton);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Controls.Add(this.timeoutNumericUpDown);
            this.panel1.Controls.Add(this.descriptionLabel);
            this.panel1.Controls.Add(this.optionGroupBox);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.systemPictureBox);
            this.panel1.Controls.Add(this.typeUsbRadioButton);
            this.panel1.Controls.Add(this.typeEtherRadioButton);
            this.panel1.Controls.Add(this.paramTextBox);
            this.panel1.Controls.Add(this.typeDEtherRadioButton);
            this.panel1.Controls.Add(this.typeUsbGwRadioButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // typeSerialRadioButton
            // 
            resources.ApplyResources(this.typeSerialRadioButton, "typeSerialRadioButton");
            this.typeSerialRadioButton.Name = "typeSerialRadioButton";
            this.typeSerialRadioButton.TabStop = true;
            this.typeSerialRadioButton.Tag = "Serial.Coupler";
            this.typeSerialRadioButton.UseVisualStyleBackColor = true;
            this.typeSerialRadioButton.CheckedChanged += new System.EventHandler(this.netTypeRadioButton_CheckedChanged);
            // 
            // typeSimulatorRadioButton
            // 
            resources.ApplyResources(this.typeSimulatorRadioButton, "typeSimulatorRadioButton");
            this.typeSimulatorRadioButton.Name = "typeSimulatorRadioButton";
            this.typeSimulatorRadioButton.Tag = "Simulator.Local";
            this.typeSimulatorRadioButton.UseVisualStyleBackColor = true;
            this.typeSimulatorRadioButton.CheckedChanged += new System.EventHandler(this.netTypeRadioButton_CheckedChanged);
            // 
            // customRadioButton
            // 
            resources.ApplyResources(this.customRadioButton, "customRadioButton");
            this.customRadioButton.Name = "customRadioButton";
            this.customRadioButton.Tag = "Manual";
            this.customRadioButton.UseVisualStyleBackColor = true;
            this.customRadioButton.CheckedChanged += new System.EventHandler(this.netTypeRadioButton_CheckedChanged);
            // 
            // descriptionLabel
            // 
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.Name = "descriptionLabel";
            // 
            // optionGroupBox
            // 
            this.optionGroupBox.Controls.Add(this.queryCheckBox);
            this.optionGroupBox.Controls.Add(this.queryTextBox);
            this.optionGroupBox.Controls.Add(this.isAllCheckBox);
            this.optionGroupBox.Controls.Add(this.asyncCheckBox);
            resources.ApplyResources(this.optionGroupBox, "optionGroupBox");
            this.optionGroupBox.Name = "optionGroupBox";
            this.optionGroupBox.TabStop = false;
            // 
            // queryCheckBox
            // 
            resources.ApplyResources(this.queryCheckBox, "queryCheckBox");
            this.queryCheckBox.Name = "queryCheckBox";
            this.queryCheckBox.UseVisualStyleBackColor = true;
            // 
            // queryTextBox
            // 
            resources.ApplyResources(this.queryTextBox, "queryTextBox");
            this.queryTextBox.Name = "queryTextBox";
            // 
            // isAllCheckBox
            // 
            resources.ApplyResources(this.isAllCheckBox, "isAllCheckBox");
            this.isAllCheckBox.Checked = true;
            this.isAllCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.isAllCheckBox.Name = "isAllCheckBox";
            this.isAllCheckBox.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // Form1
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.systemPictureBox)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.optionGroupBox.ResumeLayout(false);
            this.optionGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView networkTreeView;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TextBox logTextBox;
        private System.Windows.Forms.CheckBox asyncCheckBox;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem activeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem inactiveToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripMenuItem discoverToolStripMenuItem;
        private System.Windows.Forms.NumericUpDown timeoutNumericUpDown;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox paramTextBox;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        private System.Windows.Forms.RadioButton typeUsbRadioButton;
        private System.Windows.Forms.RadioButton typeDEtherRadioButton;
        private System.Windows.Forms.RadioButton typeUsbGwRadioButton;
        private System.Windows.Forms.RadioButton typeEtherRadioButton;
        private System.Windows.Forms.PictureBox systemPictureBox;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TextBox infoTextBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton customRadioButton;
        private System.Windows.Forms.GroupBox optionGroupBox;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.CheckBox isAllCheckBox;
        private System.Windows.Forms.RadioButton typeSimulatorRadioButton;
        private System.Windows.Forms.TextBox queryTextBox;
        private System.Windows.Forms.CheckBox queryCheckBox;
        private System.Windows.Forms.RadioButton typeSerialRadioButton;
    }
}
