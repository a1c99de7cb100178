namespace Daltalix
{
    partial class frmRegister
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRegister));
            this.bCancel = new System.Windows.Forms.Button();
            this.lCompany = new System.Windows.Forms.Label();
            this.tbCompany = new System.Windows.Forms.TextBox();
            this.bRegister = new System.Windows.Forms.Button();
            this.tbName = new System.Windows.Forms.TextBox();
            this.lName = new System.Windows.Forms.Label();
            this.gbDataEntry = new System.Windows.Forms.GroupBox();
            this.tbEmail = new System.Windows.Forms.TextBox();
            this.lEmail = new System.Windows.Forms.Label();
            this.gbInfo = new System.Windows.Forms.GroupBox();
            this.lInfo = new System.Windows.Forms.Label();
            this.bRemove = new System.Windows.Forms.Button();
            this.gbDataEntry.SuspendLayout();
            this.gbInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(301, 274);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 1;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // lCompany
            // 
            this.lCompany.AutoSize = true;
            this.lCompany.Location = new System.Drawing.Point(15, 42);
            this.lCompany.Name = "lCompany";
            this.lCompany.Size = new System.Drawing.Size(51, 13);
            this.lCompany.TabIndex = 2;
            this.lCompany.Text = "Company";
            // 
            // tbCompany
            // 
            this.tbCompany.Location = new System.Drawing.Point(161, 39);
            this.tbCompany.MaxLength = 100;
            this.tbCompany.Name = "tbCompany";
            this.tbCompany.Size = new System.Drawing.Size(262, 20);
            this.tbCompany.TabIndex = 3;
            // 
            // bRegister
            // 
            this.bRegister.Location = new System.Drawing.Point(382, 274);
            this.bRegister.Name = "bRegister";
            this.bRegister.Size = new System.Drawing.Size(75, 23);
            this.bRegister.TabIndex = 4;
            this.bRegister.Text = "Register";
            this.bRegister.UseVisualStyleBackColor = true;
            this.bRegister.Click += new System.EventHandler(this.bRegister_Click);
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(161, 65);
            this.tbName.MaxLength = 100;
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(262, 20);
            this.tbName.TabIndex = 6;
            // 
            // lName
            // 
            this.lName.AutoSize = true;
            this.lName.Location = new System.Drawing.Point(15, 68);
            this.lName.Name = "lName";
            this.lName.Size = new System.Drawing.Size(35, 13);
            this.lName.TabIndex = 5;
            this.lName.Text = "Name";
            // 
            // gbDataEntry
            // 
            this.gbDataEntry.Controls.Add(this.tbEmail);
            this.gbDataEntry.Controls.Add(this.lEmail);
            this.gbDataEntry.Controls.Add(this.tbName);
            this.gbDataEntry.Controls.Add(this.lName);
            this.gbDataEntry.Controls.Add(this.lCompany);
            this.gbDataEntry.Controls.Add(this.tbCompany);
            this.gbDataEntry.Location = new System.Drawing.Point(12, 135);
            this.gbDataEntry.Name = "gbDataEntry";
            this.gbDataEntry.Size = new System.Drawing.Size(445, 124);
            this.gbDataEntry.TabIndex = 7;
            this.gbDataEntry.TabStop = false;
            this.gbDataEntry.Text = "Registration";
            // 
            // tbEmail
            // 
            this.tbEmail.Location = new System.Drawing.Point(161, 91);
            this.tbEmail.MaxLength = 100;
            this.tbEmail.Name = "tbEmail";
            this.tbEmail.Size = new System.Drawing.Size(262, 20);
            this.tbEmail.TabIndex = 8;
            // 
            // lEmail
            // 
            this.lEmail.AutoSize = true;
            this.lEmail.Location = new System.Drawing.Point(15, 94);
            this.lEmail.Name = "lEmail";
            this.lEmail.Size = new System.Drawing.Size(32, 13);
            this.lEmail.TabIndex = 7;
            this.lEmail.Text = "Email";
            // 
            // gbInfo
            // 
            this.gbInfo.Controls.Add(this.lInfo);
            this.gbInfo.Location = new System.Drawing.Point(12, 12);
            this.gbInfo.Name = "gbInfo";
            this.gbInfo.Size = new System.Drawing.Size(445, 117);
            this.gbInfo.TabIndex = 8;
            this.gbInfo.TabStop = false;
            this.gbInfo.Text = "Registration Information";
            // 
            // lInfo
            // 
            this.lInfo.Location = new System.Drawing.Point(15, 26);
            this.lInfo.Name = "lInfo";
            this.lInfo.Size = new System.Drawing.Size(408, 78);
            this.lInfo.TabIndex = 0;
            this.lInfo.Text = "bla bla this is good bla bla";
            // 
            // bRemove
            // 
            this.bRemove.Location = new System.Drawing.Point(12, 274);
            this.bRemove.Name = "bRemove";
            this.bRemove.Size = new System.Drawing.Size(99, 23);
            this.bRemove.TabIndex = 10;
            this.bRemove.Text = "remove";
            this.bRemove.UseVisualStyleBackColor = true;
            this.bRemove.Visible = false;
            this.bRemove.Click += new System.EventHandler(this.bRemove_Click);
            // 
            // frmRegister
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(472, 308);
            this.Controls.Add(this.bRemove);
            this.Controls.Add(this.gbInfo);
            this.Controls.Add(this.bRegister);
            this.Controls.Add(this.gbDataEntry);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmRegister";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Registration";
            this.TopMost = true;
            this.gbDataEntry.ResumeLayout(false);
            this.gbDataEntry.PerformLayout();
            this.gbInfo.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label lCompany;
        private System.Windows.Forms.TextBox tbCompany;
        private System.Windows.Forms.Button bRegister;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label lName;
        private System.Windows.Forms.GroupBox gbDataEntry;
        private System.Windows.Forms.GroupBox gbInfo;
        private System.Windows.Forms.Label lInfo;
        private System.Windows.Forms.Button bRemove;
        private System.Windows.Forms.TextBox tbEmail;
        private System.Windows.Forms.Label lEmail;
    }
}
