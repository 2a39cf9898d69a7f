/*
 * Boolean device checks: rooted status overall, by files or by commands, whether a command can
 * run, and emulation.
 */
namespace Pelrevio.MyPasswordApp.Services
{
    public interface IDeviceUtils
    {
        bool IsDeviceRooted();
        bool IsDeviceRootedFiles();
        bool IsDeviceRootedCommands();
        bool CanExecuteCommand(string command);
        bool DeviceIsEmulated();
    }
}
