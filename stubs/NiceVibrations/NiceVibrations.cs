// Stand-in for Nice Vibrations (MoreMountains.NiceVibrations): a phone with haptics; each haptic is written to the log.
namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes
    {
        Failure,
        LightImpact,
        MediumImpact,
        HeavyImpact
    }

    public static class MMVibrationManager
    {
        public static bool HapticsSupported()
        {
            return true;
        }

        public static bool Android()
        {
            return false;
        }

        public static void Haptic(HapticTypes type, bool defaultToRegularVibrate = false)
        {
            UnityEngine.Debug.Log("[NiceVibrations] Haptic " + type);
        }
    }
}
