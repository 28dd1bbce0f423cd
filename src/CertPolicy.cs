using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace PRTG.Sensors.VMWareESXSensor
{
    /// <summary>
    /// Accepts the server's certificate: ESXi and vCenter servers present self-signed certificates,
    /// and the sensor connects to them by name or address.
    /// </summary>
    public class CertPolicy : ICertificatePolicy
    {
        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            return true;
        }
    }
}
