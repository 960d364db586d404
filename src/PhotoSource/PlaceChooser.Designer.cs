namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// Dialog to select a place to use for the place search
    /// </summary>
    public partial class PlaceChooser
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
            this.placesListBox = new System.Windows.Forms.ListBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // placesListBox
            // 
            this.placesListBox.FormattingEnabled = true;
            this.placesListBox.Location = new System.Drawing.Point(0, 0);
            this.placesListBox.Name = "placesListBox";
            this.placesListBox.Size = new System.Drawing.Size(292, 290);
            this.placesListBox.TabIndex = 0;
            this.placesListBox.DoubleClick += new System.EventHandler(this.placesListBox_DoubleClick);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(205, 296);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "Ok";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // PlaceChooser
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 326);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.placesListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PlaceChooser";
            this.Text = "Select a group from the list";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox placesListBox;
        private System.Windows.Forms.Button okButton;
    }
}
