using System;
using DRANOVAN.XNA.Reflection;
using DRANOVAN.XNA.Avatars;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            CommonAssembly.Initalize();
            AvatarsAssembly.Initalize();
            using (AvatarPaintballGame game = new AvatarPaintballGame())
            {
                if ( System.Diagnostics.Debugger.IsAttached)
                {
                    game.Run();
                }
                else
                {
                    try
                    {
                        game.Run();
                    }
                    catch (Exception ex)
                    {
                        while (true)
                        {
                            try
                            {
                                game.DrawError(ex, "http://www.game-site.example");
                                System.Threading.Thread.Sleep(250);
                            }
                            catch
                            {
                                //We don't care about this exception 
                            }
                        }
                    }
                }
            }
        }
    }
#endif
}
