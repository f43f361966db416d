/*
 * Abstract game-mode layer that adds no members to GameMode.
 */
namespace DRANOVAN.XNA.Games.AvatarPaintBall.GameModes
{
    public abstract class TeamDeathMatchGameMode : GameMode
    {
    }
}
