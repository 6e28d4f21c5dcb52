/*
 * Declares SIM helpers: converting SIMStatusEnum lock states to EnumSIMState and firing a SIM
 * state update.
 */
using sydeTix.MB;
using sydeTix.Constants;

namespace sydeTix.DeviceAPI
{
    public interface ISubSIMEvents
    {
        EnumSIMState ConvertPINState(SIMStatusEnum pinLockState);
            void FireUpdateSIMStateEvent();
        bool EnableMEPUnlockFeature();
    }
}
