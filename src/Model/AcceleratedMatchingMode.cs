namespace Neurotec.ClusterConfigurator.Model
{
	/// <summary>
	/// Modalities an accelerator matches, written to the appliance as the number in
	/// Engine.Configuration's AcceleratedModalities.
	/// </summary>
	public enum AcceleratedMatchingMode
	{
		Fingers = 0x01,
		Irises = 0x04,
		FingersAndIrises = 0x05
	}
}
