/*
 * Lets the install tool pick up the service and account installers that InitializeComponent
 * registers.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace IISListenerService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
