/*
 * Initialize and both constructors are empty, so the calls from DelegateResolver do nothing.
 */
namespace Daltalix.Measurement.Gui.Runtime
{
    class ModuleInitializer
    {
        static bool initialized = false;
        internal static void Initialize()
        {}

        public ModuleInitializer()
        {
        }
        static ModuleInitializer()
        {
        }
    }
}
