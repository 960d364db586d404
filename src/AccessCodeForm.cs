using System.Windows.Forms;

namespace Renverio.FlickrWall
{
    /// <summary>
    /// Dialog that asks for the access code shown by the authorization page
    /// </summary>
    public partial class AccessCodeForm : Form
    {
        /// <summary>
        /// Construct the dialog
        /// </summary>
        public AccessCodeForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Get the code the user typed
        /// </summary>
        public string VerificationCode
        {
            get { return this.codeTextBox.Text; }
        }
    }
}
