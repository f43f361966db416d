/*
 * A startup hook that registers the calling assembly and this one with ReflectionTools, then
 * initializes CommonAssembly. GetCallingAssembly resolves to whoever invokes Initalize, so it must
 * be called from the assembly that should be registered.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using DRANOVAN.XNA;

using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Reflection;


namespace DRANOVAN.XNA.Avatars
{
    public static class AvatarsAssembly
    {
        public static void Initalize()
        {
            ReflectionTools.RegisterAssembly(System.Reflection.Assembly.GetCallingAssembly(),System.Reflection.Assembly.GetExecutingAssembly());
            DRANOVAN.XNA.Reflection.CommonAssembly.Initalize();
        }
    }

    
}
