/*
 * Target operating systems; Linux and Windows each come as 32- and 64-bit.
 */
namespace Neurotec.ClusterConfigurator.Model
{
    public enum OSVersion
    {
        Linux32,
        Linux64,
        Win32,
        Win64,
        MacOSX
    }
}
