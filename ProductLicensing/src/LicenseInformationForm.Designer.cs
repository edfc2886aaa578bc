namespace ProductLicensing
{
    partial class LicenseInformationForm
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
            this.licenseGroupBox = new System.Windows.Forms.GroupBox();
            this.applicationNameLabel = new System.Windows.Forms.Label();
            this.applicationNameTextBox = new System.Windows.Forms.TextBox();
            this.licenseServerURLLabel = new System.Windows.Forms.Label();
            this.licenseServerURLTextBox = new System.Windows.Forms.TextBox();
            this.activationKeyLabel = new System.Windows.Forms.Label();
            this.activationKeyTextBox = new System.Windows.Forms.TextBox();
            this.productReferenceLabel = new System.Windows.Forms.Label();
            this.productReferenceTextBox = new System.Windows.Forms.TextBox();
            this.licenseKeyLabel = new System.Windows.Forms.Label();
            this.licenseKeyTextBox = new System.Windows.Forms.TextBox();
            this.checkButton = new System.Windows.Forms.Button();
            this.activateButton = new System.Windows.Forms.Button();
            this.deactivateButton = new System.Windows.Forms.Button();
            this.resultGroupBox = new System.Windows.Forms.GroupBox();
            this.licenseStatusLabel = new System.Windows.Forms.Label();
            this.licenseStatusValueLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.messageValueLabel = new System.Windows.Forms.Label();
            this.expiryDateLabel = new System.Windows.Forms.Label();
            this.expiryDateValueLabel = new System.Windows.Forms.Label();
            this.transactionIDLabel = new System.Windows.Forms.Label();
            this.transactionIDValueLabel = new System.Windows.Forms.Label();
            this.registeredDomainsLabel = new System.Windows.Forms.Label();
            this.registeredDomainsTextBox = new System.Windows.Forms.TextBox();
            this.generateGroupBox = new System.Windows.Forms.GroupBox();
            this.createKeyLabel = new System.Windows.Forms.Label();
            this.createKeyTextBox = new System.Windows.Forms.TextBox();
            this.emailLabel = new System.Windows.Forms.Label();
            this.emailTextBox = new System.Windows.Forms.TextBox();
            this.expiryDaysLabel = new System.Windows.Forms.Label();
            this.expiryDaysNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.subscriberIDLabel = new System.Windows.Forms.Label();
            this.subscriberIDTextBox = new System.Windows.Forms.TextBox();
            this.companyLabel = new System.Windows.Forms.Label();
            this.companyTextBox = new System.Windows.Forms.TextBox();
            this.generateButton = new System.Windows.Forms.Button();
            this.licenseGroupBox.SuspendLayout();
            this.resultGroupBox.SuspendLayout();
            this.generateGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.expiryDaysNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // licenseGroupBox
            // 
            this.licenseGroupBox.Controls.Add(this.applicationNameLabel);
            this.licenseGroupBox.Controls.Add(this.applicationNameTextBox);
            this.licenseGroupBox.Controls.Add(this.licenseServerURLLabel);
            this.licenseGroupBox.Controls.Add(this.licenseServerURLTextBox);
            this.licenseGroupBox.Controls.Add(this.activationKeyLabel);
            this.licenseGroupBox.Controls.Add(this.activationKeyTextBox);
            this.licenseGroupBox.Controls.Add(this.productReferenceLabel);
            this.licenseGroupBox.Controls.Add(this.productReferenceTextBox);
            this.licenseGroupBox.Controls.Add(this.licenseKeyLabel);
            this.licenseGroupBox.Controls.Add(this.licenseKeyTextBox);
            this.licenseGroupBox.Controls.Add(this.checkButton);
            this.licenseGroupBox.Controls.Add(this.activateButton);
            this.licenseGroupBox.Controls.Add(this.deactivateButton);
            this.licenseGroupBox.Location = new System.Drawing.Point(12, 12);
            this.licenseGroupBox.Name = "licenseGroupBox";
            this.licenseGroupBox.Size = new System.Drawing.Size(560, 200);
            this.licenseGroupBox.TabIndex = 0;
            this.licenseGroupBox.TabStop = false;
            this.licenseGroupBox.Text = "License";
            // 
            // applicationNameLabel
            // 
            this.applicationNameLabel.AutoSize = true;
            this.applicationNameLabel.Location = new System.Drawing.Point(15, 25);
            this.applicationNameLabel.Name = "applicationNameLabel";
            this.applicationNameLabel.TabIndex = 0;
            this.applicationNameLabel.Text = "Application name:";
            // 
            // applicationNameTextBox
            // 
            this.applicationNameTextBox.Location = new System.Drawing.Point(140, 22);
            this.applicationNameTextBox.Name = "applicationNameTextBox";
            this.applicationNameTextBox.Size = new System.Drawing.Size(400, 20);
            this.applicationNameTextBox.TabIndex = 1;
            // 
            // licenseServerURLLabel
            // 
            this.licenseServerURLLabel.AutoSize = true;
            this.licenseServerURLLabel.Location = new System.Drawing.Point(15, 52);
            this.licenseServerURLLabel.Name = "licenseServerURLLabel";
            this.licenseServerURLLabel.TabIndex = 2;
            this.licenseServerURLLabel.Text = "License server URL:";
            // 
            // licenseServerURLTextBox
            // 
            this.licenseServerURLTextBox.Location = new System.Drawing.Point(140, 49);
            this.licenseServerURLTextBox.Name = "licenseServerURLTextBox";
            this.licenseServerURLTextBox.Size = new System.Drawing.Size(400, 20);
            this.licenseServerURLTextBox.TabIndex = 3;
            // 
            // activationKeyLabel
            // 
            this.activationKeyLabel.AutoSize = true;
            this.activationKeyLabel.Location = new System.Drawing.Point(15, 79);
            this.activationKeyLabel.Name = "activationKeyLabel";
            this.activationKeyLabel.TabIndex = 4;
            this.activationKeyLabel.Text = "Activation key:";
            // 
            // activationKeyTextBox
            // 
            this.activationKeyTextBox.Location = new System.Drawing.Point(140, 76);
            this.activationKeyTextBox.Name = "activationKeyTextBox";
            this.activationKeyTextBox.Size = new System.Drawing.Size(400, 20);
            this.activationKeyTextBox.TabIndex = 5;
            // 
            // productReferenceLabel
            // 
            this.productReferenceLabel.AutoSize = true;
            this.productReferenceLabel.Location = new System.Drawing.Point(15, 106);
            this.productReferenceLabel.Name = "productReferenceLabel";
            this.productReferenceLabel.TabIndex = 6;
            this.productReferenceLabel.Text = "Product reference:";
            // 
            // productReferenceTextBox
            // 
            this.productReferenceTextBox.Location = new System.Drawing.Point(140, 103);
            this.productReferenceTextBox.Name = "productReferenceTextBox";
            this.productReferenceTextBox.Size = new System.Drawing.Size(400, 20);
            this.productReferenceTextBox.TabIndex = 7;
            // 
            // licenseKeyLabel
            // 
            this.licenseKeyLabel.AutoSize = true;
            this.licenseKeyLabel.Location = new System.Drawing.Point(15, 133);
            this.licenseKeyLabel.Name = "licenseKeyLabel";
            this.licenseKeyLabel.TabIndex = 8;
            this.licenseKeyLabel.Text = "License key:";
            // 
            // licenseKeyTextBox
            // 
            this.licenseKeyTextBox.Location = new System.Drawing.Point(140, 130);
            this.licenseKeyTextBox.Name = "licenseKeyTextBox";
            this.licenseKeyTextBox.Size = new System.Drawing.Size(400, 20);
            this.licenseKeyTextBox.TabIndex = 9;
            // 
            // checkButton
            // 
            this.checkButton.Location = new System.Drawing.Point(140, 163);
            this.checkButton.Name = "checkButton";
            this.checkButton.Size = new System.Drawing.Size(90, 25);
            this.checkButton.TabIndex = 10;
            this.checkButton.Text = "Check";
            this.checkButton.UseVisualStyleBackColor = true;
            this.checkButton.Click += new System.EventHandler(this.checkButton_Click);
            // 
            // activateButton
            // 
            this.activateButton.Location = new System.Drawing.Point(240, 163);
            this.activateButton.Name = "activateButton";
            this.activateButton.Size = new System.Drawing.Size(90, 25);
            this.activateButton.TabIndex = 11;
            this.activateButton.Text = "Activate";
            this.activateButton.UseVisualStyleBackColor = true;
            this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
            // 
            // deactivateButton
            // 
            this.deactivateButton.Location = new System.Drawing.Point(340, 163);
            this.deactivateButton.Name = "deactivateButton";
            this.deactivateButton.Size = new System.Drawing.Size(90, 25);
            this.deactivateButton.TabIndex = 12;
            this.deactivateButton.Text = "Deactivate";
            this.deactivateButton.UseVisualStyleBackColor = true;
            this.deactivateButton.Click += new System.EventHandler(this.deactivateButton_Click);
            // 
            // resultGroupBox
            // 
            this.resultGroupBox.Controls.Add(this.licenseStatusLabel);
            this.resultGroupBox.Controls.Add(this.licenseStatusValueLabel);
            this.resultGroupBox.Controls.Add(this.messageLabel);
            this.resultGroupBox.Controls.Add(this.messageValueLabel);
            this.resultGroupBox.Controls.Add(this.expiryDateLabel);
            this.resultGroupBox.Controls.Add(this.expiryDateValueLabel);
            this.resultGroupBox.Controls.Add(this.transactionIDLabel);
            this.resultGroupBox.Controls.Add(this.transactionIDValueLabel);
            this.resultGroupBox.Controls.Add(this.registeredDomainsLabel);
            this.resultGroupBox.Controls.Add(this.registeredDomainsTextBox);
            this.resultGroupBox.Location = new System.Drawing.Point(12, 218);
            this.resultGroupBox.Name = "resultGroupBox";
            this.resultGroupBox.Size = new System.Drawing.Size(560, 180);
            this.resultGroupBox.TabIndex = 1;
            this.resultGroupBox.TabStop = false;
            this.resultGroupBox.Text = "Result";
            // 
            // licenseStatusLabel
            // 
            this.licenseStatusLabel.AutoSize = true;
            this.licenseStatusLabel.Location = new System.Drawing.Point(15, 25);
            this.licenseStatusLabel.Name = "licenseStatusLabel";
            this.licenseStatusLabel.TabIndex = 0;
            this.licenseStatusLabel.Text = "Status:";
            // 
            // licenseStatusValueLabel
            // 
            this.licenseStatusValueLabel.AutoSize = true;
            this.licenseStatusValueLabel.Location = new System.Drawing.Point(140, 25);
            this.licenseStatusValueLabel.Name = "licenseStatusValueLabel";
            this.licenseStatusValueLabel.TabIndex = 1;
            this.licenseStatusValueLabel.Text = "";
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new System.Drawing.Point(15, 48);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.TabIndex = 2;
            this.messageLabel.Text = "Message:";
            // 
            // messageValueLabel
            // 
            this.messageValueLabel.Location = new System.Drawing.Point(140, 48);
            this.messageValueLabel.Name = "messageValueLabel";
            this.messageValueLabel.Size = new System.Drawing.Size(400, 30);
            this.messageValueLabel.TabIndex = 3;
            this.messageValueLabel.Text = "";
            // 
            // expiryDateLabel
            // 
            this.expiryDateLabel.AutoSize = true;
            this.expiryDateLabel.Location = new System.Drawing.Point(15, 84);
            this.expiryDateLabel.Name = "expiryDateLabel";
            this.expiryDateLabel.TabIndex = 4;
            this.expiryDateLabel.Text = "Expiry date:";
            // 
            // expiryDateValueLabel
            // 
            this.expiryDateValueLabel.AutoSize = true;
            this.expiryDateValueLabel.Location = new System.Drawing.Point(140, 84);
            this.expiryDateValueLabel.Name = "expiryDateValueLabel";
            this.expiryDateValueLabel.TabIndex = 5;
            this.expiryDateValueLabel.Text = "";
            // 
            // transactionIDLabel
            // 
            this.transactionIDLabel.AutoSize = true;
            this.transactionIDLabel.Location = new System.Drawing.Point(15, 107);
            this.transactionIDLabel.Name = "transactionIDLabel";
            this.transactionIDLabel.TabIndex = 6;
            this.transactionIDLabel.Text = "Transaction ID:";
            // 
            // transactionIDValueLabel
            // 
            this.transactionIDValueLabel.AutoSize = true;
            this.transactionIDValueLabel.Location = new System.Drawing.Point(140, 107);
            this.transactionIDValueLabel.Name = "transactionIDValueLabel";
            this.transactionIDValueLabel.TabIndex = 7;
            this.transactionIDValueLabel.Text = "";
            // 
            // registeredDomainsLabel
            // 
            this.registeredDomainsLabel.AutoSize = true;
            this.registeredDomainsLabel.Location = new System.Drawing.Point(15, 130);
            this.registeredDomainsLabel.Name = "registeredDomainsLabel";
            this.registeredDomainsLabel.TabIndex = 8;
            this.registeredDomainsLabel.Text = "Registered domains:";
            // 
            // registeredDomainsTextBox
            // 
            this.registeredDomainsTextBox.Location = new System.Drawing.Point(140, 127);
            this.registeredDomainsTextBox.Multiline = true;
            this.registeredDomainsTextBox.Name = "registeredDomainsTextBox";
            this.registeredDomainsTextBox.ReadOnly = true;
            this.registeredDomainsTextBox.Size = new System.Drawing.Size(400, 40);
            this.registeredDomainsTextBox.TabIndex = 9;
            // 
            // generateGroupBox
            // 
            this.generateGroupBox.Controls.Add(this.createKeyLabel);
            this.generateGroupBox.Controls.Add(this.createKeyTextBox);
            this.generateGroupBox.Controls.Add(this.emailLabel);
            this.generateGroupBox.Controls.Add(this.emailTextBox);
            this.generateGroupBox.Controls.Add(this.expiryDaysLabel);
            this.generateGroupBox.Controls.Add(this.expiryDaysNumericUpDown);
            this.generateGroupBox.Controls.Add(this.subscriberIDLabel);
            this.generateGroupBox.Controls.Add(this.subscriberIDTextBox);
            this.generateGroupBox.Controls.Add(this.companyLabel);
            this.generateGroupBox.Controls.Add(this.companyTextBox);
            this.generateGroupBox.Controls.Add(this.generateButton);
            this.generateGroupBox.Location = new System.Drawing.Point(12, 404);
            this.generateGroupBox.Name = "generateGroupBox";
            this.generateGroupBox.Size = new System.Drawing.Size(560, 195);
            this.generateGroupBox.TabIndex = 2;
            this.generateGroupBox.TabStop = false;
            this.generateGroupBox.Text = "Generate New License Key";
            // 
            // createKeyLabel
            // 
            this.createKeyLabel.AutoSize = true;
            this.createKeyLabel.Location = new System.Drawing.Point(15, 25);
            this.createKeyLabel.Name = "createKeyLabel";
            this.createKeyLabel.TabIndex = 0;
            this.createKeyLabel.Text = "Create key:";
            // 
            // createKeyTextBox
            // 
            this.createKeyTextBox.Location = new System.Drawing.Point(140, 22);
            this.createKeyTextBox.Name = "createKeyTextBox";
            this.createKeyTextBox.Size = new System.Drawing.Size(400, 20);
            this.createKeyTextBox.TabIndex = 1;
            // 
            // emailLabel
            // 
            this.emailLabel.AutoSize = true;
            this.emailLabel.Location = new System.Drawing.Point(15, 52);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.TabIndex = 2;
            this.emailLabel.Text = "E-mail:";
            // 
            // emailTextBox
            // 
            this.emailTextBox.Location = new System.Drawing.Point(140, 49);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new System.Drawing.Size(400, 20);
            this.emailTextBox.TabIndex = 3;
            // 
            // expiryDaysLabel
            // 
            this.expiryDaysLabel.AutoSize = true;
            this.expiryDaysLabel.Location = new System.Drawing.Point(15, 79);
            this.expiryDaysLabel.Name = "expiryDaysLabel";
            this.expiryDaysLabel.TabIndex = 4;
            this.expiryDaysLabel.Text = "Days valid:";
            // 
            // expiryDaysNumericUpDown
            // 
            this.expiryDaysNumericUpDown.Location = new System.Drawing.Point(140, 76);
            this.expiryDaysNumericUpDown.Maximum = new decimal(new int[] {
            3650,
            0,
            0,
            0});
            this.expiryDaysNumericUpDown.Name = "expiryDaysNumericUpDown";
            this.expiryDaysNumericUpDown.Size = new System.Drawing.Size(80, 20);
            this.expiryDaysNumericUpDown.TabIndex = 5;
            this.expiryDaysNumericUpDown.Value = new decimal(new int[] {
            365,
            0,
            0,
            0});
            // 
            // subscriberIDLabel
            // 
            this.subscriberIDLabel.AutoSize = true;
            this.subscriberIDLabel.Location = new System.Drawing.Point(15, 106);
            this.subscriberIDLabel.Name = "subscriberIDLabel";
            this.subscriberIDLabel.TabIndex = 6;
            this.subscriberIDLabel.Text = "Subscriber ID:";
            // 
            // subscriberIDTextBox
            // 
            this.subscriberIDTextBox.Location = new System.Drawing.Point(140, 103);
            this.subscriberIDTextBox.Name = "subscriberIDTextBox";
            this.subscriberIDTextBox.Size = new System.Drawing.Size(400, 20);
            this.subscriberIDTextBox.TabIndex = 7;
            // 
            // companyLabel
            // 
            this.companyLabel.AutoSize = true;
            this.companyLabel.Location = new System.Drawing.Point(15, 133);
            this.companyLabel.Name = "companyLabel";
            this.companyLabel.TabIndex = 8;
            this.companyLabel.Text = "Company:";
            // 
            // companyTextBox
            // 
            this.companyTextBox.Location = new System.Drawing.Point(140, 130);
            this.companyTextBox.Name = "companyTextBox";
            this.companyTextBox.Size = new System.Drawing.Size(400, 20);
            this.companyTextBox.TabIndex = 9;
            // 
            // generateButton
            // 
            this.generateButton.Location = new System.Drawing.Point(140, 160);
            this.generateButton.Name = "generateButton";
            this.generateButton.Size = new System.Drawing.Size(110, 25);
            this.generateButton.TabIndex = 10;
            this.generateButton.Text = "Generate Key";
            this.generateButton.UseVisualStyleBackColor = true;
            this.generateButton.Click += new System.EventHandler(this.generateButton_Click);
            // 
            // LicenseInformationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 611);
            this.Controls.Add(this.generateGroupBox);
            this.Controls.Add(this.resultGroupBox);
            this.Controls.Add(this.licenseGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "LicenseInformationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "License Information";
            this.licenseGroupBox.ResumeLayout(false);
            this.licenseGroupBox.PerformLayout();
            this.resultGroupBox.ResumeLayout(false);
            this.resultGroupBox.PerformLayout();
            this.generateGroupBox.ResumeLayout(false);
            this.generateGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.expiryDaysNumericUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox licenseGroupBox;
        private System.Windows.Forms.Label applicationNameLabel;
        private System.Windows.Forms.TextBox applicationNameTextBox;
        private System.Windows.Forms.Label licenseServerURLLabel;
        private System.Windows.Forms.TextBox licenseServerURLTextBox;
        private System.Windows.Forms.Label activationKeyLabel;
        private System.Windows.Forms.TextBox activationKeyTextBox;
        private System.Windows.Forms.Label productReferenceLabel;
        private System.Windows.Forms.TextBox productReferenceTextBox;
        private System.Windows.Forms.Label licenseKeyLabel;
        private System.Windows.Forms.TextBox licenseKeyTextBox;
        private System.Windows.Forms.Button checkButton;
        private System.Windows.Forms.Button activateButton;
        private System.Windows.Forms.Button deactivateButton;
        private System.Windows.Forms.GroupBox resultGroupBox;
        private System.Windows.Forms.Label licenseStatusLabel;
        private System.Windows.Forms.Label licenseStatusValueLabel;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Label messageValueLabel;
        private System.Windows.Forms.Label expiryDateLabel;
        private System.Windows.Forms.Label expiryDateValueLabel;
        private System.Windows.Forms.Label transactionIDLabel;
        private System.Windows.Forms.Label transactionIDValueLabel;
        private System.Windows.Forms.Label registeredDomainsLabel;
        private System.Windows.Forms.TextBox registeredDomainsTextBox;
        private System.Windows.Forms.GroupBox generateGroupBox;
        private System.Windows.Forms.Label createKeyLabel;
        private System.Windows.Forms.TextBox createKeyTextBox;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.TextBox emailTextBox;
        private System.Windows.Forms.Label expiryDaysLabel;
        private System.Windows.Forms.NumericUpDown expiryDaysNumericUpDown;
        private System.Windows.Forms.Label subscriberIDLabel;
        private System.Windows.Forms.TextBox subscriberIDTextBox;
        private System.Windows.Forms.Label companyLabel;
        private System.Windows.Forms.TextBox companyTextBox;
        private System.Windows.Forms.Button generateButton;
    }
}
