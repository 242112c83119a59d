/*
 * The simulator platforms and versions the deployment code tells apart; UNKNOWN is the default
 * value.
 */
namespace DALSARA.Deployment.SimConfigurations
{
    public enum SimulatorType
    {
        UNKNOWN,
        FSX,
        FSX_SE,
        P3Dv3,
        P3Dv4,
        P3Dv5
    }
}
