/*
 * Declares a class that holds no state and has only a parameterless constructor.
 */
namespace Ralbevel.ApplicationAssembly
{
    public class ProfilesUpdater
    {
        public ProfilesUpdater()
        {
        }
    }
}
