using System;
using System.Windows.Forms;
using FlickrNet;

namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// Dialog to select a group to use for the group search
    /// </summary>
    public partial class GroupChooser : Form
    {
        /// <summary>
        /// Construct the dialog
        /// </summary>
        public GroupChooser()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Set a list of groups to choose from
        /// </summary>
        public GroupSearchResultCollection Groups
        {
            set
            {
                // Binds directly to the search results and shows GroupName. A non-empty list opens
                // with its first group selected.
                this.groupsListBox.DataSource = value;
                this.groupsListBox.SelectedIndex = 0;
                this.groupsListBox.DisplayMember = "GroupName";
            }
        }
        /// <summary>
        /// Get the group the user selected
        /// </summary>
        public GroupSearchResult SelectedGroup
        {
            get
            {
                // Returns null when nothing is selected, which Group.ValidateParam reports as no
                // match.
                return this.groupsListBox.SelectedItem as GroupSearchResult;
            }
        }
        /// <summary>
        /// Both OK and double-click confirm the selection and close the form; the caller reads
        /// SelectedGroup afterwards.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        private void groupsListBox_DoubleClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
