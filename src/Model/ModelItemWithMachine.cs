/*
 * A model item tied to a Machine that keeps its own DeploymentAddress and the machine's equal.
 * Setting Machine moves the PropertyChanged subscription from the old machine to the new one and
 * copies the new machine's address here. Changing the address here pushes it to the machine, and
 * an address change on the machine is pulled back here. The round trip stops because SetProperty
 * raises nothing when the value is already equal.
 */
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.Model
{
    public abstract class ModelItemWithMachine : ModelItem
    {
        protected Machine _machine;

        [Browsable(false)]
        public virtual Machine Machine
        {
            get { return _machine; }
            set { SetProperty("Machine", ref _machine, value, OnMachineChanged); }
        }

        [Browsable(false)]
        public override string DeploymentAddress
        {
            get { return base.DeploymentAddress; }
            set { SetProperty("DeploymentAddress", ref _deploymentAddress, value, OnDeploymentAddressChanged); }
        }

        /// <summary>
        /// Example: setting "hostA" here writes "hostA" to the machine. The machine raises
        /// PropertyChanged, and OnMachinePropertyChanged assigns "hostA" back here, which is equal,
        /// so the loop ends.
        /// </summary>
        private void OnDeploymentAddressChanged(string oldValue, string newValue)
        {
            if (Machine != null)
            {
                Machine.DeploymentAddress = newValue;
            }
        }

        private void OnMachinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events for other machine properties are ignored, so only the address is kept in
            // step.
            if (Machine != null && e.PropertyName == "DeploymentAddress")
            {
                DeploymentAddress = Machine.DeploymentAddress;
            }
        }

        private void OnMachineChanged(Machine oldValue, Machine newValue)
        {
            if (oldValue != null)
            {
                // Unsubscribing from the replaced machine stops it from rewriting this item's
                // address after it is no longer attached.
                oldValue.PropertyChanged -= OnMachinePropertyChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += OnMachinePropertyChanged;
                // The machine's address wins over the item's. The copy is pushed back to the
                // machine by OnDeploymentAddressChanged, but it is equal there, so no further
                // event follows.
                DeploymentAddress = newValue.DeploymentAddress;
            }
        }
    }
}
