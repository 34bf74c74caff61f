/*
 * Root of the model objects. Each instance gets a fresh Guid at construction and a deployment
 * address that starts as "localhost". Both are hidden from property grids, and both are changed
 * through SetProperty, so each change raises notifications.
 */
using Neurotec.ClusterConfigurator.ComponentModel;
using System;
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.Model
{
    public abstract class ModelItem : PropertyNotificationImplementation
    {
        protected string _deploymentAddress = "localhost";
        protected Guid _uid = Guid.NewGuid();

        [Browsable(false)]
        public virtual string DeploymentAddress
        {
            get { return _deploymentAddress; }
            set { SetProperty("DeploymentAddress", ref _deploymentAddress, value); }
        }

        [Browsable(false)]
        public Guid UID
        {
            get { return _uid; }
            set { SetProperty("UID", ref _uid, value); }
        }
    }
}
