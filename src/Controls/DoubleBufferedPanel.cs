/*
 * Panel that paints through an off-screen buffer to reduce flicker.
 */
using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Controls
{
    class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            this.DoubleBuffered = true;
        }
    }
}
