/*
 * Carries who asked for service access and which user-device link, by id and name, the request
 * concerns.
 */
namespace alraBex.ViewModels
{
    public class ServiceAccessRequest
    {
        public string Requester { get; set; }
        public string UserDeviceId { get; set; }
        public string UserDeviceName { get; set; }
    }
} 
