// Stand-in for BepInEx's configuration file, which the plug-in holds and doesn't read.
namespace BepInEx.Configuration;

public class ConfigFile
{
}
