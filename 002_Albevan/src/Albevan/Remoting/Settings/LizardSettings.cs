/*
 * An internal class with only an empty public constructor.
 */
namespace Albevan.Remoting.Settings {
    class LizardSettings {

        public LizardSettings() { }
    }
}
