using System.Reflection;
using System.Runtime.CompilerServices;

namespace DRANOVAN.XNA.Reflection
{
    public static class CommonAssembly
    {
        /// <summary>
        /// Registers the calling assembly and the engine with ReflectionTools.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initalize()
        {
            // NoInlining keeps GetCallingAssembly naming the real caller rather than a method this
            // was inlined into.
            ReflectionTools.RegisterAssembly(Assembly.GetCallingAssembly(), Assembly.GetExecutingAssembly());
        }
    }
}
