/*
 * Holds one default UserDevice, created when the repository is constructed.
 */
namespace alraBex.ViewModels
{
    public class DummyUserDeviceRepo
    {
        public UserDevice TheUserDevice { get; set; }

        public DummyUserDeviceRepo()
        {
            TheUserDevice = new UserDevice();
        }
    }
}
