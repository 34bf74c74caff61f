/*
 * Contract for UI views showing an Info model object, exposed via ModelInfo.
 */
namespace Neurotec.ClusterConfigurator
{
	internal interface InfoUIInterface
	{
		void RefreshInfo();
		void Hilight(bool hilight);
		void ShowMarker(bool marker, InfoObjects.Info markerObject);
		InfoObjects.Info ModelInfo { get; }
	}
}
