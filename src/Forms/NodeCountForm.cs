/*
 * Dialog that reads one node count from 1 to 99999; pressing Enter in the number box sets the OK
 * result, as the OK button does.
 */
using System;
using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Forms
{
    public partial class NodeCountForm : Form
    {
        public NodeCountForm()
        {
            InitializeComponent();
        }

        public Int32 NodeCount
        {
            get { return Convert.ToInt32(numUpDown.Value); }
            // The NumericUpDown setter throws for values outside 1 to 99999.
            set { numUpDown.Value = value; }
        }

        private void NumUpDownKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
