/*
 * Abstract contract for a module's paired setup and teardown steps.
 */
namespace OTExchange.Core.Client.Initialization {
    public abstract class IXTEVEXModuleInitializer {
        public abstract void Initialize();
        
        public abstract void Uninitialize();
    }
}
