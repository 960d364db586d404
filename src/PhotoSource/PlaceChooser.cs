using System;
using System.Windows.Forms;
using FlickrNet;

namespace Renverio.FlickrWall.PhotoSource
{
    /// <summary>
    /// Dialog to select a place to use for the place search
    /// </summary>
    public partial class PlaceChooser : Form
    {
        /// <summary>
        /// Construct the dialog
        /// </summary>
        public PlaceChooser()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Set a list of places to choose from
        /// </summary>
        public PlaceCollection Places
        {
            set
            {
                // The list binds directly to the collection, so SelectedItem is one of its Place
                // objects. A non-empty list opens with its first place selected.
                placesListBox.DataSource = value;
                placesListBox.SelectedIndex = 0;
                placesListBox.DisplayMember = "PlaceUrl";
            }
        }
        /// <summary>
        /// Get the place the user selected
        /// </summary>
        public FlickrNet.Place SelectedPlace
        {
            get
            {
                return placesListBox.SelectedItem as FlickrNet.Place;
            }
        }
        /// <summary>
        /// Both OK and double-click confirm the selection and close the form; the caller reads
        /// SelectedPlace after ShowDialog returns.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        private void placesListBox_DoubleClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
