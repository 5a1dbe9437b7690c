// Stands in for UXDivers.Artina.Shared.FormsHelper of the Grial UI kit (Android build).
using System;
using System.Runtime.CompilerServices;

namespace UXDivers.Artina.Shared
{
    public static class FormsHelper
    {
        /// <summary>
        /// Makes sure the assembly holding type is loaded and the type initialised, so that
        /// Forms finds what it registers (effects, renderers).
        /// </summary>
        public static void ForceLoadingAssemblyContainingType(Type type)
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }
    }
}
