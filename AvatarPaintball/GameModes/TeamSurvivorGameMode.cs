/*
 * Declares an abstract GameMode subclass with no members of its own, so it only adds a shared base
 * type.
 */
using DRANOVAN.XNA.Games.AvatarPaintBall;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.GameModes
{
    public abstract class TeamSurvivorGameMode : GameMode
    {
    }
}
