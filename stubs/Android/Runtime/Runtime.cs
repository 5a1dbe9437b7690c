// Stands in for the Android device/platform: Android.Runtime (GeneratedEnum, ResourceIdManager, JniHandleOwnership).
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16
    }

    public static class ResourceIdManager
    {
        static bool s_idsUpdated;

        // Copies the resource ids of referenced Android libraries into the app's Resource class, once.
        // No library on this device carries Android resources, so there is nothing to copy.
        public static void UpdateIdValues()
        {
            if (s_idsUpdated)
            {
                return;
            }
            s_idsUpdated = true;
        }
    }
}
