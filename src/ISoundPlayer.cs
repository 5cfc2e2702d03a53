/*
 * Interface with one asynchronous, Task-returning method that plays a camera sound.
 */
using System.Threading.Tasks;

namespace alraBex;

public interface ISoundPlayer
{
    Task PlayCameraSound();
}
